/*
 * Shows one deployable unit in a scroll list. Refresh takes a DeployUnitsInfo and sets the icon or
 * a squad badge, the count or energy cost, and the stars or hero level, then works out the locked
 * and grayscale looks. The State setter toggles the three background sprites and raises the static
 * OnSelected event when a widget becomes selected. Every enabled widget listens and drops its own
 * selection, so only one stays selected. Each frame, Update slides Container toward the Y of the
 * current state, while Refresh snaps it there at once.
 */
using System.Collections.Generic;

using UnityEngine;
using PureGUI;

[AddComponentMenu( "PureGUI/Widgets/DeployUnit" )]
[System.Serializable]
public class DeployUnitWidget : PureScrollItem
{
    #region inspector
    public PureWidget          Container;

    public PureWidget          EnergyCounterGroup;
    public PureLORLEBEXLabelWidget  EnergyCountText;
    public PureSprite          EnergyCountIcon;

    public PureSprite          NormalWidget;
    public PureSprite          SelectedWidget;
    public PureSprite          LockedWidget;
    public PureSprite          HeroDeployedBottomDecor;

    public PureLORLEBEXLabelWidget  CountText;
    public PureLORLEBEXLabelWidget  HeroLevelText;

    public PureSprite          Icon;

    public PureWidget          StarsGroup;
    public PureSprite          Star1;
    public PureSprite          Star2;
    public PureSprite          Star3;
    public PureSprite          Star4;
    public PureSprite          Star5;
    public PureSprite          Star6;
    #endregion

    #region params
    /// <summary>
    /// Setting Selected fires OnSelected even if the widget was already selected. The handlers only
    /// set other widgets to Normal, which fires nothing, so there is no loop.
    /// </summary>
    public DeployWidgetState   State
    {
        get { return state; } 
        set 
        {
            state = value;
            NormalWidget.Active   = ( state == DeployWidgetState.Normal );
            SelectedWidget.Active = ( state == DeployWidgetState.Selected );
            LockedWidget.Active   = ( state == DeployWidgetState.Locked );
            
            if ( state == DeployWidgetState.Selected && OnSelected != null ) OnSelected( this );
        }
    }
    public int UnitClass
    {
        get { return unitClass; }
        set { unitClass = value; }
    }
    public int UnitCount
    {
        get { return unitCount; }
        set { unitCount = value; }
    }
    public string SelectedMessage
    {
        get { return selectedMessage; }
        set { selectedMessage = value; }
    }
    #endregion

    public float _selectedStateY;
    public float _unselectedStateY;
    public float SelectedMotionSpeed;

    public static string WidgetName = string.Empty;

    public float OffsetBetweenEnergyCounterAndEnergyIcon;

    /// <summary>
    /// Shared by all instances. Each widget adds its handler in OnEnable and removes it in
    /// OnDisable, so a disabled widget keeps its selection untouched.
    /// </summary>
    public static CallbackDUW OnSelected;

    private List<PureSprite> _starsList         = new List<PureSprite>();
    private bool             _subscribedToWidgetSelectedEvent;
    private BadgeWidget      m_bageWidget;
    
    /// <summary>
    /// The order of this list decides which stars SetStars lights first.
    /// </summary>
    protected override void Awake()
    {
        _starsList.Add( Star1 );
        _starsList.Add( Star2 );
        _starsList.Add( Star3 );
        _starsList.Add( Star4 );
        _starsList.Add( Star5 );
        _starsList.Add( Star6 );
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        OnSelected += OnDeployUnitWidgetSelected;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        OnSelected -= OnDeployUnitWidgetSelected;
    }

    private void Update()
    {
        ControlMovementOnSelectionStateChanged();
    }
    
