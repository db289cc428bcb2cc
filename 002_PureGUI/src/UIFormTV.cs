/*
 * Shows a scrolling list of TV attack records, with a popup menu for an attacker or defender and a
 * swipe transition between pages. Attack lists enter through RefreshScroll, which shows the empty
 * or loading text until the scroll list reports it is populated. The attacker and defender
 * handlers open ButtonsMenu with Visit and ViewSquad actions built from that side's uid and squad
 * id, and _tvWidget with _isAttackerMenu records which side is open. Swipe clears the content and
 * makes child canvas groups follow the root until SwipeEndHandler restores them. Actions and
 * navigation are raised as UIAction events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UIFormTV : UIForm
{
	public UIButtonsMenu ButtonsMenu;
	public Vector2 attackerMenuOffset;
	public Vector2 defenderMenuOffset;
	public UIScrollList Scroll;
    public GameObject scrollButtons;
	/// <summary>
	/// This holds the last non-empty attack list, already cast for the scroll list, so
	/// RefreshScroll() can send it again.
	/// </summary>
	private List<IScrollItemData> _scrollData;

	public FxText title;
	public FxText Level;
	public FxText emptyText;
    public FxText LoadingText;
	public UIAction CloseEvent = new UIAction();
	public UIAction ShareEvent = new UIAction();
	public UIAction ReplayEvent = new UIAction();
	public UIAction VisitEvent = new UIAction();
	public UIAction ViewSquadEvent = new UIAction();
	public UIAction ScrollLimitEvent = new UIAction();
	public UIAction AfterFormOpenedEvent = new UIAction();

	public UIAction NextSwipeEvent = new UIAction();
	public UIAction PreviousSwipeEvent = new UIAction();
	public UIAction SwipeInTheMiddleEvent = new UIAction();
	//widgets
	private UITVItemWidget _tvWidget;
	/// <summary>
	/// Together with _tvWidget this picks which side's name, uid and squad id the open menu uses;
	/// _tvWidget is null whenever no menu is open.
	/// </summary>
	private bool _isAttackerMenu;
	public string HideOnSwipeGroupId;

	public Animator SwipeAnimator;
	public CanvasGroup Root;

	/// <summary>
	/// These are the child groups whose ignoreParentGroups a swipe turned off, so
	/// RestoreCanvasGroups can turn it back on.
	/// </summary>
	private List<CanvasGroup> _canvasGroups = new List<CanvasGroup>();
	/// <summary>
	/// This is true from Swipe until SwipeEndHandler, and swipe gestures are ignored while it is
	/// set.
	/// </summary>
	private bool _swipe;

	protected override void Awake()
	{
		base.Awake();
		Scroll.ScrollLimit += ScrollLimitHadler;
		Scroll.ScrollMoved += ScrollMovedHandler;
        Scroll.ScrollPopulated += ScrollPopulated;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// This puts the canvas groups back if the form is disabled in the middle of a swipe.
		RestoreCanvasGroups();
	}

	protected override void OnDestroy()
	{
		// The same three handlers subscribed in Awake are detached before the base teardown.
		Scroll.ScrollLimit -= ScrollLimitHadler;
		Scroll.ScrollMoved -= ScrollMovedHandler;
        Scroll.ScrollPopulated -= ScrollPopulated;
		base.OnDestroy();
	}

	private void ScrollLimitHadler(bool first)
	{
		// Hitting either end of the list raises the same event, since the first flag is ignored.
		InvokeUIAction(ScrollLimitEvent);
	}

    private void ScrollPopulated(UIScrollList scroll)
    {
        // The loading text shown by RefreshScroll stays up until this point.
        LoadingText.gameObject.SetActive(false);
        scrollButtons.SetActive(!scroll.ContentSizeLessThenScrollSize);
    }

	private void ScrollMovedHandler(UIScrollList scroll)
	{
		// Any scroll movement closes the open menu.
		CloseMenu();   
	}

	private void OnWidgetClick(object sender)
	{
		CloseMenu();
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		InvokeUIAction(AfterFormOpenedEvent,new UIEventArgs(this));
	}

	#region BaseMethods
	protected override void OnEnable()
	{
		base.OnEnable();
		title.text    = GlobalConstants.FormTVConstants    .TVText;
		emptyText.text = GlobalConstants.FormTVConstants   .EmptyText;
		LoadingText.text = GlobalConstants.DialogStrings.Loading;
	} 
	#endregion

	public void RefreshScroll()
	{
		// This resolves to the IScrollItemData overload and sends the stored list again.
		RefreshScroll(_scrollData);
	}
    public void RefreshScroll(List<SyncData.TVAttack> attacks)
    {
        // A null or empty list shows the empty text, clears the scroll and keeps the old
        // _scrollData. Otherwise the loading text shows and the scroll buttons stay hidden until
        // ScrollPopulated.
        bool empty = attacks == null || attacks.Count == 0;
        emptyText.gameObject.SetActive(empty);
        LoadingText.gameObject.SetActive(!empty);
        scrollButtons.SetActive(false);
        if (empty)
        {
            Scroll.Clear();
        }
        else
        {
            _scrollData = attacks.Cast<IScrollItemData>().ToList();
            // _scrollData is a List<IScrollItemData>, so this calls the overload that refreshes
            // the scroll list, not itself.
            RefreshScroll(_scrollData);
            Scroll.gameObject.SetActive(true);
        }
    }

	public void CloseMenu(bool animation = true)
	{
		ButtonsMenu.Hide(animation);
		// With _tvWidget cleared, the next handler call opens a menu instead of closing one.
		_tvWidget = null;
	}

	private void OnAttackerMenuHandler(UITVItemWidget widget)
	{
		// Asking for the same widget's attacker menu again closes it. A different widget, or the
		// defender side of the same one, moves the menu there instead.
		if(_tvWidget == widget && _isAttackerMenu)  
		{   
			CloseMenu();
			return;
		}
		_tvWidget = widget;
		_isAttackerMenu = true; 

		// The attacker and defender menus differ only in their offset from the widget.
		ButtonsMenu.SetupButtonsWidgetCustomCenter(_tvWidget.rectTransform, Scroll, attackerMenuOffset,  true, UIButtonsMenu.VerticalAlingmentMode.Bottom, GetMenuActions());
		ButtonsMenu.Show();
	}

	private void OnDefenderMenuHandler(UITVItemWidget widget)
	{
		if(_tvWidget == widget && !_isAttackerMenu)  
		{   
			CloseMenu();
			return;
		}
		_tvWidget = widget;
		_isAttackerMenu = false;   

		ButtonsMenu.SetupButtonsWidgetCustomCenter(_tvWidget.rectTransform, Scroll, defenderMenuOffset,  true, UIButtonsMenu.VerticalAlingmentMode.Bottom, GetMenuActions());
		ButtonsMenu.Show();
	}

	private void MenuItemClicked(object sender)
	{
		FX_Btn btn = sender as FX_Btn;
		// With a sender that is not a button, or with no menu open, the menu just closes without
		// animation.
		if(btn == null || _tvWidget == null)
		{
			CloseMenu(false);
			return;
		}
		int squadId = 0;
		string name;
		//if item is TVAttack
		var item = _tvWidget.ScrollItemData as SyncData.TVAttack;
		if (item == null) return;
		if (_isAttackerMenu)
		{
			name = item.attacker_name;
			squadId = item.attacker_squad_id;
		}
		else
		{
			name = item.defender_name;
			squadId = item.defender_squad_id;
		}
		// Visit sends the chosen side's name and ViewSquad sends its squad id. Any other content
		// raises nothing, and every path ends by closing the menu.
		var content = btn.ContentString;
		if (content == GlobalConstants.SelectedItemMenuConstants.Visit)
		{
			InvokeUIAction(VisitEvent, new UIEventArgsWithObj(this, name));
		}
		else if (content == GlobalConstants.SelectedItemMenuConstants.ViewSquad)
		{
			InvokeUIAction(ViewSquadEvent, new UIEventArgsWithObj(this, squadId));
		}
	
		CloseMenu(false);   
	}

	private string[] GetMenuActions()
	{
		var actions = new List<string>();
		var item = _tvWidget.ScrollItemData as SyncData.TVAttack;
		int squadId;
		string uid;
		if (_isAttackerMenu)
		{
			squadId = item.attacker_squad_id;
			uid = item.attacker_uid;
		}
		else
		{
			squadId = item.defender_squad_id;
			uid = item.defender_uid;
		}
		// Visit is offered only when the uid is not the local player's, and ViewSquad only when
		// the squad id is non-zero; the local player with squad 0 gets an empty action list.
		if (!UserInfo.get.CheckOurNameOrUid(uid)) actions.Add(GlobalConstants.SelectedItemMenuConstants.Visit);
		if (squadId != 0) actions.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);

		return actions.ToArray();
	}

	public void RefreshScroll(List<IScrollItemData> data)
	{
		Scroll.Refresh(data);
	}

	private void OnReplay(SyncData.TVAttack attack)
	{
		InvokeUIAction(ReplayEvent, new UIEventArgsWithObj(this, attack));
	}

	private void OnShare(SyncData.TVAttack attack)
	{
		InvokeUIAction(ShareEvent, new UIEventArgsWithObj(this, attack));
	}

	public void OnClose()
	{
		InvokeUIAction(CloseEvent);
	}

	public void SetLevelText(int level)
	{
		// The level is formatted into the building-upgrade counter text.
		Level.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, level.ToString());
	}

	private void SwipeHandler(int sign)
	{
		// Gestures are ignored during a swipe or before the tutorial is completed.
		if (_swipe || !ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}
		// A positive sign goes to the next page; zero or a negative sign goes to the previous one.
		if(sign > 0)
		{
			NextSwipeClick();
		}
		else
		{
			PreviousSwipeClick();
		}
	}

	public void NextSwipeClick()
	{
		SwipeGoNext();
	}

	private void SwipeGoNext(int? direction = null)
	{
		// Button presses pass no direction, so the event carries null arguments.
		InvokeUIAction(NextSwipeEvent, direction.HasValue ? new UIEventArgsWithObj(this, direction.Value) : null);
		Swipe(false);
	}

	public void PreviousSwipeClick()
	{
		SwipeGoPrevious();
	}

	private void SwipeGoPrevious(int? direction = null)
	{
		InvokeUIAction(PreviousSwipeEvent, direction.HasValue ? new UIEventArgsWithObj(this, direction.Value) : null);
		Swipe(true);
	}

	public void Swipe(bool right = true)
	{
		// Next calls Swipe(false), which sets swipe_direction to 1; previous calls Swipe(true),
		// which sets 0.
		int direction = right ? 0 : 1;
		DisableChildCanvasGroups();
		if (SwipeAnimator != null)
		{
			SwipeAnimator.SetInteger("swipe_direction", direction);
			SwipeAnimator.SetTrigger("swipe");
		}
		_swipe = true;
		HideOnSwipeGroup();
	}

	private void DisableChildCanvasGroups()
	{
		foreach (CanvasGroup canvasGroup in GetCanvasGroups())
		{
			// Root is skipped, as is any group already following its parents. The others are
			// switched to follow their parents, so Root's alpha and interactivity apply to them
			// during the animation.
			if(canvasGroup == Root || !canvasGroup.ignoreParentGroups)continue;
			canvasGroup.ignoreParentGroups = false;
			_canvasGroups.Add(canvasGroup);
		}
	}

	private CanvasGroup[] GetCanvasGroups()
	{
		return Root.GetComponentsInChildren<CanvasGroup>(true);
	}

	private void SwipeInTheMiddleHandler()
	{
		InvokeUIAction(SwipeInTheMiddleEvent);
	}

	/// <summary>
	/// This ends the swipe state: the child groups are restored, new swipes are allowed and the
	/// hidden group is shown again.
	/// </summary>
	private void SwipeEndHandler()
	{
		RestoreCanvasGroups();
		_swipe = false;
		ShowOnSwipeGroup();
	}

	private void RestoreCanvasGroups()
	{
		// Once the form is destroyed the stored groups are left alone.
		if (IsFormDestroyed)
		{
			return;
		}
		foreach (var canvasGroup in _canvasGroups)
		{
			if (canvasGroup == null) continue;
			canvasGroup.ignoreParentGroups = true;
		}
	}

	public void HideOnSwipeGroup()
	{
		// The list is cleared and the loading text shown until the next RefreshScroll or
		// ScrollPopulated hides it.
		Scroll.Clear();
		DisableLogicalGroup(HideOnSwipeGroupId);
        LoadingText.gameObject.SetActive(true);
		emptyText.gameObject.SetActive(false);
        scrollButtons.SetActive(false);
	}

	public void ShowOnSwipeGroup()
	{
		EnableLogicalGroup(HideOnSwipeGroupId);
	}
}
