/*
 * Stand-in for VBA.Collection, the VB6 runtime's collection (a COM type outside this project).
 * The import driver's CustomEvent passes one by reference; no member of it is called here.
 */
namespace VBA
{
    public class Collection
    {
    }
}
