/// <summary>
/// Shows the battle result form and handles its close and share buttons. AddAllForms and AddForm
/// fetch the UIFormBattleResult proxy, register it with the tool, set it up modally with
/// SetupBattleResult and show it. SetupBattleResult copies battle figures from the view, read as a
/// BattleMapView, into the form, together with user data and LibModel data. It also caches at,
/// fame, stars and is_pvp in fields and picks victory or defeat music. ExitBattleHandler reloads
/// the world and destroys the tool, and ShareReplayHandler builds share parameters and opens a
/// ShareReplayTool as a child tool.
/// </summary>
public class BattleResultTool : ToolBase
{
    private int at;
    private int fame;
    private int stars;
    private bool is_pvp;

    public BattleResultTool(MapView view)
        : base(view)
    {
        CameraCallbacksHere = true;
        IgnoreAndroidBackButton = true;
    }

    private void OnStarsAnimationCompleted(int obj) {
    }

    public override void AddForm(string type)
    {
        if (type == GetUIFormName<UIFormBattleResult>())
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormBattleResult));
            AddFormProxy(proxy);

            // SetupBattleResult is passed as the setup callback. It returns early when the proxy
            // has no form instance.
            SetupUIFormAndSetModal<UIFormBattleResult>(SetupBattleResult);

            proxy.ShowOrHide(true);
        }
    }

    public override void AddAllForms()
    {
        AddForm(GetUIFormName<UIFormBattleResult>());  
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormBattleResult)));
    }

    private void SetupBattleResult(UIFormProxy proxy, UIEventArgs param)
    {
        var form = proxy.GetFormInstance<UIFormBattleResult>();

        if (form == null)
        {
            return;
        }

        Subscribe(form.CloseEvent, ExitBattleHandler, true);
        Subscribe(form.ShareEvent, ShareReplayHandler, true);
        
        form.OneStarBattle = false;
        var battleMapView = View as BattleMapView;
        var oneStarMapView = View as BattleMapView;
        if (oneStarMapView != null)
        {
            form.OneStarBattle = oneStarMapView.IsOneStar;
        }
        // From here on the view must be a BattleMapView. Only the OneStar lookup above allows
        // another view type.
        int originalDamage = battleMapView.OriginalFame;

        form.StreamingReplayMode = ClassSingleton<LibModel>.Get().StreamingDefence;
        form.StreamingDefenceSW = ClassSingleton<LibModel>.Get().StreamingDefenceSW;
        form.CampaignDefenceMode = ClassSingleton<LibModel>.Get().CampaignDefence;
        form.AttackerOriginalFame = originalDamage;
        form.Victory = battleMapView.Victory;
        form.OverallDamage = battleMapView.TotalDamage;
        form.MineralsEarned = battleMapView.GetMineralsEarned();
        form.UraniumEarned = battleMapView.GetUraniumEarned();
        form.GoldOreEarned = battleMapView.GetGoldOreEarned();
        form.CrystalEarned = battleMapView.Crystal;
        form.HasLootBuff = battleMapView.LootBuff != 0;
        form.MineralsLootBuff = battleMapView.MineralsBuff;
        form.UraniumLootBuff = battleMapView.UraniumBuff;
        form.GoldOreLootBuff = battleMapView.GoldOreBuff;
        form.HasCrystalBuff = battleMapView.HasCrystalBuff;
        form.AttackerName = MonoSingleton<UserInfo>.Get().userName;
        form.AttackerLevel = MonoSingleton<UserInfo>.Get().level.ToString();
        // fame, stars and is_pvp go into fields as well as into the form. at is kept only in the
        // field, where ShareReplayHandler reads it.
        fame = battleMapView.Fame;
        form.Fame = fame;
        stars = battleMapView.Stars;
        form.Stars = stars;
        is_pvp = battleMapView.PVP;
        form.PVP = is_pvp;

        form.Squadwar = battleMapView.IsSquadWarOpponent;
        at = battleMapView.At;

        form.UpdateResourcesGroup(battleMapView.Victory, form.PVP);

        // The defender fields are filled here from current data and then assigned again inside the
        // ExecuteOnWorld callback for the opponent. The level source also changes there, from the
        // stats entry to visitUserLevel.
        form.DefenderName = MonoSingleton<UserInfo>.Get().visitUserName;
        form.DefenderFame = ClassSingleton<LibModel>.Get().Get("user", "stats", "fame");
        form.DefenderLevel = ClassSingleton<LibModel>.Get().Get("user", "stats", "level").ToString();
        
        form.ShowShareReplayButton(battleMapView.PVP, ShareReplayTool.IsShareReplayEnabled());
        
        form.StarsAnimator.ReInit();
        form.StarsAnimator.OnAnimationCompleted = OnStarsAnimationCompleted;

        ClassSingleton<LibModel>.Get().ExecuteOnWorld(ClassSingleton<LibModel>.Get().opponent, () =>
        {
            form.DefenderName = MonoSingleton<UserInfo>.Get().visitUserName;
            form.DefenderLevel = MonoSingleton<UserInfo>.Get().visitUserLevel.ToString();
            form.DefenderFame = ClassSingleton<LibModel>.Get().Get("user", "stats", "fame");
        });
        
        // UpdateWidgets is called after the form properties above have been assigned.
        form.LostUnits = battleMapView.GetLostUnitsInfo();
        form.UpdateWidgets();

        // The meaning of the outcome flips with the mode. Normally more than zero stars counts as
        // a win, but in streaming defence without StreamingDefenceSW, or in campaign defence, zero
        // stars counts as a win. For example, CampaignDefence true with Stars 0 gives victory
        // music, while 0 stars in a normal battle gives defeat music.
        var isVictory = (!ClassSingleton<LibModel>.Get().StreamingDefence || ClassSingleton<LibModel>.Get().StreamingDefenceSW) && !ClassSingleton<LibModel>.Get().CampaignDefence ? battleMapView.Stars > 0 : battleMapView.Stars == 0;

        if (isVictory)
        {
            MonoSingleton<MusicManager>.Get().StartVictoryMusic();
        }
        else
        {
            MonoSingleton<MusicManager>.Get().StartDefeatMusic();
        }
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    #region UI Events

    private void ExitBattleHandler(UIEventArgs args)
    {
        // Copies the squad-war flag into RequestSquadInfo before the world is reloaded.
        ClassSingleton<LibModel>.Get().RequestSquadInfo = ClassSingleton<LibModel>.Get().IsSquadWarOpponent;

        // The blur screen, with its button hidden, goes up and disables the current view before
        // either reload path starts.
        MonoSingleton<App>.Get().SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, disableCurrentView: true, showButton: false);

        // With TutorialLessRequests on, a response is built from the local world and replayed
        // instead of calling SendNeedWorldRequest.
        if (Feature.TutorialLessRequests())
        {
            MonoSingleton<App>.Get().CreateResponseWithOurWorld();
            MonoSingleton<App>.Get().ReReceiveLastResponse(true);
        }
        else
        {
           MonoSingleton<App>.Get().SendNeedWorldRequest(loadActionsFromDisc: false);
        }

        // Destroy runs last, after the reload has been started.
        Destroy();
    }

    private void ShareReplayHandler(UIEventArgs args)
    {
        // at is copied from the view in SetupBattleResult. Zero or a negative value, including the
        // default when setup never ran, skips sharing, so generateReplayIdent only ever receives a
        // positive at.
        if(at <= 0)
        {
            return;
        }

        SocialAPI.ShareReplayParams param = new SocialAPI.ShareReplayParams();
        param.attacker_name = MonoSingleton<UserInfo>.Get().userName;
        param.defender_name = MonoSingleton<UserInfo>.Get().visitUserName;
        param.replay_ident = ShareUtils.generateReplayIdent(at);
        param.opponent_squad = MonoSingleton<UserInfo>.Get().visitSquadName;
        param.opponent_squad_badge = ClassSingleton<LibModel>.Get().GetDefenderSquadBadge();
        // The badge from LibModel is dropped when UserInfo has no visit badge, so a badge is
        // shared only when both sources have one.
        if (MonoSingleton<UserInfo>.Get().visitSquadBadge == null)
        {
            param.opponent_squad_badge = null;
        }
        // Stars, fame and damage are read again from the view, not taken from the cached fields.
        param.stars = (View as BattleMapView).Stars;
        param.fame_count = (View as BattleMapView).Fame;
        param.is_attack = true;
        param.damage_percent = (View as BattleMapView).TotalDamage;
        param.squad_war_replay = ClassSingleton<LibModel>.Get().IsSquadWarOpponent;

        // The share tool is set up before AddChildTool attaches it.
        ShareReplayTool tool = new ShareReplayTool(View, param, null);
        tool.SetupTool();
        AddChildTool(tool);
    }

    #endregion
}
