/// <summary>
/// An account row of the account select list; the row last clicked stays selected for the form.
/// </summary>
public class UIAccountSelectItemWidget : UIScrollItem
{
    public static UIAccountSelectItemWidget selectedWidget;
}
