/*
 * Operation kinds numbered View 0 through All 4, stored as uint.
 */
namespace Security.Identity
{
    public enum HttpAction : uint
    {
        View = 0,
        Add = 1,
        Edit = 2,
        Delete = 3,
        All = 4
    }
}
