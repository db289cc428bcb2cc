/*
 * Fills in one squad-war member entry and forwards its six action buttons to callbacks the owner
 * assigns. OnEnable sets the button captions, and Setup rebuilds everything else from the member
 * data, the side (enemy or own) and the war state. That covers the colors, the name label and its
 * size, the units-inside badge, and the star and flag rows. Select and Deselect both simply rerun
 * Setup with the same data. Each On* handler is meant for a button and raises its matching
 * callback through InvokeCallback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AsteroidBubbleSquadWar : MonoBehaviour 
{
	/// <summary>
	/// Assigned by the owner; a callback left null makes its button do nothing, because
	/// InvokeCallback skips it.
	/// </summary>
	public Callback VisitClicked;
	public Callback DonateClicked;
	public Callback EditBaseClicked;
	public Callback AttackClicked;
	public Callback RequestClicked;
	public Callback ResultsClicked;
	
	public Color enemyHintColor;
	public Color defaultHintColor;
	public FxFontStyle defaultTextStyle;
	public FxFontStyle enemyTextStyle;
	public Image hintBack;
	public LayoutElement infoLayoutElement;
	public float PlayerNameOverWidth = -5.0f;
	public int hintBackOversize = 10;
	public Image hintArray;
	
	public FxText playerName;
	
	public GameObject visitButton;
	public GameObject editButton;
	public GameObject donateButton;
	public GameObject requestButton;
	public GameObject resultButton;
	public GameObject attackButton;
	
	public FxText visitButtonText;
	public FxText editButtonText;
	public FxText donateButtonText;
	public FxText requestButtonText;
	public FxText resultButtonText;
	public FxText attackButtonText;
	
	public GameObject actions;
	
	public FxText unitsInsideText;
	
	public RectTransform unitsInside;
	public int unitsInsideOversize = 10;
	
	public GameObject starsGroup;
	
	public GameObject flagsGroup;
	
	public List<GameObject> stars;
	public List<GameObject> flags;
	
	public ItemsAnimator actionsAnimator;

	private float? _playerLevelBarDefaultWidth;
	private float? _playerLevelLabelDefaultX;
	
	/// <summary>
	/// Reapplies the button captions from constants every time the object becomes active.
	/// </summary>
	private void OnEnable()
	{
		visitButtonText.text = GlobalConstants.SelectedItemMenuConstants.ScoutUpperCase;
		editButtonText.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.EditText;
		donateButtonText.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.DonateText;
		attackButtonText.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.AttackText;
		requestButtonText.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.RequestText;
		resultButtonText.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.ResultText;
	}
	
	/// <summary>
	/// Enemy entries take enemyHintColor and enemyTextStyle, and own entries take the defaults; the
	/// background and the arrow always share one color.
	/// </summary>
	public void Setup(SyncData.SquadWarMember data, bool enemy, SyncData.SquadWarState state)
	{
		var mainColor = enemy ? enemyHintColor : defaultHintColor;
			
		var style = enemy ? enemyTextStyle : defaultTextStyle;
		
		hintBack.color = mainColor;
		hintArray.color = mainColor;
		
		playerName.FxFontStyle = style;
		// The isInstantinated test runs first, so the UserInfo instance is read only when it
		// exists; the local player's own entry uses the format that wraps the text in markup, and
		// any other entry renders as e.g. rank 3, name "Kai" giving "3. Kai".
		var colorStr = MonoSingleton<UserInfo>.isInstantinated && data.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier ? "#B{0}. {1}##" : "{0}. {1}";
		playerName.text = string.Format(colorStr, data.member_rank, data.name);
		
		// The layout box is the label's measured size plus the same padding on both axes, e.g.
		// text 120 wide with hintBackOversize 10 gives a preferred width of 130.
		infoLayoutElement.preferredHeight = playerName.preferredHeight + hintBackOversize;
		infoLayoutElement.preferredWidth = playerName.GetTextWidth() + hintBackOversize;
		
		var online = OnlineStateManager.Instance.GetOnline(data.uid);
		
		// The badge shows only for own members during preparing, and only when online data exists
		// for the uid; the text below is still refreshed whenever that data exists, even if the
		// badge stays hidden.
		unitsInside.gameObject.SetActive(!enemy && state == SyncData.SquadWarState.preparing && online != null);
		
		if (online != null)
		{
			var totalLimit = online.GetTotalLimit(true);
			// The first number shown is totalLimit minus the value GetLimitLeft returns, e.g. a
			// total of 20 and a returned 5 format as 15 and 20.
			var limitUsed = online.GetLimitLeft(true);
			unitsInsideText.text = string.Format(GlobalConstants.AsteroidBubbleSqaudWarConstants.UnitsInsideText, totalLimit - limitUsed, totalLimit);
			// The badge is resized to the formatted text plus unitsInsideOversize on each axis.
			unitsInside.sizeDelta = new Vector2
			(
				unitsInsideText.GetTextWidth() + unitsInsideOversize,
				unitsInsideText.preferredHeight + unitsInsideOversize
			);
		}
		
		var enemyBestAttack = data.GetEnemyBestAttack();
		
		// Stars need an active or results state and a best enemy attack on this member; flags show
		// only in the active state.
		starsGroup.SetActive(SyncData.WarStateIsActiveOrResults(state) && enemyBestAttack != null);
		flagsGroup.SetActive(state == SyncData.SquadWarState.active);
		
		// All stars are cleared first, then the first defence_status are lit; defence_status must
		// not exceed the stars count or indexing throws, and the same rule holds for attacks_left
		// and flags.
		foreach (var star in stars) star.SetActive(false);
		
		for (var i=0; i<data.defence_status; i++) stars[i].SetActive(true);
		
		foreach (var flag in flags) flag.SetActive(false);
		
		for (var i=0; i<data.attacks_left; i++) flags[i].SetActive(true);
	}
	
	/// <summary>
	/// Deselect and Select both rebuild the entry through Setup with the given data.
	/// </summary>
	public void Deselect(SyncData.SquadWarMember data, bool enemy, SyncData.SquadWarState state)
	{
		Setup(data, enemy, state);
	}
	
	public void Select(SyncData.SquadWarMember data, bool enemy, List<string> availableActions, SyncData.SquadWarState state)
	{
		Setup(data, enemy, state);
	}
	
	public void InvokeCallback(Callback cb)
	{
		if (cb != null) cb();
	}
	
	public void OnVisit()
	{
		InvokeCallback(VisitClicked);
	}
	
	public void OnEdit()
	{
		InvokeCallback(EditBaseClicked);
	}
	
	public void OnDonate()
	{
		InvokeCallback(DonateClicked);
	}
	
	public void OnAttack()
	{
		InvokeCallback(AttackClicked);
	}

	public void OnRequest()
	{
		InvokeCallback(RequestClicked);
	}
	
	public void OnResults()
	{
		InvokeCallback(ResultsClicked);
	}
}
