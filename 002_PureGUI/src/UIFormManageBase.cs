/*
 * Drives a base layout management form with two sheets of layout slots, a normal one and a
 * military one. The player can pick a slot, copy one slot onto another, edit it or make it active,
 * but the form only raises UIAction events for those requests and leaves the work to outside
 * handlers. SetFormToLoadingState shows a loading text. Refresh then takes two dictionaries of
 * saved layout states, maps them onto the slot items, selects the active layout and starts a job
 * that decodes screenshot bytes and loads one texture per frame. Each action button stores whether
 * it is enabled as a "True"/"False" string in its ContentString. Clicks on a grayed button raise
 * an "Unactive" event instead of the action. The form's Mode is mirrored into the static
 * UIManageBaseItem.CurrentMode, which the item click handling checks.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormManageBase : UIForm
{
    public enum SheetType
    {
        /// <summary>
        /// None is the starting value of _currentSheet; SetupSheetsButtons has no case for it, so
        /// with None both sheet groups stay disabled.
        /// </summary>
        NormalBase,
        MilitaryBase,
        None
    }

    /// <summary>
    /// Modes around the Base Selection.
    /// </summary>
    public enum Mode
    {
        Normal,
        Copy,
        /// <summary>
        /// None is the loading state set by SetFormToLoadingState; while in it, sheet button clicks
        /// are ignored and AfterFormOpened skips loading screenshots.
        /// </summary>
        None
    }

    #region UI references
    /// <summary>
    /// UI reference used to open the Normal Base sheet.
    /// This field should be a reference to an existing FX_Btn in the scene.
    /// </summary>
    public FX_Btn NormalBaseButton;

    /// <summary>
    /// UI reference used to open the Military Base sheet.
    /// This field should be reference to existing FX_Btn in the scene.
    /// </summary>
    public FX_Btn MilitaryBaseButton;

    /// <summary>
    /// UI reference used to edit current Base selection. Pressing this button will trigger Edit current Base Selection UI action that should be handled by some external code.
    /// This field should be reference to existing FX_Btn in the scene.
    /// </summary>
    public FX_Btn EditBaseButton;

    /// <summary>
    /// UI reference used to start copying the selected Base Selection to some other Base Selection.
    /// </summary>
    public FX_Btn CopyBaseButton;

    /// <summary>
    /// UI reference used to make the current open Base Selection a Active. This button will fire MakeBaseActiveClickEvent UI action, that should be the handled by external code.
    /// </summary>
    public FX_Btn MakeBaseActiveButton;

    /// <summary>
    /// UI reference used to cancel the current mode and go back to normal mode. This button will fire the same named UI action.
    /// </summary>
    public FX_Btn CancelButton;

    /// <summary>
    /// Shown only in Copy mode, where it carries the select-to-copy text; both branches of the
    /// CurrentMode setter set its visibility.
    /// </summary>
    public FxText UnderItemsLabel;
    #endregion

    #region UI references to the game objects with logic.
    /// <summary>
    /// A game object group that holds the UI buttons used for actions on the current selection.
    /// </summary>
    public GameObject ActionsButtonsGroup;

    /// <summary>
    /// A game object group that holds UI button used to cancel some of different action states.
    /// </summary>
    public GameObject CancelButtonGroup;

    /// <summary>
    /// Reference to the Sheet Id for the Normal Base sheet scene object.
    /// </summary>
    public string NormalBaseSheetId;

    /// <summary>
    /// Reference to the Sheet Id for the Military Base sheet scene object.
    /// </summary>
    public string MilitaryBaseSheetId;

    /// <summary>
    /// Animator used to show that the Normal Base sheet button is selected.
    /// </summary>
    public Animator NormalBaseButtonSelectionAnimator;

    /// <summary>
    /// Animator used to show that the Military Base sheet button is selected.
    /// </summary>
    public Animator MilitaryBaseButtonSelectionAnimator;

    /// <summary>
    /// List of Normal Base Selections.
    /// </summary>
    public List<UIManageBaseItem> NormalBaseLayoutItems;

    /// <summary>
    /// List of Military Base Selections
    /// </summary>
    public List<UIManageBaseItem> MilitaryBaseLayoutItems;

    /// <summary>
    /// Id of the logical group that holds the content.
    /// </summary>
    public string ContentGroupId;

    /// <summary>
    /// UI reference to the Loading field in the scene. This field is shown while the form is in loading state.
    /// </summary>
    public FxText LoadingText;
    #endregion

    #region UI reference Actions
    /// <summary>
    /// Each event is raised through InvokeUIAction and handled outside this class. An "Unactive"
    /// variant fires when the matching button's ContentString does not parse as true, so outside
    /// code can react to a press on a grayed button.
    /// </summary>
    public UIAction CurrentSheetChangedEvent = new UIAction();
    public UIAction FormOpenedEvent = new UIAction();
    public UIAction EditBaseClickEvent = new UIAction();
    public UIAction MakeBaseActiveClickEvent = new UIAction();
    public UIAction CancelClickEvent = new UIAction();
    public UIAction CopyLayoutToEvent = new UIAction();
    public UIAction EditBaseUnactiveButtonClickEvent = new UIAction();
    public UIAction MakeBaseActiveUnactiveButtonClickEvent = new UIAction();
    public UIAction CopyLayoutToUnactiveButtonClickEvent = new UIAction();
    public UIAction MilitaryBaseUnactiveButtonClickEvent = new UIAction();
    public UIAction CloseClickEvent = new UIAction();
    #endregion

    #region Private fields
    /// <summary>
    /// Selection from the Copy button start copying action. After that action is completed this field need to be set to null.
    /// </summary>
    private UIManageBaseItem _copyFromItem = null;
    /// <summary>
    /// Set in AfterFormOpened. Until then, LoadBaseLayoutScreenshots returns early, so a Refresh
    /// that arrives first defers image loading until the form has opened.
    /// </summary>
    private bool _formOpened = false;
    /// <summary>
    /// Reference to the opened Base Selection in current open Sheet.
    /// </summary>
    private UIManageBaseItem _openedSheetItem = null;
    /// <summary>
    /// Holds a copy target when SetModeToNormalAndSelectImemCopiedLayoutIn runs while the form is
    /// inactive; OnEnable selects it and clears it.
    /// </summary>
    private UIManageBaseItem _itemToSelectOnEnable = null;
    /// <summary>
    /// Kept from the last Refresh. LoadLayoutScreenshots reads these by casting a slot index to the
    /// key enum, so slot i reads the key whose numeric value is i.
    /// </summary>
    private Dictionary<BuilderLayoutKey, SaveData> _builderLayoutStates = null;
    private Dictionary<SquadWarLayoutKey, SaveData> _squadWarLayoutStates = null;
    /// <summary>
    /// Reference to the overall job that controls loading base layout images.
    /// </summary>

    private Job _loadLayoutScreenshotsJob = null;

    private SheetType _currentSheet = SheetType.None;
    /// <summary>
    /// Starts as None, so the form behaves as loading until the first Refresh switches it to
    /// Normal.
    /// </summary>
    private Mode _currentMode = Mode.None;
    /// <summary>
    /// int.MinValue means not yet recorded. The first SetupSheetsButtons stores NormalBaseButton's
    /// Y here, and both sheet buttons return to it on every sheet switch.
    /// </summary>
    private float _sheetsButtonsInitialY = int.MinValue;
    /// <summary>
    /// Added to the current sheet button's Y. For example, a rest Y of 100 with an offset of 12
    /// places the selected button at 112 and leaves the other at 100.
    /// </summary>
    public int SheetsActiveButtonsYOffset;
    #endregion

    #region Unity Reached Methods  
    protected override void Awake()
    {
        base.Awake();
        // Both sheet buttons start gray; Refresh later turns the normal one on and decides whether
        // the military one is enabled.
        NormalBaseButton.SetGrayScale(true);
        MilitaryBaseButton.SetGrayScale(true);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Runs on every enable, so texts are rewritten from the constants each time the form is
        // shown. Button enable states are then recomputed for the current selection, and a
        // selection deferred while inactive is applied last.
        LocalizeLocalizableSpritesTexts();

        ControlEditMakeActiveButtonsGrayScale();

        ControlItemToSelectOnEnable();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Stops a running screenshot load and detaches its completion handler before this form
        // goes away.
        ReleaseLoadLayoutScreenshotsJob();

        // UIManageBaseItem.CurrentMode is static and outlives this form, so it is reset here;
        // otherwise items of the next form would start in Copy mode.
        UIManageBaseItem.CurrentMode = UIManageBaseItem.Mode.Normal;
    }
    #endregion

    #region UI reference Actions
    public SheetType CurrentSheet
    {
        get
        {
            return _currentSheet;
        }
        set
        {
            // Asking for the military sheet while it is unavailable silently falls back to Normal,
            // so callers never end up on a locked sheet.
            if (value == SheetType.MilitaryBase && !CanMilitaryBaseButtonBeActive())
            {
                value = SheetType.NormalBase;
            }

            var changed = _currentSheet != value;
            _currentSheet = value;

            // Work runs only on a real change. For example, switching from Normal to Military
            // while in Copy mode first returns to Normal mode, which drops the copy source, then
            // rebuilds the sheet and raises CurrentSheetChangedEvent.
            if (changed)
            {
                if (CurrentMode == Mode.Copy)
                {
                    CurrentMode = Mode.Normal;
                }

                SetupSheetsButtonsGenerateChangedEvent();
            }
        }
    }

    public Mode CurrentMode
    {
        get
        {
            return _currentMode;
        }
        set
        {
            _currentMode = value;
            // Both button groups are hidden first, and each mode re-shows only what it needs.
            ActionsButtonsGroup.SetActive(false);
            CancelButtonGroup.SetActive(false);

            switch (_currentMode)
            {
                case Mode.Copy:
                    // The open item becomes the copy source, so Copy mode needs a non-null
                    // OpenedSheetSelectedItem; CopyBaseClickHandler checks this before switching.
                    _copyFromItem = OpenedSheetSelectedItem;
                    _copyFromItem.CopyFromItem = true;
                    UIManageBaseItem.CurrentMode = UIManageBaseItem.Mode.Copy;
                    CancelButtonGroup.SetActive(true);
                    UnderItemsLabel.gameObject.SetActive(true);
                    break;
                case Mode.Normal:
                case Mode.None:
                default:
                    UIManageBaseItem.CurrentMode = UIManageBaseItem.Mode.Normal;
                    _copyFromItem = null;
                    // Action buttons are visible only in Normal; in None (loading), both groups
                    // stay hidden.
                    ActionsButtonsGroup.SetActive(_currentMode == Mode.Normal);
                    ControlEditMakeActiveButtonsGrayScale();
                    UnderItemsLabel.gameObject.SetActive(false);
                    break;
            }

            ControlNavButtonsSelections();
        }
    }

    private void HideNavButtonsSelections()
    {
        SetAnimatorTrigger(NormalBaseButtonSelectionAnimator, "Unselect");
        SetAnimatorTrigger(MilitaryBaseButtonSelectionAnimator, "Unselect");
    }

    private void SetAnimatorTrigger(Animator animator, string trigger)
    {
        // Animators that are null, inactive or disabled are skipped, so triggers are not sent to
        // hidden sheet buttons.
        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.SetTrigger(trigger);
        }
    }

    private void ControlNavButtonsSelections()
    {
        // Outside Copy mode, both sheet selection highlights get the "Unselect" trigger; in Copy
        // mode, nothing is changed here.
        if (CurrentMode != Mode.Copy)
        {
            HideNavButtonsSelections();
            return;
        }
    }

    private void OnSheetChanged()
    {
        InvokeUIAction(CurrentSheetChangedEvent, null, true);
    }

    public void NormalBaseClickHandler()
    {
        // Clicks are ignored while loading. A click on the sheet already shown is also ignored, so
        // no change event fires.
        if (CurrentMode == Mode.None)
        {
            return;
        }

        if (CurrentSheet == SheetType.NormalBase)
        {
            return;
        }

        CurrentSheet = SheetType.NormalBase;
    }

    public void MilitaryBaseClickHandler()
    {
        if (CurrentMode == Mode.None)
        {
            return;
        }

        if (CurrentSheet == SheetType.MilitaryBase)
        {
            return;
        }

        // A grayed military button raises its "Unactive" event instead of switching sheets.
        if (!ButtonIsActive(MilitaryBaseButton))
        {
            InvokeUIAction(MilitaryBaseUnactiveButtonClickEvent);
            return;
        }

        CurrentSheet = SheetType.MilitaryBase;
    }

    public void EditBaseClickHandler()
    {
        // Nothing happens without a selected slot. A disabled button raises the "Unactive" event
        // with the selected item attached, so handlers know which slot was pressed.
        if (OpenedSheetSelectedItem == null)
        {

            return;
        }

        if (!ButtonIsActive(EditBaseButton))
        {
            InvokeUIAction(EditBaseUnactiveButtonClickEvent, new UIEventArgsWithObj(this, OpenedSheetSelectedItem));
            return;
        }

        InvokeUIAction(EditBaseClickEvent);
    }

    public void CopyBaseClickHandler()
    {
        // Copy can start only when items are in Normal mode, so pressing Copy again during a copy
        // does nothing.
        if (UIManageBaseItem.CurrentMode != UIManageBaseItem.Mode.Normal || OpenedSheetSelectedItem == null)
        {
            return;
        }

        if (!ButtonIsActive(CopyBaseButton))
        {
            InvokeUIAction(CopyLayoutToUnactiveButtonClickEvent, new UIEventArgsWithObj(this, OpenedSheetSelectedItem));
            return;
        }

        CurrentMode = Mode.Copy;
    }

    public void MakeBaseActiveClickHandler()
    {
        if (OpenedSheetSelectedItem == null)
        {
            return;
        }

        if (!ButtonIsActive(MakeBaseActiveButton))
        {
            InvokeUIAction(MakeBaseActiveUnactiveButtonClickEvent, new UIEventArgsWithObj(this, OpenedSheetSelectedItem));
            return;
        }

        InvokeUIAction(MakeBaseActiveClickEvent);
    }

    /// <summary>
    /// Reads back the string written by the Control*Activity methods and
    /// ControlMilitaryBaseButtonActivity. An empty or unparsable ContentString counts as inactive.
    /// Boolean.TryParse ignores case, so "True" from bool.ToString() parses as true.
    /// </summary>
    private bool ButtonIsActive(FX_Btn btn)
    {
        if (string.IsNullOrEmpty(btn.ContentString))
        {
            return false;
        }

        bool isActive;
        if (!Boolean.TryParse(btn.ContentString, out isActive))
        {
            return false;
        }

        return isActive;
    }

    public void CancelClickHandler()
    {
        // Mode returns to Normal before the event is raised, so handlers already see Normal mode
        // and a cleared copy source.
        SetModeToNormal();
        InvokeUIAction(CancelClickEvent);
    }

    public void CloseClickHandler()
    {
        InvokeUIAction(CloseClickEvent);
    }

    private void ManageBaseItemClicked(object sender)
    {
        // The sender is a UI component inside an item; the search walks up to the owning
        // UIManageBaseItem, and clicks outside an item are ignored.
        var item = FormUtility.FindParentObject<UIManageBaseItem>(sender as UnityEngine.EventSystems.UIBehaviour);
        if (item == null)
        {
            return;
        }

        // The copy check runs first. ControlSelection ignores clicks outside Normal mode, so in
        // Copy mode a click only requests a copy and does not move the selection.
        ControlLayoutsCopy(item);
        ControlSelection(item);
    }
    #endregion

    #region UI reference Setters
    public UIManageBaseItem OpenedSheetSelectedItem
    {
        set
        {
            // Every assignment, including null, recomputes the Edit, Make Active and Copy button
            // states.
            _openedSheetItem = value;
            ControlEditMakeActiveButtonsGrayScale();
        }
        get { return _openedSheetItem; }
    }

    private void ControlEditMakeActiveButtonsGrayScale()
    {
        // With no opened item, all three action buttons are disabled; otherwise each button
        // applies its own further checks.
        var selectedLayoutItem = _openedSheetItem == null;
        SetButtonsActive(!selectedLayoutItem);
    }

    private void SetButtonsActive(bool active)
    {
        ControlEditBaseButtonActivity(active);
        ControlAciveButtonActivity(active);
        ControlCopyButtonActivity(active);
    }

    private void ControlEditBaseButtonActivity(bool active)
    {
        if (active)
        {
            // Edit is disabled only for a military slot that is Active while our squad war member
            // data exists and the war state is active. Any other slot, or the same slot outside an
            // active war, stays editable.
            var isInAWarBattle = ClassSingleton<LibModel>.get.GetOurSquadWarMemberData() != null && LibModel.GetWarState() == SyncData.SquadWarState.active;
            active = OpenedSheetSelectedItem != null && (!OpenedSheetSelectedItem.MilitaryLayoutItem || OpenedSheetSelectedItem.ItemLayoutState != LayoutState.Active || !isInAWarBattle);
        }

        EditBaseButton.ContentString = active.ToString();
        EditBaseButton.SetGrayScale(!active);
    }

    private void ControlCopyButtonActivity(bool active)
    {
        if (active)
        {
            // Empty slots cannot be used as a copy source.
            active = OpenedSheetSelectedItem != null && OpenedSheetSelectedItem.ItemLayoutState != LayoutState.Empty;
        }

        CopyBaseButton.ContentString = active.ToString();
        CopyBaseButton.SetGrayScale(!active);
    }

    private void ControlAciveButtonActivity(bool active)
    {
        if (active)
        {
            // Non-military slots skip this extra check. A military slot also needs that we are not
            // in a squad, or that CanNotEditWarBaseAllChecks returns false.
            var activeLayoutIsNotMilitaryNotActiveButItUsedInWarBase = true;
            if (OpenedSheetSelectedItem != null && OpenedSheetSelectedItem.MilitaryLayoutItem)
            {
                activeLayoutIsNotMilitaryNotActiveButItUsedInWarBase = !ClassSingleton<LibModel>.get.IsInSquad || !LibModel.CanNotEditWarBaseAllChecks();
            }

            // Only a slot in the ValidNotActive state can be made active, so Active, Empty and
            // other states leave the button gray.
            active = activeLayoutIsNotMilitaryNotActiveButItUsedInWarBase && OpenedSheetSelectedItem != null && OpenedSheetSelectedItem.ItemLayoutState == LayoutState.ValidNotActive;
        }

        MakeBaseActiveButton.ContentString = active.ToString();
        MakeBaseActiveButton.SetGrayScale(!active);
    }

    private void ControlMilitaryBaseButtonActivity()
    {
        var active = CanMilitaryBaseButtonBeActive();

        MilitaryBaseButton.ContentString = active.ToString();
        MilitaryBaseButton.SetGrayScale(!active);

        // If the military sheet becomes unavailable while it is shown, the form switches back to
        // the normal sheet.
        if (!active && CurrentSheet == SheetType.MilitaryBase)
        {
            CurrentSheet = SheetType.NormalBase;
        }
    }

    public bool CanMilitaryBaseButtonBeActive()
    {

        // The same test guards the CurrentSheet setter, so the button state and the sheet fallback
        // always agree.
        return ClassSingleton<LibModel>.get.IsInSquad && !LibModel.CanNotEditWarBaseAllChecks();
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        NormalBaseButton.FxTextProp.text = GlobalConstants.FormManageBaseConstants.NormalBaseButtonText;
        MilitaryBaseButton.FxTextProp.text = GlobalConstants.FormManageBaseConstants.MilitaryBaseButtonText;
        CopyBaseButton.FxTextProp.text = GlobalConstants.FormManageBaseConstants.CopyBaseButtonText;
        EditBaseButton.FxTextProp.text = GlobalConstants.FormManageBaseConstants.EditBaseButtonText;
        MakeBaseActiveButton.FxTextProp.text = GlobalConstants.FormManageBaseConstants.MakeActiveButtonText;
        CancelButton.FxTextProp.text = GlobalConstants.DialogStrings.Cancel;
        UnderItemsLabel.text = GlobalConstants.FormManageBaseConstants.SelectToCopyLabel;
        LoadingText.text = GlobalConstants.DialogStrings.Loading;
    }

    private void ControlSelectionForActiveLayout(List<UIManageBaseItem> items)
    {
        // Find returns null when no item is selected, and the Unity object conversion to bool
        // turns that into true here. An existing selection is therefore kept and only an
        // unselected sheet gets a default.
        var selectedLayoutItem = !items.Find(el => el.Selected);
        if (!selectedLayoutItem)
        {
            return;
        }

        var activeLayoutItem = items.Find(el => el.ItemLayoutState == LayoutState.Active);
        if (activeLayoutItem != null)
        {
            // The sheet's Active layout is marked selected. It becomes the opened item only if it
            // is active and enabled; otherwise, SetupSheetsButtons looks up the selected item when
            // that sheet is shown.
            activeLayoutItem.SetSelectedProperty(true);
            if (activeLayoutItem.isActiveAndEnabled)
            {
                OpenedSheetSelectedItem = activeLayoutItem;
            }
        }
    }

    private void SetupSheetsButtonsGenerateChangedEvent()
    {
        // The idle animation time is remembered before the rebuild. The change event is raised
        // last, so handlers see the new sheet and opened item.
        UIManageBaseItem.RememberIddleStateAnimationTime();
        SetupSheetsButtons();
        OnSheetChanged();
    }

    private void ControlSelection(UIManageBaseItem item)
    {
        // Selection changes only in Normal mode; clicking the already selected item does nothing.
        if (UIManageBaseItem.CurrentMode != UIManageBaseItem.Mode.Normal)
        {
            return;
        }

        if (!item.Selected)
        {
            item.Selected = true;
            OpenedSheetSelectedItem = item;
        }
    }

    public void ControlLayoutsCopy(UIManageBaseItem item)
    {
        if (UIManageBaseItem.CurrentMode != UIManageBaseItem.Mode.Copy)
        {
            return;
        }

        // Clicking the source item itself, or having no source, does nothing. Otherwise the event
        // carries the source first and the target second, and the form stays in Copy mode until a
        // caller returns it to Normal.
        if (item.CopyFromItem || _copyFromItem == null)
        {
            return;
        }

        InvokeUIAction(CopyLayoutToEvent, new UIEventArgsWithObjects(this, _copyFromItem, item));
    }

    public void SetModeToNormalAndSelectImemCopiedLayoutIn(UIManageBaseItem item)
    {
        // Called after a copy finishes. If the form is inactive, selecting the target is deferred
        // to OnEnable through _itemToSelectOnEnable.
        CurrentMode = Mode.Normal;

        if (this.isActiveAndEnabled)
        {
            SetSelected(item);
        }
        else
        {
            _itemToSelectOnEnable = item;
        }
    }

    private void SetSelected(UIManageBaseItem item)
    {
        // Same as ControlSelection without the mode check, so it also works right after leaving
        // Copy mode.
        if (!item.Selected)
        {
            item.Selected = true;
            OpenedSheetSelectedItem = item;
        }
    }

    private void ControlItemToSelectOnEnable()
    {
        if (_itemToSelectOnEnable != null)
        {
            SetSelected(_itemToSelectOnEnable);
            _itemToSelectOnEnable = null;
        }
    }

    public void SetModeToNormal()
    {
        CurrentMode = Mode.Normal;
    }

    #endregion

    #region UI reference Methods

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();

        // The event is raised and the flag set before the mode check. While still loading (None),
        // screenshots are skipped, and the later Refresh loads them.
        InvokeUIAction(FormOpenedEvent);

        _formOpened = true;
        
        if (CurrentMode == Mode.None)
        {
            return;
        }

        LoadBaseLayoutScreenshots();
    }

    internal void Refresh(Dictionary<BuilderLayoutKey, SaveData> builderLayoutStates, Dictionary<SquadWarLayoutKey, SaveData> squadWarLayoutStates)
    {
        // Order matters. Content is shown first, which moves the mode from None to Normal, so
        // RefreshLayoutItems computes reload flags outside Copy mode. Default selections come
        // next, and the screenshot load runs last on the fresh flags.
        NormalBaseButton.SetGrayScale(false);
        ControlMilitaryBaseButtonActivity();

        ShowContentHideLoadinMessage();
        _builderLayoutStates = builderLayoutStates;
        _squadWarLayoutStates = squadWarLayoutStates;

        RefreshLayoutItems(_builderLayoutStates, NormalBaseLayoutItems);
        RefreshLayoutItems(_squadWarLayoutStates, MilitaryBaseLayoutItems);

        ControlSelectionForActiveLayout(NormalBaseLayoutItems);
        ControlSelectionForActiveLayout(MilitaryBaseLayoutItems);

        LoadBaseLayoutScreenshots();
    }

    private void ShowContentHideLoadinMessage()
    {
        // Runs only on the first Refresh after a loading state. Setting the backing field directly
        // skips the CurrentMode setter's other side effects; only the action buttons are shown again.
        if (_currentMode == Mode.None)
        {
            EnableLogicalGroup(ContentGroupId);
            LoadingText.gameObject.SetActive(false);
            // Runs only on the first Refresh after a loading state. Setting the backing field
            // directly skips the CurrentMode setter's other side effects; only the action buttons
            // are shown again.
            _currentMode = Mode.Normal;
            ActionsButtonsGroup.SetActive(true);
        }
    }

    private void RefreshLayoutItems<T>(Dictionary<T, SaveData> layoutStates, List<UIManageBaseItem> layoutItems)
    {
        UIManageBaseItem layoutItem;
        var i = 0;

        // Dictionary entries are paired with items in enumeration order. Entries beyond the item
        // count are dropped, and items beyond the entry count keep their old values.
        foreach (var layoutState in layoutStates)
        {
            if (i >= layoutItems.Count)
            {
                break;
            }

            layoutItem = layoutItems[i];
            layoutItem.ItemLayoutState = layoutState.Value.State;
            layoutItem.LayoutIndex = i;
            // -1 marks a missing screenshot, and NoImage follows from it.
            var screenshotHash = !string.IsNullOrEmpty(layoutState.Value.Screenshot) ? layoutState.Value.Screenshot.GetHashCode() : -1;
            layoutItem.NoImage = screenshotHash == -1;
            // A non-empty slot reloads when its screenshot hash differs from the one stored on the
            // item. For example, stored 5 and new 5 means no reload, while stored 5 and new 7
            // reloads. Copy mode never reloads.
            layoutItem.ReloadScreenshot = CurrentMode != Mode.Copy && layoutState.Value.State != LayoutState.Empty && (layoutStates == null || !layoutStates.ContainsKey(layoutState.Key) || layoutItem.ScreenshotHash != screenshotHash);
            if (CurrentMode != Mode.Copy)
            {
                // In Copy mode the stored hash is not updated, so the next refresh outside Copy
                // mode still sees the difference and reloads.
                layoutItem.ScreenshotHash = screenshotHash;
            }
            layoutItem.RefreshCenterLabel(layoutItem.ReloadScreenshot);
            i++;
        }
    }

    private void RemoveStates()
    {
        // Resets the saved editor state for each of the three builder keys and the three squad war
        // keys by their enum names.
        BaseEditorHelper.ResetSavedState(BuilderLayoutKey.Builder1.ToString());
        BaseEditorHelper.ResetSavedState(BuilderLayoutKey.Builder2.ToString());
        BaseEditorHelper.ResetSavedState(BuilderLayoutKey.Builder3.ToString());
        BaseEditorHelper.ResetSavedState(SquadWarLayoutKey.SquadWar1.ToString());
        BaseEditorHelper.ResetSavedState(SquadWarLayoutKey.SquadWar2.ToString());
        BaseEditorHelper.ResetSavedState(SquadWarLayoutKey.SquadWar3.ToString());
    }

    public void LoadBaseLayoutScreenshots()
    {
        // The previous job is always released first, so even an early return below stops any load
        // already running.
        ReleaseLoadLayoutScreenshotsJob();

        if (!_formOpened)
        {
            return;
        }

        if (CurrentMode == Mode.Copy)
        {
            return;
        }

        // The job wraps the coroutine, and its completion handler releases the job reference when
        // loading ends.
        _loadLayoutScreenshotsJob = new Job(LoadLayoutScreenshots());
        _loadLayoutScreenshotsJob.jobComplete += LoadBaseLayoutJobCompleted;
    }

    private void ReleaseLoadLayoutScreenshotsJob()
    {
        if (_loadLayoutScreenshotsJob != null)
        {
            // The handler is detached before the kill, so a discarded job cannot call back into
            // this form.
            _loadLayoutScreenshotsJob.jobComplete -= LoadBaseLayoutJobCompleted;
        }

        JobHelper.kill_job(_loadLayoutScreenshotsJob);
        _loadLayoutScreenshotsJob = null;
    }

    /// <summary>
    /// Load all images.
    /// </summary>
    private IEnumerator LoadLayoutScreenshots()
    {
        // The first yield delays all work by one step, so the UI set up by Refresh is in place
        // before decoding starts.
        yield return null;

        UIManageBaseItem item;

        if (_builderLayoutStates != null)
        {
            for (var i = 0; i < NormalBaseLayoutItems.Count; i++)
            {
                item = NormalBaseLayoutItems[i];

                // Items not flagged for reload only refresh their label and cost no frame.
                if (item == null || !item.ReloadScreenshot)
                {
                    if (item != null)
                    {
                        item.RefreshCenterLabel();
                    }
                    continue;
                }
                
                // The flag is cleared before loading, so a restarted job does not reload the same
                // slot again.
                item.ReloadScreenshot = false;
                // The slot index is cast to the key enum, so item i reads the state stored under
                // the key with numeric value i.
                var state = _builderLayoutStates.GetValueOrDefault((BuilderLayoutKey)i);
                if (state == null || state.State == LayoutState.Empty || string.IsNullOrEmpty(state.Screenshot))
                {
                    item.RefreshCenterLabel();
                    continue;
                }

                // The screenshot string is JSON-decoded into bytes for the texture. The yield
                // after each load spreads the work out, so three flagged slots take three steps.
                item.LoadTexture(JsonReader.Deserialize<byte[]>(state.Screenshot));
                item.RefreshCenterLabel();
                yield return null;
            }
        }

        if (_squadWarLayoutStates != null)
        {
            for (var i = 0; i < MilitaryBaseLayoutItems.Count; i++)
            {
                item = MilitaryBaseLayoutItems[i];

                if (item == null || !item.ReloadScreenshot)
                {
                    if (item != null)
                    {
                        item.RefreshCenterLabel();
                    }
                    continue;
                }

                item.ReloadScreenshot = false;
                // Same lookup as the normal sheet, using the squad war key with numeric value i.
                var state = _squadWarLayoutStates.GetValueOrDefault((SquadWarLayoutKey)i);
                if (state == null || state.State == LayoutState.Empty || string.IsNullOrEmpty(state.Screenshot))
                {
                    item.RefreshCenterLabel();
                    continue;
                }

                item.LoadTexture(JsonReader.Deserialize<byte[]>(state.Screenshot));
                item.RefreshCenterLabel();
                yield return null;
            }
        }
    }

    private void LoadBaseLayoutJobCompleted(bool obj)
    {
        // Clears the finished job and its handler so the next load starts from a null reference.
        ReleaseLoadLayoutScreenshotsJob();
    }

    private void SetupSheetsButtons()
    {
        // Both sheets are first reset to their rest state: buttons at the stored Y, interactable,
        // and groups hidden. Only the chosen sheet is then lifted by SheetsActiveButtonsYOffset,
        // made non-interactable and shown.
        RememberSheetsButtonsInitialY();
        ResetContentToInitial();

        switch (CurrentSheet)
        {
            case SheetType.NormalBase:
                var normalBasePosition = NormalBaseButton.rectTransform.anchoredPosition;
                SetButtonY(NormalBaseButton, normalBasePosition.y + SheetsActiveButtonsYOffset);
                NormalBaseButton.interactable = false;
                EnableLogicalGroup(NormalBaseSheetId);
                // The opened item becomes the sheet's selected item. This is null when none is
                // selected, which grays the action buttons.
                OpenedSheetSelectedItem = NormalBaseLayoutItems.Find(el => el.Selected);
                break;
            case SheetType.MilitaryBase:
                var militaryBasePosition = MilitaryBaseButton.rectTransform.anchoredPosition;
                SetButtonY(MilitaryBaseButton, militaryBasePosition.y + SheetsActiveButtonsYOffset);
                MilitaryBaseButton.interactable = false;
                EnableLogicalGroup(MilitaryBaseSheetId);
                OpenedSheetSelectedItem = MilitaryBaseLayoutItems.Find(el => el.Selected);
                break;
        }

        ControlNavButtonsSelections();
    }

    private void RememberSheetsButtonsInitialY()
    {
        // Captured once on the first sheet setup, before any offset is applied; the military
        // button is reset to this same Y.
        if (_sheetsButtonsInitialY == int.MinValue)
        {
            _sheetsButtonsInitialY = NormalBaseButton.rectTransform.anchoredPosition.y;
        }
    }

    private void ResetSheetButtonsOffset()
    {
        SetButtonY(NormalBaseButton, _sheetsButtonsInitialY);
        SetButtonY(MilitaryBaseButton, _sheetsButtonsInitialY);
    }

    private void ResetContentToInitial()
    {
        NormalBaseButton.interactable = true;
        MilitaryBaseButton.interactable = true;
        DisableLogicalGroup(NormalBaseSheetId);
        DisableLogicalGroup(MilitaryBaseSheetId);
        ResetSheetButtonsOffset();
    }

    private void SetButtonY(FX_Btn target, float y)
    {
        target.rectTransform.anchoredPosition = new Vector2(target.rectTransform.anchoredPosition.x, y);
    }

    public void SetFormToLoadingState()
    {
        // Hides every group and shows the loading text. Setting the mode to None hides both button
        // groups and clears the copy source; the next Refresh undoes this through
        // ShowContentHideLoadinMessage.
        DisableAllLogicalGroups();
        LoadingText.gameObject.SetActive(true);
        CurrentMode = Mode.None;
    }
    #endregion
}
