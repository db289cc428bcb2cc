using System;

/// <summary>
/// Creates a movement algorithm from the class name that an object's properties name. An empty
/// or unknown name gives null (no movement function).
/// </summary>
public static class MovementAlgorithmsCreator
{
	public static ModelMovementAlgorithm Create(string className)
	{
		if (string.IsNullOrEmpty(className))
		{
			return null;
		}
		Type type = typeof(ModelMovementAlgorithm).Assembly.GetType(className);
		if (type == null || type.IsAbstract || !typeof(ModelMovementAlgorithm).IsAssignableFrom(type))
		{
			zalleZo.Warn("MovementAlgorithmsCreator", "Unknown movement algorithm: " + className);
			return null;
		}
		return (ModelMovementAlgorithm)Activator.CreateInstance(type);
	}
}
