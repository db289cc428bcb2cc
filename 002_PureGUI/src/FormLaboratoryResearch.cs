using UnityEngine;
using System;
using System.Collections.Generic;
using PureGUI;

/// <summary>
/// Laboratory form
/// </summary>
public class FormLaboratoryResearch : PureForm
{
	public Callback       OnCloseClickedCallback;
	public Callback       OnFinishNowClickedCallback;
	public CallbackI      OnItemClicked;
	public PureButton	  ButtonSpeedUp;

	public LaboratoryOrderItem  OrderItem;
	
	//LaboratoryOrderItem items
	public PureWidget  Items;
	public PureWidget  FinishNowCounterGroup;
	public PureRenderer3DSetup Model;
	public PureSprite  Icon;
	public Vector2     OrderItemStartPos;
	public Vector2     OrderItemsDistance;

	[HideInInspector] public int SpiceNeeded;

	public PureLORLEBEXLabelWidget CounterSpice;
	public PureSprite  IconSpice;

	public PureLORLEBEXLabelWidget TotalTimeCounter;

	public PureWidget OrderForm;
	public PureWidget ProgressGroup;

	// Show selected unit
	public PureLORLEBEXLabelWidget TitleText;
	
	// SHOWING ORDER ITEMS
	public PureLORLEBEXLabelWidget OrderItemsTitleText;
	
	public Dictionary<string, object> CurrentLaboratoryConfig;
	
	public exSpriteFontStyle    CostAvailableStyle;
	public exSpriteFontStyle    CostUnavailableStyle;
	public exSpriteFontStyle    CostSpiceStyle;

	public PureLORLEBEXLabelWidget   TimeRemainingLabel;
	
