using System;

/// <summary>
/// Creates a map object from the class name that an item's config names ("builder_class_name",
/// "battle_class_name"). An empty or unknown name gives null.
/// </summary>
public static class MapObjectsCreator
{
	public static MapObject Create(string className)
	{
		if (string.IsNullOrEmpty(className))
		{
			return null;
		}
		Type type = typeof(MapObject).Assembly.GetType(className);
		if (type == null || type.IsAbstract || !typeof(MapObject).IsAssignableFrom(type))
		{
			zalleZo.Warn("MapObjectsCreator", "Unknown map object class: " + className);
			return null;
		}
		return (MapObject)Activator.CreateInstance(type);
	}
}
