/// <summary>
/// Bit flags for the four sides, which combine with bitwise OR.
/// </summary>
[System.Flags]
public enum Side
{
	Right  = 0x01,
	Left   = 0x02,
	Top    = 0x04,
	Bottom = 0x08,

	None = 0x16
}
