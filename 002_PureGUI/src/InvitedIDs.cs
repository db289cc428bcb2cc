/*
 * Holds a collection of IDs as one public string array.
 */
using Pathfinding.Serialization.JsonFx;

public class InvitedIDs
{
    public string[] IDs;
}
