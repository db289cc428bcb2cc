// Stands in for CinemaDirector's IRevertable, an item that caches the state it changes.
namespace CinemaDirector.Helpers
{
    public interface IRevertable
    {
        RevertMode EditorRevertMode { get; set; }
        RevertMode RuntimeRevertMode { get; set; }
        RevertInfo[] CacheState();
    }
}
