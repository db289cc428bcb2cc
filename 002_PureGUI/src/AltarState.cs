/// <summary>
/// Altar states; no named values are declared, so values come only by cast.
/// </summary>
public enum AltarState
{
}
