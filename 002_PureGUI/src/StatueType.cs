/// <summary>
/// Statue kinds; None is zero and the default, then five kinds.
/// </summary>
public enum StatueType
{
	None,
	Entity,
	Spirit,
	Shadow,
	Impulse,
	Vulkan
}
