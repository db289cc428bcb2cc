

/// <summary>
/// Shows a selected-object form for one squad-war asteroid and turns its button clicks into
/// actions. AddForm fetches and registers the form proxy. It then runs InitialFormSetup, which
/// subscribes ActionClicked to button clicks, then RefreshFormSetup, which fills in the name and
/// buttons, and shows the form on "MainCanvas". While the tool is initialized on a BuilderMapView,
/// squad-war battle notifications against this asteroid's member recompute its actions and rerun
/// the refresh. Clicks open child tools, start an attack or visit, or request a live replay stream
/// for the defender.
/// </summary>
public class AsteroidSelectTool : ToolBase
{
    /// <summary>
    /// The asteroid whose member data drives the form text, the buttons and every action's
    /// arguments.
    /// </summary>
    SquadWarAsteroid _asteroid;

    public AsteroidSelectTool( MapView view, SquadWarAsteroid selectedAsteroid )
        :base( view )
    {
        _asteroid = selectedAsteroid;
    }

    /// <summary>
    /// The subscription happens only when View is a BuilderMapView, so on other views battle
    /// updates never reach this tool; UnsubscribeToEvents mirrors the same check.
    /// </summary>
    protected override void Initialize()
    {
        BuilderMapView builderView = View as BuilderMapView;
        if ( builderView != null )
        {
            builderView.SquadWarBattleCallback += SquadWarBattle;
        }
    }

    protected override void UnsubscribeToEvents()
    {
        BuilderMapView builderView = View as BuilderMapView;
        if ( builderView != null )
        {
            builderView.SquadWarBattleCallback -= SquadWarBattle;
        }
    }

    void SquadWarBattle( SmartFoxManager.OnSquadSquadWarBattleData data )
    {
        // Battles against other members are ignored, so only the selected asteroid's form reacts.
        if ( _asteroid.AsteroidMemberData.uid != data.defender_uid )
            return;

        // Actions are recomputed before the form refresh so the rebuilt buttons reflect the
        // battle.
        _asteroid.RefreshAvailableActionsAndBubble();

        SetupUIForm<UIFormSelectedObject>( RefreshFormSetup );
    }
    
    public override void AddForm( string type )
    {
        if( type == typeof(UIFormSelectedObject).Name )
        {
            UIFormProxy formProx = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectedObject));

            AddFormProxy(formProx);

            // Initial setup runs before the refresh so the click handler is attached before
            // buttons are filled.
            SetupUIFormAndSetModal<UIFormSelectedObject>( InitialFormSetup, null, false, false );

            SetupUIForm<UIFormSelectedObject>( RefreshFormSetup );
            formProx.ShowOrHide(true, "MainCanvas");
        }
    }

    private void RefreshFormSetup( UIFormProxy proxy, UIEventArgs args )
    {
        UIFormSelectedObject form = proxy.GetFormInstance<UIFormSelectedObject>();

        if ( form == null )
        {
            return;
        }

        // Enemy members get the "#R" wrapper and all others "#B" around the member name.
        string fmtAsteroidName = _asteroid.AsteroidMemberData.IsEnemy() ? "#R{0}##" : "#B{0}##";
        form.SetSelectedObjectInfo( string.Format( fmtAsteroidName, _asteroid.AsteroidMemberData.name ) );

        // The button list is rebuilt from the asteroid's current actions on every refresh, so any
        // earlier disabled state on sw_watch is replaced.
        selectedObjectButtonsData = SelectObjectTool.PrepareButtonsData("asteroid", _asteroid.AvailableActions);

        var watchLiveReplayButtonData = GetSelectedObjectButtonData("sw_watch");
        
        if (watchLiveReplayButtonData != null)
        {
            // Applies only when an sw_watch button exists; it is disabled whenever the member data
            // says live replay can't be shown.
            watchLiveReplayButtonData.disabled = !_asteroid.AsteroidMemberData.can_show_live_replay;
        }

        form.Refresh(selectedObjectButtonsData);
    }
    
    private void InitialFormSetup( UIFormProxy proxy, UIEventArgs args )
    {
        UIFormSelectedObject form = proxy.GetFormInstance<UIFormSelectedObject>();

        if ( form == null )
        {
            return;
        }
                
        Subscribe( form.ButtonClickEvent, ActionClicked, true );
    }

    private void AttackHandler()
    {
        SquadWarAttack(_asteroid.AsteroidMemberData);            
    }

    void ActionClicked( UIEventArgs args )
    {
        string btnName;
        // Clicks whose args carry no string parameter are dropped, and names not in the switch do
        // nothing.
        if ( !UIEventArgsWithObj.GetParamString( args, out btnName ) )
        {
            return;
        }

        switch ( btnName )
        {
            case "sw_attack":
                AttackHandler();
                break;
            case "sw_donate":
            {
                    // Donate passes false for the enemy flag, while request and results pass the
                    // asteroid's IsEnemy.
                    SquadWarMemberEditTool tool = new SquadWarMemberEditTool(View, _asteroid.AsteroidMemberData, false, SquadWarMemberEditTool.ActionType.donate);
                    tool.SetupTool();
                    AddChildTool(tool);
            }
                break;
            case "sw_edit":
                {
                    SelectBaseTool baseTool = new SelectBaseTool(View, true, false);
                    baseTool.SetupTool();
                    AddChildTool(baseTool);
                }
                break;
            case "sw_request":
            {
                    SquadWarMemberEditTool tool = new SquadWarMemberEditTool(View, _asteroid.AsteroidMemberData, _asteroid.IsEnemy, SquadWarMemberEditTool.ActionType.request);
                    tool.SetupTool();
                    AddChildTool(tool);
            }
                break;
            case "sw_results":
                {
                    SquadWarMemberEditTool tool = new SquadWarMemberEditTool(View, _asteroid.AsteroidMemberData, _asteroid.IsEnemy, SquadWarMemberEditTool.ActionType.results);
                    tool.SetupTool();
                    AddChildTool(tool);
                }
                break;
            case "sw_visit":
                Visit( _asteroid.AsteroidMemberData.uid, null, false, true, _asteroid.AsteroidMemberData.squad_id );
                break;
            case "sw_watch":
                WatchLiveReplay( _asteroid.AsteroidMemberData.uid );
                break;
        }
    }

    private void WatchLiveReplay(string defenderUid)
    {
        // The loading blur is raised before the request is queued.
        MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, false, true, false);
        
        // The streaming flag and defender uid are stored on LibModel, and the request carries the
        // same uid, marked immediate and first.
        ClassSingleton<LibModel>.get.StreamingDefenceSW = true;
        ClassSingleton<LibModel>.get.StreamingDefenceSWDefenderUID = defenderUid;

        SyncData.SystemRequest request = new SyncData.SystemRequest();
        request.immediate_request = true;
        request.streaming_defence_playing_sw = true;
        request.streaming_defence_playing_sw_defender_uid = defenderUid;
        request.first_streaming_defence_sw_request = true;

        MonoSingleton<SyncQueue>.get.SendAction(request, ActionType.server);
    }

    public override void AddAllForms()
    {
        AddForm( typeof(UIFormSelectedObject).Name );
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormSelectedObject>();
    }
}