	List<LaboratoryOrderItem>	_orderItems	= new List<LaboratoryOrderItem>();
	int                         _upgradingUnitCode = -1; 
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		CounterSpice.FontStyle = CostSpiceStyle;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		TimeRemainingLabel.Text = GlobalConstants.FormLaboratoryResearchConstants.TimeRemainingLabelText;
		OrderItemsTitleText.Text = GlobalConstants.FormLaboratoryResearchConstants.OrderItemsTitleText;
	}
	
	/// <summary>
	/// Show Upgrade widgets
	/// </summary>
	public void ToggleUpgradeProgress()
	{
		OrderForm.Active = false;
		ProgressGroup.Active = true;
		Show3DModel();
	}
	
	/// <summary>
	/// Show create order widgets
	/// </summary>
	public void ToggleOrders()
	{
		OrderForm.Active = true;
		ProgressGroup.Active = false;
		
		CreateOrderItems();
	}
	
	/// <summary>
	/// Gets the unit required factory level.
	/// </summary>
	/// <returns>The unit required factory level.</returns>
	/// <param name="classId">Class identifier.</param>
	int GetUnitRequiredFactoryLevel( string classId)
	{
		Dictionary <string, UnitDetails> allUnits = AllUnits.GetAllUnits();
		
		if ( allUnits == null)
			return 0;
		
		UnitDetails unitDetails = allUnits.GetValueOrDefault( classId);
		
		if ( unitDetails == null) 
			return 0;
		
		return unitDetails.RequiredFactoryLevel;
	}
	
	/// <summary>
	/// Create and fill all order item widgets and show
	/// </summary>
	public void CreateOrderItems()
	{
		InstantiateOrderItems();
		
		// Each user upgrade entry maps a class code to the current level code of that building;
		// unitConfig and perkConfig stay null when the entry or its config is missing, which later
		// shows the "build" lock text.
		int     unitUpgrade = ClassSingleton<LibModel>.get.Get("user","upgrades", 50100.ToString());		
		int     perkUpgrade = ClassSingleton<LibModel>.get.Get("user","upgrades", 90100.ToString()) ;

		Dictionary<string, object>  unitConfig     = LibProcessor.GetConfigItemByCode( unitUpgrade);
		Dictionary<string, object>  perkConfig     = LibProcessor.GetConfigItemByCode( perkUpgrade);

		string[] unitClasses = null;
		string[] perkClasses = null;
		
		if ( unitConfig != null)
		{
			unitClasses = unitConfig.GetValueOrDefault( "CanBuildClasses") as string[];
		}
		
		if ( perkConfig != null)
		{
			perkClasses = perkConfig.GetValueOrDefault( "CanBuildClasses") as string[];
		}
		
		// fields used in foreach 
		int     requiredLaboratoryLevel = 0;
		// Reset for every item at the top of the loop so a previous item's next level or lab
		// requirement never leaks into this one.
		int     nextLevelClass          = 0;
		
		Dictionary <string, object> nextLevelConfig = null;

		foreach( LaboratoryOrderItem  oitem in _orderItems)
		{
			requiredLaboratoryLevel = 0;
			nextLevelClass          = 0;
			nextLevelConfig         = null;
			
			int  currentUnitLevelClass = ClassSingleton<LibModel>.get.Get( "user","upgrades", oitem.Class.ToString() );
			// A class with no upgrade entry yet is treated as level 1, whose config code is the
			// class code plus one; e.g. class 50100 gives 50101.
			if ( currentUnitLevelClass == 0 )
				currentUnitLevelClass = oitem.Class + 1;
			Dictionary <string, object> lvl1UnitConfig = LibProcessor.GetConfigUnitByCode( currentUnitLevelClass );

			// set stars
			oitem.SetStars( (int)lvl1UnitConfig.GetValueOrDefault("level", 0));
			oitem.CostCounter.Text = lvl1UnitConfig.GetValueOrDefault( "UpgradeCost", string.Empty).ToString().ToDigitNumber();
			int upgradeCost = (int)lvl1UnitConfig.GetValueOrDefault( "UpgradeCost", 0);
			if ( MonoSingleton<UserInfo>.get.uranium < upgradeCost)
			{
				oitem.CostCounter.FontStyle = CostUnavailableStyle;
			}
			else
			{
				oitem.CostCounter.FontStyle = CostAvailableStyle;
			}
			
			// Set button info
			oitem.OrderButton.Content.ContentString = currentUnitLevelClass.ToString();
			
			// Zero means the config has no UpgradeTo, so nextLevelConfig stays null and the item
			// is shown at max level.
			nextLevelClass = (int)lvl1UnitConfig.GetValueOrDefault( "UpgradeTo", 0);
			
			string[] classes = lvl1UnitConfig["classes"] as string[];
			
			// Unit has next level 
			if ( nextLevelClass != 0)
			{
				nextLevelConfig = LibProcessor.GetConfigUnitByCode(nextLevelClass);
				requiredLaboratoryLevel = (int)nextLevelConfig.GetValueOrDefault( "ResearchLevel", 0 );
			}
			
			int labLvl = (int)CurrentLaboratoryConfig.GetValueOrDefault( "level", 0);
			
			// Checked before the perk and unit branches, so a maxed item is never shown as locked.
			if (nextLevelConfig  == null)  							//1 SET MAX LEVEL STATUS
			{
				oitem.SetMaxLevelStatus();
			}
			else if (Array.IndexOf( classes, "perks")!=-1)		//2 if is PERK
			{
				if (perkClasses == null)	                           			// has not factory at least build lvl 1
				{
					oitem.SetLockedStatus( true);
					oitem.LockedReasonText.Text = GlobalConstants.FactoryStrings.BuildScienceFacility;
				}
				else                                                             // science factory is built
				{
					bool unlockedByFactory = false;	
					
					foreach( string cls in perkClasses)      		            	// all avaliable unit to upgrade in current science fact lvl
					{
						// CanBuildClasses holds class codes as strings, so the item class is
						// compared through ToString.
						if( cls == oitem.Class.ToString())						// This unit is unlocked
						{
							unlockedByFactory = true;
							break;
						}
					}
					
					if ( !unlockedByFactory) 								// unit is locked
					{
						int requiredFactoryLevel = GetUnitRequiredFactoryLevel(oitem.Class.ToString());
						
						oitem.SetLockedStatus( true);
						// A required factory level of 0 means the class was not found in AllUnits,
						// so the generic unlock text is shown in place of a level.
						oitem.LockedReasonText.Text = (requiredFactoryLevel==0) ? GlobalConstants.FactoryStrings.UnlockPerkToUpgrade 
							: L10N.Format(GlobalConstants.FactoryStrings.ShipLevelRequiredFormat, requiredFactoryLevel);
					}
					else if ( labLvl < requiredLaboratoryLevel ) 			// lab level is low
					{
						oitem.SetLockedStatus( true);
						oitem.LockedReasonText.Text = L10N.Format( GlobalConstants.FactoryStrings.LaboratoryRequired, requiredLaboratoryLevel);
					}
					else
					{
						oitem.SetLockedStatus( false);
					}
				}
			}
			else if (Array.IndexOf( classes, "units")!=-1)					// 3 if is UNIT
			{	
				if (unitClasses == null)								// has not factory at least build lvl 1
				{	
					oitem.SetLockedStatus( true);
					oitem.LockedReasonText.Text = GlobalConstants.FactoryStrings.BuildFactory;
				}
				else 													//Units avaliable for fact lvl equal or above 1
				{
					bool unlockedByFactory = false;
					
					foreach( string cls in unitClasses) 					// all avaliable unit to upgrade in current fact lvl
					{
						if( cls == oitem.Class.ToString()) 					// This unit is unlocked
						{
							unlockedByFactory = true;
							break;
						}
					}	

					if ( !unlockedByFactory) 								// unit is locked
					{						
						oitem.SetLockedStatus( true);
						oitem.LockedReasonText.Text = GlobalConstants.FactoryStrings.UnlockUnitToUpgrade;
					}
					else if ( labLvl < requiredLaboratoryLevel ) 			// lab level is low
					{
						oitem.SetLockedStatus( true);
						oitem.LockedReasonText.Text = L10N.Format( GlobalConstants.FactoryStrings.LaboratoryRequired, requiredLaboratoryLevel);
					}
					else
					{
						oitem.SetLockedStatus( false);
					}
				}			
			}
		}
				
		// Items are laid out six per row, in the order AllUnits enumerated them; e.g. the seventh
		// item goes back to OrderItemStartPos.x one OrderItemsDistance.y lower.
		float x = OrderItemStartPos.x;
		float y = OrderItemStartPos.y;
		int index = 0;
		
		foreach( LaboratoryOrderItem oitem in _orderItems) 
		{						
			oitem.Transform.X = x;
			oitem.Transform.Y = y;
			
			index += 1;
			// Computed after the position is assigned, so this is the x of the next item; index %
			// 6 is 0 on the seventh item and x returns to the row start.
			x = OrderItemStartPos.x + (index % 6) * OrderItemsDistance.x;
		
			// Move down
			if (index == 6)
			{
				y = y + OrderItemsDistance.y;
				index = 0;
			}
			
			oitem.Transform.UpdateTransform();
		}
	}
	
	/// <summary>
	/// Offline creation order items
	/// Instantiate only one times when the form is created
	/// </summary>
	public void InstantiateOrderItems()
	{
		// Widgets are created only while the list is empty; later calls reuse them and
		// CreateOrderItems only refreshes their state.
		if (_orderItems.Count == 0) 
		{
			LaboratoryOrderItem item;
			Dictionary <string, UnitDetails> allUnits = AllUnits.GetAllUnits();
		
			// CREATION ORDER ITEMS
			foreach (KeyValuePair < string, UnitDetails > unitPair in allUnits) 
			{
				item = Instantiate(OrderItem) as LaboratoryOrderItem;
				item.Transform.Parent = Items.Transform;
				
				int    unitClass = ClassSingleton<LibModel>.get.Get( "user","upgrades", unitPair.Value.ClassId.ToString() );   		
				if ( unitClass == 0 )
					unitClass = unitPair.Value.ClassId + 1;
				
				item.Class = unitPair.Value.ClassId;
				// Button content carries the current level code, which
				// LaboratoryOrderClicked_PureMessage parses back to an int, so it must stay
				// numeric.
				item.OrderButton.Content.ContentString = unitClass.ToString();
				
				FormUtility.SetIcon( ref item.Icon, item.Class, "PureGUI", true);
				
				_orderItems.Add( item);
			}
		}
	}
	
	/// <summary>
	/// Update info about upgrading
	/// </summary>
	public void UpdateUpgradeTimer( int timeLeft)
	{
		CounterSpice.Text = SpiceNeeded.ToString();
		
		TotalTimeCounter.Text = timeLeft.FormatSeconds( true, false);
				
		// The spice icon sits 15 units right of the counter text, so it must be placed after the
		// text is set.
		IconSpice.Transform.X = CounterSpice.GetTextWidth() + 15;
		IconSpice.Transform.UpdateTransform();
		
		// Shifts the counter and icon group left by half their combined width, plus a 10 unit
		// offset, so the pair stays roughly centred as the digit count changes.
		FinishNowCounterGroup.Transform.X = -(CounterSpice.GetTextWidth() + IconSpice.Transform.Width) / 2 + 10;
	}
	
	/// <summary>
	/// Show the upgrading unit model
	/// </summary>
	public void Show3DModel()
	{
		// _upgradingUnitCode starts at -1; until SetUpgradingUnitCode is called, the title and
		// model are updated only if a config exists for that code.
		Dictionary <string, object> unitConfig = LibProcessor.GetConfigUnitByCode( _upgradingUnitCode);
		if ( unitConfig != null) 
		{
			Dictionary <string, object> nextLevelConfig = LibProcessor.GetConfigUnitByCode( (int)unitConfig.GetValueOrDefault( "UpgradeTo", 0));
			
			if ( nextLevelConfig != null) 
			{
				TitleText.Text = string.Format(GlobalConstants.FormLaboratoryResearchConstants.TitleText, nextLevelConfig.GetValueOrDefault( "level", 0).ToString());
				int    model             = (int)nextLevelConfig["code"];
				string[] classes         = unitConfig.GetValueOrDefault("classes", null) as string[];
				
				// Perks show a 2D icon in place of the 3D model, so one of the two is always
				// turned off.
				if ( classes != null && Array.IndexOf( classes, "perks")!=-1) // if is perk
				{
					Icon.Active = true;
					Model.gameObject.SetActive( false);
			
					FormUtility.SetIcon( ref Icon, (int)unitConfig["class_id"], "PureGUI", true);
				}
				else
				{
					Icon.Active = false;
					Model.gameObject.SetActive( true);

					SetModelToRenderer( model, nextLevelConfig[ "asset_version"].ToString());
				}
			}
		}
	}
	/// <summary>
	/// Fill renderet with needed model
	/// </summary>
	/// <param name="code">Unit code.</param>
	/// <param name="asset_version">Asset version.</param>
	private void SetModelToRenderer( int code, string asset_version)
	{
		FormUtility.SetModelToRenderer( Model, code, asset_version);
	}
	
	/// <summary>
	/// Finish now clicked
	/// </summary>
	private void LaboratoryUpgradeFinishNowClicked_PureMessage( object sender)
	{
		if(OnFinishNowClickedCallback != null )
			OnFinishNowClickedCallback();
	}
	
	/// <summary>
	/// Set ugrading unit code
	/// </summary>
	/// <param name="code">Code.</param>
	public void SetUpgradingUnitCode( int code)
	{
		_upgradingUnitCode = code;
	}
	
	/// <summary>
	/// Laboratories the order clicked_ pure message.
	/// </summary>
	private void LaboratoryOrderClicked_PureMessage( object sender)
	{
		PureButton button = sender as PureButton;
		
		if(OnItemClicked != null )
			OnItemClicked(int.Parse( button.Content.ContentString));
	}

	/// <summary>
	/// Close form message
	/// </summary>
	private void CloseDialog_PureMessage( object sender)
	{
		if(OnCloseClickedCallback != null )
			OnCloseClickedCallback();
	}
}