    /// <summary>
    /// Moves Container by Time.smoothDeltaTime times SelectedMotionSpeed each frame. When selected,
    /// it moves down until it reaches _selectedStateY; otherwise it moves up while below
    /// _unselectedStateY. At speed 100 and a 0.02 s frame, it moves 2 units per frame.
    /// </summary>
    private void ControlMovementOnSelectionStateChanged()
    {
        if ( State != DeployWidgetState.Selected && Container.Transform.Y < _unselectedStateY )
        {
            Container.Transform.Y += Time.smoothDeltaTime * SelectedMotionSpeed;

            if ( Container.Transform.Y > 0f ) Container.Transform.Y = 0f;
        }

        if ( State == DeployWidgetState.Selected && Container.Transform.Y > _selectedStateY )
        {
            Container.Transform.Y -= Time.smoothDeltaTime * SelectedMotionSpeed;

            if ( Container.Transform.Y < _selectedStateY ) Container.Transform.Y = _selectedStateY;
        }

        Container.Transform.UpdateTransform();
    }

    /// <summary>
    /// Ignores its own event; any other widget that is selected falls back to Normal.
    /// </summary>
    void OnDeployUnitWidgetSelected( DeployUnitWidget item )
    {
        if( item == this )
            return;

        if( this.State == DeployWidgetState.Selected )
        {
            this.State = DeployWidgetState.Normal;
        }
    }

    #region methods
    /// <summary>
    /// Hides all six stars, then lights the first number of them. number must not exceed the list's
    /// count, or the indexing fails; zero leaves every star hidden.
    /// </summary>
    public void SetStars( int number )
    {
        for( int i = 0; i < _starsList.Count; i++ )
        {
            _starsList[ i ].Active = false;
        }

        for( int i = 0; i < number; i++ )
        {
            _starsList[ i ].Active = true;
        }
    }

    public override void Refresh( PureGUI.IScrollItemData data )
    {
        var item = data as DeployUnitsInfo;

        UnitClass = item.ClassId;
        
        // ClassId -1 marks an empty slot: the count, stars and icon stay hidden, and only the
        // state, grayscale and hero decor are updated.
        bool enable = item.ClassId != -1;

        CountText.Active    = enable;
        StarsGroup.Active   = enable;
        Icon.Active         = enable;

        HeroLevelText.Active = false;
        
        // The badge object is destroyed whenever the slot does not show class 45200, so a
        // refreshed widget never keeps an old badge.
        if( !enable || item.ClassId != 45200 )
        {
            if( m_bageWidget ) 
            {
                m_bageWidget.Active = false;
                GameObject.Destroy(m_bageWidget.gameObject);
                m_bageWidget = null;
            }
        }
    
        if( enable )
        {
            if( item.ClassId == 45200 )
            {
                InitSquadBadge();

                Icon.Active = false;
            }
            else
            {
                Icon.Active = true;

                FormUtility.SetIcon( ref Icon, item.ClassId, LayerMask.LayerToName( Icon.gameObject.layer ), !item.Hero );
            }

            Icon.Transform.UpdateTransform();

            // An energy cost replaces the count text; without one, heroes show no count at all.
            EnergyCounterGroup.Active = item.Energy.HasValue;
            
            if( item.Energy.HasValue )
            {
                CountText.Active = false;

                SetupEnergyCounter( item );
            }
            else
            {
                CountText.Active    = !item.Hero;
                CountText.Text      = item.Count.ToString();
            }

            // Regular units show Level as stars, while heroes show it as text instead.
            SetStars( !item.Hero ? item.Level : 0 );

            HeroLevelText.Active    = item.Hero;
            HeroLevelText.Text      = item.Level.ToString();
        }
        
        // Example: with a cost of 50 and the user holding 30 energy, this is false, so the slot is
        // locked and grayed. Having no cost always counts as enough.
        bool energyIsEnough = !item.Energy.HasValue || MonoSingleton<UserInfo>.get.energy >= item.Energy.Value;

        // Locked overrides the state from the data, so an empty or unaffordable unit can never
        // appear selected. Assigning a Selected state from the data also fires OnSelected during
        // Refresh.
        if( enable && ( item.Count == 0 || !energyIsEnough ) )
        {
            State = DeployWidgetState.Locked;
        }
        else
        {
            State = item.State;
        }
        
        // Disabled only grays the widget; it does not lock it.
        bool gray = item.Disabled || !energyIsEnough || item.Count == 0;

        ControlGrayScale( gray );
        
        ControlHeroDeployed( item, gray );

        Container.Transform.Y = ( State == DeployWidgetState.Selected ) ? _selectedStateY : _unselectedStateY;
        Container.Transform.UpdateTransform();
    }

