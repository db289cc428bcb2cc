using System;

/// <summary>
/// Marks a class or member whose name an obfuscator must keep.
/// </summary>
public class NotRenamedAttribute : Attribute
{
}
