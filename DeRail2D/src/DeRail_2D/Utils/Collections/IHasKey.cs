/*
 * Lets a type expose a read-only integer key, named UniqueKey.
 */
namespace DeRail_2D.Utils.Collections
{
    public interface IHasKey
    {
        int UniqueKey
        {
            get;
        }
    }
}
