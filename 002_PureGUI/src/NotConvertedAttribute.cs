using System;

/// <summary>
/// Marks a class that a code converter must leave as it is.
/// </summary>
public class NotConvertedAttribute : Attribute
{
}
