/*
 * Runs the tutorial dialog on the map view. It builds the tutorial form proxy, hooks up the form's
 * close and OK events, and shows the form on "TopCanvas" either when the app's intro completes or
 * after the form's own delay once ShowGUIDelayed runs. Closing the message passes the form's cut
 * scene to a parent tool if there is one, fires the one-shot callback stored by
 * AsteroidBeforeBattle, then destroys the tool. rec_ach_check reads a quest's achievement dialog
 * config and has the view highlight targets through the active MainBuilderTool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = System.Object;

public class TutorialDialogsTool : ToolBase
{
    public TutorialDialogsTool(MapView view) : base(view)
    {
        CameraCallbacksHere = true;
    }

    protected override void Initialize()
    {
        // UnsubscribeToEvents removes these same two handlers, so both methods must be changed
        // together.
        App.get.IntroCompletedCallback += ShowTutorialMessage;

        LibProcessor.get.ShowGUI += ShowGUIHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        // Each singleton is touched only if isInstantinated reports it exists.
        if (App.isInstantinated)
        {
            App.get.IntroCompletedCallback -= ShowTutorialMessage;
        }

        if (LibProcessor.isInstantinated)
        {
            LibProcessor.get.ShowGUI -= ShowGUIHandler;
        }
    }
    public override void AddForm(string type)
    {
        if (type == typeof(UIFormTutorial).Name)
        {
            UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormTutorial));
            AddFormProxy(proxy);
            // The form instance is created with the result of LibModel.get.TutorialCompleted() as
            // its argument.
            proxy.CreateFormInstant(LibModel.get.TutorialCompleted());
            SetupUIForm<UIFormTutorial>(SetupFormTutorial);
        }      
    }

    Job _delayToShowFormJob;
    void SetupFormTutorial(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormTutorial form = proxy.GetFormInstance<UIFormTutorial>();

        if (form != null)
        {
            Subscribe(form.CloseEvent, CloseFormWithParamsHandler);
            Subscribe(form.OkEvent, OkFormWithParamsHandler);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormTutorial).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormTutorial>();
     }

    protected override void ShowGUIDelayed()
    {
        base.ShowGUIDelayed();

        UIFormTutorial form = GetForm<UIFormTutorial>();
        // A Delay of 0 skips the timed display, leaving ShowTutorialMessage as the way this tool
        // shows the form.
        if (form == null || form.Delay == 0)
            return;

        // Any running job is killed first so only one timer is pending, and a second call restarts
        // the wait.
        KillDelayJob();

        _delayToShowFormJob = new Job(DelayJobRoutine(form.Delay));
    }

    /// <summary>
    /// Checks Time.time once per frame until the delay has passed. For example, with delay 3
    /// started at 10.0, the form shows on the first frame at or after 13.0. When
    /// skip_tutor_on_start is 1, it exits without showing.
    /// </summary>
    IEnumerator DelayJobRoutine(int delay)
    {
        if( ConfigConstants.skip_tutor_on_start == 1 )
            yield break ;

        float started = Time.time;

        while (Time.time - started < delay)
        {
            yield return null;
        }

        // The proxy is fetched again after the wait because the form may have been removed in the
        // meantime.
        UIFormProxy proxy = GetFormProxy<UIFormTutorial>();
        if( proxy != null )
            proxy.ShowOrHide(true, "TopCanvas", null, null);
    }

    void ShowTutorialMessage()
    {
        UIFormProxy proxy = GetFormProxy<UIFormTutorial>();
        if (proxy == null)
            return;

        proxy.ShowOrHide(true, "TopCanvas", null, null);
    }

    void KillDelayJob()
    {
        if (_delayToShowFormJob != null && _delayToShowFormJob.running)
        {
            JobHelper.kill_job(_delayToShowFormJob);

        }
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // Clears any stored close callback without calling it.
        RemoveCloseMessageCallback();
        KillDelayJob();

        base.Destroy(stopAllJobs);
    }

    protected override void OnCloseMessage()
    {
        if (ParentTool != null)
        {
            // Hands the form's CutScene to the parent tool before the callback fires and the tool
            // is destroyed.
            SetupUIForm<UIFormTutorial>((p, a) => 
            {
                UIFormTutorial f = p.GetFormInstance<UIFormTutorial>();
                if (f != null)
                {
                    ParentTool.UpdateCutScene(f.CutScene);
                }                
            });  
        }

        OnCloseMessageCallback();

        Destroy(false);
    }

    MapObject _closeMessageCallbackObj;
    Action<MapObject> _closeMessageCallback;

    void OnCloseMessageCallback()
    {
        // Runs only when both a callback and its object are set, and clears them afterwards so
        // each registration fires at most once.
        if (_closeMessageCallback != null && _closeMessageCallbackObj != null)
        {
            _closeMessageCallback(_closeMessageCallbackObj);

            RemoveCloseMessageCallback();
        }
    }

    void RemoveCloseMessageCallback()
    {
        _closeMessageCallbackObj = null;
        _closeMessageCallback = null;
    }

    /// <summary>
    /// Stores the callback and runs the quest action. If the action does not execute, or
    /// _lastShowMessageId has no value after sending, the callback fires at once. Otherwise it
    /// waits for OnCloseMessage.
    /// </summary>
    internal void AsteroidBeforeBattle(int missionCode, MapObject obj, Action<MapObject> closeMessageCallback)
    {
        _closeMessageCallbackObj = obj;
        _closeMessageCallback = closeMessageCallback;

        var queryAction = new ExecuteQuestAction(missionCode);

        bool execute = ExecuteAction(queryAction);
        if (!execute)
        {
            OnCloseMessageCallback();
            return;
        }

        View.SendActions();

        if(!_lastShowMessageId.HasValue)
        {
            OnCloseMessageCallback();
            return;
        }
    }

    protected override void rec_ach_check(Dictionary<string, object> params_)
    {
        // A missing id reads as 0, which ends the method.
        int quest_code = (int)params_.GetValueOrDefault("id", 0 );
        if (quest_code == 0)
            return;

        Dictionary<string, object> quest = LibProcessor.GetConfigQuestByCode(quest_code);

        if (quest == null)
            return;

        int ach_id = (int)quest.GetValueOrDefault("check_ach_id", 0);

        Dictionary<string, object> recBuildingDialog = LibProcessor.GetConfigRecAchDialogByCode(ach_id);

        if (recBuildingDialog == null)
            return;

        close_message(null);

        // Highlighting happens only when the active tool is a MainBuilderTool.
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if (tool == null)
            return;

        tool.KillJimCall();

        // Missing keys fall back to -1, an empty action, true and false. forms_and_widgets becomes
        // null unless its value is a dictionary.
        int arrow_class_id = (int)recBuildingDialog.GetValueOrDefault("arrow_class_id", -1);
        string arrow_action = recBuildingDialog.GetValueOrDefault("arrow_action", string.Empty).ToString();
        bool move_to_obj = (bool)recBuildingDialog.GetValueOrDefault("move_to_obj", true);

        Dictionary<string, object> forms_and_widgets = recBuildingDialog.GetValueOrDefault("forms_and_widgets", string.Empty) as Dictionary<string, object>;
        View.SetupHighlight(arrow_class_id, arrow_action, move_to_obj, forms_and_widgets, (bool)recBuildingDialog.GetValueOrDefault("max_level", false));
        
        close_message(null);
    }
}
