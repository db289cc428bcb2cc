/*
 * Shows a scrollable list of QuestDetails and passes its events outward. OnEnable sets the title
 * and loading captions, shows the loading caption and attaches handlers to AllQuestsScrollList's
 * ScrollInitialized and ScrollToCompleted events. OnDisable detaches both, and two flags stop
 * repeated enables from attaching a handler twice. Refresh marks the first non-recommended quest
 * before passing the list to the scroll. When the scroll initializes, the loading caption is
 * hidden and ScrollInitializedEvent is raised. Button handlers parse an integer from the clicked
 * FX_Btn's ContentString and pass it through GetRewardEvent, OptionalStepEvent or
 * OfferChallengeEvent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormTaskManager : UIForm
{
    /// <summary>
    /// Holds the same text as the name of the public OnAchievements method.
    /// </summary>
    public const string GOOGLE_PLUS_HANDLER = "OnAchievements";

    public FxText TitleTextSprite;
    public FxText AllQuestsScrollLoadingTextSprite;
    public UIScrollList AllQuestsScrollList;

    public UIAction GetRewardEvent = new UIAction();
    public UIAction OptionalStepEvent = new UIAction();
    public UIAction OfferChallengeEvent = new UIAction();
    public UIAction ScrollInitializedEvent = new UIAction();
    public UIAction ScrolledToEvent = new UIAction();
    public UIAction CloseEvent = new UIAction();
    public UIAction AchievementEvent = new UIAction();

    /// <summary>
    /// Set by the Subscribe methods and cleared by the Unsubscribe methods, so each enable cycle
    /// attaches a handler at most once.
    /// </summary>
    bool _subscribedToAllQuestsScrollInitialized = false;
    bool _subscribedToScrollToCompleted = false;

    protected override void OnEnable()
    {
        base.OnEnable();

        TitleTextSprite.text = GlobalConstants.FormTaskManagerConstants.TitleText;
        AllQuestsScrollLoadingTextSprite.text = GlobalConstants.FormTaskManagerConstants.LoadingText;
        AllQuestsScrollLoadingTextSprite.gameObject.SetActive(true);

        SubscribeToAllQuestsScrollInitialized();
        SubscribeToScrollToCompleted();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromAllQuestsScrollPopulated();
        UnsubscribeFromScrollToCompleted();
    }

    public override void FormClosed()
    {
        base.FormClosed();
        AllQuestsScrollList.RemoveInvisibleWidgets();
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        AllQuestsScrollList.gameObject.SetActive(true);
    }

    /// <summary>
    /// Null is ignored, which leaves the scroll unchanged. The flags are written on the caller's
    /// list before Cast and ToList build the new list handed to the scroll, so the scroll receives
    /// the flagged items.
    /// </summary>
    public void Refresh(List<QuestDetails> quests)
    {
        if (quests == null)
        {
            return;
        }
        ControlFirstNotRecommendedAchievement(quests);
        AllQuestsScrollList.Refresh(quests.Cast<IScrollItemData>().ToList());
    }

    /// <summary>
    /// Walks the whole list and writes the flag on every quest, so flags left over from an earlier
    /// Refresh are cleared. Only the first quest whose IsRecommended is false gets true. For
    /// IsRecommended [true, false, false] the flags become [false, true, false], and an
    /// all-recommended list leaves every flag false.
    /// </summary>
    private void ControlFirstNotRecommendedAchievement(List<QuestDetails> quests)
    {
        if (quests == null)
        {
            return;
        }
        QuestDetails quest;
        bool founded = false;
        for (int i = 0; i < quests.Count; i++)
        {
            quest = quests[i];
            if (!quest.IsRecommended && !founded)
            {
                quest.first_not_recommended_achievement = true;
                founded = true;
            }
            else
            {
                quest.first_not_recommended_achievement = false;
            }
        }
    }

    public void Close()
    {
        InvokeUIAction(CloseEvent);
    }

    public void OnAchievements()
    {
        InvokeUIAction(AchievementEvent);
    }

    /// <summary>
    /// Forwards the button's ContentString as an int. A sender that is not an FX_Btn, or content
    /// that does not parse such as "abc", raises nothing. For ContentString "42" the event carries
    /// 42.
    /// </summary>
    void GetRewardClicked(object sender)
    {
        FX_Btn uiButton = sender as FX_Btn;
        if (uiButton == null)
        {
            return;
        }
        int optionalAction = 0;
        if (int.TryParse(uiButton.ContentString, out optionalAction))
        {
            InvokeUIAction(GetRewardEvent, new UIEventArgsWithObj(this, optionalAction));
        }
    }

    /// <summary>
    /// Same parsing as GetRewardClicked, feeding OptionalStepEvent.
    /// </summary>
    void OptionalStepClicked(object sender)
    {
        FX_Btn uiButton = sender as FX_Btn;
        if (uiButton == null)
        {
            return;
        }
        int optionalAction = 0;
        if (int.TryParse(uiButton.ContentString, out optionalAction))
        {
            InvokeUIAction(OptionalStepEvent, new UIEventArgsWithObj(this, optionalAction));
        }
    }

    /// <summary>
    /// Same parsing again, feeding OfferChallengeEvent with the parsed value as the offered user
    /// id.
    /// </summary>
    void OfferChallengeClicked(object sender)
    {
        FX_Btn uiButton = sender as FX_Btn;
        if (uiButton == null)
        {
            return;
        }
        int offerUserId = 0;
        if (int.TryParse(uiButton.ContentString, out offerUserId))
        {
            InvokeUIAction(OfferChallengeEvent, new UIEventArgsWithObj(this, offerUserId));
        }
    }

    void ShowAchievements_PureMessage(object sender)
    {
        MonoSingleton<SocialAPI>.get.showAchievementGUI();
    }

    /// <summary>
    /// Completion comes back through ScrollToCompleted, which raises ScrolledToEvent.
    /// </summary>
    public void ScrollToAchievement(int achievementToClaimIndex)
    {
        AllQuestsScrollList.ScrollTo(achievementToClaimIndex, true);
    }

    public void UnlockScroll()
    {
        AllQuestsScrollList.Unlock();
    }

    public void LockScroll()
    {
        AllQuestsScrollList.Lock();
    }

    void SubscribeToAllQuestsScrollInitialized()
    {
        if (_subscribedToAllQuestsScrollInitialized)
        {
            return;
        }
        AllQuestsScrollList.ScrollInitialized += AllQuestsScrollInitialized;
        _subscribedToAllQuestsScrollInitialized = true;
    }

    /// <summary>
    /// Clears the flag even if no handler was attached, because removing an absent delegate leaves
    /// the event unchanged.
    /// </summary>
    void UnsubscribeFromAllQuestsScrollPopulated()
    {
        AllQuestsScrollList.ScrollInitialized -= AllQuestsScrollInitialized;
        _subscribedToAllQuestsScrollInitialized = false;
    }

    /// <summary>
    /// Hides the loading caption that OnEnable showed, then notifies listeners.
    /// </summary>
    void AllQuestsScrollInitialized(UIScrollList scroll)
    {
        AllQuestsScrollLoadingTextSprite.gameObject.SetActive(false);
        InvokeUIAction(ScrollInitializedEvent);
    }

    void SubscribeToScrollToCompleted()
    {
        if (_subscribedToScrollToCompleted)
        {
            return;
        }
        AllQuestsScrollList.ScrollToCompleted += ScrollToCompleted;
        _subscribedToScrollToCompleted = true;
    }

    void UnsubscribeFromScrollToCompleted()
    {
        AllQuestsScrollList.ScrollToCompleted -= ScrollToCompleted;
        _subscribedToScrollToCompleted = false;
    }

    void ScrollToCompleted(UIScrollList obj)
    {
        InvokeUIAction(ScrolledToEvent, null, true);
    }
}
