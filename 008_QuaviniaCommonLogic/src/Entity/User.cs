/*
 * A user of the suite; a Doctor wraps one.
 */
namespace Quavinia.Common.Logic.Entity
{
    public class User
    {
    }
}
