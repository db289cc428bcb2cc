/// <summary>
/// A space port in the builder view whose prefab code is looked up in Properties by the user's
/// upgrade level under "60100", falling back to Code.
/// </summary>
public class SpacePortBuilderMapObject : BuilderMapObject
{
public override MapObjectType GetObjectType()
{
return MapObjectType.SpacePort;
}

public override string FindPrefabCode(bool buildingProcessPrefab = false)
{
int upgradeLevel = ClassSingleton<LibModel>.get.Get("user", "upgrades", 60100.ToString());
int code = (int)DictionaryUtils.GetValueOrDefault(Properties, upgradeLevel.ToString(), Code);
return code.ToString();
}
}
