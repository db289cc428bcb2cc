/*
 * Shows a modal info form for one squad and turns its buttons (join, save settings, favourite,
 * visit, back, close) into server actions. AddForm opens the form. SetupFormSquadInfo wires the
 * handlers, shows a loading state and calls SquadInfo. SquadInfo renders the squad data passed in,
 * or sends SquadsGetInfoAction and starts a Job that polls LibModel.Squads until the reply lands.
 * Join and save first open a yes/no box, and the box's string parameter is dispatched in
 * MessageBoxYesNoHandlerYes. KillAllJobs stops both polling jobs before a new one starts and on
 * Destroy, and a SyncQueue error callback stops them and shows an error text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class SquadInfoTool : ToolBase
{
    /// <summary>
    /// Squad to show; -1 means none, and SquadInfo then destroys the tool at once.
    /// </summary>
    private int _squadId = -1;
    /// <summary>
    /// Null until the data is passed in or loaded; the favourite handlers do nothing and the form
    /// title is cleared while it stays null.
    /// </summary>
    private SyncData.SquadInfo _squadInfo;
    private UIFormSquadInfo.Mode _mode;
    private UIFormSquadInfo.ContentType _contentType;
    /// <summary>
    /// Coroutine that polls LibModel.Squads after the info request; stopped through KillAllJobs.
    /// </summary>
    private Job _waitingForSquadInfoJob;
    private bool _joined = true;
    /// <summary>
    /// Coroutine that polls LibModel.OurSquadInfo after a join or a settings save.
    /// </summary>
    private Job _ourSquadInfoLoadingJob;

    /// <summary>
    /// squadInfo may be null, in which case SquadInfo fetches it by squadId.
    /// </summary>
    public SquadInfoTool(MapView view, SyncData.SquadInfo squadInfo, int squadId, UIFormSquadInfo.Mode mode = UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType contentType = UIFormSquadInfo.ContentType.Members)
        : base(view)
    {
        _squadInfo = squadInfo;
        _mode = mode;
        _contentType = contentType;
        _squadId = squadId;
    }

    public override void AddForm(string type)
    {
        // Only the squad info form type is handled; other type names are ignored.
        if (type == typeof(UIFormSquadInfo).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadInfo));
            AddFormProxy(proxy);
            SetupUIFormAndSetModal<UIFormSquadInfo>(SetupFormSquadInfo);
            proxy.ShowOrHide();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSquadInfo).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormSquadInfo)));
    }

    private void SetupFormSquadInfo(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormSquadInfo form = proxy.GetFormInstance<UIFormSquadInfo>();
        if (form == null)
        {
            return;
        }
        // Handlers are attached before the loading call below, so replies that land early still
        // find the form wired.
        Subscribe(form.OnCloseCallback, CloseSquadHandler);
        Subscribe(form.OnBackCallback, SquadInfoBackHandler);
        Subscribe(form.OnJoinSquadCallback, JoinSquadHandler);
        Subscribe(form.OnVisitCallback, VisitHandler);
        Subscribe(form.OnSaveSquadEditChangesCallback, SaveSquadSettingsHandler);
        Subscribe(form.OnAddSquadToFavouriteCallback, AddSquadToFavouriteHandler);
        Subscribe(form.OnRemoveSquadFromFavouriteCallback, RemoveSquadFromFavourite);
        // Content groups are hidden and the loading message shown until UpdateSquadInfo has data
        // to render.
        form.HideAllContentTypeGroups();
        form.ShowLoadingMessage();
        SquadInfo();
    }

    private void VisitHandler(UIEventArgs args)
    {
        string uid;
        if (!UIEventArgsWithObj.GetParamString(args, out uid))
        {
            return;
        }
        Visit(uid);
    }

    private void SquadInfoBackHandler(UIEventArgs args)
    {
        Destroy();
    }

    private void AddSquadToFavouriteHandler(UIEventArgs args)
    {
        if (_squadInfo == null)
        {
            return;
        }
        // Sends the action and also adds the squad to the local FavouriteSquads list, which the
        // form's favourite buttons are then rebuilt from.
        var action = new AddFavouriteSquadAction(_squadInfo.id);
        action.Execute(false, true);
        ClassSingleton<FavouriteSquads>.get.Add(_squadInfo);
        SetupUIForm<UIFormSquadInfo>((p, a) =>
        {
            UIFormSquadInfo form = p.GetFormInstance<UIFormSquadInfo>();
            if (form == null)
            {
                return;
            }
            form.SetupFavoriteButtons(_squadInfo);
            ShowMessage(GlobalConstants.FormFriendsStrings.AddFavoriteSquadTabText, MessageDetailsType.Normal);
        });
    }

    private void RemoveSquadFromFavourite(UIEventArgs args)
    {
        if (_squadInfo == null)
        {
            return;
        }
        // Mirror of the add handler: removes the squad on the server and from the local list, then
        // rebuilds the buttons.
        var action = new RemoveFavouriteSquadAction(_squadInfo.id);
        action.Execute(false, true);
        ClassSingleton<FavouriteSquads>.get.Remove(_squadInfo);
        SetupUIForm<UIFormSquadInfo>((p, a) =>
        {
            UIFormSquadInfo form = p.GetFormInstance<UIFormSquadInfo>();
            if (form == null)
            {
                return;
            }
            form.SetupFavoriteButtons(_squadInfo);
            ShowMessage(GlobalConstants.FormFriendsStrings.RemoveFavoriteSquadTabText, MessageDetailsType.Normal);
        });
    }

    /// <summary>
    /// Renders _squadInfo into the form; it runs once before loading (with null, which blanks the
    /// title) and again when the data arrives.
    /// </summary>
    private void UpdateSquadInfo()
    {
        SetupUIForm<UIFormSquadInfo>((p, a) =>
        {
            UIFormSquadInfo form = p.GetFormInstance<UIFormSquadInfo>();
            if (form == null)
            {
                return;
            }
            form.DisableScroll();
            if (_squadInfo != null)
            {
                // Members are sorted in place on the shared SquadInfo before display.
                SquadTool.SortSquadMembers(_squadInfo.members);
                form.CurrentMode = _mode;
                form.CurrentContentType = _contentType;
                form.JoinButton.FxTextProp.text = _squadInfo.type == (int)SyncDefs.SquadType.Request ? GlobalConstants.FormSquadControlConstants.SquadJoinRequestButton : GlobalConstants.FormSquadControlConstants.SquadInfoJoinButton;
                // Join is enabled only when the squad is not Closed, the player has no squad
                // (squadId 0) and there is a free slot; e.g. with a limit of 50, a squad with 50
                // members disables it.
                form.SetJoinButtonEnabled(_squadInfo.type != (int)SyncDefs.SquadType.Closed &&
                    ClassSingleton<LibModel>.get.squadId == 0 &&
                    _squadInfo.members_count < ConfigConstants.squad_max_members);
            }
            else
            {
                form.FormTitleSprite.text = string.Empty;
            }
            form.UpdateSquadInfoData(_squadInfo);
        });
    }

    private void KillWaitingForSquadInfoJob()
    {
        if (_waitingForSquadInfoJob != null)
        {
            _waitingForSquadInfoJob.kill();
        }
    }

    private void SquadInfo()
    {
        // Without a squad id or a command center object there is nothing to request, so the tool
        // closes.
        if (_squadId == -1)
        {
            Destroy();
            return;
        }

        if (View.CommandCenter == null)
        {
            Destroy();
            return;
        }
        UpdateSquadInfo();
        if (_squadInfo == null)
        {
            var action = new SquadsGetInfoAction(40101, -1,
                             View.CommandCenter.ObjectId, _squadId);
            if (ExecuteAction(action))
            {
                // Clearing the cached squads makes the waiting routine, which waits for Squads to
                // become non-null, pick up this reply and not an earlier one.
                ClassSingleton<LibModel>.get.ResetSquadsInfo();
                KillAllJobs();
                _waitingForSquadInfoJob = new Job(SquadInfoWaitingRoutine());
            }
            else
            {
                Destroy();
                return;
            }
        }
    }

    /// <summary>
    /// Polls once per frame; the reply is keyed by the squad id as a string, and a reply without
    /// that key closes the tool.
    /// </summary>
    private IEnumerator SquadInfoWaitingRoutine()
    {
        while (ClassSingleton<LibModel>.get.Squads == null)
        {
            yield return null;
        }
        if (!ClassSingleton<LibModel>.get.Squads.ContainsKey(_squadId.ToString()))
        {
            Destroy();
        }
        else
        {
            _squadInfo = ClassSingleton<LibModel>.get.Squads[_squadId.ToString()];
            UpdateSquadInfo();
        }
    }

    protected override void Initialize()
    {
        // Subscribed here and removed in UnsubscribeToEvents; the removal is skipped when the
        // SyncQueue singleton is not instantiated.
        MonoSingleton<SyncQueue>.get.NotifyOnlyErrorsCallback += NotifyOnlyErrorsHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        if (MonoSingleton<SyncQueue>.isInstantinated)
        {
            MonoSingleton<SyncQueue>.get.NotifyOnlyErrorsCallback -= NotifyOnlyErrorsHandler;
        }
    }

    /// <summary>
    /// On a sync error both waits are stopped; the error text replaces the loading text only if no
    /// squad data arrived, and any child tool such as a message box is removed.
    /// </summary>
    private void NotifyOnlyErrorsHandler()
    {
        ClearAllMessages();
        KillAllJobs();
        if (_squadInfo == null)
        {
            SetupUIForm<UIFormSquadInfo>((p, a) =>
            {
                UIFormSquadInfo form = p.GetFormInstance<UIFormSquadInfo>();
                if (form == null)
                {
                    return;
                }
                form.LoadingSprite.text = GlobalConstants.DialogStrings.Error;
                form.LoadingSprite.gameObject.SetActive(true);
            });
        }
        RemoveChildTool();
    }

    private void SquadInfoToolSetupMessageBox(string title, string message, string button)
    {
        // The three strings are packed in this order, and SetupSquadInfoMsgBox unpacks them in the
        // same order.
        AddMessageBoxTool(true, SetupSquadInfoMsgBox, new UIEventArgsWithObjects(null, new object[]{title, message, button}));
    }

    private void SetupSquadInfoMsgBox(UIFormProxy proxy, UIEventArgs args)
    {
        string title, msg, button;
        if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out msg, out button))
        {
            return;
        }
        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose, title, msg, null, null,
                UIFormMessageBox.WindowMode.Normal,
                ResourceType.none, null, false);
            form.SetupButtonsTexts(button, string.Empty);
        }
    }

    /// <summary>
    /// Asks for confirmation; the yes parameter Join is routed to ProcessJoinSquad through
    /// MessageBoxYesNoHandlerYes.
    /// </summary>
    private void JoinSquadHandler(UIEventArgs args)
    {
        SyncData.SquadInfo squadInfo;
        if (!UIEventArgsWithObj.GetParamT(args, out squadInfo))
        {
            return;
        }
        ShowFormMessageBox(GlobalConstants.DialogStrings.AreYouSure,
            string.Format(GlobalConstants.DialogStrings.JoinSquadQuestionFormat, _squadInfo.name),
            GlobalConstants.DialogStrings.Yes, false, GlobalConstants.SquadUserActions.Join);
    }

    /// <summary>
    /// Joining needs the squad building on the map and at least level one built; after that, the
    /// squad type picks the path: Closed shows a notice, Request sends a request and disables the
    /// button, and other types join directly.
    /// </summary>
    private void ProcessJoinSquad()
    {
        var squad = View.FindSquad();

        if (squad == null)
        {
            ShowBuildSquad();
            return;
        }
        if (!SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            ShowBuildSquadWithOk();
            return;
        }

        if (_squadInfo.type == (int)SyncDefs.SquadType.Closed)
        {
            SquadInfoToolSetupMessageBox(GlobalConstants.DialogStrings.JoiningSquad,
                GlobalConstants.DialogStrings.SquadIsClosedForJoining,
                GlobalConstants.DialogStrings.Ok);
        }
        else if (_squadInfo.type == (int)SyncDefs.SquadType.Request)
        {
            var action = new SquadsSendRequestAction(squad.Code, squad.State, squad.ObjectId, _squadInfo.id);
            ExecuteAction(action);
            SetRequestSent();
        }
        else
        {
            var action = new SquadsJoinOpenAction(squad.Code, squad.State, squad.ObjectId, _squadInfo.id);
            SetupMessageBoxNoButtons(GlobalConstants.DialogStrings.Connecting, GlobalConstants.DialogStrings.JoiningSquad, GlobalConstants.DialogStrings.Ok);
            // The join action runs through the child tool when one exists, else through this tool;
            // either way AfterJoinedCallback follows.
            if (ChildTool != null)
            {
                ChildTool.ExecuteActionWithChecksAndPrompts(action, AfterJoinedCallback);
            }
            else
            {
                ExecuteActionWithChecksAndPrompts(action, AfterJoinedCallback);
            }
        }
    }

    private void ShowBuildSquadWithOk()
    {
        AddMessageBoxTool(true, SetupBuildSquadMsgBox);
    }

    private void SetupBuildSquadMsgBox(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form == null)
        {
            return;
        }
        form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose,
            GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation,
            GlobalConstants.FormSquadControlConstants.NoSquad,
            null,
            null,
            UIFormMessageBox.WindowMode.Normal,
            ResourceType.none,
            null,
            false);
        form.SetupButtonsTexts(GlobalConstants.DialogStrings.Ok, string.Empty);
    }

    /// <summary>
    /// After joining, waits for our own squad info before closing or refreshing.
    /// </summary>
    private void AfterJoinedCallback(object obj)
    {
        KillAllJobs();
        _ourSquadInfoLoadingJob = new Job(WaitingForOurSquadInfo());
    }

    private void SetRequestSent()
    {
        var form = GetForm<UIFormSquadInfo>();
        if (form != null)
        {
            form.SetJoinButtonEnabled(false);
            ShowMessage(GlobalConstants.FormSearchJoinCreateSquadConstants.RequestSent, MessageDetailsType.Normal);
        }
    }

    /// <summary>
    /// Polls each frame until our squad info exists; under a SquadTool parent the tool closes and
    /// the parent refreshes, otherwise the active tool's child is removed.
    /// </summary>
    private IEnumerator WaitingForOurSquadInfo()
    {
        while (ClassSingleton<LibModel>.get.OurSquadInfo == null)
        {
            yield return null;
        }
        if (_joined)
        {
            _joined = false;
        }
        var squadTool = ParentTool as SquadTool;
        if (squadTool != null)
        {
            Destroy();
            squadTool.RefreshSquadData();
        }
        else
        {
            View.ActiveTool.RemoveChildTool();
        }
    }

    private void KillOurSquadInfoLoadingJob()
    {
        if (_ourSquadInfoLoadingJob != null)
        {
            _ourSquadInfoLoadingJob.kill();
        }
    }

    private void KillAllJobs()
    {
        KillWaitingForSquadInfoJob();
        KillOurSquadInfoLoadingJob();
    }

    /// <summary>
    /// Returns an empty string when the name passes, otherwise the error text after showing a box;
    /// the trimmed length must lie within the configured bounds, e.g. with a minimum of 3, "  ab "
    /// trims to "ab" (2) and fails.
    /// </summary>
    private string ValidateSquadParams(string name, string description)
    {
        name = name.Trim();
        if (string.IsNullOrEmpty(name) ||
            name.Length < ConfigConstants.squad_name_min_chars ||
            name.Length > ConfigConstants.squad_name_max_chars)
        {
            SquadInfoToolSetupMessageBox(GlobalConstants.FormSquadControlConstants.SquadSavingError,
                GlobalConstants.FormSquadControlConstants.SquadNameValidationError,
                GlobalConstants.DialogStrings.Ok);
            return GlobalConstants.FormSquadControlConstants.SquadNameValidationError;
        }
        return string.Empty;
    }

    /// <summary>
    /// Runs after the save confirmation: same building checks as joining, then validation, then the
    /// settings action built from the form's current values.
    /// </summary>
    private void ProcessSavingSettings()
    {
        var squad = View.FindSquad();
        if (squad == null)
        {
            ShowBuildSquad();
            return;
        }
        if (!SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            ShowBuildSquadWithOk();
            return;
        }

        var squadForm = GetForm<UIFormSquadInfo>();
        if (squadForm == null)
        {
            return;
        }
        var validationMessage = ValidateSquadParams(squadForm.GetSquadName(), squadForm.GetSquadDescription());
        if (string.IsNullOrEmpty(validationMessage))
        {
            var action = new SquadChangeSettingsAction(squad.Code, squad.State, squad.ObjectId,
                             squadForm.GetSquadDescription(), squadForm.SquadMinFame, squadForm.SquadType,
                             squadForm.BadgeEdit.Badge);

            if (!ExecuteAction(action))
            {
                return;
            }
            SetupMessageBoxNoButtons(GlobalConstants.DialogStrings.Connecting,
                GlobalConstants.FormSquadControlConstants.SquadSaving, GlobalConstants.DialogStrings.Ok);
            // Our detailed squad info is reset before the wait starts, since the saved settings
            // change it.
            ClassSingleton<LibModel>.get.ResetOurSquadDetailedInfo();
            KillAllJobs();
            _ourSquadInfoLoadingJob = new Job(WaitingForOurSquadInfo());
        }
    }

    private void ShowBuildSquad()
    {
        // The build prompt shares the yes handler, so its yes parameter reaches the dispatch
        // below.
        BuildSquadMessage(MessageBoxYesNoHandlerYes);
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // _isDestroying makes repeated calls, for example from several close paths, no-ops.
        if (_isDestroying)
        {
            return;
        }
        var mainBuilderTool = View.ActiveTool as MainBuilderTool;
        var builderMapView = View as BuilderMapView;
        // The builder's squad button is refreshed only while the builder view itself is not being
        // torn down.
        if (mainBuilderTool != null && builderMapView != null && !builderMapView.Destroying)
        {
            mainBuilderTool.UpdateSquadButton();
        }
        KillAllJobs();
        base.Destroy(stopAllJobs);
    }

    private void CloseSquadHandler(UIEventArgs args)
    {
        Destroy();
    }

    private void SaveSquadSettingsHandler(UIEventArgs args)
    {
        SyncData.SquadInfo squadInfo;
        if (!UIEventArgsWithObj.GetParamT(args, out squadInfo))
        {
            return;
        }
        ShowFormMessageBox(GlobalConstants.DialogStrings.AreYouSure,
            GlobalConstants.FormSquadControlConstants.SaveSquadSettings,
            GlobalConstants.FormBaseEditorConstants.SaveButtonTextText,
            false,
            GlobalConstants.SquadUserActions.Save);
    }

    private void ShowFormMessageBox(string title, string message, string yesButtonTex, bool error, object yesCallbackParam)
    {
        // Five values packed in order; the last one becomes the box parameter that
        // MessageBoxYesNoHandlerYes reads back as a string.
        AddMessageBoxTool(true, SetupFormMessageBoxWithParams, new UIEventArgsWithObjects(null, new object[]{title, message, yesButtonTex, error, yesCallbackParam}), MessageBoxYesNoHandlerYes);
    }

    private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
    {
        string title, msg, button;
        bool error;
        string param;
        if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out msg, out button, out error, out param))
        {
            return;
        }

        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, title, msg, param, null,
                error ? UIFormMessageBox.WindowMode.Error : UIFormMessageBox.WindowMode.Normal, ResourceType.none,
                null, false);
            form.SetupYesButtonText(button);
        }
    }

    /// <summary>
    /// Dispatches on the yes parameter: Save saves settings, OpenShopArmy is forwarded to the
    /// active MainBuilderTool or else AsteroidsCampaignTool, Join joins; any other value is
    /// ignored.
    /// </summary>
    private void MessageBoxYesNoHandlerYes(UIEventArgs args)
    {
        string param;
        if (!UIEventArgsWithObj.GetParamString(args, out param))
        {
            return;
        }
        if (param == GlobalConstants.SquadUserActions.Save)
        {
            ProcessSavingSettings();
        }
        else if (param == YesParam.OpenShopArmy.ToString())
        {
            var mbtool = View.ActiveTool as MainBuilderTool;
            if (mbtool != null)
            {
                mbtool.OnOkMessageBoxHandler(args);
            }
            else
            {
                var actool = View.ActiveTool as AsteroidsCampaignTool;
                if (actool != null)
                {
                    actool.OkMessageBoxHandler(args);
                }
            }
        }
        else if (param == GlobalConstants.SquadUserActions.Join)
        {
            ProcessJoinSquad();
        }
    }
}
