using UnityEngine;
using UnityEngine.UI;

// Script for controll EditBaseItem prefab.
// Holds instances of UI components and defines some specific methods to controll widget's visibility and5 values.
public class UIEditBaseItemWidget : UIScrollItem
{
    public FxText LevelText;

    public FxText CountText;

    public GameObject IconContainer;

    public Image Icon;

    public GameObject NormalStateBack;

    public GameObject SelectedStateBack;

    [SerializeField, HideInInspector]
    EditWidgetState state;

    //Widget state property. Just update typed var and call correspondent UI control method.
    public EditWidgetState State
    {
        set
        {
            state = value;
            ControlState();
        }
        get
        {
            return state;
        }
    }

    //Rewrite for binding escpecific method - Refresh(IScrollItemData);
    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        var item = data as EditObjectData;

        // The level label is hidden at level zero or below.
        LevelText.text = string.Format(GlobalConstants.FormBaseEditorConstants.LevShot, item.Level);
        LevelText.gameObject.SetActive(item.Level > 0);

        CountText.text = string.Format(GlobalConstants.DialogStrings.XCountFormat, TextHelper.ToDigitNumber(item.Objects.Count));

        // Falls back to the class id when no icon path is given.
        string iconKey = !string.IsNullOrEmpty(item.IconPath) ? item.IconPath : item.ClassId.ToString();
        SetupIcon(iconKey);

        // The setter already calls ControlState, so the later call repeats it.
        State = item.State;

        ControlBackgroundStyle();
        ControlState();
    }

    private void SetupIcon(string iconKey)
    {
        // The icon container is hidden when the atlas has no sprite for the key.
        if (FormUtility.SetImageFromAtlas(Icon, iconKey, false, false))
        {
            IconContainer.SetActive(true);
        }
        else
        {
            //icon not found
            IconContainer.SetActive(false);
        }
    }

    private void ControlBackgroundStyle()
    {

    }

    //Updates UI components visibility due to widget's state.
    private void ControlState()
    {
        // Any state other than Normal or Selected hides both backgrounds.
        NormalStateBack.SetActive(state == EditWidgetState.Normal);
        SelectedStateBack.SetActive(state == EditWidgetState.Selected);
    }
}
