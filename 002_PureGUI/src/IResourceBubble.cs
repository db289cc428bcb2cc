/// <summary>
/// Marks a map object whose resource bubble can be hit to collect.
/// </summary>
public interface IResourceBubble
{
}
