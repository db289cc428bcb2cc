/*
 * Drives a dialog for buying a resource with spice. UpdateWidgets writes the title, message and
 * button text, shows the icon of the resource being bought, and places the icons from measured
 * text widths. Pressing the button dims its label, and leaving or clicking restores it. Buy and
 * close PureMessages forward to the matching callbacks.
 */
using System.Text.RegularExpressions;
using PureGUI;
using UnityEngine;

public class FormBuyForSpice : PureForm
{
    public Callback OnCloseClickedCallback = null;
    public Callback OnBuySpiceCallback = null;
    public ResourceType ResourceWeAreBuying;

    [HideInInspector]
    public string Title = "Title";

    [HideInInspector]
    public string Message = "Message";

    [HideInInspector]
    public string ButtonText = string.Empty;

    public PureButton ButtonEnter;
    public PureLORLEBEXLabelWidget TitleSprite;
    public PureLORLEBEXLabelWidget MessageSprite;
    public PureLORLEBEXLabelWidget ButtonTextSprite;
    public PureSprite IconSpice;
    public PureSprite IconUranium;
    public PureSprite IconMinerals;
    public PureSprite IconGoldOre;
    public PureWidget UpgradeCounterGroup;

    private void Awake()
    {
        // Press, and hover while the active state is showing, set the label to 70% alpha; leaving
        // or clicking sets it back to full alpha.
        ButtonEnter.Actived += OnButtonDown;
        ButtonEnter.Hover += OnButtonHover;
        ButtonEnter.Out += OnButtonUp;
        ButtonEnter.Clicked += OnButtonUp;

        // Runs once with the default field values.
        UpdateWidgets();
    }

    private void OnButtonHover(object obj)
    {
        if (ButtonEnter.ActiveState.gameObject.activeSelf)
        {
            ButtonTextSprite.Color = new Color(ButtonTextSprite.Color.r, ButtonTextSprite.Color.g, ButtonTextSprite.Color.b, 0.7f);
        }
    }
    
    private void OnButtonUp(object obj)
    {
        ButtonTextSprite.Color = new Color(ButtonTextSprite.Color.r, ButtonTextSprite.Color.g, ButtonTextSprite.Color.b, 1f);
    }

    private void OnButtonDown(object obj)
    {
        ButtonTextSprite.Color = new Color(ButtonTextSprite.Color.r, ButtonTextSprite.Color.g, ButtonTextSprite.Color.b, 0.7f);
    }

    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        MessageSprite.Text = Message;
        // Only text of four or more digits goes through ToDigitNumber, for example "12500"; "999"
        // or "12k" are shown as given.
        ButtonTextSprite.Text = Regex.IsMatch(ButtonText, @"^\d{4,}$") ? PureTextHelper.ToDigitNumber(ButtonText) : ButtonText;

        // With button text 80 wide and a spice icon 40 wide, this gives 100: the spice icon goes
        // to X 100 and the counter group to -50. The resource icons go left of centre by half the
        // message width plus the minerals icon width.
        float buttonTextWidth = PureTextHelper.GetTextWidth(ButtonTextSprite) + IconSpice.Transform.Width / 2f;
        float messageTextWidth = (PureTextHelper.GetTextWidth(MessageSprite) / 2f) + IconMinerals.Transform.Width;

        // Other resource types show no resource icon.
        IconUranium.Active = false;
        IconMinerals.Active = false;
        IconGoldOre.Active = false;

        if (ResourceWeAreBuying == ResourceType.minerals)
        {
            IconMinerals.Active = true;            
        }
        else if(ResourceWeAreBuying == ResourceType.uranium)
        {
            IconUranium.Active = true;
        }
        else if(ResourceWeAreBuying == ResourceType.gold_ore)
        {
            IconGoldOre.Active = true;
        }

        IconSpice.Transform.X = buttonTextWidth;
        IconMinerals.Transform.X = -messageTextWidth;
        IconUranium.Transform.X = -messageTextWidth;
        IconGoldOre.Transform.X = -messageTextWidth;

        IconSpice.Transform.UpdateTransform();
        IconUranium.Transform.UpdateTransform();
        IconMinerals.Transform.UpdateTransform();
        IconGoldOre.Transform.UpdateTransform();

        UpgradeCounterGroup.Transform.X = -buttonTextWidth / 2f;
        UpgradeCounterGroup.Transform.UpdateTransform();
    }

    // Called by PureMessage
    void BuyForSpice_PureMessage(object sender)
    {
        if (OnBuySpiceCallback != null)
        {
            OnBuySpiceCallback();
        }
    }
    
    // Called by PureMessage
    void Close_PureMessage(object sender)
    {
        if (OnCloseClickedCallback != null)
        {
            OnCloseClickedCallback();
        }
    }
}
