/*
 * The builder-side command center reports itself as the CommandCenter object type.
 */
using UnityEngine;
using static AI;

public class CommandCenterBuilderMapObject : BuilderMapObject
{
    public override MapObjectType GetObjectType()
    {
        return MapObjectType.CommandCenter;
    }
}
