/*
 * Request payload whose three string fields serialize to JSON under short keys.
 */
using Pathfinding.Serialization.JsonFx;

public class FBRequestData
{
    [JsonName("t")]
    public string type;
    [JsonName("u")]
    public string uid;
    [JsonName("ri")]
    public string replay_ident;
}
