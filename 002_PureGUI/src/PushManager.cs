/*
 * Rebuilds the whole set of local notifications from the current world state each time
 * processPushes runs. It removes every installed local push and walks the map objects to build
 * timed messages for finished timers, storage filling and asteroid income. It then adds tutorial,
 * campaign, come-back and registered messages and hands the list to Push for installation. The
 * harvester and asteroid dictionaries are filled during the map walk and used right after it, so
 * they are cleared at the start of every run. Pushes added through RegisterPush stay in
 * _modifiers_pushes across runs until ResetPush removes them; one-time pushes are dropped once a
 * run has added them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class PushManager : MonoSingleton<PushManager>
{
    /// <summary>
    /// The shield push fires this many seconds before the shield ends. A shield with less time left
    /// gets no push.
    /// </summary>
    private const int SHIELD_SECONDS_TO_NOTIFY = 30 * 60;
    private const int MIN_TIME_HARVESTER_PUSH = 10 * 60;
    /// <summary>
    /// Come-back delays of 1, 3, 5, 7 and 14 days. The 14-day value also caps how far ahead
    /// asteroid campaign pushes are scheduled.
    /// </summary>
    private const int FIRST_NOTICE_PUSH = 24 * 3600;
    private const int SECOND_NOTICE_PUSH = 3 * 24 * 3600;
    private const int THIRD_NOTICE_PUSH = 5 * 24 * 3600;
    private const int FOURTH_NOTICE_PUSH = 7 * 24 * 3600;
    private const int FIFTH_NOTICE_PUSH = 14 * 24 * 3600;
    private const int TUTOR_NOT_COMPLETED_NOTIFY = 10 * 60;
    /// <summary>
    /// A collector push is added only when the fill point is more than 30 minutes away. The fill
    /// point is 80 percent of the collector's ResourceTime.
    /// </summary>
    private const int RESOURCES_NEED_TO_BE_COLLECTED_MIN_TIME = 30 * 60;
    private const int RESOURCES_NEED_TO_BE_COLLECTED_LEVEL_PERCENTAGE = 80;
    private const int MIN_TIME_VIDEO_PUSH_SEC = 3 * 3600;
    private const int THREE_HOURS = 3 * 3600;

    /// <summary>
    /// Keys read from the params dictionary passed to RegisterPush and ResetPush.
    /// </summary>
    public static string ID_KEY = "id";
    public static string AT_KEY = "at";
    public static string TEXT_KEY = "text";
    public static string ARGS_KEY = "args";
    public static string ONE_TIME_PUSH = "one_time_push";
    private Job webPlayerPushesGeneratorJob;
    System.Random random = new System.Random();

    /// <summary>
    /// Per-resource storage snapshot built by SetHarvesterData: how much room is left and the text
    /// to show when it fills.
    /// </summary>
    private class HarvesterData
    {
        public int TotalLimitLeft;
        public string Message = string.Empty;
        public string Title = string.Empty;
    }

    /// <summary>
    /// Keyed by resource name. Only the last storage object seen for a resource is kept.
    /// </summary>
    Dictionary<string, HarvesterData> _allHarvestersData = new Dictionary<string, HarvesterData>();
    /// <summary>
    /// For each resource, asteroid income keyed by the object's at time, summing ResourcePerHour of
    /// asteroids that share a time. The keys are kept sorted, so AddHarvestersPushes walks times in
    /// ascending order.
    /// </summary>
    Dictionary<string, SortedDictionary<int, int>> _allAsteroidsData = new Dictionary<string, SortedDictionary<int, int>>();
    /// <summary>
    /// Pushes added by RegisterPush, keyed by id so that a new registration with the same id
    /// replaces the old one. They survive across processPushes runs.
    /// </summary>
    private Dictionary<string, PushMessage> _modifiers_pushes = new Dictionary<string, PushMessage>();

    // Use this for initialization
    void Start()
    {
    }
    
    /// <summary>
    /// Builds the payload as JSON with the given type and an "i" field holding a random number from
    /// 0 to 999 as text. For example, type shield gives something like {"type":"shield","i":"417"}.
    /// </summary>
    string jsonForTypeWithId(string type)
    {
        var dict = new Dictionary<string, string>();
        dict.Add("type", type);
        dict.Add("i", random.Next(0,1000).ToString());
        return JsonWriter.Serialize(dict);
    }

    /// <summary>
    /// description_id wins over class_id when both exist, and with neither the result is the empty
    /// string. The found value is turned into text with ToString, so numeric ids work too.
    /// </summary>
    string GetDescriptionKey(Dictionary<string, object> config)
    {
        string result = DictionaryUtils.GetValueOrDefault<string, object>(config, GlobalConstants.ServerResponseFields.ConfigFields.class_id, string.Empty).ToString();
        result = DictionaryUtils.GetValueOrDefault<string, object>(config, GlobalConstants.ServerResponseFields.ConfigFields.description_id, result).ToString();
        return result;
    }

    /// <summary>
    /// Entry point for a full rebuild. Both caches are cleared and every installed local push is
    /// removed before any new one is built, so the list installed at the end replaces the previous
    /// set.
    /// </summary>
    public void processPushes()
    {
        _allHarvestersData.Clear();
        _allAsteroidsData.Clear();
        debugLocalNotificationsInfo();
        MonoSingleton<Push>.get.removeAllLocalPushes();
        debugLocalNotificationsInfo();
        zalleZo.Debug(this, "Starting to process map to set local pushes...");
        var pushes = new List<PushMessage>();

        // show to user a shield off push if it's on
        var shieldSeconds = SyncQueue.get.secondsFrom(LibModel.get.Get("user", "other", "shield"));
        zalleZo.Debug(this, "Shield seconds: " + shieldSeconds);
        if (shieldSeconds >= SHIELD_SECONDS_TO_NOTIFY)
        {
            var shieldmsg = new PushMessage();
            // Example: with 3600 seconds of shield left, the push is scheduled 1800 seconds from
            // now, 30 minutes before the shield ends.
            shieldmsg.time_at = DateTime.Now.AddSeconds(shieldSeconds - SHIELD_SECONDS_TO_NOTIFY);
            shieldmsg.body = GlobalConstants.PushManagerMessages.ShieldIsAboutToRunOut;
            shieldmsg.title = shieldmsg.body;
            shieldmsg.category = "shield";
            shieldmsg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.shield);
            pushes.Add(shieldmsg);
        }

        // set last_factory_end_time to 0 to shorter tutorial time
        int last_factory_end_time = 0;
        // Sentinel meaning no collector push yet. It is replaced by the delay of the first
        // collector that qualifies.
        int collectTime = 0x7fffffff;
        // Collector checks need a loaded config with a collector class list. Without it no
        // collector push is considered.
        bool configForCollectorsIsOk = MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.get.ConfigLoaded &&
                                   MonoSingleton<Config>.get.classToCode.ContainsKey("collector");
        bool addCollectPush = false;
        var map_objects = LibModel.get.our_world;
        if (map_objects != null && map_objects.ContainsKey("map"))
        {
            // The scan runs as a callback passed to ExecuteOnWorld along with map_objects.
            // Per-object fields are read through LibModel by the map key, not from the enumerated
            // value.
            LibModel.get.ExecuteOnWorld(map_objects, () =>
            {
                foreach (var current_obj in (map_objects["map"] as Dictionary<string, object>))
                {
                    var at = LibModel.get.Get("map", current_obj.Key, "at");
                    var state = LibModel.get.Get("map", current_obj.Key, "state");
                    var code = LibModel.get.Get("map", current_obj.Key, "code");
                    Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(code);
                    // An object whose code has no config entry is skipped entirely, including the
                    // collector and storage checks further down.
                    if (config == null)
                    {
                        continue;
                    }
                    string[] classes = DictionaryUtils.GetValueOrDefault<string, object>(config, GlobalConstants.ServerResponseFields.ConfigFields.classes, null) as string[];
                    
                    // A positive at marks a running timer. Most timer pushes below fire at now
                    // plus secondsFrom(at); ships and factories use their action's computed time
                    // instead.
                    if (at > 0)
                    {
                        zalleZo.Debug(this, "Object " + DictionaryUtils.GetValueOrDefault<string, object>(config, "Name", code) + " is running");
                        var msg = new PushMessage();
                        msg.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));
                        string classId = DictionaryUtils.GetValueOrDefault<string, object>(config, GlobalConstants.ServerResponseFields.ConfigFields.class_id, string.Empty).ToString();
                        // The class id is read twice: as text for localization keys and cast to
                        // int for the numeric class checks below.
                        int classIdNumber = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, GlobalConstants.ServerResponseFields.ConfigFields.class_id, 0);
                        var codeKey = string.Format("{0}{1}", GlobalConstants.ServerResponseFields.Text.shop_item_prefix, classId);
                        var name = L10N.GetLocalizedL10NInfo(codeKey);
                        
                        // check if upgrade or construction completed
                        if(state == 1) {
                            // State 1 chooses between the upgrade-completed and
                            // construction-completed messages by the config's classes list, where
                            // upg_ship also counts as an upgrade class.
                            if (classes != null &&
                                (Array.IndexOf(classes, GlobalConstants.ServerResponseFields.class_type.upgrade) != -1 ||
                                 Array.IndexOf(classes, "upg_ship") != -1))
                            {
                                // An upgrade config without level is logged and the object is
                                // skipped for the rest of the loop, so no collector, storage or
                                // asteroid data is gathered for it either.
                                if (!config.ContainsKey(GlobalConstants.ServerResponseFields.ConfigFields.level))
                                {
                                    zalleZo.Error(this,
                                                "Object " + current_obj.Key + " does't contain level property");
                                    continue;
                                }

                                msg.body = string.Format(
                                    GlobalConstants.PushManagerMessages.UpgradeCompleted,
                                    name);
                                msg.category = GlobalConstants.ServerResponseFields.TimeMachine.upgrade;
                                msg.message_view = GlobalConstants.ServerResponseFields.category.up;
                                msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.upgrade);
                            }
                            else
                            {
                                msg.body = string.Format(
                                    GlobalConstants.PushManagerMessages.ConstructionCompleted,
                                    name);
                                zalleZo.Warn(this, "Push - > ConstructionCompleted - >  classId : " + classId + "   code : " + code  + "   name = " + name);
                                msg.category = GlobalConstants.ServerResponseFields.TimeMachine.building;
                                msg.message_view = GlobalConstants.ServerResponseFields.category.up;
                                msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.building);
                            }

                            msg.title = msg.body;
                            pushes.Add(msg);
                        }
                        // push for asteroid if its earned by pirate
                        if(classIdNumber == 500000 && state == 8) {
                            // Class id 500000 in state 8 gets a push at its at time with the
                            // asteroid-earned message, localized under asteroid_ plus the object's
                            // code. The same class id and state also feed SetAsteroidData below.
                            msg = new PushMessage();
                            msg.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));
                            string body = string.Format(
                                GlobalConstants.PushManagerMessages.AsteroidWasEarnedByPirates,
                                L10N.GetLocalizedL10NInfo("asteroid_" + code));
                            msg.body = body;
                            msg.title = msg.body;
                            msg.category = GlobalConstants.ServerResponseFields.category.asteroids;
                            msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.asteroids);
                            pushes.Add(msg);
                        }
                        // push for hurted hero
                        if ((classIdNumber == 46200 ||
                             classIdNumber == 46300 ||
                             classIdNumber == 46400) && state == 4)
                        {
                            // State 4 on any of the three listed class ids schedules the recovered
                            // message at the at time, named with the object's localized shop name.
                            msg = new PushMessage();
                            msg.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));
                            string body = string.Format(
                                GlobalConstants.PushManagerMessages.HeroRecovered,
                                name);
                            msg.body = body;
                            msg.title = msg.body;
                            msg.category = GlobalConstants.ServerResponseFields.Lab.heroes;
                            msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.heroes);
                            pushes.Add(msg);
                        }

                        // push for upgrade of units
                        if (classIdNumber == 70100 && state == 3)
                        {
                            // Class 70100 in state 3: the unit under upgrade is found from the
                            // object's upgrade_class and the user's upgrades entry, and the push
                            // names the unit it upgrades to.
                            var current_class = LibModel.get.Get("map", current_obj.Key, GlobalConstants.ServerResponseFields.ConfigFields.upgrade_class);
                            var active_upgrade = LibModel.get.Get(
                                "user",
                                GlobalConstants.ServerResponseFields.Lab.upgrades,
                                current_class.ToString());
                            // With no upgrade recorded for this class, the next code is used. For
                            // example, class code 1000 with no entry gives 1001, and that config's
                            // UpgradeTo is looked up next.
                            if (active_upgrade == 0)
                            {
                                active_upgrade = current_class + 1;
                            }
                            Dictionary<string, object> confUnit = LibProcessor.GetConfigUnitByCode(active_upgrade);

                            int nextUnitCode = (int)DictionaryUtils.GetValueOrDefault<string, object>(confUnit, "UpgradeTo", 0);
                            Dictionary<string, object> toUpgrade = LibProcessor.GetConfigUnitByCode(nextUnitCode);

                            // A target config without level skips the object, the same as the
                            // checks above.
                            if (!toUpgrade.ContainsKey(GlobalConstants.ServerResponseFields.ConfigFields.level))
                            {
                                zalleZo.Error(this, "Object " + current_obj.Key + " does't contain level property");
                                continue;
                            }

                            var descrKey = GetDescriptionKey(toUpgrade);

                            var unitName = L10N.GetLocalizedL10NInfo(GlobalConstants.ServerResponseFields.Text.unit_prefix + descrKey);

                            // Falls back to the config's Name, or to the numeric code, when
                            // localization returns null or empty.
                            unitName = string.IsNullOrEmpty(unitName)
                                           ? DictionaryUtils.GetValueOrDefault<string, object>(toUpgrade,
                                                                                               "Name",
                                                                                               nextUnitCode).ToString()
                                           : unitName;

                            msg = new PushMessage();
                            msg.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));
                            // A target config whose class id is in the perks list uses the perk
                            // message, and any other uses the unit message. Both are formatted
                            // with the name and the target level.
                            string body = (GlobalConstants.PerksClassIds.IdsList.Contains((int)DictionaryUtils.GetValueOrDefault<string, object>(toUpgrade, GlobalConstants.ServerResponseFields.ConfigFields.class_id, -1))) ? GlobalConstants.PushManagerMessages.PerkUpgradedToLevel : GlobalConstants.PushManagerMessages.UnitUpgradedToLevel ;
                            msg.body = string.Format(
                                body,
                                unitName,
                                DictionaryUtils.GetValueOrDefault<string, object>(toUpgrade,
                                                                                   GlobalConstants.ServerResponseFields
                                                                                                  .ConfigFields.level, 0));
                            msg.title = msg.body;
                            msg.category = "lab";
                            msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.lab);
                            pushes.Add(msg);
                        }

                        // push for recharged ship
                        if (classIdNumber == 90100 && state == 3)
                        {
                            // Class 90100 in state 3 runs a FinishNowAction with four true flags
                            // and uses its TotalTime as the delay in seconds. A zero or negative
                            // total adds no push.
                            var action = new FinishNowAction(code, state, int.Parse(current_obj.Key));
                            action.Execute(true, true, true, true);
                            zalleZo.Debug(this,
                                        string.Format("Ship {0}, at: {1}, totaltime: {2}", current_obj.Key, at,
                                                      action.TotalTime));
                            var endAt = action.TotalTime;
                            if (endAt > 0)
                            {
                                if (!config.ContainsKey(GlobalConstants.ServerResponseFields.ConfigFields.level))
                                {
                                    zalleZo.Error(this, "Object " + current_obj.Key + " does't contain level property");
                                    continue;
                                }
                                msg = new PushMessage();
                                msg.time_at = DateTime.Now.AddSeconds(endAt);
                                msg.body = string.Format(
                                    GlobalConstants.PushManagerMessages.ShipIsRecharged,
                                    name);
                                msg.title = msg.body;
                                msg.category = GlobalConstants.ServerResponseFields.Building.recharged;
                                msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.recharged);
                                pushes.Add(msg);
                            }
                        }

                        // push for end of factory production
                        if (classIdNumber == 50100 && state == 3)
                        {
                            // Class 50100 in state 3 adds no push of its own. Only the largest
                            // TotalTimeLimit across such objects is kept: limits of 300 and 900
                            // keep 900, and one army-ready push is scheduled for it after the
                            // scan.
                            var action = new FinishProductionNow(code, state, int.Parse(current_obj.Key));
                            action.Execute(true, true, true, true);
                            
                            zalleZo.Debug(this,
                                        string.Format("Factory {0}, at: {1}, totaltimelimit: {2}, totaltime: {3}",
                                                      current_obj.Key, at,
                                                      action.TotalTimeLimit,
                                                      action.TotalTime));
                            var endAtLimit = action.TotalTimeLimit;
                            if (endAtLimit > last_factory_end_time)
                            {
                                last_factory_end_time = endAtLimit;
                            }
                        }
                    }

                    // Only the first collector whose fill point is far enough ahead sets the
                    // collect push. Once addCollectPush is true, later collectors are not
                    // examined.
                    if (!addCollectPush && configForCollectorsIsOk &&
                        MonoSingleton<Config>.get.classToCode["collector"].Contains(code.ToString()))
                    {
                        int serverTimeSec = SyncQueue.get.serverTimeSec;
                        int collectingTime =
                            (int)
                            DictionaryUtils.GetValueOrDefault<string, object>(config,
                                                                              GlobalConstants.ServerResponseFields
                                                                                             .ConfigFields.ResourceTime,
                                                                              Int32.MaxValue);
                        // 80 percent of ResourceTime. For example, 3600 gives 2880, which is
                        // halved to 1440 below while a boost is active.
                        int halfCollectingTime = collectingTime * RESOURCES_NEED_TO_BE_COLLECTED_LEVEL_PERCENTAGE / 100;

                        int boostTill = LibModel.get.Get("map", current_obj.Key,
                                                          GlobalConstants.ServerResponseFields.ConfigFields.boost_till);
                        int collectedAt = LibModel.get.Get("map", current_obj.Key,
                                                           GlobalConstants.ServerResponseFields.ConfigFields.collected_at);
                        bool isboostactive = boostTill > serverTimeSec;
                        if (isboostactive)
                        {
                            halfCollectingTime /= 2;
                        }
                        // Example: collected 600 seconds ago with 2880 seconds to fill gives a
                        // fill point 2280 seconds ahead. That is more than 1800, so the push is
                        // set 2280 seconds from now; a fill point 1500 seconds ahead would add
                        // none.
                        int fullFilledTime = collectedAt + halfCollectingTime;
                        if (fullFilledTime > serverTimeSec + RESOURCES_NEED_TO_BE_COLLECTED_MIN_TIME)
                        {
                            collectTime = fullFilledTime - serverTimeSec;
                            addCollectPush = true;
                        }
                    }

                    // A storage object in state 2 records its remaining capacity for its resource.
                    if (classes != null &&
                        Array.IndexOf(classes, GlobalConstants.ServerResponseFields.ConfigFields.spaceport_storage) != -1 &&
                        state == 2)
                    {
                        SetHarvesterData(current_obj, DictionaryUtils.GetValueOrDefault<string, object>(config, "Resource", null) as string);
                    }
                    // An asteroid object matched by the same class id and state as the asteroid
                    // push above adds its hourly income under its resource.
                    if ((int)DictionaryUtils.GetValueOrDefault<string, object>(config, GlobalConstants.ServerResponseFields.ConfigFields.class_id, 0) == 500000 &&
                        state == 8)
                    {
                        SetAsteroidData(current_obj, DictionaryUtils.GetValueOrDefault<string, object>(config, "Resource", null) as string,
                                        (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "ResourcePerHour", 0));
                    }
                }
            });
        }

        // Must run after the scan because it reads both caches, and it removes entries from the
        // asteroid cache as it goes.
        AddHarvestersPushes(pushes);

        if (addCollectPush)
        {
            AddLocalPushCollectResources(pushes, collectTime);
        }

        // add push for tutorial only if server had the data about the user
        if (map_objects != null && !LibModel.get.TutorialCompleted() &&
            MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.get.ConfigLoaded)
        {
            var msg = new PushMessage();
            // Fires a fixed 10 minutes from now whenever the map exists, the config is loaded and
            // the tutorial is unfinished.
            msg.time_at = DateTime.Now.AddSeconds(TUTOR_NOT_COMPLETED_NOTIFY);
            msg.body = GlobalConstants.PushManagerMessages.TutorNotCompletedMessage;
            msg.title = msg.body;
            msg.category = GlobalConstants.ServerResponseFields.category.tutorial;
            msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.tutorial);
            pushes.Add(msg);
        }
        
        AddAsteroidsCampaignPushes(pushes);

        // Zero means no factory reported a positive TotalTimeLimit, so no army push is added.
        if (last_factory_end_time > 0)
        {
            zalleZo.Debug(this, "Longest factory job: " + last_factory_end_time);
            var msg = new PushMessage();
            msg.time_at = DateTime.Now.AddSeconds(last_factory_end_time);
            msg.body = GlobalConstants.PushManagerMessages.ArmyIsReadyForAttack;
            msg.title = msg.body;
            msg.category = GlobalConstants.ServerResponseFields.category.units;
            msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.units);
            pushes.Add(msg);
        }

        // push to notify 24h, 3days, 5days, 7 days, 2 weeks
        AddComeBackPush(pushes, FIRST_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack1);
        AddComeBackPush(pushes, SECOND_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack2);
        AddComeBackPush(pushes, THIRD_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack3);
        AddComeBackPush(pushes, FOURTH_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack4);
        AddComeBackPush(pushes, FIFTH_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack5);

        // specialradmn
        {
            // The redmin push uses the come-back format and is scheduled for the server seconds
            // left until SpecialRedminAvailableAt. A time already passed adds nothing.
            var specialRedminSeconds = LibModel.SpecialRedminAvailableAt() - SyncQueue.get.serverTimeSec;
            
            if (specialRedminSeconds > 0)
            {
                AddComeBackPush(pushes, specialRedminSeconds, String.Format(GlobalConstants.PushManagerMessages.RecommendSpecialRedmin, MonoSingleton<UserInfo>.get.userName));
            }
        }


        var removeAfterProcess = new List<string>();

        // Registered pushes are added on every run. One-time ones are collected and dropped from
        // the dictionary after the loop, because removing entries inside the foreach would break
        // the enumeration.
        foreach (var pair in _modifiers_pushes)
        {
            // The title moves to the subtitle and is replaced by a fixed title string here, before
            // processAndInstallPushes applies the same swap to every push in the list.
            pair.Value.subtitle = pair.Value.title;
            pair.Value.title = "Galaxy Control";
            pushes.Add(pair.Value);
            if (pair.Value.one_time_push)
            {
                removeAfterProcess.Add(pair.Key);
            }
        }
        foreach (string pushToRemove in removeAfterProcess)
        {
            _modifiers_pushes.Remove(pushToRemove);
        }

        processAndInstallPushes(pushes);
    }

    /// <summary>
    /// Schedules a start push for each asteroid campaign beginning within 14 days. It also
    /// schedules an end push three hours before the end of each uncompleted campaign that ends more
    /// than three hours and less than 14 days from now. Nothing is added until config, model and
    /// sync queue exist and the tutorial is done.
    /// </summary>
    private void AddAsteroidsCampaignPushes(List<PushMessage> pushes)
    {
        if (!MonoSingleton<Config>.isInstantinated
            || !MonoSingleton<Config>.get.ConfigLoaded
            || !ClassSingleton<LibModel>.isInstantinated
            || !LibModel.get.TutorialCompleted()
            || !MonoSingleton<SyncQueue>.isInstantinated)
        {
            return;
        }

        // Without an asteroid class list there are no campaign pushes.
        var asteroidCodes = DictionaryUtils.GetValueOrDefault<string, List<string>>(MonoSingleton<Config>.get.classToCode, "asteroid", null);
        if (asteroidCodes == null)
        {
            return;
        }

        var currentTime = MonoSingleton<SyncQueue>.get.serverTimeSec;

        for (int i = 0; i < asteroidCodes.Count; i++)
        {
            var asteroidConfig = LibProcessor.GetConfigItemByCode(asteroidCodes[i]);
            if (asteroidConfig == null)
            {
                continue;
            }

            var asteroidName = L10N.GetLocalizedL10NInfo(string.Format("asteroid_{0}", (int)DictionaryUtils.GetValueOrDefault<string, object>(asteroidConfig, "code", 0)));
            var beginsAt = (int)DictionaryUtils.GetValueOrDefault<string, object>(asteroidConfig, "campaign_start", 0);
            // Campaign times are compared with serverTimeSec, and the difference is the delay. For
            // example, a start 7200 seconds ahead schedules the start push 7200 seconds from now.
            var timeLeft = beginsAt - currentTime;

            if (timeLeft > 0 && timeLeft < FIFTH_NOTICE_PUSH)
            {
                string mess = String.Format(GlobalConstants.PushManagerMessages.AsteroidInvasionBegin, asteroidName);
                AddPush(pushes, timeLeft, mess, mess, GlobalConstants.ServerResponseFields.category.asteroids);
            }

            // campaign already completed
            if (LibModel.get.our_world != null &&
                LibModel.get.GetFromOurWorldNoDry("user", "campaign", DictionaryUtils.GetValueOrDefault<string, object>(asteroidConfig, "campaign_id", string.Empty).ToString()) > 0)
            {
                // A positive campaign entry for the user skips only the end push. The start push
                // above is added either way.
                continue;
            }

            var endAt = (int)DictionaryUtils.GetValueOrDefault<string, object>(asteroidConfig, "campaign_end", 0);
            int endAtSecondsLeft = endAt - currentTime;
            // Example: an end 10 hours away gives a push 7 hours from now, while an end 2 hours
            // away is skipped because the reminder point has already passed.
            if (endAtSecondsLeft > THREE_HOURS && endAtSecondsLeft < FIFTH_NOTICE_PUSH)
            {
                string mess = String.Format(GlobalConstants.PushManagerMessages.AsteroidInvasionEnd, asteroidName);
                AddPush(pushes, endAt - THREE_HOURS - currentTime, mess, mess, GlobalConstants.ServerResponseFields.category.asteroids);
            }
        }
    }

    /// <summary>
    /// Groups asteroid income by the object's at time, so asteroids that share a time add their
    /// ResourcePerHour together. For example, two 50-per-hour asteroids at the same time give one
    /// entry of 100. A null or empty resource is ignored.
    /// </summary>
    void SetAsteroidData(KeyValuePair<string, object> obj_data, string resourceKey, int resourcePerHour)
    {
        if (string.IsNullOrEmpty(resourceKey))
        {
            return;
        }
        if (!_allAsteroidsData.ContainsKey(resourceKey))
        {
            _allAsteroidsData[resourceKey] = new SortedDictionary<int, int>();
        }
        var reigsteredDiggingTime = LibModel.get.Get("map", obj_data.Key, "at");
        var resourceValue = _allAsteroidsData[resourceKey].ContainsKey(reigsteredDiggingTime) ? _allAsteroidsData[resourceKey][reigsteredDiggingTime] : 0;
        _allAsteroidsData[resourceKey][reigsteredDiggingTime] = resourceValue + resourcePerHour;
    }

    /// <summary>
    /// Records the remaining storage for one resource, with a message chosen by resource type.
    /// Storage that is already full, where limit minus current_res clamps to zero, is not recorded,
    /// and a later storage object for the same resource overwrites an earlier one.
    /// </summary>
    void SetHarvesterData(KeyValuePair<string, object> obj_data, string resourceKey)
    {
        if (string.IsNullOrEmpty(resourceKey))
        {
            return;
        }

        var harvesterData = new HarvesterData();
        if (resourceKey == ResourceType.uranium.ToString())
        {
            harvesterData.Message = GlobalConstants.PushManagerMessages.HarvesterStorageIsFullUranium;
        }
        else if (resourceKey == ResourceType.minerals.ToString())
        {
            harvesterData.Message = GlobalConstants.PushManagerMessages.HarvesterStorageIsFullMinerals;
        }
        else if(resourceKey == ResourceType.gold_ore.ToString())
        {
            harvesterData.Message = GlobalConstants.PushManagerMessages.HarvesterStorageIsFullGoldOre;
        }
        else
        {
            harvesterData.Message = GlobalConstants.PushManagerMessages.HarvesterStorageIsFull;
        }

        harvesterData.Title = GlobalConstants.PushManagerMessages.HarvesterStorageIsFullTitle;

        harvesterData.TotalLimitLeft = Mathf.Clamp(LibModel.get.Get("map", obj_data.Key, "limit") - LibModel.get.Get("map", obj_data.Key, "current_res"), 0, int.MaxValue);
        if (harvesterData.TotalLimitLeft > 0)
        {
            _allHarvestersData[resourceKey] = harvesterData;
        }
    }
    
    /// <summary>
    /// For each resource with free storage, walks its asteroid income in time order. It adds what
    /// the summed hourly rate yields over each interval until the total reaches the free space,
    /// then schedules one push at the point where that happens.
    /// </summary>
    void AddHarvestersPushes(List<PushMessage> pushes)
    {
        zalleZo.Internal(this, "Harvesters push data: " + DictionaryUtils.ToFxJson(_allHarvestersData) + " asteroids data: " + DictionaryUtils.ToFxJson(_allAsteroidsData));

        foreach (KeyValuePair<string, HarvesterData> harvesterData in _allHarvestersData)
        {
            var totalResourcesGathered = 0;
            var lastDiggingTime = 0;

            // Each pass removes one time entry through the Remove at the end, so the loop stops
            // when the entries run out or the limit is reached.
            while (_allAsteroidsData.ContainsKey(harvesterData.Key) && _allAsteroidsData[harvesterData.Key].Count > 0)
            {
                var resourcesPerHour = 0;
                int elapsedTime = 0;

                foreach (var pair in _allAsteroidsData[harvesterData.Key])
                {
                    // The first entry, and any further one while the interval is still zero, sets
                    // the interval from the previous time to this one and becomes the new previous
                    // time. On the first pass there is no previous time, so the interval is
                    // secondsFrom of the entry alone.
                    if (elapsedTime == 0)
                    {
                        elapsedTime = SyncQueue.get.secondsFrom(pair.Key) -
                                (lastDiggingTime <= 0 ? 0 : SyncQueue.get.secondsFrom(lastDiggingTime));
                        lastDiggingTime = pair.Key;
                    }
                    // A non-positive interval adds no rate, so that pass gathers nothing and only
                    // removes its entry.
                    if (elapsedTime <= 0)
                    {
                        continue;
                    }
                    // The rates of every remaining entry are summed in this pass, including the
                    // entry that set the interval.
                    resourcesPerHour += pair.Value;
                }
                
                int resourcesGatheredInInterval = (int)(elapsedTime / 3600f * resourcesPerHour);
                totalResourcesGathered += resourcesGatheredInInterval;

                // Example: with 100 free and a rate of 60 per hour over 7200 seconds, the pass
                // gathers 120. The 20 extra took 1200 seconds, so the time moves back by 1200 and
                // the push uses that earlier point.
                if (totalResourcesGathered >= harvesterData.Value.TotalLimitLeft && resourcesPerHour > 0)
                {
                    var extraResourcesGathered = totalResourcesGathered - harvesterData.Value.TotalLimitLeft;
                    lastDiggingTime -= extraResourcesGathered * 3600 / resourcesPerHour;
                    AddHarvesterPush(pushes , SyncQueue.get.secondsFrom(lastDiggingTime), harvesterData.Value.Message, harvesterData.Value.Title);
                    break;
                }
                _allAsteroidsData[harvesterData.Key].Remove(lastDiggingTime);
            }
        }
    }

    /// <summary>
    /// Shared builder for generic timed pushes. The delay is in seconds from now, and the category
    /// doubles as the payload type.
    /// </summary>
    void AddPush(List<PushMessage> pushes, int time, string text, string title, string category)
    {
        var pushMessage = new PushMessage();
        pushMessage.time_at = DateTime.Now.AddSeconds(time);
        pushMessage.body = text;
        pushMessage.title = title;
        pushMessage.category = category;
        pushMessage.data = jsonForTypeWithId(category);
        pushes.Add(pushMessage);
    }

    /// <summary>
    /// A harvester push is never scheduled sooner than 10 minutes. For example, a computed 120
    /// seconds becomes 600.
    /// </summary>
    void AddHarvesterPush(List<PushMessage> pushes, int time, string text, string title)
    {
        var pushMessage = new PushMessage();
        pushMessage.time_at = DateTime.Now.AddSeconds(Math.Max(time, MIN_TIME_HARVESTER_PUSH));
        pushMessage.body = text;
        pushMessage.title = title;
        pushMessage.category = "return";
        pushMessage.data = jsonForTypeWithId("return");
        pushes.Add(pushMessage);
    }

    /// <summary>
    /// Used for the come-back reminders and the redmin push, all in the resources category with the
    /// res view.
    /// </summary>
    void AddComeBackPush(List<PushMessage> pushes, int time, string text)
    {
        var msg = new PushMessage();
        msg.time_at = DateTime.Now.AddSeconds(time);
        msg.body = text;
        msg.title = msg.body;
        msg.category = GlobalConstants.ServerResponseFields.category.resources;
        msg.message_view = GlobalConstants.ServerResponseFields.Harvester.res;
        msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.resources);
        pushes.Add(msg);
    }

    /// <summary>
    /// inSeconds comes from the collector check in processPushes and is always more than 30
    /// minutes.
    /// </summary>
    void AddLocalPushCollectResources(List<PushMessage> pushes, int inSeconds)
    {
        zalleZo.Debug(this, "Adding local push for resources in " + inSeconds);
        var msg = new PushMessage();
        msg.time_at = DateTime.Now.AddSeconds(inSeconds);
        msg.body = GlobalConstants.PushManagerMessages.ResourcesNeedToBeCollectedMessage;
        msg.title = msg.body;
        msg.category = GlobalConstants.ServerResponseFields.category.resources;
        msg.message_view = GlobalConstants.ServerResponseFields.Harvester.res;
        msg.data = jsonForTypeWithId(GlobalConstants.ServerResponseFields.category.resources);
        pushes.Add(msg);
    }

    /// <summary>
    /// Final step before install. Every push gets the fixed title with its old title as subtitle,
    /// pushes falling at night lose sound or vibration as configured, and the list goes to Push in
    /// one call.
    /// </summary>
    void processAndInstallPushes(List<PushMessage> pushes)
    {
        // sets title to galaxy control and puts previous title to subtitle
        for (int i = 0; i < pushes.Count; i++)
        {
            pushes[i].subtitle = pushes[i].title;
            pushes[i].title = "Galaxy Control";
        }

        // do not play sound and vibration at night
        if (ConfigConstants.push_disable_sound_at_night == 1 || ConfigConstants.push_disable_vibration_at_night == 1)
        {
            foreach (var msg in pushes)
            {
                DateTime tempTime = msg.time_at.ToLocalTime();
                // Night is the local hour range from push_night_local_start inclusive to
                // push_night_local_end exclusive. For example, 0 and 7 cover 00:00 to 06:59.
                if (tempTime.Hour >= ConfigConstants.push_night_local_start &&
                    tempTime.Hour < ConfigConstants.push_night_local_end)
                {
                    if (ConfigConstants.push_disable_sound_at_night == 1)
                    {
                        msg.sound = null;
                    }
                    if (ConfigConstants.push_disable_vibration_at_night == 1)
                    {
                        msg.vibrate = false;
                    }

                }
            }
        }
        MonoSingleton<Push>.get.registerMultiplePushes(pushes);
        debugLocalNotificationsInfo();
    }

    /// <summary>
    /// Stores an externally requested push for later processPushes runs rather than installing it
    /// now. A missing at, id or text logs an error and stores nothing, and a non-positive at is
    /// dropped without a log.
    /// </summary>
    public void RegisterPush(Dictionary<string, object> params_)
    {
        var msg = new PushMessage();

        zalleZo.Debug(this, "Registering new local push with params_: " + LogUtils.ToPrettyString(params_));

        if (!params_.ContainsKey(AT_KEY))
        {
            zalleZo.Error(this, "params_ doesn't contain at property");
            return;
        }

        // at may arrive as any type. It is parsed from its string form, so a non-integer value
        // throws here.
        int at = int.Parse(params_[AT_KEY].ToString());

        if (at > 0)
        {
            msg.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));

            if (!params_.ContainsKey(ID_KEY))
            {
                zalleZo.Error(this, "params_ doesn't contain id property");
                return;
            }

            string id = params_[ID_KEY].ToString();

            if (!params_.ContainsKey(TEXT_KEY))
            {
                zalleZo.Error(this, "params_ doesn't contain text property");
                return;
            }

            // Defaults to one-time, so unless told otherwise the push is installed by the next run
            // only.
            msg.one_time_push = (bool)DictionaryUtils.GetValueOrDefault<string, object>(params_, ONE_TIME_PUSH, true);

            string text = params_[TEXT_KEY].ToString();

            string body = L10N.GetLocalizedOrInputValue(text);

            if (params_.ContainsKey(ARGS_KEY))
            {
                // args is a comma-separated list passed as the pluralization arguments.
                var temp = params_[ARGS_KEY].ToString().Split(',');
                body = L10N.GetPluralized(body, temp);
            }
            
            msg.body = body;
            msg.title = msg.body;
            msg.category = id;
            msg.data = jsonForTypeWithId(id);

            // Registering the same id again replaces the earlier push.
            _modifiers_pushes[id] = msg;
        }
    }

    /// <summary>
    /// Removes a registered push so that later runs no longer add it, and an unknown id is ignored.
    /// A push already installed stays until the next processPushes removes all local pushes.
    /// </summary>
    public void ResetPush(Dictionary<string, object> params_)
    {
        if (!params_.ContainsKey(ID_KEY))
        {
            zalleZo.Error(this, "params_ doesn't contain id property");
            return;
        }

        string id = params_[ID_KEY].ToString();
        _modifiers_pushes.Remove(id);
    }

    public void debugLocalNotificationsInfo()
    {
    }

    /// <summary>
    /// Coroutine that waits one frame at a time until the config is loaded, then logs and stops if
    /// the generator feature is off.
    /// </summary>
    private IEnumerator webPlayerPushesGenerator()
    {
        while (!MonoSingleton<Config>.isInstantinated || !MonoSingleton<Config>.get.ConfigLoaded)
        {
            yield return null;
        }

        if (!Feature.WebplayerPushesGenerator())
        {
            zalleZo.Info(this, "Webplayer pushes generator is disabled");
            yield break;
        }
    }
}
