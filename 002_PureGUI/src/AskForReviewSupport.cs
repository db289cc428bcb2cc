/*
 * Decides when to show an in-app rate-this-game dialog and stores the player's answer in encrypted
 * player prefs. ShowRateMeDialogIfNeed shows the dialog at once when forced. Otherwise it runs
 * CheckAskForReviewDialog, whose callback shows the dialog only after several gates pass: builder
 * state, no sync, an idle player, enough days since install, a recent won battle, enough fame and
 * a day interval since the last ask. Showing the dialog subscribes to the three fxSupportManager
 * answer events, and each handler unsubscribes, rewrites the stored AskForReviewData and sends a
 * stat. The static flags ShowRateMeThisSession and JustFromBattleAndWon are shared by these paths
 * and are cleared as the checks use them.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AskForReviewSupport
{
    /// <summary>
    /// This class only ever sets this to false, in CheckAskForReviewDialog. After that, non-forced
    /// calls to ShowRateMeDialogIfNeed return at once for the rest of the session.
    /// </summary>
    public static bool ShowRateMeThisSession = true;
    /// <summary>
    /// This class only sets this to true, in SetJustFromBattleAndWonFlag, and never reads it.
    /// </summary>
    public static bool FirstTimeUpdateControlForRateMe = true;

    /// <summary>
    /// CheckAskForReviewDialog reports false unless this is set. It clears the flag again on the
    /// install-age, version-change, first-ask and already-answered paths.
    /// </summary>
    public static bool JustFromBattleAndWon;

    /// <summary>
    /// Stops the handlers being added twice when the dialog is shown more than once before any
    /// answer arrives.
    /// </summary>
    private static bool _subscribedToFxSupportManagerEvents;

    /// <summary>
    /// The "never" answer stores never_chosen = true, so later checks stop at the
    /// already_reviewed/never_chosen test.
    /// </summary>
    private static void OnAskForReviewDontAskAgain()
    {
        UnsubscribeFromFxSupportManagerEvents();
        SetAskForReviewDataPrefsAfterDialogFinished(DateTime.Now, false, true);
        MonoSingleton<StatUtils>.get.sendRateMeDialogDontAskAgain();

    }

    /// <summary>
    /// The "later" answer leaves both flags false, so later prompts depend only on fame, ask_count
    /// and the day-interval list.
    /// </summary>
    private static void OnAskForReviewRemindMeLater()
    {
        UnsubscribeFromFxSupportManagerEvents();
        SetAskForReviewDataPrefsAfterDialogFinished(DateTime.Now);
        MonoSingleton<StatUtils>.get.sendRateMeDialogRemindMeLater();
    }

    /// <summary>
    /// Opening the market stores already_reviewed = true, which stops every later non-forced
    /// prompt.
    /// </summary>
    private static void OnAskForReviewOpenMarket()
    {
        UnsubscribeFromFxSupportManagerEvents();
        SetAskForReviewDataPrefsAfterDialogFinished(DateTime.Now, true);
        MonoSingleton<StatUtils>.get.sendRateMeDialogOpenMarket();
    }

    private static void SubscribeToFxSupportManagerEvents()
    {
        if (_subscribedToFxSupportManagerEvents)
        {
            return;
        }

        fxSupportManager.askForReviewDontAskAgainEvent += OnAskForReviewDontAskAgain;
        fxSupportManager.askForReviewRemindMeLaterEvent += OnAskForReviewRemindMeLater;
        fxSupportManager.askForReviewWillOpenMarketEvent += OnAskForReviewOpenMarket;

        _subscribedToFxSupportManagerEvents = true;
    }

    /// <summary>
    /// Every answer handler calls this first, so one dialog leads to one handled answer. Clearing
    /// the flag lets the next ShowAskForReviewDialog subscribe again.
    /// </summary>
    private static void UnsubscribeFromFxSupportManagerEvents()
    {
        fxSupportManager.askForReviewDontAskAgainEvent -= OnAskForReviewDontAskAgain;
        fxSupportManager.askForReviewRemindMeLaterEvent -= OnAskForReviewRemindMeLater;
        fxSupportManager.askForReviewWillOpenMarketEvent -= OnAskForReviewOpenMarket;

        _subscribedToFxSupportManagerEvents = false;
    }

    /// <summary>
    /// force skips the session flag and every gate in CheckAskForReviewDialog.
    /// </summary>
    public static void ShowRateMeDialogIfNeed(bool force = false)
    {
        if (force)
        {
            ShowAskForReviewDialog();

            return;
        }

		if (!ShowRateMeThisSession)
        {
            return;
        }

        // The callback shows the dialog only when the check reports true.
        _checkAskForReviewDialogAction = delegate (bool res)
        {
            if (res)
            {
                ShowAskForReviewDialog();
            }
        };

	    CheckAskForReviewDialog(_checkAskForReviewDialogAction);
    }

    private static void ShowAskForReviewDialog()
    {
        // Subscribing before the dialog opens ensures an answer raised by it reaches the handlers.
        SubscribeToFxSupportManagerEvents();

        string message;
        // Passed in empty. The out message carries the failure reason when askForReview returns
        // false.
        string alternativeConsoleMessage = string.Empty;

        bool dialogWasShown = MonoSingleton<fxSupportManager>.get.askForReview(GlobalConstants.AskForReviewConstants.DialogTitle,
            GlobalConstants.AskForReviewConstants.DialogDescription, GlobalConstants.AskForReviewConstants.OpenButtonText,
            GlobalConstants.AskForReviewConstants.LaterButtonText, GlobalConstants.AskForReviewConstants.NeverButtonText,
            alternativeConsoleMessage, out message);

        if (!dialogWasShown)
        {
            zalleZo.Error("[AskForReviewSupport -> ShowRateMeDialogIfNeed -> CheckAskForReviewDialog -> dialogWasShown == false]", message);

            MonoSingleton<StatUtils>.get.sendRateMeDialogShowError(message);
        }
        else
        {
            MonoSingleton<StatUtils>.get.sendRateMeDialogShowSuccess();
        }
    }

    /// <summary>
    /// Does a read-modify-write of the stored record inside the read callback. ask_count counts
    /// asks within the current build: the same version_number gives count + 1, otherwise it
    /// restarts at 1. For example, a stored count of 2 in the same build becomes 3, and after an
    /// update it becomes 1.
    /// </summary>
    private static void SetAskForReviewDataPrefsAfterDialogFinished(DateTime date, bool opened = false, bool never = false)
    {
        ReadAskForReviewPrefs(data =>
        {
            data = data ?? new AskForReviewData();

            data.ask_count = data.version_number == BuildSettings.VERSION_NUMBER ? data.ask_count + 1 :1;
            // UNIX seconds. CheckAskForReviewDialog later subtracts this from the current
            // timestamp to get the days since the last ask.
            data.lastAskDate = DateTimeUtils.GetCurrentUNIXTimestamp();
            data.never_chosen = never;
            data.already_reviewed = opened;
            data.version_number = BuildSettings.VERSION_NUMBER;

            string json = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(data);

            PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", json, () => { });
        });
    }

    /// <summary>
    /// Passes null to cb when the key is absent or the stored string is empty, as it is after a
    /// version-change reset. Otherwise cb receives the record deserialized from JSON.
    /// </summary>
    public static void ReadAskForReviewPrefs(Action<AskForReviewData> cb)
    {
        if (!PlayerPrefsManager.HasKey("ask_for_review_data"))
        {
            cb(null);

            return;
        }

        PlayerPrefsManager.GetStringEncrypted("ask_for_review_data", (val) =>
        {
            if (string.IsNullOrEmpty(val))
            {
                cb(null);

                return;
            }

            var data = (AskForReviewData)Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(val, 0, typeof(AskForReviewData));
            
            cb(data);
        });
    }

    public static void ResetJustFromBattleAndWonFlag()
    {
        JustFromBattleAndWon = false;
    }

    /// <summary>
    /// Also sets FirstTimeUpdateControlForRateMe back to true.
    /// </summary>
    public static void SetJustFromBattleAndWonFlag()
    {
        JustFromBattleAndWon = true;
        FirstTimeUpdateControlForRateMe = true;
    }

    private static Action<bool> _checkAskForReviewDialogAction;

    private static void CheckAskForReviewDialog(Action<bool> cb)
    {
        // Leaves every flag untouched so a later call can try again. The idle test uses
        // min_unactive_seconds_interval, default 5. For example, a last touch at 100.0 s realtime
        // checked at 103.0 s gives 3 < 5, so the result is false.
        if (!MonoSingleton<App>.isInstantinated || MonoSingleton<App>.get.AppState != AppState.Builder || MonoSingleton<App>.get.IsSyncInProgress
            || (Time.realtimeSinceStartup - MonoSingleton<TouchControl>.get.LastTouchTime < LibProcessor.GetReviewOpts("min_unactive_seconds_interval", 5)))
        {
            cb(false);

            return;
        }

		// The install time is kept as a plain string of UNIX seconds. A missing or non-numeric
		// value skips the install-age check.
		string installedForRateStr = PlayerPrefsManager.GetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE);
	    int installedForRate;

        if (!string.IsNullOrEmpty(installedForRateStr) && int.TryParse(installedForRateStr, out installedForRate))
        {
	        // Only whole days count. For example, 4.5 days gives Days = 4, which is under the
	        // default 5, so prompting closes for this session.
	        var elapsedTime = new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - installedForRate);
	        var elapsedDays = elapsedTime.Days;

			if (elapsedDays < LibProcessor.GetReviewOpts("min_days_difference_after_game_first_start_time", 5))
	        {
		        ResetJustFromBattleAndWonFlag();
				ShowRateMeThisSession = false;
				cb(false);

				return;
	        }
        }

		ReadAskForReviewPrefs(data =>
        {
            // After a build change, the install time is reset to now and the record is erased. The
            // minimum-days wait then starts over for the new version, and the next check finds no
            // record.
            if (data != null && data.version_number != BuildSettings.VERSION_NUMBER)
            {
                PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp().ToString());

                cb(false);
	            ResetJustFromBattleAndWonFlag();
	            PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", string.Empty, () => { });

                return;
            }

            if (!JustFromBattleAndWon)
            {
                cb(false);

                return;
            }

            // From here on, every outcome closes prompting for this session.
            ShowRateMeThisSession = false;

            // With no record or zero asks, only fame (default 500) gates the first prompt.
            if (data == null || data != null && data.ask_count == 0)
            {
                if (ClassSingleton<LibProcessor>.get.fame() < LibProcessor.GetReviewOpts("min_fame_count", 500))
                {
                    cb(false);
                }
                else
                {
                    cb(true);
                }

                ResetJustFromBattleAndWonFlag();

                return;
            }

            if (data.already_reviewed || data.never_chosen)
            {
                ResetJustFromBattleAndWonFlag();
                cb(false);

                return;
            }

            // Unlike the first-ask branch, this path leaves JustFromBattleAndWon set.
            if (ClassSingleton<LibProcessor>.get.fame() < LibProcessor.GetReviewOpts("min_fame_count", 500))
            {
                cb(false);

                return;
            }

            var elapsedTime = new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - data.lastAskDate);

            // Day intervals indexed by the number of asks so far. An empty list means no waiting.
            string[] daysIntervalToShow = LibProcessor.GetReviewOpts("rate_me_days_interval_to_show",
                GlobalConstants.AskForReviewConstants.RateMeDaysIntervalToShow);

            if (daysIntervalToShow.Length == 0)
            {
                cb(true);

                return;
            }

            int daysInterval;

            // The index is ask_count - 1, clamped to the last entry. For example, with intervals
            // {3, 7, 14}, ask_count 2 picks 7 and ask_count 5 picks 14.
            if (!int.TryParse(data.ask_count - 1 >= daysIntervalToShow.Length ? daysIntervalToShow[daysIntervalToShow.Length-1] : daysIntervalToShow[data.ask_count - 1], out daysInterval))
            {
                return;
            }

            // Compares the whole days since lastAskDate with that interval. For example, 9 days
            // against 7 gives true.
            if (elapsedTime.Days >= daysInterval)
            {
                cb(true);
            }
            else
            {
                cb(false);
            }
        });
    }
}
