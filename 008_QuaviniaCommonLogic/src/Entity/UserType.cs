/*
 * User roles with explicit values; Technologist is zero, the enum default.
 */
namespace Quavinia.Common.Logic.Entity
{
    public enum UserType
    {
        Technologist = 0,
        OrderingPhysician = 1

    }
}
