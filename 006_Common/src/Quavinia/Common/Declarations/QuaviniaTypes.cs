/*
 * Declares an empty internal class in the declarations namespace.
 */
namespace Quavinia.Common.Declarations
{
    internal class QuaviniaTypes
    {
    }
}
