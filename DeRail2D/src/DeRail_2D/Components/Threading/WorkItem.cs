/*
 * A parameterless delegate with no return value, named for units of work.
 */
namespace DeRail_2D.Components.Threading
{
    public delegate void WorkItem();
}
