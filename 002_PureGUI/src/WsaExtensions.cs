/*
 * Extension methods that hand each lookup straight to the matching System.Type reflection call and
 * return its result, which is null when no field or method matches.
 */
using System;
using System.Reflection;

/// <summary>
/// Type reflection under the names the game uses on every platform.
/// </summary>
public static class WsaExtensions
{
    public static FieldInfo GetFieldWsa(this Type type, string name, BindingFlags flags)
    {
        return type.GetField(name, flags);
    }

    public static FieldInfo[] GetFieldsWsa(this Type type)
    {
        return type.GetFields();
    }

    /// <summary>
    /// Searches public members only; if the name has more than one public overload, Type.GetMethod
    /// throws AmbiguousMatchException.
    /// </summary>
    public static MethodInfo GetMethodWsa(this Type type, string name)
    {
        return type.GetMethod(name);
    }

    public static MethodInfo GetMethodWsa(this Type type, string name, BindingFlags flags)
    {
        return type.GetMethod(name, flags);
    }

    public static bool IsEnumWsa(this Type type)
    {
        return type.IsEnum;
    }
}
