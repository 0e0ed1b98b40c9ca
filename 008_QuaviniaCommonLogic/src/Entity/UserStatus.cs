/*
 * User account state with explicit values; Active is zero, the enum default.
 */
namespace Quavinia.Common.Logic.Entity
{
    public enum UserStatus
    {
        Active = 0,
        Inactive = 1,
    }
}
