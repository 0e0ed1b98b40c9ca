/*
 * Button sets and icons of the suite's message boxes.
 */
namespace Quavinia.Common.Declarations
{
    public static class QuaviniaEnums
    {
        public enum CustomButtons
        {
            OK,
            YesNo
        }

        public enum CustomIcon
        {
            Question,
            Confirm,
            Warning
        }
    }
}
