/*
 * Provides the shared base for map-view tools: each tool owns form proxies keyed by form type
 * name, tracks its event subscriptions, and can host one child tool, so tools form a chain through
 * ChildTool and ParentTool. SetupTool builds the permitted form set, then runs the subclass
 * Initialize, then registers AllowForms with the processor's filter callback so the form set is
 * rebuilt when that filter changes. Destroy unwinds this: it destroys the child first, drops
 * subscriptions and forms, and detaches from the parent. Around this core sit helpers that run
 * game actions (an Execute call with all four flags set, then Execute(false) only if no error came
 * back), call tutorial handlers by name through reflection, build and sort shop item lists from
 * config, and drive highlight, reinforcement, squad-war and replay flows. Most of these flows
 * either create a child tool or queue a setup callback on a form proxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Subclasses supply Initialize, UnsubscribeToEvents and the three form-management members.
/// Instances are meant to be set up with SetupTool and then attached with AddChildTool, which is
/// the order every helper below uses.
/// </summary>
public abstract class ToolBase
{
    /// <summary>
    /// The name a UI form is added and found under: its type's name.
    /// </summary>
    protected static string GetUIFormName<T>() where T : UIForm
    {
        // Uses the simple type name without namespace, which matches the key that AddFormProxy and
        // GetFormProxy use for FormProxies.
        return typeof(T).Name;
    }

    /// <summary>
    /// Serves two roles below: it is the fallback per-class building limit when a command-center
    /// config lacks the class, and it is the upper user-level bound checked in
    /// SetHighlightForBeginners.
    /// </summary>
    protected const int MAX_ITEMS = 999;
    /// <summary>
    /// PlayerPrefs key holding the last squad-war attacks-and-state key the player has seen;
    /// HasNewSquadwarEvents compares the current key against it.
    /// </summary>
    private const string LAST_SQUADWAR_EVENT_KEY = "last_squadwar_event";

    /// <summary>
    /// Set in the constructor and cleared by ResetView; ShowMessage tolerates null here, while most
    /// other members dereference it directly.
    /// </summary>
    protected MapView View;
    /// <summary>
    /// Head of the child chain; AddChildTool keeps at most one child by destroying the old one
    /// before replacing it.
    /// </summary>
    public ToolBase ChildTool = null;
    /// <summary>
    /// Back-link set by the parent's AddChildTool and used on destroy to clear the parent's
    /// ChildTool and notify it.
    /// </summary>
    protected ToolBase ParentTool = null;

    /// <summary>
    /// Each entry remembers its event and handler so UnsubscribeAllFormsSubscribtions can detach
    /// exactly what was attached.
    /// </summary>
    private List<UIFormSubscription> _subscriptions = new List<UIFormSubscription>();
    /// <summary>
    /// Consulted by AllowForms: when an allowed form name has an entry here, the mapped companion
    /// form is added as well.
    /// </summary>
    private Dictionary<string, string> SameFormsMapping = new Dictionary<string, string>();

    /// <summary>
    /// Added after the server-provided list whenever AllowForms builds forms from allowed_forms, so
    /// these forms exist even when the list omits them.
    /// </summary>
    private List<string> _alwaysAllowedForms = new List<string>() {
        "UIFormBlurScreen",
        "UIFormPreloader",
        "UIFormHouston",
        "UIFormCursorMarker"
    };

    /// <summary>
    /// Replaced by the PreviewObject setup callback and searched by GetSelectedObjectButtonData on
    /// actionName.
    /// </summary>
    protected List<SelectedObjectData> selectedObjectButtonsData = new List<SelectedObjectData>();
    /// <summary>
    /// Filled by InitShopForm, which does nothing while the dictionary is non-empty, so
    /// ClearShopItems must run before a rebuild; each list is kept ordered by SortShopItems.
    /// </summary>
    protected Dictionary<ShopCategory, List<ShopItemDetails>> shopItems = new Dictionary<ShopCategory, List<ShopItemDetails>>();

    /// <summary>
    /// Keyed by the form type's simple name; a lookup for a form that was never added returns null,
    /// and callers check for that.
    /// </summary>
    protected Dictionary<string, UIFormProxy> FormProxies = new Dictionary<string, UIFormProxy>();

    /// <summary>
    /// Read along the whole child chain by CheckIgnoreAndroidBackButton.
    /// </summary>
    public bool IgnoreAndroidBackButton;

    /// <summary>
    /// When the immediate child sets this, CameraCallbacksCheck on the parent returns false.
    /// </summary>
    public bool CameraCallbacksHere;

    /// <summary>
    /// Pending delayed tutorial-unit build; killed before a new one starts and again in Destroy, so
    /// at most one is outstanding.
    /// </summary>
    private Job _buildTutorialUnitsJob;

    /// <summary>
    /// Id of the last tutorial message applied by ShowGUISetup; a repeat of the same id is queued
    /// on the form instead of being applied again.
    /// </summary>
    protected int? _lastShowMessageId = null;

    /// <summary>
    /// Set once in Destroy; after that, Subscribe ignores new handlers, AddChildTool refuses this
    /// tool as a child, and a second Destroy returns at once.
    /// </summary>
    protected bool _isDestroying = false;


    /// <summary>
    /// Exposed read-only through SupportOwnBackHandler; subclasses set it.
    /// </summary>
    protected bool _supportOwnBackHandler = false;
    /// <summary>
    /// Pairs a UI action with one handler. The constructor subscribes immediately, so creating an
    /// instance is what attaches the handler, and RemoveHandler is its only undo.
    /// </summary>
    private class UIFormSubscription
    {
        private UIForm.UIAction _event;
        private Action<UIEventArgs> _handler;

        public UIFormSubscription(UIForm.UIAction e, Action<UIEventArgs> handler)
        {
            e.Subscribe(handler);
            _event = e;
            _handler = handler;
        }

        internal void RemoveHandler()
        {
            _event.Unsubscribe(_handler);
        }

        /// <summary>
        /// Compares only the event, not the handler, so Subscribe's duplicate check treats any
        /// second handler on the same event as already present.
        /// </summary>
        public bool CheckExist(UIForm.UIAction e)
        {
            return _event == e;
        }
    }

    /// <summary>
    /// Sum of buildable counts across the counted categories, computed by
    /// CheckNewShopBuildingsCount and pushed to the shop button form by UpdateShopCounter.
    /// </summary>
    protected int _totalNumberOfAvailableShopBuildings = 0;
    /// <summary>
    /// Per-category share of the total above. Its keys also gate CategoryNewItemsUpdate, which only
    /// uses last-seen limits for categories present here.
    /// </summary>
    protected Dictionary<ShopCategory, int> _numberOfAvailableBuildingsPerCategory = new Dictionary<ShopCategory, int>();
    /// <summary>
    /// Only these four categories contribute to the shop counters; other categories in shopItems
    /// are ignored by CheckNewShopBuildingsCount.
    /// </summary>
    private ShopCategory[] _categoriesWithCounters = new ShopCategory[] {
            ShopCategory.Resources,
            ShopCategory.Army,
            ShopCategory.Defences,
            ShopCategory.Specials
        };

    protected bool _reinforceClickAllowed = true;

    /// <summary>
    /// Only logs and stores the view; forms, subscriptions and the filter callback are set up later
    /// by SetupTool.
    /// </summary>
    public ToolBase(MapView view)
    {
        zalleZo.Debug(this, String.Format("Tool {0} Created", this));
        View = view;
    }

    public MapView GetToolView()
    {
        return View;
    }

    /// <summary>
    /// Walks ChildTool links to the deepest tool, e.g. A with child B with child C returns C; with
    /// no child it returns this tool.
    /// </summary>
    public ToolBase GetLatestChildOrOurself()
    {
        ToolBase latest = ChildTool;

        if (latest == null)
            return this;

        while (latest.ChildTool != null) latest = latest.ChildTool;

        return latest;
    }

    /// <summary>
    /// Searches descendants only, starting at ChildTool, so this tool itself is never returned even
    /// if it is a T; the first match, counting subclasses of T, wins, and the method returns null
    /// when none match.
    /// </summary>
    public T FindToolInHierarchy<T>() where T: ToolBase
    {
        for (var c = ChildTool; c != null; c = c.ChildTool)
            if ((c as T) != null)
                return (c as T);

        return null;
    }

    /// <summary>
    /// Null-tolerant so callers can pass a lookup result straight in.
    /// </summary>
    protected void CloseFormProxy(UIFormProxy formProxy)
    {
        if (formProxy == null)
            return;

        formProxy.Close();
    }

    protected void CloseFormProxy<T>() where T : UIForm
    {
        // Closes nothing when the form type was never added, since the lookup returns null.
        UIFormProxy proxy = GetFormProxy(typeof(T));
        CloseFormProxy(proxy);
    }

    protected void AddFormProxy(UIFormProxy formProxy)
    {
        if (formProxy == null)
            return;

        // Re-adding a proxy for the same form type replaces the earlier one under the same name
        // key.
        FormProxies[formProxy.FormType.Name] = formProxy;
    }

    protected UIFormProxy GetFormProxy(Type formType)
    {
        // Returns null for a form type that AllowForms did not add.
        return FormProxies.GetValueOrDefault(formType.Name);
    }

    protected UIFormProxy GetFormProxy<T>() where T : UIForm
    {
        return GetFormProxy(typeof(T));
    }

    /// <summary>
    /// Null either when no proxy exists or when the proxy has no live instance of T.
    /// </summary>
    protected T GetForm<T>() where T : UIForm
    {
        UIFormProxy proxy = GetFormProxy<T>();
        if (proxy == null)
            return null;

        return proxy.GetFormInstance<T>();
    }

    /// <summary>
    /// Checks only the immediate child, not deeper descendants.
    /// </summary>
    protected bool CameraCallbacksCheck()
    {
        if (ChildTool != null && ChildTool.CameraCallbacksHere)
            return false;

        return true;
    }

    /// <summary>
    /// AllowForms runs first so the form proxies are in place when Initialize runs; the filter
    /// subscription comes last, so later filter changes call AllowForms again.
    /// </summary>
    public virtual void SetupTool()
    {
        AllowForms();
        Initialize();
        SubscribeToAllowEvents();
    }

    protected abstract void Initialize();

    protected abstract void UnsubscribeToEvents();

    /// <summary>
    /// Hides every form but keeps the proxies, so they can be shown again without re-adding.
    /// </summary>
    public void CloseUIForms()
    {
        foreach (var pair in FormProxies)
            pair.Value.ShowOrHide(false);
    }

    /// <summary>
    /// An empty canvasName is passed through to the proxy unchanged.
    /// </summary>
    protected void ShowUIForm<T>(string canvasName = "") where T : UIForm
    {
        UIFormProxy proxy = GetFormProxy<T>();
        if (proxy != null)
            proxy.ShowOrHide(true, canvasName);
    }

    protected void CloseUIForm<T>() where T : UIForm
    {
        UIFormProxy proxy = GetFormProxy<T>();
        if (proxy != null)
            proxy.ShowOrHide(false);
    }

    /// <summary>
    /// Runs Setup with the callback and then SetupForm(modal) on the same proxy. Unlike
    /// SetupUIForm, it logs a warning when the form is not present.
    /// </summary>
    protected void SetupUIFormAndSetModal<T>(Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs args = null, bool modal = false, bool setupSkipFrame = false) where T: UIForm
    {
        UIFormProxy proxy = GetFormProxy<T>();

        if (proxy != null)
        {
            proxy.Setup(setupCallback, args, setupSkipFrame);
            proxy.SetupForm(modal);
        }
        else
            zalleZo.Warn(this, "Proxy form is null");
    }

    /// <summary>
    /// Does nothing, with no warning, when the form is absent, so update helpers built on it are
    /// no-ops for forms the current filter does not allow.
    /// </summary>
    protected void SetupUIForm<T>(Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs args = null, bool setupSkipFrame = false) where T: UIForm
    {
        UIFormProxy proxy = GetFormProxy<T>();

        if (proxy != null)
            proxy.Setup(setupCallback, args, setupSkipFrame);
    }

    /// <summary>
    /// Ignored once the tool is destroying. With the duplicate check on, a second subscription to
    /// an event already in the list is dropped even if the handler differs; pass false to attach
    /// several handlers to one event.
    /// </summary>
    protected void Subscribe(UIForm.UIAction e, Action<UIEventArgs> handler, bool checkExistSubscription = true)
    {
        if (_isDestroying)
            return;

        if (checkExistSubscription)
        {
            for (int i = 0; i < _subscriptions.Count; i++)
                if (_subscriptions[i].CheckExist(e))
                    return;
        }

        _subscriptions.Add(new UIFormSubscription(e, handler));
    }

    /// <summary>
    /// Detaches every recorded handler and then empties the list, so later Subscribe calls are not
    /// blocked by stale entries.
    /// </summary>
    protected virtual void UnsubscribeAllFormsSubscribtions()
    {
        for (int i = 0; i < _subscriptions.Count; i++)
            _subscriptions[i].RemoveHandler();
        _subscriptions.Clear();
    }

    /// <summary>
    /// Refuses a tool that is already destroying. Otherwise it destroys the current child, which
    /// also tears down that child's own chain, before linking the new one, so each tool has at most
    /// one child.
    /// </summary>
    public virtual void AddChildTool(ToolBase nextTool)
    {
        if (nextTool._isDestroying == true)
            return;

        RemoveChildTool();
        ChildTool = nextTool;
        ChildTool.ParentTool = this;
    }

    /// <summary>
    /// Shows a message and stops when no video ad is ready, and stops silently when the
    /// GetVideoReward check returns an error. Otherwise it appends a VideoAdsTool to the deepest
    /// tool in the chain; that tool has no child, so nothing existing is destroyed.
    /// </summary>
    protected void check_video_ads()
    {
        if (!fxUnityAds.IsReady())
        {
            ShowMessage(
                GlobalConstants.DialogStrings.VideoAdsNotAvailableText,
                MessageDetailsType.Normal
            );

            return;
        }

        GetVideoReward get_video = new GetVideoReward();
        string result = get_video.Execute(
            true,
            true,
            true,
            true
        );

        if (!string.IsNullOrEmpty(result))
            return;        

        ToolBase getter_tool = GetLatestChildOrOurself();
        if (getter_tool == null)
            return;

        VideoAdsTool video_ads_tool = new VideoAdsTool(View);
        video_ads_tool.SetupTool();
        getter_tool.AddChildTool(video_ads_tool);
    }

    /// <summary>
    /// Reads "id" through ToString and int.Parse, so a non-numeric id throws. The mere presence of
    /// "show_blur_screen" enables the blur, whatever its value, and the blur is shown only when the
    /// quest action succeeded.
    /// </summary>
    protected void execute_quest(Dictionary<string, object> params_)
    {
        if (!params_.ContainsKey("id"))
            return;

        int id = int.Parse(params_["id"].ToString());

        bool show_blur_screen = params_.ContainsKey("show_blur_screen");

        bool executed = ExecuteQuestWithId(id);
        // The message closes whether or not the quest executed.
        OnCloseMessage();

        if (executed
            && show_blur_screen)
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
    }

    /// <summary>
    /// On failure, ExecuteAction has already shown the error message.
    /// </summary>
    protected bool ExecuteQuestWithId(int id)
    {
        ExecuteQuestAction eqa = new ExecuteQuestAction(id);
        return ExecuteAction(eqa);
    }

    /// <summary>
    /// Returns the action itself rather than a bool, so callers can read Result and errors for
    /// highlighting.
    /// </summary>
    protected ActionBase CheckPVPAvailable()
    {
        CheckCCLvlAction action = new CheckCCLvlAction(ConfigConstants.battle_min_cc_lvl);
        action.Execute(true, true, true, true);

        return action;
    }

    /// <summary>
    /// On failure it resets the current highlight target and then highlights from the action's
    /// errors with the multiplayer title and no arrow.
    /// </summary>
    protected bool CheckPVP()
    {
        ActionBase action = CheckPVPAvailable();
        if (!string.IsNullOrEmpty(action.Result))
        {
            View.ResetHighlightClassAndAction();
            HighlightWithDialog(action, GlobalConstants.DialogStrings.MultiplayerTitle, false);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces any current child with a ScanAndHistoryTool, whose sheet choice comes from
    /// openAttackSheet.
    /// </summary>
    protected void OpenBattleLog(bool openAttackSheet)
    {
        RemoveChildTool();

        ScanAndHistoryTool tool = new ScanAndHistoryTool(View, openAttackSheet);
        tool.SetupTool();
        AddChildTool(tool);
    }

    /// <summary>
    /// Returns false without opening anything while the tutorial is unfinished. It opens the login
    /// tool and returns false when the user name is empty, and returns true only when both checks
    /// pass.
    /// </summary>
    public bool OpenLoginCheck()
    {
        if (!LibModel.get.TutorialCompleted())   
            return false;

        if (string.IsNullOrEmpty(UserInfo.get.userName))   
        {
            open_login(null);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Takes a parameter dictionary so it matches the signature InvokeMethod calls; the dictionary
    /// is not read.
    /// </summary>
    protected void open_login(Dictionary<string, object> params_)
    {
        OnCloseMessage();
        RemoveChildTool();

        LoginInputTool tool = new LoginInputTool(View);
        tool.SetupTool();
        AddChildTool(tool);
    }

    /// <summary>
    /// Missing title, message or buttonText keys become empty strings. "localized" is read through
    /// bool.Parse of its ToString, so a boxed true ("True") parses, and the popup gets exactly one
    /// button carrying buttonText.
    /// </summary>
    public void open_popup(Dictionary<string, object> params_)
    {
        OnCloseMessage();
        RemoveChildTool();

        string title = (!params_.ContainsKey("title")) ? string.Empty : params_["title"].ToString();
        string message = (!params_.ContainsKey("message")) ? string.Empty : params_["message"].ToString();
        string button_text = (!params_.ContainsKey("buttonText")) ? string.Empty : params_["buttonText"].ToString();
        bool localized = params_.ContainsKey("localized") && bool.Parse(params_["localized"].ToString());
        
        PopupParameters popup_parameters = new PopupParameters()
        {
            title = title,
            description = message,
            buttons = new PopupButton[] {
                new PopupButton () { text = button_text }
            },
            localized = localized
        };

        PopupInfoTool popup_info = new PopupInfoTool(View, popup_parameters);
        popup_info.SetupTool();
        AddChildTool(popup_info);
    }

    /// <summary>
    /// A positive quest id from the model triggers a FinishQuestAction check; only when that check
    /// reports an error is the quest executed instead, with the blur screen shown if both the
    /// execution succeeded and the model asks for it.
    /// </summary>
    protected void ExecuteQuestOnStart()
    {
        int quest_id = LibModel.get.ShouldExecuteQuest();

        if (quest_id > 0)
        {
            FinishQuestAction fq_action = new FinishQuestAction(quest_id, SyncQueue.get.serverTimeSec);

            string fqa_error = fq_action.Execute(true, true, true, true);

            if (!string.IsNullOrEmpty(fqa_error))
            {
                bool executed = ExecuteQuestWithId(quest_id);
                if (executed
                    && LibModel.get.ShowBlurScreenForExecuteQuestOnStart())
                    App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
            }
        }
    }

    /// <summary>
    /// The reward action's error, if any, is shown by ExecuteAction, and the message is closed
    /// either way.
    /// </summary>
    protected void quest_reward(Dictionary<string, object> params_)
    {
        if (!params_.ContainsKey("id"))
            return;

        int id = int.Parse(params_["id"].ToString());

        GetQuestRewardAction gqr_action = new GetQuestRewardAction(id);

        ExecuteAction(gqr_action);
        OnCloseMessage();
    }

    /// <summary>
    /// Pulls the next queued parameter set into the tutorial form; those sets are queued by
    /// ShowGUISetup when a message id repeats.
    /// </summary>
    protected void next_message(Dictionary<string, object> params_)
    {
        SetupUIForm<UIFormTutorial>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormTutorial>();
            if (form != null)
                form.DequeueParamsAndApply();
        }), null, false);
    }

    protected void start_replay(Dictionary<string, object> params_)
    {
        View.StartReplayManually();
        OnCloseMessage();
    }

    /// <summary>
    /// Closes the message before asking the processor to load the tutorial replay.
    /// </summary>
    protected void load_replay(Dictionary<string, object> params_)
    {
        OnCloseMessage();
        load_tutorial_replay();
    }

    protected void load_tutorial_replay()
    {
        LibProcessor.get.LoadTutorialReplay();
    }

    /// <summary>
    /// Does nothing when the model is missing or the tutorial is done. When the view has no
    /// tutorial factory, it skips the tutorial entirely. When the tutorial form has a positive
    /// HandlerDelay, the build is deferred through a job, and any earlier pending job is killed
    /// first.
    /// </summary>
    protected void build_tutorial_units(Dictionary<string, object> params_)
    {
        if (!LibModel.isInstantinated || LibModel.get.TutorialCompleted())
            return;

        CloseUIForm<UIFormTutorial>();

        var tutorialFactory = View.GetTutorialFactoryId();

        // Skip tutorial
        if (tutorialFactory == null)
        {
            SkipTutorial();
            return;
        }

        var frmTutorial = GetForm<UIFormTutorial>();
        if (frmTutorial != null && frmTutorial.HandlerDelay > 0)
        {
            JobHelper.kill_job(_buildTutorialUnitsJob);
            _buildTutorialUnitsJob = new Job(BuildTutorialUnitsDelayRoutine(frmTutorial.HandlerDelay, tutorialFactory.ObjectId));
        }
        else
            PerformBuildTutorialUnits(tutorialFactory.ObjectId);
    }

    /// <summary>
    /// Waits on realtimeSinceStartup, so the delay ignores Time.timeScale; with delay 2 it yields
    /// once per frame until at least two real seconds pass, then builds for the factory id captured
    /// when the routine was created.
    /// </summary>
    private IEnumerator BuildTutorialUnitsDelayRoutine(int delay, int factoryId)
    {
        float startedAt = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startedAt < delay)
            yield return null;

        PerformBuildTutorialUnits(factoryId);
    }

    /// <summary>
    /// The check command is added before ExecuteAction so it travels with the action.
    /// </summary>
    private void PerformBuildTutorialUnits(int factoryId)
    {
        var action = new BuildTutorialUnitsAction(factoryId);
        action.AddCheckCmd();
        ExecuteAction(action);
    }

    /// <summary>
    /// Runs the skip action once with the first flag false and does not read its result. It then
    /// resets the processor filter, sets the static CheckGPConnection flag and shows the loading
    /// blur.
    /// </summary>
    protected void SkipTutorial()
    {
        SkipTutorialAction action = new SkipTutorialAction();
        action.Execute(false, true, true, true);
        LibProcessor.get.ResetFilterAction();

        MapView.CheckGPConnection = true;

        App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
    }

    /// <summary>
    /// Empty by default; subclasses override it, and handler dispatch by name can reach it.
    /// </summary>
    protected virtual void rec_ach_check(Dictionary<string, object> params_)
    {
    }

    protected void close_message(Dictionary<string, object> params_)
    {
        OnCloseMessage();
    }

    /// <summary>
    /// Passes -1 so no recommended item is scrolled to.
    /// </summary>
    protected void open_supply_category(Dictionary<string, object> params_)
    {
        OnCloseMessage();

        OpenShopCategory(ShopCategory.Supply, -1);
    }

    protected string get_user_name()
    {
        return UserInfo.get.userName;
    }

    protected string get_bonus_percent()
    {
        return LibModel.BonusRedminValue().ToString();
    }

    /// <summary>
    /// Despite its name, delay is stored into the form's CutScene field; the assignment happens
    /// whenever the proxy runs the setup callback.
    /// </summary>
    public void UpdateCutScene(int delay)
    {
        SetupUIForm<UIFormCutScene>(new Action<UIFormProxy, UIEventArgs>((p, a) => {
            var form = p.GetFormInstance<UIFormCutScene>();
            if (form != null)
                form.CutScene = delay;
            }), null, false);
    }
    
    /// <summary>
    /// Called by many handlers after they act; empty here, so closing behaviour lives in
    /// subclasses.
    /// </summary>
    protected virtual void OnCloseMessage()
    {
    }

    /// <summary>
    /// Treats the sender as a UIFormTutorial and calls the method named by its handlerName on this
    /// tool's runtime type, passing the form's Params; an empty name does nothing.
    /// </summary>
    public virtual void OkFormWithParamsHandler(UIEventArgs args)
    {
        UIFormTutorial isTutorial = args.SenderForm as UIFormTutorial;
        zalleZo.Warn(this, string.Format("handlerName: {0}", isTutorial.handlerName));
        
        if (!string.IsNullOrEmpty(isTutorial.handlerName))
            InvokeMethod(isTutorial.handlerName, isTutorial.Params);
    }

    /// <summary>
    /// Looks up a public or non-public instance method by name and invokes it with no arguments; it
    /// returns null when the method is missing, and reflection also yields null for a void method.
    /// </summary>
    public object InvokeMethodNoParamsWithReturnValue(string methodName, bool removeChildTool = true)
    {
        var methodInfo = GetType().GetMethodWsa(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (methodInfo != null)
            return methodInfo.Invoke(this, new object[] {});
        return null;
    }

    /// <summary>
    /// A missing method is silently ignored; the target must take exactly one parameter that
    /// accepts the dictionary, which is the shape of the snake_case handlers above.
    /// </summary>
    public void InvokeMethod(string methodName, Dictionary<string, object> params_)
    {
        MethodInfo methodInfo = GetType().GetMethodWsa(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (methodInfo != null)
            methodInfo.Invoke(this,new object[] {
                params_
            });
    }

    /// <summary>
    /// The child is removed before the lookup, so it is gone even when no method by that name
    /// exists.
    /// </summary>
    public void InvokeMethodNoParams(string methodName, bool removeChildTool = true)
    {
        if (removeChildTool)
            RemoveChildTool();

        MethodInfo methodInfo = GetType().GetMethodWsa(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (methodInfo != null)
            methodInfo.Invoke(this, new object[] {});
    }

    /// <summary>
    /// Resolves the form type from its name and stops when no proxy exists for it. Otherwise it
    /// removes the child and queues a callback that finds the named widget on the form instance and
    /// clicks it.
    /// </summary>
    public void PushFormWidget(string formName, string widgetName)
    {
        UIFormProxy formProxy = GetFormProxy(Type.GetType(formName));
        if (formProxy == null)
            return;

        RemoveChildTool();

        formProxy.Setup(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.FormInstance;
            if (form == null)
                return;

            RectTransform widget = form.GetTransformByName(widgetName);
            ClickWidget(widget);
        }), null);
    }

    /// <summary>
    /// Prefers an FX_Btn anywhere under the widget, clicked with fresh pointer data for the current
    /// event system, and falls back to a UITrigger clicked with null data; a null widget or one
    /// with neither component does nothing.
    /// </summary>
    public void ClickWidget(RectTransform widget)
    {
        if (widget != null)
        {
            FX_Btn btn = widget.GetComponentInChildren<FX_Btn>();
            if (btn != null)
            {
                btn.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                return;
            }

            UITrigger trigger = widget.GetComponentInChildren<UITrigger>();
            if (trigger != null)
                trigger.OnPointerClick(null);
        }
    }

    /// <summary>
    /// Creates, sets up and attaches the dialogs tool, replacing any current child.
    /// </summary>
    protected void AddTutorialDialogsTool()
    {
        TutorialDialogsTool tdTool = new TutorialDialogsTool(View);
        tdTool.SetupTool();
        AddChildTool(tdTool);
    }

    /// <summary>
    /// When the child is already a TutorialDialogsTool, the call returns without forwarding
    /// params_. Otherwise it installs one, replacing any other child, and forwards the parameters
    /// to its ShowGUIHandler.
    /// </summary>
    protected void ShowGUIHandlerTutorialDialogsTool(Dictionary<string, object> params_)
    {
        if (ChildTool as TutorialDialogsTool != null)
            return;
        if (ChildTool == null)
            AddTutorialDialogsTool();
        else if (ChildTool as TutorialDialogsTool == null)
        {
            RemoveChildTool();
            AddTutorialDialogsTool();
        }
        (ChildTool as TutorialDialogsTool).ShowGUIHandler(params_);
    }

    /// <summary>
    /// Wraps params_ in UIEventArgsWithObj and queues ShowGUISetup on the tutorial proxy; nothing
    /// happens when the tutorial form is not allowed.
    /// </summary>
    public void ShowGUIHandler(Dictionary<string, object> params_)
    {
        UIFormProxy formProxy = GetFormProxy<UIFormTutorial>();

        if (formProxy != null)
            formProxy.Setup(ShowGUISetup, new UIEventArgsWithObj(null, params_));
    }

    /// <summary>
    /// The message id comes from "id", defaulting to -1. The same id as the previous message is
    /// queued for next_message; any other id is applied at once. After applying, the form is shown
    /// on TopCanvas unless its Delay is positive or "dont_show_immediately" is true, in which case
    /// ShowGUIDelayed takes over. For example, ids 5, 5, 6 apply 5, queue the second 5, then apply
    /// 6.
    /// </summary>
    protected void ShowGUISetup(UIFormProxy proxy, UIEventArgs args)
    {
        Dictionary<string, object> theParams;
        UIFormTutorial form = proxy.GetFormInstance<UIFormTutorial>();

        if (!UIEventArgsWithObj.GetParamT(args, out theParams) || form == null)
            return;

        int hash = int.Parse(theParams.GetValueOrDefault("id", -1).ToString());

        if (_lastShowMessageId != null && _lastShowMessageId.Value == hash)
        {
            form.EnqueueParams(theParams);
            return;
        }

        _lastShowMessageId = hash;
        bool showLabelImmediately = true;

        form.ApplyParams(theParams);

        if (form.Delay > 0 || (bool)theParams.GetValueOrDefault("dont_show_immediately", false))
            showLabelImmediately = false;

        if (showLabelImmediately)
            proxy.ShowOrHide(true, "TopCanvas");
        else
            ShowGUIDelayed();
    }

    /// <summary>
    /// Empty here; subclasses decide how a delayed tutorial message appears.
    /// </summary>
    protected virtual void ShowGUIDelayed()
    {
    }

    protected void CloseFormWithParamsHandler(UIEventArgs args)
    {
        zalleZo.Warn(this, "CloseFormWithParamsHandler");
        OnCloseMessage();
    }

    /// <summary>
    /// Reads user.allowed_forms from the model's world. If the subclass reports its forms already
    /// match, nothing changes. Otherwise every subscription and form is torn down and rebuilt, so
    /// handlers attached earlier are detached. With a list, and when CheckFormsInModel agrees, only
    /// the listed forms, their mapped companions and the always-allowed forms are added; with no
    /// list, every form is added.
    /// </summary>
    public void AllowForms()
    {
        object allowedFormsObj = null;
        Dictionary<string, object> user = null;

        if (LibModel.isInstantinated && LibModel.get.our_world != null)
            user = LibModel.get.world["user"] as Dictionary<string, object>;

        if (user != null)
            allowedFormsObj = user.GetValueOrDefault("allowed_forms");
        Dictionary<string, object> allowedForms = allowedFormsObj as Dictionary<string, object>;

        if (CheckFormsInTool(allowedForms))
            return;

        UnsubscribeAllFormsSubscribtions();
        RemoveAllForms();
        FormProxies.Clear();

        if (allowedForms != null && CheckFormsInModel())
        {
            // Only the keys name forms; the values are not read.
            foreach (string formName in allowedForms.Keys)
            {
                // check form already added
                if (FormProxies.ContainsKey(formName))
                    continue;

                // one time add form
                AddForm(formName);

                string copy = SameFormsMapping.GetValueOrDefault(formName, string.Empty);
                if (!string.IsNullOrEmpty(copy) && !FormProxies.ContainsKey(copy))
                {
                    AddForm(copy);
                }
            }

            for (int i = 0; i < _alwaysAllowedForms.Count; i++)
            {
                if (FormProxies.ContainsKey(_alwaysAllowedForms[i]))
                    continue;
                AddForm(_alwaysAllowedForms[i]);
            }
        }
        else
            AddAllForms();
    }

    /// <summary>
    /// Returning true keeps the current forms and subscriptions untouched; the default false means
    /// every call rebuilds.
    /// </summary>
    protected virtual bool CheckFormsInTool(Dictionary<string, object> allowedForms)
    {
        return false;
    }

    /// <summary>
    /// Returning false makes AllowForms add all forms even when an allowed list exists.
    /// </summary>
    protected virtual bool CheckFormsInModel()
    {
        return true;
    }

    /// <summary>
    /// Uses the same method group as UnsubscribeToAllowEvents, so the later -= removes exactly this
    /// handler.
    /// </summary>
    protected virtual void SubscribeToAllowEvents()
    {
        if (LibProcessor.isInstantinated)
            LibProcessor.get.FilterCallback += AllowForms;
    }

    private void UnsubscribeToAllowEvents()
    {
        if (LibProcessor.isInstantinated)
            LibProcessor.get.FilterCallback -= AllowForms;
    }

    public abstract void AddForm(string type);
    public abstract void AddAllForms();
    /// <summary>
    /// Expected to close or destroy the form instances as well as drop the proxies.
    /// </summary>
    public abstract void RemoveAllForms();//for remove all forms, not only proxies but also send signal for close or destroy

    /// <summary>
    /// Returns without tearing anything down when already destroying or when the app is missing or
    /// quitting. Otherwise the order is: kill the pending job, let the parent react before removal,
    /// destroy the child chain (each child runs this same method, so the deepest tool finishes
    /// first), drop event, form and filter subscriptions, then unlink from the parent.
    /// </summary>
    public virtual void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying || !App.isInstantinated || App.get.isQuit)
            return;

        zalleZo.Debug(this, String.Format("Tool {0} is destroying", this));

        _isDestroying = true;

        JobHelper.kill_job(_buildTutorialUnitsJob);

        CheckOnBeforeChildRemoved();
        RemoveChildTool(stopAllJobs);

        UnsubscribeToEvents();
        UnsubscribeAllFormsSubscribtions();
        RemoveAllForms();
        UnsubscribeToAllowEvents();

        ClearParentTool();
    }

    /// <summary>
    /// After this, ShowMessage becomes a no-op.
    /// </summary>
    public void ResetView()
    {
        View = null;
    }

    /// <summary>
    /// Clears the parent's ChildTool and then calls its OnChildRemoved; this tool's own ParentTool
    /// reference is left as is.
    /// </summary>
    protected void ClearParentTool()
    {
        if (ParentTool != null)
        {
            ParentTool.ChildTool = null;
            ParentTool.OnChildRemoved();
        }
    }

    protected void CheckOnBeforeChildRemoved()
    {
        if (ParentTool != null)
            ParentTool.OnBeforeChildRemoved(this);
    }

    /// <summary>
    /// Called on the parent after a child has unlinked itself.
    /// </summary>
    protected virtual void OnChildRemoved()
    {
    }

    public virtual void CheckMarker()
    {
    }

    /// <summary>
    /// Called on the parent while the child is still linked, before the child tears itself down.
    /// </summary>
    protected virtual void OnBeforeChildRemoved(ToolBase childTool)
    {
    }

    /// <summary>
    /// The child's Destroy normally clears ChildTool through ClearParentTool; the explicit null
    /// assignment also covers a Destroy that returned early, such as while the app is quitting.
    /// </summary>
    public virtual void RemoveChildTool(bool stopAllJobs = false)
    {
        if (ChildTool != null)
            ChildTool.Destroy(stopAllJobs);
        ChildTool = null;
    }

    /// <summary>
    /// True only when the config, processor and model singletons all exist.
    /// </summary>
    protected bool CheckSingletons()
    {
        return Config.isInstantinated
            && LibProcessor.isInstantinated
            && LibModel.isInstantinated;
    }

    /// <summary>
    /// A null action returns false. The first Execute call, with all four flags set, returns an
    /// error string; only when that string is empty does Execute(false) run and the method return
    /// true. Otherwise the error is shown unless showMessage is false.
    /// </summary>
    protected bool ExecuteAction(ActionBase action, bool showMessage = true)
    {
        if (action == null)
            return false;

        string error = action.Execute(
            true,
            true,
            true,
            true
        );

        if (string.IsNullOrEmpty(error))
        {
            action.Execute(false);
            return true;
        }

        if (showMessage)
            ShowMessage(error);
        return false;
    }

    /// <summary>
    /// Forwards to the view, and is a no-op after ResetView.
    /// </summary>
    public void ShowMessage(string msg, MessageDetailsType type = MessageDetailsType.Normal)
    {
        if (View == null)
            return;

        View.ShowMessage(msg, type);
    }

    public void ClearAllMessages()
    {
        View.ClearAllMessages();
    }

    private string GetFormMapping(string name)
    {
        return SameFormsMapping.GetValueOrDefault(name, string.Empty);
    }

    // returns true if there are widget objects to highlight
    public virtual bool HighlightWidgets()
    {
        if (View.RecommendedArrowData.Count == 0 || !LibModel.get.TutorialCompleted())
            return false;

        return true;
    }

    /// <summary>
    /// Acts on View.ActiveTool, not necessarily this tool: it removes that tool's child, resets the
    /// old highlight, sets class, action and object, moves the camera, then re-runs the beginners
    /// highlight check. A null object changes nothing.
    /// </summary>
    public void HighlightObject(int classId, string action, GameObject objectToHighlight, MapObject mapObjectToHighlight)
    {
        if (objectToHighlight != null)
        {
            View.ActiveTool.RemoveChildTool();
            View.ResetHighlightObject();
            View.SetHighlightClassAndAction(classId, action);
            View.SetHighlightObj(objectToHighlight, mapObjectToHighlight);
            View.MoveCameraToBeginnersHelpObject();
            View.ActiveTool.CheckBeginnersHelpHighlight();
        }
    }

    /// <summary>
    /// Applies only for users at level 999 or below with the tutorial done and a non-null error.
    /// The error's action and class id (default -1) become the highlight target. When the class id
    /// is negative, the "res" entry picks a fixed class id while the action already set is kept,
    /// e.g. action "build" with res uranium becomes class 30200 with "build"; other resources leave
    /// the class at -1.
    /// </summary>
    protected void SetHighlightForBeginners(Dictionary<string, object> error)
    {
        if (UserInfo.get.level <= MAX_ITEMS
            && LibModel.get.TutorialCompleted()
            && error != null)
        {
            int class_id_to_fix = (int)error.GetValueOrDefault("class_id_to_fix", -1);
            string action_to_fix = error.GetValueOrDefault("action_to_fix", string.Empty).ToString();

            if (!string.IsNullOrEmpty(action_to_fix))
            {
                View.SetHighlightClassAndAction(class_id_to_fix, action_to_fix);

                if (class_id_to_fix < 0)
                {
                    string res_type = error.GetValueOrDefault("res", ResourceType.none).ToString();

                    if (res_type == ResourceType.minerals.ToString())
                        View.SetHighlightClassAndAction(30400, View.HighlightAction);
                    else
                        if (res_type == ResourceType.uranium.ToString())
                            View.SetHighlightClassAndAction(30200, View.HighlightAction);
                        else
                            if (res_type == ResourceType.gold_ore.ToString())
                                View.SetHighlightClassAndAction(30600, View.HighlightAction);
                }
            }
        }
    }

    /// <summary>
    /// Needs at least one error on the action. After the highlight data is updated, messages are
    /// cleared, the arrow is hidden when showArrow is false and the help dialog is opened, but only
    /// if a class id of 0 or more and an action were found.
    /// </summary>
    public void HighlightWithDialog(ActionBase action, string title = "", bool showArrow = true, bool setupHelpDialog = true)
    {
        if (action != null && action.errors != null && action.errors.Count > 0)
        {
            UpdateHighlightData(action, title);
            if (View.HighlightClassId >= 0 && !string.IsNullOrEmpty(View.HighlightAction))
            {
                ClearAllMessages();

                if (!showArrow)
                    View.SetHighlightObj(null, null);

                if (setupHelpDialog)
                    SetupHelpMessageBox();
            }
        }
    }

    /// <summary>
    /// Prefers the first error that is not an insufficient-resource error. The title falls back to
    /// the Help string, and the search for an object to highlight runs after
    /// SetHighlightForBeginners may have changed the target.
    /// </summary>
    protected void UpdateHighlightData(ActionBase action, string title)
    {
        Dictionary<string, object> firstError = action.GetFirstNonInsufficientResourceErrorOrFirst();

        if (firstError == null)
            return;

        View.HighlightMessage = L10N.FormatActionErrorMessage(firstError);
        View.HighlightTitle = !string.IsNullOrEmpty(title) ? title : GlobalConstants.DialogStrings.Help;
        SetHighlightForBeginners(firstError);
        View.SearchObjectToHighlight(View.HighlightClassId, View.HighlightAction, false);
    }

    /// <summary>
    /// The user's upgrades entry under "40100" holds a config code; the config item for that code
    /// is returned, or null if it is absent.
    /// </summary>
    public Dictionary<string, object> GetCurrentCommandCenterConfig()
    {
        int id = LibModel.get.Get("user", "upgrades", 40100.ToString());
        Dictionary<string, object> commandCenterConfig = LibProcessor.GetConfigItemByCode(id);
        return commandCenterConfig;
    }

    /// <summary>
    /// Applies only to an "upgrade" target with a positive class id, no recommended-arrow data and
    /// a class outside the listed exclusions. It returns true when the current command-center
    /// config allows more of that class than the user has, e.g. allowed 3 and built 2 gives true,
    /// built 3 gives false; a missing config counts as 0 allowed.
    /// </summary>
    public virtual bool CanBuildMoreHighlightObjects()
    {
        if (View.HighlightClassId > 0 && View.HighlightAction == "upgrade"
                && View.RecommendedArrowData.Count == 0
                && View.HighlightClassId != 60100 && View.HighlightClassId != 50200  // Not factories
                && View.HighlightClassId != 90300) // Not ships
        {
            Dictionary<string, object> commandCenterConfig = GetCurrentCommandCenterConfig();
            int buildingsAvailable = LibModel.get.Get("user", "buildings", View.HighlightClassId.ToString());
            int buildingsPossibleToHave = commandCenterConfig == null
                ? 0
                : (int)commandCenterConfig.GetValueOrDefault(View.HighlightClassId.ToString(), 0);

            return buildingsPossibleToHave > buildingsAvailable && shopItems != null;
        }

        return false;
    }

    /// <summary>
    /// With a class id of 0 or more, it refreshes the view highlight and the cursor marker. With a
    /// negative id but a leftover action name, it resets the target so the two stay consistent.
    /// </summary>
    public void CheckBeginnersHelpHighlight()
    {
        if (View.HighlightClassId >= 0)
        {
            ViewHighlightUpdate();

            // Highlight cursor marker
            CursorMarkerTool.Instance.Check();
        }
        else if (!string.IsNullOrEmpty(View.HighlightAction))
            View.ResetHighlightClassAndAction();
    }

    /// <summary>
    /// Does nothing once the help timer is up or while a message box tool is among the descendants.
    /// When no widgets are highlighted, it clears the current object and highlights afresh if more
    /// of the class can be built, and otherwise calls Highlight with false as the second argument.
    /// </summary>
    public void ViewHighlightUpdate()
    {
        if (View.HelpTimerIsUp())
            return;

        if (HelpDialogIsActive)
            return;

        if (!HighlightWidgets())
        {
            if (CanBuildMoreHighlightObjects())
            {
                View.ResetHighlightObject();
                View.Highlight(null);
            }
            else
                View.Highlight(null, false);
        }
    }

    /// <summary>
    /// Looks only at descendants, so a message box elsewhere in the chain above this tool does not
    /// count.
    /// </summary>
    protected bool HelpDialogIsActive
    {
        get
        {
            return FindToolInHierarchy<MessageBoxTool>() != null;
        }
    }

    /// <summary>
    /// Opens nothing while a message box descendant exists or when no valid class id and action are
    /// set; otherwise it replaces the child with a beginners message tool and shows its help
    /// message after attaching it.
    /// </summary>
    protected void SetupHelpMessageBox()
    {
        if (HelpDialogIsActive)
            return;

        if (View.HighlightClassId >= 0 && !string.IsNullOrEmpty(View.HighlightAction))
        {
            RemoveChildTool();

            MessageForBeginnersTool tool = new MessageForBeginnersTool(View);
            tool.SetupTool();
            AddChildTool(tool);
            tool.ShowBeginnersHelpMessage();
        }
    }

    /// <summary>
    /// Objects whose Classes include "collector" first run a CollectAction without showing errors
    /// and have the view send actions. A factory builder is upgraded through its research center's
    /// code, state and id, and upgrade2 selects Upgrade2Action. The chosen action gets its check
    /// command before the prompt flow, and CheckActionWithHighlight afterwards acts only if this
    /// tool has no child at that moment.
    /// </summary>
    protected void UpgradeObject(MapObject obj, bool upgrade2, CallbackObject AfterUpgradeCallback, object afterUpgradeCbParam = null)
    {
        if (Array.IndexOf(obj.Classes, "collector") != -1)
        {
            CollectAction collect = new CollectAction(obj.Code, obj.State, obj.ObjectId);
            ExecuteAction(collect, false);
            View.SendActions();
        }

        ActionBase upgradeAction = null;
        int code = obj.Code;
        int state = obj.State;
        int objId = obj.ObjectId;
        if (obj as FactoryBuilderMapObject != null)
        {
            FactoryBuilderMapObject fact = obj as FactoryBuilderMapObject;
            code = fact.ResearchCenter.Code;
            state = fact.ResearchCenter.State;
            objId = fact.ResearchCenter.ObjectId;
        }

        if (upgrade2)
            upgradeAction = new Upgrade2Action(code, state, objId);
        else
            upgradeAction = new UpgradeAction(code, state, objId);
        
        upgradeAction.AddCheckCmd();

        ExecuteActionWithChecksAndPrompts(upgradeAction, AfterUpgradeCallback, afterUpgradeCbParam);
        CheckActionWithHighlight(upgradeAction);
    }

    /// <summary>
    /// Runs the unit upgrade through the spice prompt flow, then highlights from its errors, or
    /// resets the highlight target when there are none.
    /// </summary>
    protected void UpgradeUnitOrPerk(MapObject laboratory, int classId, CallbackObject AfterUpgradeCallback, object afterUpgradeCbParam)
    {
        UpgradeUnitAction action = new UpgradeUnitAction(laboratory.Code, laboratory.State, laboratory.ObjectId, classId);

        ExecuteActionWithChecksAndPrompts(action, AfterUpgradeCallback, afterUpgradeCbParam);

        if (action != null)
        {
            if (action.errors != null && action.errors.Count > 0)
                HighlightWithDialog(action, string.Empty);
            else
                View.ResetHighlightClassAndAction();
        }
    }

    /// <summary>
    /// Does nothing while this tool has a child. The error code "building is not available on this
    /// level" routes to the active MainBuilderTool's experience message after clearing its child;
    /// any other error highlights with a dialog, and no error resets the highlight target.
    /// </summary>
    protected void CheckActionWithHighlight(ActionBase action)
    {
        if (action != null && ChildTool == null)
        {
            if (action.errors != null && action.errors.Count > 0) 
            {
                ClearAllMessages();
                if (action.ErrorCode(action.GetFirstError()) == "building is not available on this level")
                {
                    ToolBase tool = View.ActiveTool;
                    tool.RemoveChildTool();

                    MainBuilderTool mainBuilderTool = tool as MainBuilderTool;
                    if (mainBuilderTool != null)
                        mainBuilderTool.ShowExperienceHelpMessage(action.Result);
                }
                else
                    HighlightWithDialog(action);
            }
            else
                View.ResetHighlightClassAndAction();
        }
    }

    // try to find object with hit coordinate offset
    public MapObject FindObjectForPosition(Int2 hitPos)
    {
        // On non-desktop UI a miss is retried on the 3×3 cells around the hit, and the object with
        // the smallest squared offset wins. For a hit at (10,10) with objects at (11,10) and
        // (11,11), distances 1 and 2 pick (11,10). Ties keep the first found in dx-then-dz order,
        // so (9,10) beats (11,10).
        MapObject selectedObject = View.FindObjectForPosition(hitPos);

        if (selectedObject == null 
            && !Feature.DesktopUI())
        {
            int minSqrDist = int.MaxValue;
            Int2 offsetPos = new Int2();
            MapObject object_ = null;

            for (int dx = -1; dx < 2; ++dx)
            {
                for (int dz = -1; dz < 2; ++dz)
                {
                    offsetPos.x = hitPos.x + dx;
                    offsetPos.y = hitPos.y + dz;
                    object_ = View.FindObjectForPosition(offsetPos);
                    if (object_ != null)
                    {
                        // find closest point
                        int sqrDist = dx * dx + dz * dz;
                        if (sqrDist < minSqrDist)
                        {
                            minSqrDist = sqrDist;
                            selectedObject = object_;
                        }
                    }
                }
            }
        }

        return selectedObject;
    }

    /// <summary>
    /// Returns the flag of the deepest tool in the chain, not a combination: a root with true and a
    /// child with false gives false.
    /// </summary>
    public bool CheckIgnoreAndroidBackButton()
    {
        bool result = IgnoreAndroidBackButton;

        for (var toolIter = ChildTool; toolIter != null; toolIter = toolIter.ChildTool)
            result = toolIter.IgnoreAndroidBackButton;

        return result;
    }

    /// <summary>
    /// Read-only view of _supportOwnBackHandler.
    /// </summary>
    public bool SupportOwnBackHandler { get { return _supportOwnBackHandler; } }

    /// <summary>
    /// Empty here; subclasses that set _supportOwnBackHandler provide the behaviour.
    /// </summary>
    public virtual void BackHandler()
    {
    }

    /// <summary>
    /// On success it shows the loading blur without disabling the current view and destroys this
    /// tool; on failure it highlights from the action's errors, after ExecuteAction has already
    /// shown the message.
    /// </summary>
    protected bool ExecuteQuestWithBlurScreenAndHighlight(int questId)
    {
        ExecuteQuestAction action = new ExecuteQuestAction(questId);
        if (ExecuteAction(action))
        {
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading,
            disableCurrentView: false,
            showButton: true);

            Destroy();

            return true;
        }
        else
        {
            HighlightWithDialog(action, string.Empty);
            return false;
        }
    }

    protected SelectedObjectData GetSelectedObjectButtonData(string action)
    {
        // Returns the first entry with that action name, or null.
        return selectedObjectButtonsData.Find(d => d.actionName == action);
    }

    /// <summary>
    /// The button refresh waits for the proxy to run the setup callback.
    /// </summary>
    protected void RefreshSelectObjectButton(string action, SelectedObjectData data)
    {
        SetupUIForm<UIFormSelectedObject>(new Action<UIFormProxy, UIEventArgs>((p, a) => {
            var form = p.GetFormInstance<UIFormSelectedObject>();
            if (form != null)
                form.RefreshButton(action, data);
        }), null, false);
    }

    /// <summary>
    /// Starts a preview from the config item. Without a preview object, it clears the active tool's
    /// child and returns false. With a game object, it shows placement helpers and sets the layer,
    /// and when setupPreviewObject is true it places the preview at the camera centre raised by 2
    /// on y and queues the selected-object label and buttons. It returns true even when the preview
    /// has no game object.
    /// </summary>
    protected bool PreviewObject(int objCode, bool setupPreviewObject = true)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(objCode);
        View.BeginPreview(config);

        if (View.PreviewObject == null)
        {
            zalleZo.Debug(this, String.Format("Preview Object is Null. Code {0}", objCode));
            View.ActiveTool.RemoveChildTool();
            return false;
        }

        if (View.PreviewObject.GameObject != null)
        {
            SceneRenderMgr.instance.GetChessViewController().ShowChess(true);
            if (View.PreviewObject.IsDroneBay())
            {
                SelectRepairPlateRenderMgr.instance.Show(true);
            }
            if (View.PreviewObject.IsCrius())
            {
                IncreaseDamagePlateRenderMgr.instance.Show(true);
            }
            View.PreviewObject.SetLayer("NoZOrder");

            if (setupPreviewObject)
            {
                int height = (int)config.GetValueOrDefault("Height", 0);
                int width = (int)config.GetValueOrDefault("Width", 0);

                // Note the argument order: height comes before width here, the reverse of
                // GetFixedPosition.
                Int2 buildingPos = GetBuildingPositionForWidthHeightFromCenter(height, width);
                View.PreviewObject.GameObject.transform.position = MapObject.GetFixedPosition(buildingPos, width, height);

                Vector3 yAdjust = new Vector3(0, 2, 0);

                if (View.PreviewObject.ObjectTransform != null)
                    View.PreviewObject.ObjectTransform.position += yAdjust;

                View.PreviewObject.Position = buildingPos;
                View.PreviewObject.DestinationY = yAdjust;

                SetupUIForm<UIFormSelectedObject>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
                {
                    // The callback can run after the preview has ended, so the preview is checked
                    // again here.
                    if (View.PreviewObject == null)
                        return;

                    var form = p.GetFormInstance<UIFormSelectedObject>();
                    if (form != null)
                    {
                        int buildingLvl = (int)config.GetValueOrDefault("level", 0);
                        // A level of 0 or less adds no suffix; otherwise a space and the formatted
                        // level are appended to the name.
                        string lvl = buildingLvl <= 0 ? string.Empty : " " + string.Format(GlobalConstants.ShopStrings.LevelFormat, buildingLvl);
                        string name = L10N.GetLocalizedL10NInfoClassIdOrCode(View.PreviewObject.ClassId.ToString(), View.PreviewObject.Code.ToString(), "shop_item_");
                        form.SetSelectedObjectInfo((string.IsNullOrEmpty(name) ? config.GetValueOrDefault("Name", string.Empty).ToString() : name) + lvl);
                        // During the tutorial only the accept button is offered; afterwards both
                        // accept and refuse are offered.
                        if (!LibModel.get.TutorialCompleted())
                            selectedObjectButtonsData = SelectObjectTool.PrepareButtonsData(View.PreviewObject.ClassId.ToString(), GlobalConstants.AcceptAction);
                        else
                            selectedObjectButtonsData = SelectObjectTool.PrepareButtonsData(View.PreviewObject.ClassId.ToString(), GlobalConstants.AcceptRefuseActions);
                        form.Refresh(selectedObjectButtonsData);
                    }
                }), null, false);
            }
        }
        return true;
    }

    /// <summary>
    /// Snaps the camera centre to a building plate position, converts it back to grid coordinates,
    /// and lets the view adjust it for the given size.
    /// </summary>
    protected Int2 GetBuildingPositionForWidthHeightFromCenter(int height, int width)
    {
        // round position to buildings plate
        Int2 cameraCenter = GetCenterPosition();
        Vector3 buildingPosition = MapObject.GetFixedPosition(cameraCenter, width, height);

        return View.GetBuildingPosition(Int2.CreateFromFloat(buildingPosition.x, buildingPosition.z), width, height);
    }

    public Int2 GetCenterPosition()
    {
        // Raycasts from the screen centre and keeps the hit's x and z as grid coordinates.
        Vector3 hitPos = GameCamera.get.raycastControl.GetRaycastFromCenter();
        Int2 cameraCenter = Int2.CreateFromFloat(hitPos.x, hitPos.z, true);

        return cameraCenter;
    }

    /// <summary>
    /// When the object cannot go at hitPosition, each offset in PathFinderFixed.Directions is tried
    /// in order and the first in-map free position is returned. If none works, the original
    /// position comes back even though it is blocked.
    /// </summary>
    protected Int2 CheckAroundPositions(Int2 hitPosition, MapObject obj)
    {
        if (ObjectCanNotBePlacedOnPosition(obj, hitPosition))
        {
            for (int directionIndex = 0; directionIndex <= PathFinderFixed.Directions.GetUpperBound(0); directionIndex++)
            {
                int x = hitPosition.x + PathFinderFixed.Directions[directionIndex, 0];
                int y = hitPosition.y + PathFinderFixed.Directions[directionIndex, 1];
                Int2 newPos = new Int2(x, y);

                if (CheckBounds(newPos, obj))
                {
                    if (!ObjectCanNotBePlacedOnPosition(obj, newPos))
                    {
                        hitPosition = newPos;
                        break;
                    }
                }
            }
        }

        return hitPosition;
    }

    /// <summary>
    /// True means blocked. Only the two corners are checked against the buildable area, then the
    /// rectangle is searched for objects; an empty rectangle, or one holding only obj itself, is
    /// free, which lets an object be placed over its own footprint.
    /// </summary>
    public bool ObjectCanNotBePlacedOnPosition(MapObject obj, Int2 pos)
    {
        Int2 topLeftCorner;
        Int2 bottomRightCorner;

        obj.GetRect(pos, out topLeftCorner, out bottomRightCorner);

        // both corners must be inside the buildable area
        if (!MapView.IsInBuildableArea(topLeftCorner.x, topLeftCorner.y) || !MapView.IsInBuildableArea(bottomRightCorner.x, bottomRightCorner.y))
            return true;

        List<MapObject> objectsInArea = View.FindObjectsForRect(topLeftCorner, bottomRightCorner);

        if (objectsInArea.Count == 0)
            return false;
        else
            if (objectsInArea.Count == 1 && objectsInArea[0] == obj)
            return false;

        return true;
    }

    /// <summary>
    /// Checks against the whole map, not the buildable area used by ObjectCanNotBePlacedOnPosition.
    /// </summary>
    protected bool CheckBounds(Int2 pos, MapObject obj)
    {
        Int2 topLeftCorner;
        Int2 bottomRightCorner;

        obj.GetRect(pos, out topLeftCorner, out bottomRightCorner);

        return View.PositionIsInsideMap(topLeftCorner) && View.PositionIsInsideMap(bottomRightCorner);
    }

    /// <summary>
    /// Same check for a bare width and height, also returning the corners computed.
    /// </summary>
    protected bool CheckBounds(Int2 pos, int width, int height, out Int2 topLeftCorner, out Int2 bottomRightCorner)
    {
        MapObject.GetRect(pos, out topLeftCorner, out bottomRightCorner, width, height);

        return View.PositionIsInsideMap(topLeftCorner) && View.PositionIsInsideMap(bottomRightCorner);
    }

    public virtual void BuilderTimerHandler()
    {
    }

    protected void CheckShieldTime()
    {
        // Remaining shield seconds are the stored shield value minus server time, clamped at zero:
        // shield 1000 and server time 900 give 100, server time 1200 gives 0.
        SetupUIForm<UIFormShield>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormShield>();
            if (form != null)
            {
                int secondsCountdown_ = LibModel.get.Get("user", "other", "shield");
                secondsCountdown_ -= SyncQueue.get.serverTimeSec;
                if (secondsCountdown_ < 0)
                    secondsCountdown_ = 0;

                form.ShieldSeconds = secondsCountdown_;
                form.UpdateWidgets();
            }
        }), null, false);
    }

    public void UpdateFormResources()
    {
        SetupUIForm<UIFormResources>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormResources>();
            if (form != null)
                form.UpdateWidgets();
        }), null, false);
    }

    public void UpdateFormUnitsLimit()
    {
        SetupUIForm<UIFormUnitsLimit>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormUnitsLimit>();
            if (form != null)
            {
                form.UnitsBuilt = GetUnitsBuilt();
                form.MaxEnergy = GetMaxEnergy();
                form.UpdateWidgets();
            }
        }), null, false);
    }

    /// <summary>
    /// Refreshes the resource form, the main builder's player form when the active tool is a
    /// MainBuilderTool, and the units-limit form.
    /// </summary>
    protected void ResourcesChangedHandler()
    {
        UpdateFormResources();

        MainBuilderTool mainTool = View.ActiveTool as MainBuilderTool;
        if (mainTool != null)
            mainTool.UpdateFormPlayer();

        UpdateFormUnitsLimit();
    }

    /// <summary>
    /// Sums Total() over the view's factories; objects that are not FactoryBuilderMapObject are
    /// skipped.
    /// </summary>
    protected int GetUnitsBuilt()
    {
        int unitsBuilt = 0;

        foreach (MapObject createObj in View.Factories)
        {
            FactoryBuilderMapObject fact = createObj as FactoryBuilderMapObject;

            if (fact == null)
                continue;

            unitsBuilt += fact.Total();
        }

        return unitsBuilt;
    }

    /// <summary>
    /// Taken from ShipBuilderMapObject.GetLimit.
    /// </summary>
    protected int GetMaxEnergy()
    {
        int maxEnergy = ShipBuilderMapObject.GetLimit();

        return maxEnergy;
    }

    /// <summary>
    /// Treated as enabled when the model does not exist; a disabled category shows a localized
    /// message unless showMessage is false.
    /// </summary>
    public bool CategoryEnabled(ShopCategory shopCategory, bool showMessage = true)
    {
        bool enabled = true;

        if (LibModel.isInstantinated)
        {
            enabled = LibModel.get.CategoryEnabled(shopCategory.ToString());

            if (!enabled)
            {
                if (showMessage)
                    ShowMessage(
                        string.Format(
                            GlobalConstants.ShopStrings.ShopCategoryDisabledFormat,
                            L10N.GetLocalizedEnumTypeValueShopCategory(shopCategory)),
                        MessageDetailsType.Normal);
            }
        }

        return enabled;
    }

    /// <summary>
    /// Returns when the category is disabled; otherwise it replaces the child with a new ShopTool
    /// and opens the category after attaching it, optionally scrolling to a recommended class id
    /// (-1 for none).
    /// </summary>
    public void OpenShopCategory(ShopCategory shopCategory, int scrollToRecomendedObjClassId = -1)
    {
        if (!CategoryEnabled(shopCategory))
            return;

        RemoveChildTool();

        ShopTool tool = new ShopTool(View, true);
        tool.SetupTool();
        AddChildTool(tool);
        tool.OpenCategory(shopCategory, scrollToRecomendedObjClassId);
    }

    /// <summary>
    /// Reuses an existing ShopTool child instead of recreating it.
    /// </summary>
    protected void OpenShopCategoryInternal(ShopCategory category)
    {
        if (!CategoryEnabled(category))
            return;

        if (ChildTool != null && ChildTool as ShopTool != null)
            (ChildTool as ShopTool).OpenCategory(category);
        else
            OpenShopCategory(category);
    }

    public void ShowLoading()
    {
        App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
    }

    public void ClearShopItems()
    {
        shopItems.Clear();
    }

    /// <summary>
    /// Builds shopItems from the config "items" in one pass, skipping non-numeric keys. Supply
    /// items that cost real currency get price text, subscription and special-offer data; other
    /// Supply items and Shield items get costs from dry action checks; all remaining categories
    /// become building entries with counts, limits and unlock levels. Lists are sorted at the end.
    /// </summary>
    public void InitShopForm()
    {
        if (shopItems.Count > 0)
            return;

        Dictionary<string, object> config_items = Config.get.Value<Dictionary<string, object>>("items");
		int command_center_max_code = GetCommandCenterMaxCode();
        Dictionary<string, object> command_center_max_level_config = LibProcessor.GetConfigItemByCode(command_center_max_code);

        // During a sale, only items whose SaleShopCategory equals "SupplySale_" plus the sale type
        // count as sale items.
        string last_sale = App.get.LastResponse.GetSaleType();
        bool has_sale = !string.IsNullOrEmpty(last_sale);
        string has_sale_shop_category = string.Format("SupplySale_{0}", last_sale);
        
        bool subscription_item_added = false;

        // A non-zero code means a subscription is active and confirmed by the model.
        int active_subscription_code = GetActiveSubscriptionCode();
        bool has_active_subscription = active_subscription_code != 0;

        foreach (string itemId in config_items.Keys)
        {
            Dictionary<string, object> item = config_items[itemId] as Dictionary<string, object>;

            int code;
            if (!int.TryParse(itemId, out code))
                continue;

            string science = item.GetValueOrDefault("ShopCategory", string.Empty).ToString();
            // An empty ShopCategory becomes None; a non-empty name must match a ShopCategory
            // member, because Enum.Parse throws otherwise.
            ShopCategory key = !string.IsNullOrEmpty(science) ? (ShopCategory)Enum.Parse(typeof(ShopCategory), science) : ShopCategory.None;

            bool is_subscription_item = (bool)item.GetValueOrDefault("is_subscription", false);
            bool is_active_subscription_item = is_subscription_item && active_subscription_code == code;

            bool is_special_redmines_item = false;
            // Special offer items are forced into Supply whatever their configured category.
            if (LibModel.IsSpecialRedminAvailableByCode( code.ToString() ))
            {
                key = ShopCategory.Supply;
                is_special_redmines_item = true;
            }

            // With an active subscription, every subscription item except the active code is
            // skipped, and so is any later one once one was added. With no active subscription,
            // this check skips nothing.
            if (is_subscription_item
                && (subscription_item_added && has_active_subscription != false || has_active_subscription && active_subscription_code != code))
            {
                continue;
            }

            // Because && binds tighter than ||, the active subscription item counts as a sale item
            // even when no sale is running, which moves it into Supply.
            bool has_sale_item = has_sale && item.GetValueOrDefault("SaleShopCategory", string.Empty).ToString() == has_sale_shop_category
                || is_active_subscription_item;

            if (has_sale_item || key != ShopCategory.None)
            {
                // During a sale, ordinary Supply items are dropped so that only sale items, the
                // active subscription and special offers remain in Supply.
                if (has_sale && key == ShopCategory.Supply && !is_active_subscription_item && !is_special_redmines_item)
                {
                    continue;
                }

                if (has_sale_item)
                    key = ShopCategory.Supply;

                int class_id = (int)item.GetValueOrDefault("class_id", -1);
                string name = item.GetValueOrDefault("Name", string.Empty).ToString();

                if (!shopItems.ContainsKey(key))
                    shopItems.Add(key, new List<ShopItemDetails>());

                if (key == ShopCategory.Supply)
                {

                    ResourceType buyForResource = (ResourceType)(int)Enum.Parse(typeof(ResourceType), item.GetValueOrDefault("BuyForResource", ResourceType.none).ToString());

                    // Currency items use spice_amount, or subscription_amount for subscription
                    // items. Without an active subscription, a subscription item whose
                    // BuySpiceAction check fails is skipped entirely.
                    if (buyForResource == ResourceType.currency)
                    {
                        int resourceAmount = (int)item.GetValueOrDefault("spice_amount", 0);
                        int subscriptionDays = 0;
                        int subscriptionСashbackDaily = 0;

                        if (is_subscription_item)
                        {
                            subscription_item_added = true;
                            resourceAmount = (int)item.GetValueOrDefault("subscription_amount", 0);
                            subscriptionDays = (int)item.GetValueOrDefault("subscription_days", 0);
                            subscriptionСashbackDaily = (int)item.GetValueOrDefault("everyday_reward", 0);

                            if (!has_active_subscription)
                            {
                                var buyStubAction = new BuySpiceAction(code, new Payments.PurchaseTransaction());
                                var buyStubError = buyStubAction.Execute(true, true, true, true);
                                if (!string.IsNullOrEmpty(buyStubError))
                                    continue;
                            }
                        }

                        bool hasLocalizedCost = false;

                        int cost = (int)item.GetValueOrDefault("Cost", 0);
                        string textCost = string.Empty;

                        // When the Payments product for IapItemCode is found, its formatted price
                        // replaces the numeric cost and HasLocalizedCost is set.
                        if (item.ContainsKey("IapItemCode"))
                        {
                            IAPProduct iapCurrency = Payments.get.fetchIAPProduct(item["IapItemCode"] as string);
                            if (iapCurrency != null)
                            {
                                textCost = iapCurrency.formatedPriceOrPrice();
                                hasLocalizedCost = true;
                            }
                        }
                        
                        int oldResourceAmount = (int)item.GetValueOrDefault("old_amount", 0);

                        bool showHot = (bool)item.GetValueOrDefault("show_hot", false);
                        int sortId = (int)item.GetValueOrDefault("sort_id", 0);

                        int ignore = oldResourceAmount;

                        ShopItemDetails details = new ShopItemDetails(
                            code,
                            class_id,
                            name,
                            cost,
                            buyForResource,
                            key,
                            resourceAmount,
                            0,
                            1,
                            1,
                            0,
                            1,
                            1,
                            1,
                            string.Empty,
                            string.Empty,
                            0,
                            1,
                            0,
                            sortId: sortId,
                            resourceAmountOld: ignore,
                            isSubscription: is_subscription_item,
                            subscriptionDays: subscriptionDays,
                            subscriptionEverydayReward: subscriptionСashbackDaily,
                            nameParams: is_subscription_item ? new object[] { subscriptionDays } : null
                        );

                        details.ShowHot = showHot;
                        details.SubscriptionIsActive = has_active_subscription;
                        details.TextCost = textCost;
                        details.HasLocalizedCost = hasLocalizedCost;
                        // UpdateTreasureCost is stored so price, bonus and subscription data can
                        // be refreshed later.
                        details.CostUpdate = UpdateTreasureCost;
                        details.LastSeenMaxBuildings = details.MaxBuildingsCurrentLevel;
                        details.resourceType = ResourceType.spice;

                        details.IsSpecialOffers = is_special_redmines_item;
                        details.SubName = L10N.GetLocalizedL10NInfo(item.GetValueOrDefault("SubName", string.Empty).ToString());
                        details.IconPath = item.GetValueOrDefault("icon_path", string.Empty).ToString();


                        shopItems[key].Add(details);

                    }
                    else
                    {
                        // Non-currency Supply items take their spice cost and amount from a
                        // BuyResourceAction check and get UpdateBuyResourceItem as the disable
                        // test; their resource type is parsed from "Resource".
                        BuyResourceAction buyAction = new BuyResourceAction(code);
                        buyAction.Execute(true, true, true, true);

                        int spiceNeeded = buyAction.SpiceNeeded;
                        int amount = buyAction.Amount;
                        
                        int sortId = (int)item.GetValueOrDefault("sort_id", 0);
                        ShopItemDetails details = new ShopItemDetails(
                            code,
                            class_id,
                            name,
                            spiceNeeded,
                            buyForResource,
                            key,
                            amount,
                            0,
                            1,
                            1,
                            0,
                            1,
                            1,
                            1,
                            string.Empty,
                            string.Empty,
                            0,
                            1,
                            0,
                            sortId
                        );

                        details.DisableAction = UpdateBuyResourceItem;
                        shopItems[key].Add(details);
                        details.LastSeenMaxBuildings = details.MaxBuildingsCurrentLevel;
                        details.IconPath = item.GetValueOrDefault("icon_path", string.Empty).ToString();

                        EnumUtils.TryParse<ResourceType>(item.GetValueOrDefault("Resource", string.Empty), out details.resourceType);
                    }
                }
                else if (key == ShopCategory.Shield)
                {
                    // Shield cost comes from a BuyShieldAction check, and UpdateShieldAvailability
                    // decides later whether the item is disabled.
                    BuyShieldAction buyAction = new BuyShieldAction(code);
                    buyAction.Execute(true, true, true, true);

                    int sortId = (int)item.GetValueOrDefault("cooldown", 0);
                    ShopItemDetails det = new ShopItemDetails(
                        code,
                        class_id,
                        name,
                        buyAction.SpiceNeeded,
                        ResourceType.spice,
                        key,
                        0,
                        0,
                        1,
                        1,
                        0,
                        1,
                        1,
                        1,
                        string.Empty,
                        string.Empty,
                        sortId,
                        1,
                        0
                    );

                    det.DisableAction = UpdateShieldAvailability;
                    shopItems[key].Add(det);
                    det.LastSeenMaxBuildings = det.MaxBuildingsCurrentLevel;
                }
                else
                {
                    // Building entries: built count from the user's buildings, current limit from
                    // the current command-center config, top limit from the highest-level one,
                    // with 999 when a config lacks the class.
                    int buildingsCount = LibModel.get.Get("user", "buildings", item.GetValueOrDefault("class_id", 0).ToString());
                    Dictionary<string, object> commandCenterConfig = GetCurrentCommandCenterConfig();

                    int currentMaxBuildings = (int)commandCenterConfig.GetValueOrDefault(item.GetValueOrDefault("class_id", 0).ToString(), MAX_ITEMS);
                    int maxBuildings = (int)command_center_max_level_config.GetValueOrDefault(item.GetValueOrDefault("class_id", 0).ToString(), MAX_ITEMS);
                    int buildingLevel = (int)item.GetValueOrDefault("CommandCenterLevel", 1);
                    // The player level gate applies only when check_lvl equals 1; otherwise 0
                    // means no gate.
                    int levelToCheck = !item.ContainsKey("check_lvl") || (int)item.GetValueOrDefault("check_lvl", 0) != 1 ? 0 : (int)item.GetValueOrDefault("player_lvl", 0);

                    int nextLvlId = (int)commandCenterConfig.GetValueOrDefault("UpgradeTo", 0);
                    Dictionary<string, object> nextLvlConfig = LibProcessor.GetConfigItemByCode(nextLvlId);
                    int tempLvl = (int)commandCenterConfig.GetValueOrDefault("level", 0);
                    // level for popup
                    int from_level = tempLvl;

                    // Follows UpgradeTo links from the current command-center level until a level
                    // raises this class's limit above the current limit. With a current limit of
                    // 2, a next level at 2 and the one after at 3, from_level becomes the latter's
                    // level; if none raises it, from_level stays the current level.
                    while (nextLvlConfig != null)
                    {
                        if ((int)nextLvlConfig.GetValueOrDefault(item["class_id"].ToString(), MAX_ITEMS) > currentMaxBuildings)
                        {
                            from_level = (int)nextLvlConfig.GetValueOrDefault("level", 0);
                            break;
                        }
                        else
                        {
                            nextLvlId = (int)nextLvlConfig.GetValueOrDefault("UpgradeTo", 0);
                            nextLvlConfig = LibProcessor.GetConfigItemByCode(nextLvlId);
                        }
                    }

                    // CostProgressive for Drone-Bay
                    int cost = 0;
                    ResourceType res_type = ResourceType.none;
                    CostUpdateDelegate cost_update = null;
                    
                    // Class 80100 cost is 0 once the built count reaches the top limit, otherwise
                    // CostProgressive at the built count (index 0 when none are built). A missing
                    // or too-short array leaves the cost at 0; with 2 built and
                    // ["100","200","300"] the cost is 300.
                    if (class_id == 80100)
                    {
                        int big_cog = LibModel.get.Get("user", "buildings", "80100");
                        string[] cost_progressive = item.GetValueOrDefault("CostProgressive", null) as string[];

                        if (big_cog >= maxBuildings)
                        {
                            cost = 0;
                        }
                        else if (cost_progressive != null && cost_progressive.Length != 0 && cost_progressive.Length > big_cog)
                        {
                            if (big_cog == 0)
                                cost = int.Parse(cost_progressive[0].ToString());
                            else
                                cost = int.Parse(cost_progressive[big_cog].ToString());
                        }

                        // we want to update progressive cost in runtime and for this we register the event handler
                        cost_update = UpdateDroneBayCost;
                    }
                    else // default behaviour
                    {
                        cost = (int)item.GetValueOrDefault("BuildCost", 0);
                    }

                    // Every building item needs a BuildResource name that parses to a
                    // ResourceType.
                    res_type = (ResourceType)(int)Enum.Parse(typeof(ResourceType), item.GetValueOrDefault("BuildResource", string.Empty).ToString());

                    // The experience figure shown in the shop is read from an info action's check
                    // run, not from config.
                    ImmediateOnFinishToGetInfoAction exp_experience_for_finish = new ImmediateOnFinishToGetInfoAction(code, true, 1, 0);
                    exp_experience_for_finish.Execute(true, true, true, true);


                    ShopItemDetails new_shop_item = new ShopItemDetails(code, class_id, name, cost, res_type, key,
                        0,
                        buildingsCount,
                        currentMaxBuildings,
                        maxBuildings,
                        (int)item.GetValueOrDefault("BuildTime", 0),
                        buildingLevel,
                        tempLvl,
                        from_level,
                        string.Empty,
                        string.Empty,
                        0,
                        levelToCheck,
                        exp_experience_for_finish.Exp,
                        (int)item.GetValueOrDefault("shop_sort_id", 0)
                    );

                    // Each of these classes gets a disable test evaluated later; for spaceport
                    // storage classes it replaces any earlier one.
                    if (class_id == 50200)
                        new_shop_item.DisableAction = UnitsLabAvailability;

                    if (IsSpaceportStorage(class_id))
                        new_shop_item.DisableAction = SpaceportStorageDisabled;

                    // Runs before the item is added, so last-seen limits are set when the list is
                    // first shown.
                    CategoryNewItemsUpdate(new_shop_item);

                    new_shop_item.CostUpdate = cost_update; // for drone bay

                    shopItems[key].Add(new_shop_item);
                }
            }
        }

        SortShopItems();
    }

    /// <summary>
    /// Returns 0 when no subscription is stored, or when the model's inbox check does not confirm
    /// the stored code as active.
    /// </summary>
    private int GetActiveSubscriptionCode()
    {
        int active_subscription_code = LibModel.get.GetFromOurWorldNoDry("user", "subscriptions", "active");

        if (active_subscription_code == 0)
            return 0;

        bool subscr_is_active = LibModel.get.CheckAndAddSubscriptionToInbox(active_subscription_code);

        if (subscr_is_active)
            return active_subscription_code;

        return 0;
    }

    private bool IsSpaceportStorage(int class_)
    {
        return class_ == 31300 || class_ == 31200 || class_ == 31400;
    }

    /// <summary>
    /// Returns true (locked) when the config is missing, or when the user has no asteroids of the
    /// item's resource and that resource name parses, in which case the lock reasons are filled.
    /// Otherwise the reasons are cleared and the item is unlocked; non-storage classes are never
    /// locked here.
    /// </summary>
    private bool SpaceportStorageDisabled(ShopItemDetails item)
    {
        if (!IsSpaceportStorage(item.ItemClass))
            return false;

        var code = item.ItemCode;
        var conf = LibProcessor.GetConfigItemByCode(code);

        if (conf == null)
            return true;

        var resName = conf.GetValueOrDefault("Resource", string.Empty).ToString();
        var asteroidsAmount = LibModel.get.Get("user", "res_asteroids_count", resName);
        if (asteroidsAmount == 0)
        {
            ResourceType resType;
            if (EnumUtils.TryParse<ResourceType>(resName, out resType))
            {
                item.LockedReason1 = GlobalConstants.ShopStrings.ItemIsLockedNow;
                item.LockedReason2 = L10N.GetLocalizedL10NInfo(GlobalConstants.ShopStrings.NoAsteroidsPref + resType.ToString());
                return true;
            }
        }

        // not locked
        item.LockedReason1 = string.Empty;
        item.LockedReason2 = string.Empty;

        return false;
    }

    /// <summary>
    /// Locked while the count of class 50100 is not above the count of class 50200: 2 and 2 lock
    /// it, 3 and 2 unlock it.
    /// </summary>
    private bool UnitsLabAvailability(ShopItemDetails item)
    {
        int refinery = LibModel.get.Get("user", "buildings", 50100.ToString());
        int units_lab = LibModel.get.Get("user", "buildings", 50200.ToString());

        bool result = refinery <= units_lab;

        if (result)
        {
            item.LockedReason1 = GlobalConstants.ShopStrings.NeedMoreFactories;
            item.LockedReason2 = GlobalConstants.ShopStrings.NeedMoreFactoriesText;
        }
        // not locked
        else
        {
            item.LockedReason1 = string.Empty;
            item        .LockedReason2 = string.Empty;
        }
        return result;
    }

    /// <summary>
    /// Orders each list by SortId ascending, then by ItemCode. Item codes come from unique config
    /// keys, so the order is fully determined even though List.Sort is not stable.
    /// </summary>
    private void SortShopItems()
    {
        foreach (ShopCategory category in shopItems.Keys)
        {
            shopItems[category].Sort((ShopItemDetails l, ShopItemDetails r) =>
            {
                if (l.SortId != r.SortId)
                {
                    int result = l.SortId;
                    return result.CompareTo(r.SortId);
                }
                return l.ItemCode.CompareTo(r.ItemCode);
            });
        }
    }

    /// <summary>
    /// Reads the current command-center code and the code last seen for the item's category; a
    /// stored 0 counts as the current code. The item's last-seen limit defaults to its
    /// current-level limit and is taken from the last-seen command-center config only when the two
    /// codes differ and the category has a counter entry.
    /// </summary>
    public void CategoryNewItemsUpdate(ShopItemDetails item)
    {
        int currentMaxBuildings = LibModel.get.Get("user", "upgrades", 40100.ToString());
        int lastSeenMaxBuildings = LibModel.get.Get("user", "limit_seen_for_cc", item.OpenedShopCategory.ToString());
        if (lastSeenMaxBuildings == 0)
            lastSeenMaxBuildings = currentMaxBuildings;

        item.LastSeenMaxBuildings = item.MaxBuildingsCurrentLevel;

        if (currentMaxBuildings != 0 && currentMaxBuildings != lastSeenMaxBuildings && _numberOfAvailableBuildingsPerCategory.ContainsKey(item.OpenedShopCategory))
        {
            string classId = item.ItemClass.ToString();
            Dictionary<string, object> commandCenterLastSeenConfig = LibProcessor.GetConfigItemByCode(lastSeenMaxBuildings);
            if (commandCenterLastSeenConfig != null)
                item.LastSeenMaxBuildings = (int)commandCenterLastSeenConfig.GetValueOrDefault(classId, 0);
        }
    }

    /// <summary>
    /// Re-applies CategoryNewItemsUpdate to every item in every category.
    /// </summary>
    public void UpdateShopCategoriesSeen()
    {
        if (shopItems == null)
            return;

        foreach (List<ShopItemDetails> cat in shopItems.Values)
        {
            foreach (ShopItemDetails item in cat)
            {
                CategoryNewItemsUpdate(item);
            }
        }
    }

    /// <summary>
    /// Prefers the Payments product's formatted price and falls back to CostDollars text. Special
    /// offers recompute their bundle contents. While a bonus quest runs, the first refresh only
    /// (guarded by CostRefreshed) replaces the amount with the BuySpiceAction result and keeps the
    /// config amount as the old one. Active subscriptions show days left, e.g. 30 days with 12
    /// claimed gives 18, and 40 claimed gives 0.
    /// </summary>
    public static void UpdateTreasureCost(ShopItemDetails item)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);

        if (config.ContainsKey("IapItemCode"))
        {
            string text_cost = (!config.ContainsKey("CostDollars")) ? null : config["CostDollars"].ToString();
            IAPProduct iapCurrency = Payments.get.fetchIAPProduct(config["IapItemCode"] as string);
            if (iapCurrency != null)
            {
                item.TextCost = iapCurrency.formatedPriceOrPrice();
                item.HasLocalizedCost = true;
            }
            else if (!string.IsNullOrEmpty(text_cost))
            {
                item.TextCost = text_cost;
                item.HasLocalizedCost = true;
            }
        }



        if (item.IsSpecialOffers)
        {
            UpdateSpecialOfferItems(item);
        }

        if (!item.CostRefreshed && LibModel.BonusRedminQuestIsStarted() && LibModel.BonusRedminValueByCode(item.ItemCode) > 0)
        {
            item.CostRefreshed = true;

            Dictionary<string, object> buy_spice_config = LibProcessor.GetConfigItemByCode(item.ItemCode);

            if (buy_spice_config != null)
            {
                int defaultAmount = (int)buy_spice_config.GetValueOrDefault("spice_amount", 0);
                BuySpiceAction action = new BuySpiceAction(item.ItemCode, new Payments.PurchaseTransaction());
                string result = action.Execute(true, true, true, true);
                if(string.IsNullOrEmpty(result))
                {
                    item.ResourceAmount = action.SpiceAmount;
                    item.ResourceAmountOld = defaultAmount;
                }
            }
        }

        if (item.IsSubscription && item.SubscriptionIsActive)
        {
            int subscription_total_active_claimed = LibModel.get.GetFromOurWorldNoDry("user", "subscriptions", "total_active_claimed");
            item.SubscriptionDaysLeft = Mathf.Clamp(item.SubscriptionDays - subscription_total_active_claimed, 0, item.SubscriptionDays);
        }
    }
    /// <summary>
    /// Lists up to three inventory slots from config and computes CostOld as the value of their
    /// contents plus ResourceAmount. A positive special_percent first adds the bonus share of the
    /// amount: 1200 with 20 percent gives 1200 - 120000/120 = 200.
    /// </summary>
    private static void UpdateSpecialOfferItems(ShopItemDetails item)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);

        var inv_slot_str_names = new string[3] {"inventory_1_code", "inventory_2_code", "inventory_3_code"};
        var inv_cnt_str_names = new string[3] {"inventory_1_count", "inventory_2_count", "inventory_3_count"};

        var spsIngems = new System.Collections.Generic.List<ShopItemDetails.SpecialOfferItem>();
        item.SpecialOfferItems = spsIngems;

        int oldCostForSpsItems = 0;

        var percent = (int)config.GetValueOrDefault("special_percent", 0);
        if (percent > 0)
        {
            oldCostForSpsItems = item.ResourceAmount - ((item.ResourceAmount * 100) / (100 + percent));
        }

        for (int invSlotIdx = 0; invSlotIdx < inv_slot_str_names.Length; invSlotIdx++)
        {
            var invSlotStrName = inv_slot_str_names[invSlotIdx];
            var invCntStrName = inv_cnt_str_names[invSlotIdx];

            var itemCode = (int)config.GetValueOrDefault(invSlotStrName, -1);
            if (itemCode != -1) //valid code
            {
                var itemConfig = LibProcessor.GetConfigItemByCode(itemCode);

                ResourceType resType;
                int value;
                var subscrDays = 0;
                string itemName = string.Empty;

                var opts = (int)config.GetValueOrDefault(invCntStrName, 1);

                // A resource slot's v2 is subtracted from 100 to give the fill percent. The buy
                // amount is that share of the user's storage limit times the slot count, and its
                // spice price comes from a buy_resource_for_spice action check.
                if (EnumUtils.TryParse<ResourceType>(itemConfig.GetValueOrDefault("v1", string.Empty).ToString(), out resType))
                {
                    // emulate irl buy action for fetch total cost for ingems (or spice) amounts, for resources cost is determine at this point
                    int.TryParse(itemConfig.GetValueOrDefault("v2", string.Empty).ToString(), out value);
                    item.InventoryFillPercent = 100 - value;
                    var maxInvSz = LibModel.get.GetFromOurWorldNoDry("user", "limits", resType.ToString());
                    value = (100 - value) * maxInvSz / 100;
                    value *= opts; //multiple to slots option (all sps resources buyable by stacks

                    var actionConfig = new BasicAction(40101, 1, -1, new Dictionary<string, object>
                    {
                        {"resource", resType.ToString()},
                        {"amount", value}
                    }, "buy_resource_for_spice");
                    actionConfig.Execute(true);

                    var totalCost = (int)actionConfig.Parameters.GetValueOrDefault("spice_needed", 0);
                    oldCostForSpsItems += totalCost; // add resources cost, spice amount is sum(spice/ingems) at this point
                }
                else if (int.TryParse(itemConfig.GetValueOrDefault("v1", string.Empty).ToString(), out value))
                {
                    var spsItemConfig = LibProcessor.GetConfigItemByCode(value);
                    subscrDays = (int)spsItemConfig.GetValueOrDefault("subscription_days", 0);
                    itemName = L10N.Format("shop_item_" + value.ToString(), new object[] { subscrDays });
                    resType = ResourceType.spice;
                    value = (int)spsItemConfig.GetValueOrDefault("subscription_amount", 1) * opts;
                    oldCostForSpsItems += value; // add ingems cost, spice amount is sum(spice/ingems) at this point
                }

                // rounding process for big values goes here - for display only
                if (value > 10000) // 10k
                {
                    value -= value % 1000; // 1k
                }
                else if (value > 1000)
                {
                    value -= value % 100;
                }
                // rounding process end here

                spsIngems.Add(new ShopItemDetails.SpecialOfferItem(resType, value, itemName, opts, subscrDays));
            }
        }
        item.CostOld = oldCostForSpsItems + item.ResourceAmount;
    }

    /// <summary>
    /// Runtime version of the class 80100 progressive cost in InitShopForm, compared against the
    /// top-level limit: 0 at or above it, otherwise the CostProgressive entry at the built count.
    /// </summary>
    public static void UpdateDroneBayCost(ShopItemDetails item)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);
        int big_cog = LibModel.get.Get("user", "buildings", 80100.ToString());

        if (big_cog >= item.MaxBuildingsMaxLevel)
        {
            item.ItemCost.Value = 0;
        }
        else if (big_cog == 0)
        {
            item.ItemCost.Value = int.Parse((config["CostProgressive"] as string[])[0].ToString());
        }
        else
        {
            item.ItemCost.Value = int.Parse((config["CostProgressive"] as string[])[big_cog].ToString());
        }
    }

    /// <summary>
    /// Disables the item only when one of the check errors has the code "shield is not available
    /// now"; any other error, or none, leaves it enabled.
    /// </summary>
    public static bool UpdateShieldAvailability(ShopItemDetails item)
    {
        var action = new BuyShieldAction(item.ItemCode);
        var error = action.Execute(true, true, true, true);
        if (!string.IsNullOrEmpty(error))
        {
            foreach (var innerErr in action.errors)
            {
                var innerErrCode = innerErr.Value as Dictionary<string, object>;
                if (innerErrCode != null)
                {
                    if (innerErrCode.GetValueOrDefault("code", string.Empty).ToString() == "shield is not available now")
                        return true;
                }
            }
            return false;
        }

        return false;
    }

    /// <summary>
    /// A missing config never disables. Gold ore is disabled below the configured command-center
    /// level. Otherwise the spice cost is refreshed from a check run, and the item is disabled only
    /// when that run failed with one of the two limit error codes.
    /// </summary>
    public static bool UpdateBuyResourceItem(ShopItemDetails item)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);
        int cc_level = LibProcessor.get.current_view_cc_level();

        if (config == null)
            return false;

        bool is_gold_ore = config.GetValueOrDefault("Resource", string.Empty).ToString() ==
                               ResourceType.gold_ore.ToString();
        if (is_gold_ore && cc_level < ConfigConstants.gold_ore_storage_cc_level)
            return true;

        BuyResourceAction action = new BuyResourceAction(item.ItemCode);
        string result = action.Execute(true, true, true, true);
        item.ItemCost = new CostValueType(action.SpiceNeeded, ResourceType.spice);

        Dictionary<string, object> firstError = action.GetFirstNonInsufficientResourceErrorOrFirst();
        string errorCode = action.ErrorCode(firstError);
        
        if (!string.IsNullOrEmpty(result))
        {
            return errorCode == "storage or collector limit reached"
                || errorCode == "can't get more than limit";
        }

        return false;
    }

    /// <summary>
    /// Returns the config code of the highest-level class 40100 item, skipping items without
    /// class_id or classes and those tagged "pirates"; on equal levels the first one found stays,
    /// and 0 means none was found.
    /// </summary>
    protected int GetCommandCenterMaxCode()
    {
        Dictionary<string, object> config_items = Config.get.Value<Dictionary<string, object>>("items");

        int max_cc_lvl = 0;
        int command_center_max_code = 0;

        foreach (KeyValuePair<string, object> item in config_items)
        {
            Dictionary<string, object> item_config = item.Value as Dictionary<string, object>;
            string[] item_config_classes = item_config.GetValueOrDefault("classes", null) as string[];

            if (item_config == null || !item_config.ContainsKey("class_id") || item_config_classes == null || Array.IndexOf(item_config_classes, "pirates") != -1)
                continue;

            if ((int)item_config.GetValueOrDefault("class_id", 0) != 40100)
                continue;

            int level = (int)item_config.GetValueOrDefault("level", 0);
            if (level > max_cc_lvl)
            {
                max_cc_lvl = level;
                command_center_max_code = int.Parse(item.Key);
            }
        }

        return command_center_max_code;
    }

    /// <summary>
    /// During the tutorial it only pushes the existing total. Otherwise each counted category
    /// present in shopItems is recomputed: per item, current-level limit minus built count, e.g. 4
    /// and 1 give 3, with class 20100 capped at 1 and locked spaceport storage counted as 0.
    /// </summary>
    public void CheckNewShopBuildingsCount()
    {
        if (!LibModel.get.TutorialCompleted())
        {
            UpdateShopCounter();
            return;
        }
        _totalNumberOfAvailableShopBuildings = 0;

        for (int catIndex = 0; catIndex < _categoriesWithCounters.Length; ++catIndex)
        {
            ShopCategory curCategory = _categoriesWithCounters[catIndex];
            if (!shopItems.ContainsKey(curCategory))
                continue;

            int availableBuildings = 0;

            _numberOfAvailableBuildingsPerCategory[curCategory] = 0;

            foreach (ShopItemDetails details in shopItems[curCategory])
            {
                availableBuildings = details.MaxBuildingsCurrentLevel - details.BuildingsCount;

                if (availableBuildings > 0 && details.ItemClass == 20100)
                    availableBuildings = 1;

                if (SpaceportStorageDisabled(details))
                    availableBuildings = 0;

                _totalNumberOfAvailableShopBuildings += availableBuildings;

                _numberOfAvailableBuildingsPerCategory[curCategory] += availableBuildings;
            }
        }

        UpdateShopCounter();
    }

    protected void UpdateShopCounter()
    {
        // The counter reaches the form only when the shop button proxy exists and runs the
        // callback.
        SetupUIForm<UIFormShopButton>(new Action<UIFormProxy, UIEventArgs>((p, a) => {
            var form = p.GetFormInstance<UIFormShopButton>();
            if (form != null)
                form.SetNumberOfAvailableShopBuildings(_totalNumberOfAvailableShopBuildings);
        }), null, false);
    }

    /// <summary>
    /// Replaces any current child with the new BuyForSpiceTool, which all the prompt wrappers below
    /// rely on.
    /// </summary>
    protected BuyForSpiceTool AddBuyForSpiceTool()
    {
        BuyForSpiceTool buyForSpiceTool = new BuyForSpiceTool(View);
        buyForSpiceTool.SetupTool();
        AddChildTool(buyForSpiceTool);

        return buyForSpiceTool;
    }

    /// <summary>
    /// Replaces any current child; setup, yes, no and close callbacks go to the message box tool,
    /// and destroyOnYes is passed through.
    /// </summary>
    protected MessageBoxTool AddMessageBoxTool(bool modal, Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs setupCallbackArgs = null,
        Action<UIEventArgs> yesCallback = null, Action<UIEventArgs> noCallback = null, Action<UIEventArgs> closeCallback = null,
        bool destroyOnYes = true)
    {
        MessageBoxTool msgBoxTool = new MessageBoxTool(
            View,
            modal,
            setupCallback,
            setupCallbackArgs,
            yesCallback,
            noCallback,
            closeCallback,
            destroyOnYes
        );

        msgBoxTool.SetupTool();
        AddChildTool(msgBoxTool);

        return msgBoxTool;
    }

    protected void SetupMessageBoxNoButtons(string title, string message, string button)
    {
        // Packs title, message and button text into the setup arguments that SetupMsgBoxNoButtons
        // unpacks.
        AddMessageBoxTool(true, SetupMsgBoxNoButtons, new UIEventArgsWithObjects(null, title, message, button));
    }

    /// <summary>
    /// Stops if the arguments cannot be unpacked; otherwise it shows a no-button box whose first
    /// button text is the given label and whose second is empty.
    /// </summary>
    protected void SetupMsgBoxNoButtons(UIFormProxy proxy, UIEventArgs args)
    {
        string title;
        string message;
        string button;

        if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out message, out button))
            return;

        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(
                    UIFormMessageBox.ButtonsSetup.NoButtons,
                    title,
                    message,
                    null,
                    null,
                    UIFormMessageBox.WindowMode.Normal
                );
            form.SetupButtonsTexts(button, string.Empty);
        }
    }

    /// <summary>
    /// The user's own squad opened by its commander gets the description-edit mode; every other
    /// case opens the default info view.
    /// </summary>
    protected void AddSquadInfoTool(SyncData.SquadInfo squad)
    {
        SquadInfoTool squadInfoTool;

        if (squad.id == LibModel.get.OurSquadBasicInfo.id && LibModel.get.OurSquadBasicInfo.role == SyncData.SquadRole.squad_commander)
            squadInfoTool = new SquadInfoTool(View,
                                                squad,
                                                squad.id,
                                                UIFormSquadInfo.Mode.EditDescription,
                                                UIFormSquadInfo.ContentType.DescriptionEdit);
        else
            squadInfoTool = new SquadInfoTool(View, squad, squad.id);

        squadInfoTool.SetupTool();
        AddChildTool(squadInfoTool);
    }

    protected void SwitchToSquadWar()
    {
        // Has an effect only when the view is a BuilderMapView.
        BuilderMapView builderMapView = View as BuilderMapView;
        if (builderMapView != null)
            builderMapView.SwitchToSquadWarView();
    }

    /// <summary>
    /// Without detailed squad info, it reports new events only when the basic info shows an active
    /// or preparing war. With detailed info, an empty key means none, a key never saved means new,
    /// and otherwise any difference from the saved key means new.
    /// </summary>
    protected bool HasNewSquadwarEvents()
    {
        if (LibModel.get.OurSquadInfo == null)
        {
            if (LibModel.get.OurSquadBasicInfo != null && SyncData.WarStateIsActiveOrPreparing(LibModel.get.OurSquadBasicInfo.squad_war_state))
                return true;
            else
                return false;
        }

        string curState = LibModel.get.OurSquadInfo.GetAttacksAndStateKey();
        if (curState == LibModel.get.OurSquadInfo.GetAttacksAndStateEmptyKey())
            return false;

        if (!PlayerPrefsManager.HasKey(LAST_SQUADWAR_EVENT_KEY))
            return true;

        return curState != PlayerPrefsManager.GetString(LAST_SQUADWAR_EVENT_KEY);
    }

    /// <summary>
    /// Checks run in order, and the first failing one shows its message and stops: war active, user
    /// taking part, attack count not equal to the maximum, target not yet attacked by the user,
    /// target not under attack. Success sets the model flag, records stats, starts scan music and
    /// shows the scanning blur.
    /// </summary>
    protected void SquadWarAttack(SyncData.SquadWarMember target)
    {
        if (LibModel.get.OurSquadInfo == null)
            return;

        if (LibModel.get.OurSquadInfo.squad_war_state != SyncData.SquadWarState.active)
        {
            ShowMessage(GlobalConstants.FormSquadWarMainConstants.ResultsLabelText, MessageDetailsType.Normal);
            return;
        }

        SyncData.SquadWarMember ourData = LibModel.get.GetOurSquadWarMemberData();
        if (ourData == null)
        {
            ShowMessage(GlobalConstants.FormSelectedMemberInfoConstants.YouAreNotInWar, MessageDetailsType.Normal);
            return;
        }

        if (ourData.attacks_count == ConfigConstants.squad_war_max_attacks_count)
        {
            ShowMessage(GlobalConstants.FormSelectedMemberInfoConstants.AttacksFinished, MessageDetailsType.Normal);
            return;
        }

        if (!ourData.CanAttack(target.uid))
        {
            ShowMessage(GlobalConstants.FormSelectedMemberInfoConstants.AlreadyAttacked, MessageDetailsType.Normal);
            return;
        }

        if (target.UnderAttack())
        {
            ShowMessage(GlobalConstants.FormSelectedMemberInfoConstants.UnderAttack, MessageDetailsType.Normal);
            return;
        }

        SquadWarAttackAction action = new SquadWarAttackAction(target.uid);
        if (ExecuteAction(action))
        {
            LibModel.get.SquadWarAttack = true;
            StatUtils.get.squadWarAttack();
            MusicManager.get.StartScanMusic();
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, false, true, true);
        }
    }

    /// <summary>
    /// Stores the current key so HasNewSquadwarEvents returns false until the state or attacks
    /// change.
    /// </summary>
    protected void SaveLastSquadwarEvent()
    {
        if (LibModel.get.OurSquadInfo != null)
            PlayerPrefsManager.SetString(LAST_SQUADWAR_EVENT_KEY, LibModel.get.OurSquadInfo.GetAttacksAndStateKey());
    }

    /// <summary>
    /// Shows one message for the preparing, active or results state and then saves the key, so the
    /// state change itself is not reported again as new.
    /// </summary>
    protected virtual void SquadWarStateChangedHandler()
    {
        if (LibModel.get.OurSquadBasicInfo == null)
            return;

        SyncData.SquadWarState state = LibModel.get.OurSquadBasicInfo.squad_war_state;

        if (state == SyncData.SquadWarState.preparing)
            ShowMessage(GlobalConstants.DialogStrings.SquadwarStartPrepare, MessageDetailsType.Normal);
        else if (state == SyncData.SquadWarState.active)
            ShowMessage(GlobalConstants.DialogStrings.SquadwarStartActive, MessageDetailsType.Normal);
        else if (state == SyncData.SquadWarState.results)
            ShowMessage(GlobalConstants.DialogStrings.SquadwarStartResults, MessageDetailsType.Normal);

        SaveLastSquadwarEvent();
    }

    /// <summary>
    /// On success it records whether a squad-war base is visited, shows the loading blur and
    /// destroys this tool; on failure ExecuteAction already showed the error and the method also
    /// logs it.
    /// </summary>
    protected void Visit(string uid, string name = null, bool isBot = false, bool squadwarBase = false, int squad_id = -1)
    {
        VisitAction action = new VisitAction(uid, name, isBot, squadwarBase, squad_id);
        if (ExecuteAction(action))
        {
            LibModel.get.SquadWarVisit = squadwarBase;
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
            Destroy();
        }
        else
            zalleZo.Error(this, "Error executing visit to uid " + uid + ", name " + name);
    }

    /// <summary>
    /// An empty ident logs and shows a not-available message. Otherwise a one-entry JSON object
    /// holding the ident is encrypted once the protocol is ready, turned into URL-friendly base64
    /// and run as a ProcessUrlAction. The view count, blur screen and Destroy all happen inside
    /// that callback, so they may run later.
    /// </summary>
    protected void PlayReplay(string replay_ident, bool squadWar = false)
    {
        zalleZo.Debug(this, "Trying to play replay " + replay_ident + ". Squadwar? " + squadWar.ToString());
        if (!string.IsNullOrEmpty(replay_ident))
        {
            zalleZo.Debug(this, "Playing replay " + replay_ident);

            var attacker = new Dictionary<string, string>
            {
                { "replay_ident", replay_ident },
            };

            ProtocolCipher.get.waitForProtocolOrExecuteImmediately(delegate
            {
                ProtocolCipher.get.Encrypt(Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(attacker), delegate(byte[] ciphertext)
                {
                    LibModel.get.SquadWarReplay = squadWar;
                    var url = CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext));
                    var action = new ProcessUrlAction(url, url);
                    action.Execute();
                    TVHelper.get.IncreaseViewCount(replay_ident);
                    App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, false, true);
                    Destroy();
                });
            });
        }
        else
        {
            zalleZo.Error(this, "Replay ident is null");
            ShowMessage(GlobalConstants.SquadErrorCodes.ReplayIsNotAvailable, MessageDetailsType.Normal);
        }
    }

    /// <summary>
    /// Needs the user to be in a squad, a squad object on the view and at least one squad building
    /// of level one; the request is sent and the detailed squad info reset only when the action
    /// returns no error, and every failure is only logged.
    /// </summary>
    protected void StopSquadWar()
    {
        MapObject ourSquad = View.FindSquad();
        if (LibModel.get.IsInSquad && ourSquad != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            SquadStopWarAheadOfScheduleAction action = new SquadStopWarAheadOfScheduleAction(ourSquad.Code, ourSquad.State, ourSquad.ObjectId, LibModel.get.squadId);
            string error = action.Execute();
            if (String.IsNullOrEmpty(error))
            {
                View.SendActions();
                LibModel.get.ResetOurSquadDetailedInfo();
                zalleZo.Info(this, "Done stopping war");
            }
            else
                zalleZo.Error(this, "Error stopping squad war: " + error);
        }
        else
            zalleZo.Error(this, "No squad found");
    }

    /// <summary>
    /// Reads a bool from the arguments and does nothing if it is absent. On cooldown it shows the
    /// time until next_squad_msg_at, e.g. 600 minus 480 gives 120 seconds; otherwise it opens the
    /// send-message tool as a child.
    /// </summary>
    protected void CommanderMessageHandler(UIEventArgs args)
    {
        bool onCooldown;
        if (UIEventArgsWithObj.GetParamBool(args, out onCooldown))
        {
            if (onCooldown)
            {
                int next_squad_msg_at = LibModel.get.GetFromOurWorldNoDry("user", "stats", "next_squad_msg_at");
                int serverTimeSec = SyncQueue.get.serverTimeSec;

                int diff = next_squad_msg_at - serverTimeSec;
                ShowMessage(string.Format(GlobalConstants.FormSquadControlConstants.TapCooldownMessage, FormUtility.FormatSeconds(diff, false, false)), MessageDetailsType.Normal);
            }
            else
            {
                SendMessageToSquadTool tool = new SendMessageToSquadTool(View);
                tool.SetupTool();
                AddChildTool(tool);
            }
        }
    }

    /// <summary>
    /// Replaces the child with a levels tool for the given squad and returns it.
    /// </summary>
    protected SquadLevelsTool AddSquadLevelsTool(SyncData.SquadInfo squad)
    {
        RemoveChildTool();

        SquadLevelsTool levelsTool = new SquadLevelsTool(View, squad);
        levelsTool.SetupTool();
        AddChildTool(levelsTool);

        return levelsTool;
    }

    protected SquadRequestTool AddSquadDonateRequestTool(bool squadWar, Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs setupCallbackArgs = null,
        Action<UIEventArgs> applyCallback = null, Action<UIEventArgs> cancelCallback = null)
    {
        SquadRequestTool reqTool = new SquadRequestTool(View, squadWar, setupCallback, setupCallbackArgs, applyCallback, cancelCallback);
        reqTool.SetupTool();
        AddChildTool(reqTool);

        return reqTool;
    }

    /// <summary>
    /// Acts only for a SquadBuilderMapObject when squad chat is available and the squad id is
    /// non-zero, and does nothing when the building is full. A positive last-request time goes
    /// through the request-now spice prompt with SendRequestDonate as the callback; otherwise the
    /// request is sent directly. A message is shown only when chat is unavailable.
    /// </summary>
    protected void ReinforcementRequest(MapObject squad)
    {
        bool isSquadConnected = SmartFoxManager.isInstantinated && SmartFoxManager.get.isSquadChatAvailable();

        if (squad as SquadBuilderMapObject != null
                && isSquadConnected
                && LibModel.get.squadId != 0
           )
        {
            SquadBuilderMapObject squadObj = squad as SquadBuilderMapObject;
            if (squadObj != null && !squadObj.Full())
            {
                int lastRequestTime = squadObj.GetLastRequestTime();

                if (lastRequestTime > 0)
                {
                    RequestNowAction action = new RequestNowAction(squadObj.Code, squadObj.State, squadObj.ObjectId);

                    ExecuteRequestNowWithPrompt(action, new CallbackObject(SendRequestDonate), null);
                }
                else
                    SendRequestDonate(null);
            }
        }
        else
            if (!isSquadConnected)
            ShowMessage(GlobalConstants.DialogStrings.ConnectingFail);
    }

    /// <summary>
    /// Empty here; subclasses send the donation request.
    /// </summary>
    protected virtual void SendRequestDonate(object obj)
    {
    }

    /// <summary>
    /// Sets the highlight target to class 45200 with "build" before the message box appears, so the
    /// yes callback finds that target in place.
    /// </summary>
    protected void BuildSquadMessage(Action<UIEventArgs> yesCallback)
    {
        View.ResetHighlightClassAndAction();
        View.SetHighlightClassAndAction(45200, "build");
        AddMessageBoxTool(true, SetupMessageBoxForBuildSquad, null, yesCallback);
    }

    protected void SetupMessageBoxForBuildSquad(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form == null)
            return;

        form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose,
            GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation,
            GlobalConstants.FormSquadControlConstants.NoSquad,
            YesParam.OpenShopArmy);
        form.SetupButtonsTexts(GlobalConstants.DialogStrings.Show, string.Empty);
    }

    /// <summary>
    /// This and the following wrappers share one pattern: a new BuyForSpiceTool replaces the
    /// current child, and the matching Internal method on it runs the action and any purchase
    /// prompt, then calls the callback with param.
    /// </summary>
    public void ExecuteActionWithChecksAndPrompts(ActionBase action, CallbackObject cb = null, object param = null)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteActionWithChecksAndPromptsInternal(action, cb, param);
    }

    public void ShowBuySpiceDialog(CostValueType res)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ShowBuySpiceDialogInternal(res);
    }

    public void ExecuteBoostActionWithPrompt(BoostAction action, string boostPrompt, CallbackObject afterCb, object param, string title)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteBoostActionWithPromptInternal(action, boostPrompt, afterCb, param, title);
    }

    public void ExecuteRequestNowWithPrompt(RequestNowAction action, CallbackObject afterCb, object param)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteRequestNowWithPromptInternal(action, afterCb, param);
    }

    public void ExecuteFinishNowWithPrompt(FinishNowAction action, CallbackObject afterCb = null, object param = null)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteFinishNowWithPromptInternal(action, afterCb, param);
    }

    public void ExecuteFinishProductionNowWithPrompt(FinishProductionNow action, CallbackObject afterCb = null, object param = null)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteFinishProductionNowWithPromptInternal(action, afterCb, param);
    }

    public void ExecuteBuyShieldWithPrompt(BuyShieldAction action, CallbackObject cb, object param)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteBuyShieldWithPromptInternal(action, cb, param);
    }

    public void ExecuteBuyResourceWithPrompt(BuyResourceAction action, CallbackObject cb, object param = null)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteBuyResourceWithPromptInternal(action, cb, param);
    }

    public void ExecuteBuyResourceAmountWithPrompt(BuyResourceForSpiceAction action, CallbackObject cb, object param)
    {
        BuyForSpiceTool tool = AddBuyForSpiceTool();
        tool.ExecuteBuyResourceAmountWithPromptInternal(action, cb, param);
    }

    /// <summary>
    /// Returns during the tutorial or when no message_code is present. The code itself is passed as
    /// the message with "localized" set, so the popup localizes it; the keys are added to the
    /// caller's dictionary.
    /// </summary>
    public void ClickedForInfoPopupHandler(UIEventArgs args)
    {
        Dictionary<string, object> popup_info_params;
        UIEventArgsWithObj.GetParamT(args, out popup_info_params);

        if (!LibModel.get.TutorialCompleted())
            return;

        if (!popup_info_params.ContainsKey("message_code"))
            return;

        string message_code = popup_info_params["message_code"].ToString();
        string message = message_code;

        if (string.IsNullOrEmpty(message))
            return;

        popup_info_params.Add("message", message);
        popup_info_params.Add("localized", true);

        open_popup(popup_info_params);
    }

    /// <summary>
    /// Same flow as ClickedForInfoPopupHandler, for callers that already hold the dictionary.
    /// </summary>
    public void OnClickedForPopupHandler(Dictionary<string, object> params_)
    {
        if (!LibModel.get.TutorialCompleted())
            return;

        if (!params_.ContainsKey("message_code"))
            return;

        string message_code = params_["message_code"].ToString();
        string message = message_code;

        if (string.IsNullOrEmpty(message))
            return;

        params_.Add("message", message);
        params_.Add("localized", true);
        open_popup(params_);
    }

    /// <summary>
    /// Adds up reinforcement cost per resource, time, and unit counts per class over factories
    /// producing "units" that are flagged NewFactory, skipping those with no cost data; uranium
    /// costs of 100 and 50 on two factories give 150.
    /// </summary>
    protected ReinforceData GetAllReinforceUnits()
    {
        ReinforceData result = new ReinforceData();
        result.ReinforceCost = new Dictionary<ResourceType, CostValueType>();
        result.ReinforceUnits = new Dictionary<int, int>();

        for (int i = 0; i < View.Factories.Count; ++i)
        {
            FactoryBuilderMapObject fact = View.Factories[i] as FactoryBuilderMapObject;

            if (fact != null && fact.ProductionType == "units" && fact.NewFactory)
            {
                ReinforceData reinforceData = fact.GetReinforceCostAndTime();
                if (reinforceData.ReinforceCost == null)
                    continue;

                foreach (KeyValuePair<ResourceType, CostValueType> cost in reinforceData.ReinforceCost)
                {
                    if (!result.ReinforceCost.ContainsKey(cost.Key))
                        result.ReinforceCost[cost.Key] = new CostValueType(0, cost.Key);

                    result.ReinforceCost[cost.Key].Value += cost.Value.Value;
                }

                result.Time += reinforceData.Time;

                foreach (KeyValuePair<int, int> unit in reinforceData.ReinforceUnits)
                {
                    if (!result.ReinforceUnits.ContainsKey(unit.Key))
                        result.ReinforceUnits[unit.Key] = 0;

                    result.ReinforceUnits[unit.Key] += unit.Value;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Only AddRecharge can fill the data, so the cost holds at most a uranium entry and no units.
    /// </summary>
    protected ReinforceData GetEnergyData()
    {
        ReinforceData result = new ReinforceData();
        result.ReinforceUnits = new Dictionary<int, int>();
        result.ReinforceCost = new Dictionary<ResourceType, CostValueType>();

        AddRecharge(result);

        return result;
    }

    /// <summary>
    /// Skips when there is no ship, when it is full or a full recharge is running, or while it is
    /// being built. Otherwise it flags energy and sets the uranium cost to the recharge action's
    /// Cost, replacing any earlier uranium entry.
    /// </summary>
    protected void AddRecharge(ReinforceData data)
    {
        if (View.Ship == null || View.Ship.FullOrFullRechargeInProgress() || View.Ship.GetObjStateBasedOnState() as BuildingProcessState != null)
            return;

        data.Energy = true;

        RechargeAllAction action = new RechargeAllAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
        action.Execute(true, true, true, true);

        data.ReinforceCost[ResourceType.uranium] = new CostValueType(0, ResourceType.uranium);

        data.ReinforceCost[ResourceType.uranium].Value += action.Cost;
    }

    /// <summary>
    /// An activatable class 90200 ship hides the energy button, shows activate only in builder mode
    /// and returns before the indicator is touched. Otherwise the energy button is shown; when
    /// nothing needs recharging it switches to finish text if a recharge is running, or hides the
    /// button. The ship colour follows GetShipIndicatorColor.
    /// </summary>
    public void UpdateShipReinforceIndicatorAndButton()
    {
        SetupUIForm<UIFormUnitsLimit>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormUnitsLimit>();
            if (form != null)
            {
                if (View.Ship != null && View.Ship.ClassId == 90200
                    && View.Ship.CanBeActivated())
                {
                    form.HideEnergyReinforcementButton();
                    BuilderMapView bmv = View as BuilderMapView;
                    if (bmv != null && bmv.Mode == BuilderMode.builder)
                        form.ShowActivateButton();
                    return;
                }
                else
                {
                    form.ShowEnergyReinforcementButton();

                    ReinforceData energy = GetEnergyData();
                    if (energy.ReinforceCost == null || (energy.ReinforceUnits.Count == 0 && !energy.Energy))
                    {
                        List<DeployedUnits> units = GetEnergyInQueue();

                        if (units != null && units.Count > 0)
                            form.SetFinishEnergyProductionText();
                        else
                            form.HideEnergyReinforcementButton();
                    }
                }

                ColorsValues shipIndicatorColor = ColorsValues.Green;

                form.MaxEnergy = GetMaxEnergy();
                shipIndicatorColor = GetShipIndicatorColor();

                form.SetupShipIndicator(shipIndicatorColor);
            }
        }), null, false);
    }

    /// <summary>
    /// When nothing needs reinforcing, it shows finish text if units are queued and hides the
    /// button otherwise. The indicator is green when built equals the limit, yellow when built plus
    /// in-production equals it, and red otherwise: a limit of 20 with 15 built and 5 in production
    /// gives yellow.
    /// </summary>
    public void UpdateUnitsReinforceIndicatorAndButton()
    {
        SetupUIForm<UIFormUnitsLimit>(new Action<UIFormProxy, UIEventArgs>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormUnitsLimit>();
            if (form != null)
            {
                form.ShowReinforcementButton();

                ReinforceData reinforce = GetAllReinforceUnits();
                if (reinforce.ReinforceCost == null || (reinforce.ReinforceUnits.Count == 0 && !reinforce.Energy))
                {
                    List<DeployedUnits> units = GetAllUnitsInQueues();

                    if (units != null && units.Count > 0)
                        form.SetFinishProductionText();
                    else
                        form.HideReinforcementButton();
                }

                ColorsValues unitsReinforceIndicatorColor = ColorsValues.Green;
                FactoriesData factoriesData = GetTotalFactoriesData();
                if (factoriesData.TotalLimit == factoriesData.BuiltUnits)
                    unitsReinforceIndicatorColor = ColorsValues.Green;
                else
                if (factoriesData.TotalLimit == factoriesData.BuiltUnits + factoriesData.ProductionUnits)
                    unitsReinforceIndicatorColor = ColorsValues.Yellow;
                else
                    unitsReinforceIndicatorColor = ColorsValues.Red;

                form.SetupReinforceAllIndicator(unitsReinforceIndicatorColor);
            }
        }), null, false);
    }

    /// <summary>
    /// Merges queued units across all factories by unit class, so two factories queuing 3 and 4 of
    /// one class give a single entry of 7.
    /// </summary>
    protected List<DeployedUnits> GetAllUnitsInQueues()
    {
        List<DeployedUnits> result = new List<DeployedUnits>();

        for (int i = 0; i < View.Factories.Count; ++i)
        {
            List<KeyValuePair<int, int>> factoryUnits = OrderAction.UnitsInQueue(View.Factories[i].ObjectId);

            if (factoryUnits != null && factoryUnits.Count > 0)
            {
                for (int j = 0; j < factoryUnits.Count; ++j)
                {
                    DeployedUnits existResult = result.Find(u => u.UnitClass == factoryUnits[j].Key);
                    if (existResult == null)
                        result.Add(new DeployedUnits(factoryUnits[j].Key, factoryUnits[j].Value, 0, LibProcessor.GetUnitLevelByClass(factoryUnits[j].Key)));
                    else
                        existResult.UnitsCount += factoryUnits[j].Value;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Represents a running ship recharge as one entry with class -1 and the energy flag set, or
    /// returns an empty list.
    /// </summary>
    protected List<DeployedUnits> GetEnergyInQueue()
    {
        List<DeployedUnits> result = new List<DeployedUnits>();

        if (View.Ship != null && View.Ship.GetObjStateBasedOnState() as WorkingProcessState != null)
            result.Add(new DeployedUnits(-1, View.Ship.Recharges(), 0, 0, energy:true));

        return result;
    }

    /// <summary>
    /// No ship, or a full one, is green; a ship that is not full is yellow while a full recharge is
    /// running and red otherwise.
    /// </summary>
    protected ColorsValues GetShipIndicatorColor()
    {
        bool isFull = View.Ship == null || View.Ship.Full();
        if (!isFull)
        {
            if (View.Ship.FullOrFullRechargeInProgress())
                return ColorsValues.Yellow;
            else
                return ColorsValues.Red;
        }
        else
            return ColorsValues.Green;
    }

    /// <summary>
    /// Totals built units, units in production lines and unit limits over factory builder objects
    /// only.
    /// </summary>
    protected FactoriesData GetTotalFactoriesData()
    {
        FactoriesData result = new FactoriesData();

        for (int i = 0; i < View.Factories.Count; ++i)
        {
            FactoryBuilderMapObject fact = View.Factories[i] as FactoryBuilderMapObject;

            if (fact == null)
                continue;

            result.BuiltUnits += fact.Total();
            result.ProductionUnits += fact.Line();
            result.TotalLimit += fact.GetLimit();
        }

        return result;
    }

    /// <summary>
    /// With nothing to reinforce, queued units open the instant-finish tool and an empty queue only
    /// shows a message; otherwise the reinforcement tool opens. Either tool replaces the current
    /// child.
    /// </summary>
    protected void ShowReinforcementTool(ReinforceData reinforceData, List<DeployedUnits> unitsInQueue, int spiceNeeded, bool ship = false)
    {
        if (reinforceData.ReinforceCost == null || (reinforceData.ReinforceUnits.Count == 0 && !reinforceData.Energy))
        {
            if (unitsInQueue == null || unitsInQueue.Count == 0)
            {
                ShowMessage(GlobalConstants.DialogStrings.NothingToReinforce);
                return;
            }

            RemoveChildTool();

            InstantFinishUnitsTool finishUnitsTool = new InstantFinishUnitsTool(View, unitsInQueue, spiceNeeded, ship);
            finishUnitsTool.SetupTool();
            AddChildTool(finishUnitsTool);
        }
        else
        {
            RemoveChildTool();

            ReinforcementTool reinforcementTool = new ReinforcementTool(View, reinforceData, ship);
            reinforcementTool.SetupTool();
            AddChildTool(reinforcementTool);
        }
    }

    /// <summary>
    /// Sums the spice needed for a finish-production check on every factory that is currently
    /// working.
    /// </summary>
    protected int GetSpiceForFinishUnitsProduction()
    {
        int totalSpiceForAccelerate = 0;

        for (int i = 0; i < View.Factories.Count; ++i)
        {
            if (View.Factories[i].GetObjStateBasedOnState() as WorkingProcessState != null)
            {
                FinishProductionNow action = new FinishProductionNow(View.Factories[i].Code, View.Factories[i].State, View.Factories[i].ObjectId);
                action.Execute(true, true, true, true);
                totalSpiceForAccelerate += action.SpiceNeeded;
            }
        }

        return totalSpiceForAccelerate;
    }

    /// <summary>
    /// Gives 0 unless the ship is currently recharging.
    /// </summary>
    protected int GetSpiceForFinishEnergyRecharging()
    {
        int totalSpiceForAccelerate = 0;

        if (View.Ship != null && View.Ship.GetObjStateBasedOnState() as WorkingProcessState != null)
        {
            FinishNowAction action = new FinishNowAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
            action.Execute(true, true, true, true);

            totalSpiceForAccelerate += action.SpiceNeeded;
        }

        return totalSpiceForAccelerate;
    }

    /// <summary>
    /// Converts the hit point's x and z to a grid cell and uses the same neighbourhood search as
    /// clicks.
    /// </summary>
    protected void ControlHighlightOnMouseMove(Vector3 hit)
    {
        Int2 hiruPos = Int2.CreateFromFloat(hit.x, hit.z, true);
        MapObject object_ = FindObjectForPosition(hiruPos);

        CheckHighlight(object_);
    }

    /// <summary>
    /// Keeps the highlight when the same object is hovered again. It moves the highlight when a
    /// different valid object is found, and clears it when there is no object, the object ignores
    /// highlighting, or it has no game object.
    /// </summary>
    protected void CheckHighlight(MapObject selectedObject)
    {
        if (selectedObject != null && !selectedObject.IgnoreHighlight() && selectedObject.GameObject != null)
        {
            if (selectedObject != _higlightObject)
            {
                RemoveHighlight(_higlightObject);
                _higlightObject = selectedObject;
                _higlightObject.StartHighlight();
            }
        }
        else
        {
            RemoveHighlight(_higlightObject);
            _higlightObject = null;
        }
    }
    private void RemoveHighlight(MapObject obj)
    {
        if (obj != null)
        {
            obj.RemoveHighlight();
        }
    }

    /// <summary>
    /// The only object currently highlighted by CheckHighlight, or null.
    /// </summary>
    private MapObject _higlightObject = null;
}
