/// <summary>
/// What a factory produces; FactoryBuilderMapObject.ProductionType holds one of these names.
/// </summary>
public static class ProductionType
{
	public const string units = "units";
	public const string perks = "perks";
}
