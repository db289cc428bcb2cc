// Stands in for CinemaDirector's RevertMode: whether an item's changes are undone when the cutscene stops.
namespace CinemaDirector.Helpers
{
    public enum RevertMode
    {
        Revert,
        Finalize
    }
}
