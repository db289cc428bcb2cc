/*
 * Form for base editor mode, with home, save, remove-all and erase-mode buttons, hint labels, and
 * a horizontal scroll of editable objects. Button presses are forwarded as UIActions. The
 * enable-state properties gray a button only when the state actually changes. RefreshScroll
 * subscribes to ScrollPopulated on first use. Each time the scroll is populated, the handler locks
 * and centers the scroll if the content fits, sizes the trigger to the content width, and scrolls
 * to the selected object unless told not to. OnDisable drops the subscription, and the next
 * RefreshScroll adds it back.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIFormBaseEditor : UIForm
{
    public const float FormSelectedObjectYInEditorMode = 99;

    public FX_Btn HomeButton;
    public FX_Btn SaveButton;
    public FX_Btn RemoveAllButton;
    public FX_Btn EraseModeButton;
    
    public FxText EditorModeText;
    public FxText TapHereText;
    public FxText SelectObjectHintText;

    public UIScrollList ObjectsScroll;

    public float SrollOffsetsFromEdgesValue;
    public float SrollOffsetsFromEdgesValueWeb;

    private bool _eraseModeButtonSwitchedOn;
    public FXBtnStyle EraseModeButtonStyleSwitchedOn;
    public FXBtnStyle EraseModeButtonStyleSwitchedOff;

    public UIAction SaveAndReturnEvent = new UIAction();
    public UIAction ReturnWithoutSavingEvent = new UIAction();
    public UIAction RemoveAllObjectsEvent = new UIAction();
    public UIAction EnterEraseModeEvent = new UIAction();

    public GameObject Frames;
    public GameObject ScrollButtons;

    public RectTransform ScrollTrigger;

    public bool SquadMap = false;

    bool _ignoreScrollMoveToSelected;
    bool _subscribedToScrollPopulated = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromScrollPopulated();
    }

    private bool _saveButtonEnableState = true;

    public bool SaveButtonEnableState
    {
        get
        {
            return _saveButtonEnableState;
        }
        set
        {
            // The grayscale is touched only on a change of state. Because the field starts at
            // true, the button is assumed to start ungrayed, and a first assignment of true does
            // nothing visible.
            if (_saveButtonEnableState != value)
            {
                SaveButton.SetGrayScale(!value);
            }
            _saveButtonEnableState = value;
        }
    }

    private bool _removeAllButtonEnableState = true;

    public bool RemoveAllButtonEnableState
    {
        get
        {
            return _removeAllButtonEnableState;
        }
        set
        {
            // Same pattern as the save button: the button is regrayed only when the state flips.
            if (_removeAllButtonEnableState != value)
            {
                RemoveAllButton.SetGrayScale(!value);	
            }
            _removeAllButtonEnableState = value;
        }
    }

    private bool _eraseModeButtonEnableState = true;

    public bool EraseModeButtonEnableState
    {
        get
        {
            return _eraseModeButtonEnableState;
        }
        set
        {
            // Same pattern again: the erase-mode button is regrayed only when its state flips.
            if (_eraseModeButtonEnableState != value)
            {
                EraseModeButton.SetGrayScale(!value);
            }
            _eraseModeButtonEnableState = value;
        }
    }

    public bool EraseModeButtonSwitchedOn
    {
        get
        {
            return _eraseModeButtonSwitchedOn;
        }
        set
        {
            _eraseModeButtonSwitchedOn = value;
            // Unlike the enable-state setters, this one reapplies the style, revalidates the
            // button and rewrites its text on every assignment, even when the value has not
            // changed.
            EraseModeButton.Style = value ? EraseModeButtonStyleSwitchedOn : EraseModeButtonStyleSwitchedOff;
            EraseModeButton.ValidateByStyle();
            EraseModeButton.FxTextProp.text = value ? GlobalConstants.FormBaseEditorConstants.EraseModeButtonSwitchedOnText : GlobalConstants.FormBaseEditorConstants.EraseModeButtonSwitchedOffText;
        }
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        HomeButton.FxTextProp.text = GlobalConstants.FormBaseEditorConstants.HomeButtonTextText;
        RemoveAllButton.FxTextProp.text = GlobalConstants.FormBaseEditorConstants.RemoveAllButtonTextText;
        SetupEditorModeLabel();
        TapHereText.text = GlobalConstants.FormBaseEditorConstants.TapHereText;
        SelectObjectHintText.text = GlobalConstants.FormBaseEditorConstants.SelectObjectText;
    }

    public void SetupSaveButton(bool activeBase, bool allObjectsWereSetUp)
    {
        SaveButton.FxTextProp.text =
            !allObjectsWereSetUp ?
            GlobalConstants.FormBaseEditorConstants.SaveButtonFinishLaterText :
            GlobalConstants.FormBaseEditorConstants.SaveButtonTextText;
        // Save is enabled unless the base is active with objects still unplaced. For example, an
        // active base that is not fully set up shows the "finish later" text with the button
        // disabled, while an inactive base that is not fully set up shows the same text with the
        // button enabled.
        SaveButtonEnableState = !activeBase || allObjectsWereSetUp;
    }

    public void SetupEditorModeLabel()
    {
        // A squad map shows the at-war editor label; any other map shows the normal editor label.
        EditorModeText.text = !SquadMap ?
                GlobalConstants.FormBaseEditorConstants.EditorModeText :
                GlobalConstants.FormBaseEditorConstants.EditorModeAtWarText;
    }

    public void SetSelectObjectHint(bool enable)
    {
        SelectObjectHintText.gameObject.SetActive(enable);
    }

    public void SetTapHereActive(bool active)
    {
        TapHereText.gameObject.SetActive(active);
    }

    public void SaveAndReturn()
    {
        InvokeUIAction(SaveAndReturnEvent, null, false);
    }

    public void ReturnWithoutSaving()
    {
        InvokeUIAction(ReturnWithoutSavingEvent, null, false);
    }

    public void RemoveAllObjects()
    {
        InvokeUIAction(RemoveAllObjectsEvent, null, false);
    }

    public void EnterEraseMode()
    {
        InvokeUIAction(EnterEraseModeEvent, null, false);
    }

    internal void RefreshScroll(List<EditObjectData> _objects, bool ignoreScrollMoveToSelected = false)
    {
        // The subscription happens before the null check, so a null list still subscribes but
        // leaves the scroll and the move-to-selected flag unchanged.
        SubscribeToScrollPopulated();
        if (_objects == null)
            return;
        ObjectsScroll.Refresh(_objects.Cast<IScrollItemData>().ToList());
        // ControlScrollLock reads this flag when ScrollPopulated fires; it is assigned only after
        // Refresh has been called.
        _ignoreScrollMoveToSelected = ignoreScrollMoveToSelected;
    }

    void SubscribeToScrollPopulated()
    {
        // The guard keeps the handler from being attached twice, which would make it run twice for
        // each population.
        if (_subscribedToScrollPopulated)
            return;
        ObjectsScroll.ScrollPopulated += ScrollPopulatedHandler;
        _subscribedToScrollPopulated = true;
    }

    void UnsubscribeFromScrollPopulated()
    {
        ObjectsScroll.ScrollPopulated -= ScrollPopulatedHandler;
        // The flag is reset so the next RefreshScroll attaches the handler again after the form is
        // re-enabled.
        _subscribedToScrollPopulated = false;
    }

    void ScrollPopulatedHandler(UIScrollList obj)
    {
        ControlScrollLock();

        // The trigger width follows the content width without padding, and its height is kept.
        ScrollTrigger.sizeDelta = new Vector2(obj.ui_layout.contentSizeWithoutPadding, ScrollTrigger.sizeDelta.y);
    }

    void ControlScrollLock()
    {
        // When the content fits inside the scroll, it is centered and locked, and the frames and
        // scroll buttons are hidden; otherwise all of that is reversed.
        if (ObjectsScroll.ContentSizeLessThenScrollSize)
        {
            ObjectsScroll.centerContent = true;
            Frames.SetActive(false);
            SetScrollButtonsActive(false);
            ObjectsScroll.Lock();
        }
        else
        {
            ObjectsScroll.centerContent = false;
            Frames.SetActive(true);
            SetScrollButtonsActive(true);
            ObjectsScroll.Unlock();
        }

        if (!_ignoreScrollMoveToSelected)
            ScrollMoveToSelected();
    }

    public void SetScrollButtonsActive(bool active)
    {
        // Scroll buttons are toggled only in the editor and on the canvas platform; on other
        // platforms they are left as they are.
        if (PlatformHelper.currentPlatform() != Platforms.editor && PlatformHelper.currentPlatform() != Platforms.canvas)
            return;

        ScrollButtons.SetActive(active);
    }

    void ScrollMoveToSelected()
    {
        // A locked scroll is not moved; ControlScrollLock locks it whenever the content fits.
        if (ObjectsScroll.Locked)
            return;

        if (ObjectsScroll.ItemsData == null)
            return;

        // Takes the first item whose state is Selected; when there is none, the scroll stays where
        // it is.
        IScrollItemData selected = ObjectsScroll.ItemsData.Find(el => (el as EditObjectData).State == EditWidgetState.Selected);
        if (selected == null)
            return;

        int index = ObjectsScroll.ItemsData.IndexOf(selected);

        if (index == -1)
            return;

        ObjectsScroll.ScrollTo(index, true);
    }

    void ItemClickedHanler(object sender)
    {
        // The clicked sender's parents are searched for the item widget. Clicks with no widget,
        // with data that is not EditObjectData, or with data holding no objects are ignored; any
        // other click raises ItemClickedEvent with that data.
        var objectWidget = FormUtility.FindParentObject<UIEditBaseItemWidget>(sender as Behaviour);
        if (objectWidget == null)
            return;
        var data = objectWidget.ScrollItemData as EditObjectData;
        if (data == null || data.Objects.Count == 0)
            return;
        InvokeUIAction(ItemClickedEvent, new UIEventArgsWithObj(this, data), false);
    }

    public UIAction ItemClickedEvent = new UIAction();
}