    /// <summary>
    /// Swaps the normal background image based on HeroDeployed, and shows the bottom decor only for
    /// a deployed hero that is not grayed.
    /// </summary>
    private void ControlHeroDeployed( DeployUnitsInfo info, bool gray )
    {
        FormUtility.SetImageFromAtlas( NormalWidget.NormalState.Sprite, info.HeroDeployed ? "back_standart_unit_yellow" : "back_standart_unit" );
        
        HeroDeployedBottomDecor.Active = info.HeroDeployed && !gray;
    }

    /// <summary>
    /// Uses the squad's badge, or a default one when the squad info or its badge is missing. The
    /// badge object is created once and reused until Refresh destroys it, and it is aligned to
    /// Icon's sprite.
    /// </summary>
    void InitSquadBadge()
    {
        SyncData.Badge badge = null;
        if( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null )
        {
            badge = ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge;
        }

        if( badge == null )
        {
            badge = SyncData.Badge.GetDefaultBage();
        }

        if( !m_bageWidget )
        {
            m_bageWidget = new GameObject( "_squadBadge" ).AddComponent< BadgeWidget >();
        }

        m_bageWidget.InitWithBadge( badge );
        m_bageWidget.SyncWithSprite( Icon );
        m_bageWidget.SetScale( ConfigConstants.badge_dbl_deploy_widget_scale, ConfigConstants.badge_single_deploy_widget_scale );
    }

    /// <summary>
    /// Places the icon to the left of the text: icon X = text X - text width - offset - half icon
    /// width. With text X 100, width 40, offset 5 and icon width 20, that gives 45.
    /// </summary>
    private void SetupEnergyCounter( DeployUnitsInfo info )
    {
        EnergyCountText.Text                    = PureTextHelper.ToDigitNumber( info.Energy.Value );

        EnergyCountIcon.Transform.X             = EnergyCountText.Transform.X - EnergyCountText.GetTextWidth()
            - OffsetBetweenEnergyCounterAndEnergyIcon - EnergyCountIcon.Transform.Width / 2f;
        EnergyCountIcon.Transform.UpdateTransform();
    }
    
    public void ControlGrayScale( bool gray )
    {
        Icon.SetGrayscalesValueForStates( gray );

        NormalWidget.SetGrayscalesValueForStates( gray );
        SelectedWidget.SetGrayscalesValueForStates( gray );
        LockedWidget.SetGrayscalesValueForStates( gray );

        EnergyCountIcon.SetGrayscalesValueForStates( gray );

        if( m_bageWidget != null )
        {
            m_bageWidget.SetGrayscalesValueForStates( gray );
        }

        for( int i = 0; i < _starsList.Count; i++ )
        {
            _starsList[ i ].SetGrayscalesValueForStates( gray );
        }
    }

    /// <summary>
    /// Resets UnitClass to int.MinValue and clears the texts and stars. Setting State to Normal
    /// here raises no event, and the energy group's visibility is left unchanged.
    /// </summary>
    public void Clear()
    {
        UnitClass   = int.MinValue;
        State       = DeployWidgetState.Normal;
        UnitCount   = 0;

        CountText.Text      = string.Empty;
        HeroLevelText.Text  = string.Empty;
        EnergyCountText.Text = string.Empty;

        SetStars( 0 );
    }
    #endregion

    #region fields
    [SerializeField]
    private DeployWidgetState state;
    
    [SerializeField]
    private int unitClass;

    [SerializeField]
    private int unitCount;

    [SerializeField]
    private string selectedMessage;

    #endregion
}
