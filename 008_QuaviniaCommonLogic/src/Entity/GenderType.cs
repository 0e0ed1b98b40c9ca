/*
 * Gender values with explicit integers, so Unspecified is 2 rather than zero.
 */
namespace Quavinia.Common.Logic.Entity
{
    public enum GenderType
    {
        Male = 0,
        Female = 1,
        Unspecified = 2
    }
}
