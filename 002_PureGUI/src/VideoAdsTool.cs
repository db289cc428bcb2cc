/*
 * Offers a rewarded video through UIFormShowVideo. AddForm shows the form as modal, and InitForm
 * wires its Close, No and Yes events and shows the buttons only if a dry run of GetVideoReward
 * passes. Yes starts the ad. The static UnityAdsHelper events then report the outcome: a finished
 * ad grants the reward and animates the spice amount, while a skipped or failed ad opens a "watch
 * till end" message box. No stores a suppression time in player prefs and closes the tool.
 */
using UnityEngine;

public class VideoAdsTool : ToolBase
{
    public VideoAdsTool(MapView view) : base(view) { }

    /// <summary>
    /// NoHandler writes an int under this key, holding a server time in seconds.
    /// </summary>
    public const string DONT_SHOW_VIDEO_PREFS_KEY = "dont_show_video";

    /// <summary>
    /// The UnityAdsHelper events are static, so these handlers stay attached after the tool is gone
    /// unless UnsubscribeToEvents runs.
    /// </summary>
    protected override void Initialize()
    {
        UnityAdsHelper.onFinished += onFinishedEvent;
        UnityAdsHelper.onSkipped += onSkippedEvent;
        // onFailedEvent is attached to onFailed, so a failed ad raises its own message box.
        UnityAdsHelper.onFailed += onFailedEvent;
    }

    /// <summary>
    /// Must remove exactly the three handlers added in Initialize, or a static event keeps calling
    /// into a destroyed tool.
    /// </summary>
    protected override void UnsubscribeToEvents()
    {
        UnityAdsHelper.onFinished -= onFinishedEvent;
        UnityAdsHelper.onSkipped -= onSkippedEvent;
        UnityAdsHelper.onFailed -= onFailedEvent;
    }

    void onFailedEvent()
    {
        AddMessageBoxTool(true, WatchTillEndSetup, null, null, null, null, true);
    }

    void onSkippedEvent()
    {
        AddMessageBoxTool(true, WatchTillEndSetup, null, null, null, null, true);
    }

    void WatchTillEndSetup(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            // The box shows a single Yes button, relabelled Ok, with an error title and the
            // watch-till-end text.
            form.SetMessage(UIFormMessageBox.ButtonsSetup.Yes, GlobalConstants.DialogStrings.Error,
                GlobalConstants.FormShowVideoConstants.WatchTillEnd);
            form.SetupYesButtonText(GlobalConstants.DialogStrings.Ok);
        }
    }

    /// <summary>
    /// The first Execute(true) call returns an error string and a null or empty one lets the flow
    /// continue; Execute(false) then applies the reward and SendActions pushes it.
    /// </summary>
    void onFinishedEvent()
    {
        var videoRewardAction = new GetVideoReward();

        var err = videoRewardAction.Execute(true);
        if (string.IsNullOrEmpty(err) == false)
        {
            zalleZo.Warn(this, $"onFinishedEvent -> err: {err}");
            // On a failed dry run the tool closes itself with no reward and no form update.
            Destroy(false);
            return;
        }

        videoRewardAction.Execute(false);
        View.SendActions(true);

        // The lambda captures videoRewardAction, so the counter and animation show the SpiceReward
        // left by the two Execute calls above.
        SetupUIForm<UIFormShowVideo>((proxy, a) =>
        {
            var form = proxy.GetFormInstance<UIFormShowVideo>();
            if (form == null)
                return;

            form.XCounter.CounterValue = videoRewardAction.SpiceReward.Value;
            form.StartAnimation(videoRewardAction.SpiceReward.Value);
        });

        // Without a started video quest, the form keeps the reward animation but loses its Yes and
        // No buttons.
        if (LibModel.VideoQuestIsStarted() == false)
        {
            SetupUIForm<UIFormShowVideo>((proxy, a) =>
            {
                var form = proxy.GetFormInstance<UIFormShowVideo>();
                if (form == null)
                    return;

                form.HideButtons();
            });
        }
    }

    public override void AddForm(string type)
    {
        // Only the UIFormShowVideo name is handled, and any other type string is ignored.
        if (type == typeof(UIFormShowVideo).Name)
        {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormShowVideo));
            AddFormProxy(formProxy);
            SetupUIFormAndSetModal<UIFormShowVideo>(InitForm, null, true, false);
            formProxy.ShowOrHide(true);
        }
    }

    private void InitForm(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormShowVideo>();
        if (form == null)
            return;

        Subscribe(form.CloseEvent, CloseHandler);
        Subscribe(form.NoEvent, NoHandler);
        Subscribe(form.YesEvent, YesHandler);

        // The buttons are shown only when this Execute() call returns no error.
        var videoRewardAction = new GetVideoReward();
        // A fresh GetVideoReward instance is checked each time the form is set up, and only its
        // dry run is called here.
        var err = videoRewardAction.Execute(true);

        if (string.IsNullOrEmpty(err))
            form.ShowButtons();
        else
            form.HideButtons();

        form.BottomText.text = string.Format(GlobalConstants.FormShowVideoConstants.BottomLabelText,
            ConfigConstants.video_ads_redmins_min,
            ConfigConstants.video_ads_redmins_max);
    }

    private void YesHandler(UIEventArgs args)
    {
        fxUnityAds.ShowAd();

        // The buttons are hidden as soon as the ad is started, so Yes cannot be pressed again
        // while it plays.
        SetupUIForm<UIFormShowVideo>((proxy, a) =>
        {
            var form = proxy.GetFormInstance<UIFormShowVideo>();
            if (form == null)
                return;

            form.HideButtons();
        });
    }

    private void NoHandler(UIEventArgs args)
    {
        // Stores current server seconds plus a fixed offset, for example 1000 becomes 605800.
        PlayerPrefsManager.SetInt(DONT_SHOW_VIDEO_PREFS_KEY,
            SyncQueue.Instance.serverTimeSec + 604800);

        StatUtils.Instance.sendUserAdsOut();

        Destroy(false);
    }

    private void CloseHandler(UIEventArgs args)
    {
        // Unlike NoHandler, closing writes no prefs value.
        Destroy(false);
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormShowVideo).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormShowVideo>();
    }
}
