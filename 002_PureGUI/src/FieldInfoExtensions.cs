/*
 * Checks whether attribute T is declared directly on the field.
 */
using System.Reflection;

public static class FieldInfoExtensions
{
	public static bool HasAttribute<T>(this FieldInfo field) where T : System.Attribute
	{
		return field.IsDefined(typeof(T), false);
	}
}
