// Stands in for CinemaDirector's CutsceneItemGenre: whether an item acts on the actors of its group or on the whole cutscene.
namespace CinemaDirector
{
    public enum CutsceneItemGenre
    {
        GlobalItem,
        ActorItem
    }
}
