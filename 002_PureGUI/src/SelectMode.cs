/// <summary>
/// Selection modes: Normal, the zero default, then InfoOnly and EditBase.
/// </summary>
public enum SelectMode
{
	Normal,
	InfoOnly,
	EditBase
}
