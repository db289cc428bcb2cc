/// <summary>
/// Has no members; implementing it adds nothing to a type.
/// </summary>
public interface UIPopupInterface
{
}
