/// <summary>
/// Command that adds a squad to favourites, sending its squad_id as a parameter.
/// </summary>
public class AddFavouriteSquadAction : ActionBase
{
    public AddFavouriteSquadAction(int squad_id)
        : base(40101, -1, 1, 0)
    {
        AddParameter("squad_id", squad_id);
    }

    public override string ActionName
    {
        get { return "add_favourite_squad"; }
    }
}
