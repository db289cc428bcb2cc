/*
 * Debug settings form that wires buttons and checkboxes to developer actions across the game.
 * These actions toggle global flags, add fake friends, messages and attack records, show test
 * popups, force performance levels, edit stored rating prefs, and restart or resync the app. Awake
 * copies global state into the checkboxes and collects the level-of-detail radio group. The click
 * handlers then write back to those globals or singletons, and many of them hide or close this
 * form first. Some handlers keep state in statics or on the instance, such as the friend id
 * counter, the fake attack list and the memory-filling list, so repeated clicks build on earlier
 * ones.
 */
using Pathfinding.Serialization.JsonFx;
using PureGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FormDebugInfo : PureForm
{
    /// <summary>
    /// Flipped by NoConsume_PureMessage; being static, the value outlives this form instance.
    /// </summary>
    public static bool TestNoConsume = false;
    // Приватные
    private static int _friendsCounter = 0;
    // Публичные
    public PureLORLEBEXLabelWidget Title;
    public PureCheckBox DebugTriggersCheckBox;
    public PureCheckBox VisualTouchesCheckBox;
    public PureCheckBox ShowFpsCheckBox;
    public PureCheckBox buildingsModel;
    public PureCheckBox unitsModel;
    public PureCheckBox AllUnitsCheckBox;
    /// <summary>
    /// Показывать иконки на магазине
    /// </summary>
    public PureCheckBox ShopIconsCheckBox;
    public PureCheckBox CameraCheckBox;
    public PureWidget ChangeLod;
    public GameObject KeyboardPrefab;
    private FormDebugTouchControl formTouchControl;
    public PureCallback OnFpsInfoClicked;
    /// <summary>
    /// Serialized, but Awake replaces it through InitLodRadiobuttons with the PureCheckBox children
    /// of ChangeLod, so the inspector value is overwritten.
    /// </summary>
    [SerializeField]
    private PureCheckBox[] _lodCheckBoxes;
    private FormMessageInputYesNo _formInputMessage;
    public PureLORLEBEXLabelWidget unitsTextInfo;
    public PureLORLEBEXLabelWidget buildingsTextInfo;
    /// <summary>
    /// Массив из целых чисел, дающих нам нагрузку на RAM
    /// </summary>
    public static List<int> SHITSTORM = new List<int>();
    private CameraPlayer _player;
    /// <summary>
    /// Four camera waypoints keyed 0, 8000, 10000 and 12000, built once in the constructor and read
    /// by Play.
    /// </summary>
    private readonly Dictionary<long, Waypoint> _testWaypoints;

    /// <summary>
    /// Builds the waypoint table used by Play. It starts the fake attack counter at 1, so the first
    /// record is named "Bot #1", and creates the list that CreateFakeLastAttack appends to.
    /// </summary>
    public FormDebugInfo()
    {
        Dictionary<long, Waypoint> dictionary = new Dictionary<long, Waypoint>();
        Vector3 electricPosition = new Vector3(-21f, 0f, -7.5f);
        Quaternion electricRotation = new Quaternion(0.1f, -0.9f, 0.1f, -0.4f);
        dictionary.Add(0L, new Waypoint(electricPosition, 0.9200001f, electricRotation, -2.1f));
        electricPosition = new Vector3(-1f, 0f, -26.6f);
        electricRotation = new Quaternion(-0.2f, 0.1f, 0f, 1f);
        dictionary.Add(8000L, new Waypoint(electricPosition, 0.1280275f, electricRotation, -15.92179f));
        electricPosition = new Vector3(-0.4f, 0f, 2.9f);
        electricRotation = new Quaternion(-0.2f, 0.1f, 0f, 1f);
        dictionary.Add(10000L, new Waypoint(electricPosition, 0.1280275f, electricRotation, -15.92179f));
        electricPosition = new Vector3(-0.1f, 0f, 0.6f);
        electricRotation = new Quaternion(-0f, -0.6f, 0f, 0.8f);
        dictionary.Add(12000L, new Waypoint(electricPosition, 0.1900001f, electricRotation, -30f));
        this._testWaypoints = dictionary;
        this._count = 1;
        this._listAttacks = new List<SyncData.Attack>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.Title.Text = "DebugInfo Settings  [Build Version " + BuildSettings.VERSION + "]";
    }

    private void accountSelectClicked_PureMessage(object sender)
    {
        // Hides this form, then raises the debug account-list event on SocialAPI.
        this.Widget.Active = false;
        MonoSingleton<SocialAPI>.get.debug_FireAccountListReceivedEvent();
    }


    private void AddFriendsClicked_PureMessage(object sender)
    {
        this.AddFriends(10);
    }

    private void AddFriendClicked_PureMessage(object sender)
    {
        this.AddFriends(1);
    }

    private void AddFriends(int number)
    {
        // Ids continue from the static counter. Starting from zero, AddFriends(10) creates
        // Friend_0 to Friend_9 and a later AddFriends(1) creates Friend_10. The uid, both platform
        // ids and fame all take the same index.
        for (int i = _friendsCounter; i < (_friendsCounter + number); i++)
        {
            SocialAPI.Friend friend = new SocialAPI.Friend();
            friend.uid = i.ToString();
            friend.fame = i;
            friend.fb_id = i.ToString();
            friend.gc_id = i.ToString();
            friend.name = $"Friend_{i}";
            friend.pic_url = $"http://dummyimage.com/400x400/000/d2e82a.jpg&text={"Friend" + i}";
            MonoSingleton<SocialAPI>.get.friends.Add(friend);
        }

        _friendsCounter += number;
    }

    private void NoConsume_PureMessage(object sender)
    {
        FormDebugInfo.TestNoConsume = !FormDebugInfo.TestNoConsume;
    }


    private void Crash_PureMessage(object sender)
    {
    }
    /// <summary>
    /// Copies the current global state into the checkboxes and text so the form opens showing the
    /// settings in effect. FindForm must return FormDebugTouchControl here, because its Widget is
    /// read directly.
    /// </summary>
    private void Awake()
    {
        buildingsModel.IsChecked = GlobalConstants.UseTestBuildingsPrefabs;
        unitsModel.IsChecked = GlobalConstants.UseTestUnitsPrefabs;
        ShopIconsCheckBox.IsChecked = GlobalConstants.ShowShopIcons;
        unitsTextInfo.Text = $"Units model: {GlobalConstants.UseTestUnitsPrefabs}";
        buildingsTextInfo.Text = $"Buildings model: {GlobalConstants.UseTestBuildingsPrefabs}";
        formTouchControl = MonoSingleton<GUIBehaviour>.instance.FindForm<FormDebugTouchControl>();
        DebugTriggersCheckBox.IsChecked = PureWidget.DebugTriggers;
        VisualTouchesCheckBox.IsChecked = formTouchControl.Widget.Active;
        CameraCheckBox.IsChecked = FpsCounter.CameraAutoMovementFlag;
        InitLodRadiobuttons();
    }

    private void InitLodRadiobuttons()
    {
        // Gathers the radio group from ChangeLod's children and marks the first box; with no
        // children the array is empty and no box is checked.
        _lodCheckBoxes = ChangeLod.GetComponentsInChildren<PureGUI.PureCheckBox>();
        if(_lodCheckBoxes.Count() > 0)
        {
            _lodCheckBoxes[0].IsChecked = true;
        }
    }

    private void ShopIcons_PureMessage(object sender)
    {
        // The box is set from the global after the flip, so the two stay equal whatever the click
        // itself did to the box.
        GlobalConstants.ShowShopIcons = !GlobalConstants.ShowShopIcons;
        ShopIconsCheckBox.IsChecked = GlobalConstants.ShowShopIcons;
    }

    private void AddMessages_PureMessage(object sender)
    {
        FormMessages form = MonoSingleton<GUIBehaviour>.get.FindForm<FormMessages>();

        if (form != null)
        {
            // Ten immediate messages alternate by index: even i gives Location and odd i gives
            // Replay. Then count (10) more arrive one at a time through AddMessagesRouting.
            const int count = 10;
            for (int i = 0; i < count; i++)
            {
                MessageDetailsType type = i % 2 == 0 
                    ? MessageDetailsType.Location 
                    : MessageDetailsType.Replay;
                form.AddMessage("Test message " + i, type);
            }

            Job.make(AddMessagesRouting(form, count));
        }
    }

    private IEnumerator AddMessagesRouting(FormMessages form, int count = 5)
    {
        for (int i = 0; i < count; i++)
        {
            // Each delay is drawn between 0.3 and 3 seconds, and each message waits for the one
            // before it, so ten messages take about 3 to 30 seconds in total.
            float delay = UnityEngine.Random.Range(0.3f, 3f);
            yield return StartCoroutine(TimeoutRouting(delay));
            form.AddMessage(string.Format("Message with delay {0}", delay), MessageDetailsType.Normal);

        }
    }

    private IEnumerator TimeoutRouting(float timeout)
    {
        // Uses realtimeSinceStartup, so the wait ignores Time.timeScale; it yields one frame at a
        // time until the target time passes.
        float targetTime = Time.realtimeSinceStartup + timeout;

        while (Time.realtimeSinceStartup < targetTime)
        {
            yield return null;
        }
    }
    private void VisualTouchesClicked_PureMessage(object sender)
    {
        formTouchControl.Widget.Active = VisualTouchesCheckBox.IsChecked;
    }

    private void FpsInfoClicked_PureMessage(object sender)
    {
        // Forwards the FPS box state to the subscriber; with no subscriber the click does nothing.
        if (OnFpsInfoClicked != null)
        {
            OnFpsInfoClicked(ShowFpsCheckBox.IsChecked);
        }
    }

    private void ResourceSpriteClicked_PureMessage(object sender)
    {
        // Closes this form, then activates the resource-sprite debug form; FindForm's result is
        // used without a null check.
        Close();
        MonoSingleton<GUIBehaviour>.instance.FindForm<FormDebugResourceSprite>().Widget.Active = true;
    }

    private void FontFormatTableClicked_PureMessage(object sender)
    {
        Close();
        MonoSingleton<GUIBehaviour>.instance.FindForm<FormDebugFormatTable>().Widget.Active = true;
    }

    private void DebugTriggersClicked_PureMessage(object sender)
    {
        // Stores the trigger flag globally, then calls RestartApp(false), the same call
        // ToggleUnits makes with reLogin false.
        PureWidget.DebugTriggers = DebugTriggersCheckBox.IsChecked;
        MonoSingleton<App>.get.RestartApp(false);
    }

    private void CleanCache_PureMessage(object sender)
    {
        // Clears Unity's cache of downloaded asset bundles.
        Caching.CleanCache();
    }

    private void Plural_PureMessage(object sender)
    {
        this.Widget.Active = false;

        // Each template marks a placeholder as {index:singular,plural}, and the counts follow as
        // strings, one per index. The third call uses multi-word forms, and the fourth passes one
        // count for two placeholders. Each description shows the raw template followed by the
        // pluralized result.
        string s = L10N.GetPluralized(
            "Collect {0:mineral,minerals} from {1:collector,collectors}.",
            "2",
            "1");
      
        PopupParameters ppCollect = new PopupParameters();
        ppCollect.popup_type = "info";
        ppCollect.title = "Plural Test";
        ppCollect.description = "Collect {0:mineral,minerals} from {1:collector,collectors}. \n\n" + s;

        s = L10N.GetPluralized(
            "Collect {0:mineral,minerals} from {1:collector,collectors}.",
            "1",
            "3");

        PopupParameters ppCollect1 = new PopupParameters();
        ppCollect1.popup_type = "info";
        ppCollect1.title = "Plural Test";
        ppCollect1.description = "Collect {0:mineral,minerals} from {1:collector,collectors}. \n\n" + s;

        s = L10N.GetPluralized(
           "Collect {0:Red Mineral,Red Minerals} from {1:Big Fat Collector, Big Fat Collectors}.",
           "10",
           "1");

        PopupParameters ppCollect2 = new PopupParameters();
        ppCollect2.popup_type = "info";
        ppCollect2.title = "Plural Test";
        ppCollect2.description = "Collect {0:Red Mineral,Red Minerals} from {1:Big Fat Collector, Big Fat Collectors}. \n\n" + s;

        s = L10N.GetPluralized(
           "Collect {0:mineral,minerals} from {1:collector,collectors}.",
           "10");

        PopupParameters ppCollect3 = new PopupParameters();
        ppCollect3.popup_type = "info";
        ppCollect3.title = "Plural Test";
        ppCollect3.description = "Collect {0:mineral,minerals} from {1:collector,collectors}. \n\n" + s;

        PopupParameters ppCollect4 = new PopupParameters();
        ppCollect4.popup_type = "info";
        ppCollect4.title = "Plural Test";
        // The fourth popup shows the plural text for two of ResourceType.spice after a
        // template-style label.
        ppCollect4.description = "{0:redmin,redmins} = " + L10N.GetPluralOfResorceTypeEnum(
           2, ResourceType.spice, false, false);

        // Logs digit grouping for sample values from 1 to 106020010 through zalleZo.Warn, with
        // zeros placed in different groups.
        zalleZo.Warn(this, "1 =>" + FormUtility.FormatedDigitsToSeparatoredText(1));
        zalleZo.Warn(this, "10 =>" + FormUtility.FormatedDigitsToSeparatoredText(10));
        zalleZo.Warn(this, "100 =>" + FormUtility.FormatedDigitsToSeparatoredText(100));
        zalleZo.Warn(this, "102 =>" + FormUtility.FormatedDigitsToSeparatoredText(102));
        zalleZo.Warn(this, "4102 =>" + FormUtility.FormatedDigitsToSeparatoredText(4102));
        zalleZo.Warn(this, "1000 =>" + FormUtility.FormatedDigitsToSeparatoredText(1000));
        zalleZo.Warn(this, "1000 =>" + FormUtility.FormatedDigitsToSeparatoredText(1000));
        zalleZo.Warn(this, "2050 =>" + FormUtility.FormatedDigitsToSeparatoredText(2050));
        zalleZo.Warn(this, "2100 =>" + FormUtility.FormatedDigitsToSeparatoredText(2100));
        zalleZo.Warn(this, "21000 =>" + FormUtility.FormatedDigitsToSeparatoredText(21000));
        zalleZo.Warn(this, "600000 =>" + FormUtility.FormatedDigitsToSeparatoredText(600000));
        zalleZo.Warn(this, "620000 =>" + FormUtility.FormatedDigitsToSeparatoredText(620000));
        zalleZo.Warn(this, "6020000 =>" + FormUtility.FormatedDigitsToSeparatoredText(6020000));
        zalleZo.Warn(this, "6021000 =>" + FormUtility.FormatedDigitsToSeparatoredText(6021000));
        zalleZo.Warn(this, "6020100 =>" + FormUtility.FormatedDigitsToSeparatoredText(6020100));
        zalleZo.Warn(this, "6020010 =>" + FormUtility.FormatedDigitsToSeparatoredText(6020010));
        zalleZo.Warn(this, "106020010 =>" + FormUtility.FormatedDigitsToSeparatoredText(106020010));
        zalleZo.Warn(this, "106020000 =>" + FormUtility.FormatedDigitsToSeparatoredText(106020000));

        // Popups are passed in this order: the resource-type test, the multi-word test, then the
        // 2/1 test, the 1/3 test and the single-count test.
        MonoSingleton<App>.get.ShowPopups(new PopupParameters[] { ppCollect4, ppCollect2, ppCollect, ppCollect1, ppCollect3 });
     }

    private void FirstStartTimeToZero_PureMessage(object sender)
    {
        this.Widget.Active = false;
        // Writes the install time as now minus 518400 seconds (six days), so the stored install
        // timestamp lies six days in the past.
        PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, (DateTimeUtils.GetCurrentUNIXTimestamp() - 518400).ToString());
    }

    private void DaysIntervalToZero_PureMessage()
    {
        this.Widget.Active = false;
        // Missing data is replaced by a fresh AskForReviewData. A positive lastAskDate moves back
        // one day (86400 seconds), so 1000000 becomes 913600; zero or less is set to now. The
        // result is saved as encrypted JSON under the same key that RateReset empties, and the
        // save callback does nothing.
        AskForReviewSupport.ReadAskForReviewPrefs(delegate (AskForReviewData data)
        {
            data = ((data != null) ? data : new AskForReviewData());
            data.lastAskDate = ((data.lastAskDate > 0) ? (data.lastAskDate - 86400) : DateTimeUtils.GetCurrentUNIXTimestamp());
            string text = JsonWriter.Serialize(data);
            PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", text, delegate
            {
            });
        });
    }

    private void RateReset_PureMessage()
    {
        this.Widget.Active = false;
        // Sets the install timestamp to now and overwrites the stored review data with an empty
        // string.
        PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp().ToString());
        PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", string.Empty, delegate
        {
        });
    }

    private void RateInfo_PureMessage()
    {
        this.Widget.Active = false;
    }

    private void UpdateAndShowDonateUnitsForm()
    {
        // Sets Available to false on every UnitDetails from AllUnits, including those not kept. It
        // passes the units whose Classes contain "units" (IndexOf gives -1 when absent) to the
        // donate form with the fixed values 10, 5, 5, true and an empty chat message.
        FormDonateUnits form = MonoSingleton<GUIBehaviour>.get.FindForm<FormDonateUnits>();
        if (form != null)
        {
            Dictionary<string, UnitDetails> allUnits = AllUnits.GetAllUnits();
            List<UnitDetails> list = new List<UnitDetails>();
            foreach (KeyValuePair<string, UnitDetails> current in allUnits)
            {
                current.Value.Available = false;
                if (Array.IndexOf<string>(current.Value.Classes, "units") != -1)
                {
                    list.Add(current.Value);
                }
            }
            form.UpdateUnitsInfo(list.ToArray(), 10, 5, 5, true, new SyncData.ChatMessage());
            form.Widget.Active = true;
        }
    }

    private void LodClicked_PureMessage(object sender)
    {
        // Works as a radio group: each box in _lodCheckBoxes is cleared and only the sender is
        // checked. The sender's GameObject name picks the mode. Lod0, Lod1 and Lod2 turn off
        // automatic status changes and pin HIGH, MEDIUM or LOW. Auto turns automatic changes back
        // on and leaves the current status as it is. Any other name changes the boxes only.
        PureCheckBox pureCheckBox = sender as PureCheckBox;
        if (pureCheckBox == null)
        {
            return;
        }
        PureCheckBox[] lodCheckBoxes = this._lodCheckBoxes;
        for (int i = 0; i < lodCheckBoxes.Length; i++)
        {
            PureCheckBox pureCheckBox2 = lodCheckBoxes[i];
            pureCheckBox2.IsChecked = false;
        }
        pureCheckBox.IsChecked = true;
        string name = pureCheckBox.gameObject.name;
        switch (name)
        {
            case "Lod0":
                MonoSingleton<PerformanceMonitor>.get.ChangeStatusInUpdateStatus = false;
                MonoSingleton<PerformanceMonitor>.get.CurrentStatus = PerformanceMonitor.Status.HIGH;
                break;
            case "Lod1":
                MonoSingleton<PerformanceMonitor>.get.ChangeStatusInUpdateStatus = false;
                MonoSingleton<PerformanceMonitor>.get.CurrentStatus = PerformanceMonitor.Status.MEDIUM;
                break;
            case "Lod2":
                MonoSingleton<PerformanceMonitor>.get.ChangeStatusInUpdateStatus = false;
                MonoSingleton<PerformanceMonitor>.get.CurrentStatus = PerformanceMonitor.Status.LOW;
                break;
            case "Auto":
                MonoSingleton<PerformanceMonitor>.get.ChangeStatusInUpdateStatus = true;
                break;
        }
    }

    private void lodHUDChecked_PureMessage(object sender)
    {
        PureCheckBox pureCheckBox = sender as PureCheckBox;
        if (pureCheckBox == null)
        {
            return;
        }
        LodHUD.ShowLodHUD = pureCheckBox.IsChecked;
    }

    private void waypointChecked_PureMessage(object sender)
    {
        PureCheckBox pureCheckBox = sender as PureCheckBox;
        if (pureCheckBox == null)
        {
            return;
        }
        // If a fly-by is running, the camera is also put in tutor mode. The form then closes by
        // sending a click to its child CloseButton, so that button's own handling runs; if no such
        // button is found, the form stays open.
        WaypointHUD.showWaypointHUD = pureCheckBox.IsChecked;

        if(MonoSingleton<WaypointHUD>.get.IsFlyBy)
        {
            MonoSingleton<GameCamera>.get.IsTutorMode = true;
        }

        PureButton closeButton = PureTransformHelper.FindWidgetByName(Widget.Transform, "CloseButton") as PureButton;
        if (closeButton != null)
        {
            closeButton.SendClickedMessage();
        }
    }

    private void Support_PureMessage()
    {
        MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail(null, null);
    }

    private void ChangeLOD_PureMessage()
    {
        MonoSingleton<PerformanceMonitor>.get.UpdateStatus(10f);
    }

    private void Clean_PureMessage()
    {
        MonoSingleton<ResourcesManager>.get.CleanupMemory();
    }

    private void Popup_PureMessage()
    {
        this.Widget.Active = false;
        // Queues three sample popups. The first has a picture, a restart button and a link button.
        // The second has text only. The third has a picture, no_close set and a single link
        // button.
        PopupParameters popupParameters1 = new PopupParameters();
        popupParameters1.popup_type = "custom";
        popupParameters1.pic_url = "http://www.pictures.example/floyd.jpg";
        popupParameters1.no_close = false;
        popupParameters1.title = "Floyd Mayweather";
        popupParameters1.description = "Floyd Mayweather, Jr. (born Floyd Joy Sinclair; February 24, 1977) is an American professional boxer, currently undefeated as a professional. He is a five-division world champion.";
        popupParameters1.pic_width = 409;
        popupParameters1.pic_height = 300;
        PopupButton popupButton1 = new PopupButton();
        popupButton1.action = "restart";
        popupButton1.url = string.Empty;
        popupButton1.text = "Restart";
        popupButton1.disable_blurscreen = true;
        PopupButton popupButton2 = new PopupButton();
        popupButton2.action = "url";
        popupButton2.url = "fb://www.facebook.com/galaxycontrol";
        popupButton2.text = "GO !!!";
        popupButton1.color = "red";
        popupParameters1.buttons = new PopupButton[2]
        {
      popupButton1,
      popupButton2
        };
        PopupParameters popupParameters2 = new PopupParameters();
        popupParameters2.popup_type = "custom";
        popupParameters2.no_close = false;
        popupParameters2.title = "Info";
        popupParameters2.description = "Here comes new game by 'Northwind Studio'.\n\n GALAXY CONTROL \n\n Test It.";
        PopupParameters popupParameters3 = new PopupParameters();
        popupParameters3.popup_type = "custom";
        popupParameters3.pic_url = "http://www.puzzles.example/Hexagon/Images/HexagonIcon200.png";
        popupParameters3.no_close = true;
        popupParameters3.title = "Hexagon";
        popupParameters3.description = "Hexagon - simple puzzle";
        popupParameters3.pic_width = 300;
        popupParameters3.pic_height = 300;
        PopupButton popupButton3 = new PopupButton();
        popupButton3.action = "url";
        popupButton3.url = "http://www.rambler.ru";
        popupButton3.text = "rambler.ru";
        popupParameters3.buttons = new PopupButton[1]
        {
      popupButton3
        };
        MonoSingleton<App>.get.ShowPopups(new PopupParameters[3]
        {
      popupParameters1,
      popupParameters2,
      popupParameters3
        });
    }

    private void WarningPopup_PureMessage()
    {
        // Shows a warning-type popup with no_close set, a timer of total 10 starting at 0 with
        // timer_up set, and one restart button.
        PopupParameters popupParameters = new PopupParameters();
        popupParameters.popup_type = "warning";
        popupParameters.no_close = true;
        popupParameters.title = "Warning";
        popupParameters.description = "You are under attack!!!";
        popupParameters.warning_param = new PopupWarningParam();
        popupParameters.warning_param.total_time = 10;
        popupParameters.warning_param.current_time = 0;
        popupParameters.warning_param.timer_up = true;
        PopupButton popupButton = new PopupButton();
        popupButton.action = "restart";
        popupButton.url = string.Empty;
        popupButton.text = "Restart";
        popupParameters.buttons = new PopupButton[1]
        {
      popupButton
        };

        MonoSingleton<App>.get.ShowPopups(new PopupParameters[1]
        {
      popupParameters
        });
    }

    private void FormLastAttacks_PureMessage()
    {
        this.Widget.Active = false;
        FormLastAttacks formLastAttacks = MonoSingleton<GUIBehaviour>.get.FindForm<FormLastAttacks>();
        if (formLastAttacks != null)
        {
            formLastAttacks.Widget.Active = true;
        }
    }

    private void ToggleUnits_PureMessage()
    {
        // Flips the global, restarts the app without re-login, then hides this form; Awake shows
        // the flag in unitsModel and unitsTextInfo.
        GlobalConstants.UseTestUnitsPrefabs = !GlobalConstants.UseTestUnitsPrefabs;
        App singleton = MonoSingleton<App>.get;
        bool reLogin = false;
        singleton.RestartApp(reLogin);
        this.Widget.Active = false;
    }

    private void ToggleBuildings_PureMessage()
    {
        GlobalConstants.UseTestBuildingsPrefabs = !GlobalConstants.UseTestBuildingsPrefabs;
        App singleton = MonoSingleton<App>.get;
        bool reLogin = false;
        singleton.RestartApp(reLogin);
        this.Widget.Active = false;
    }

    private void CameraAutoMoveClicked_PureMessage()
    {
        // Starts the FlyBy camera run and closes the form through its CloseButton, as
        // waypointChecked does.
        MonoSingleton<FlyBy>.get.Play();
        PureButton closeButton = PureTransformHelper.FindWidgetByName(Widget.Transform, "CloseButton") as PureButton;
        if (closeButton != null)
        {
            closeButton.SendClickedMessage();
        }
    }

    private void ChangesTesting_PureMessage()
    {
        LibModel.TESTING_FOR_CHANGES = !LibModel.TESTING_FOR_CHANGES;

        PureButton closeButton = PureTransformHelper.FindWidgetByName(Widget.Transform, "CloseButton") as PureButton;
        if (closeButton != null)
        {
            closeButton.SendClickedMessage();
        }
    }

    /// <summary>
    /// Waits one frame, then builds a CameraPlayer from the four test waypoints, keeps it in
    /// _player and starts it.
    /// </summary>
    IEnumerator Play()
    {
        yield return null;

        this._player = new CameraPlayer(this._testWaypoints);
        this._player.Play();
    }

    private void AllUnitsClicked_PureMessage()
    {
        // Guarded by isInstantinated, so OnShowUnits is called only on an App that already exists.
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.get.OnShowUnits();
        }
    }
    private int _count;
    private readonly List<SyncData.Attack> _listAttacks;

    private void CreateFakeLastAttack_PureMessage(object sender)
    {
        FormLastAttacks formLastAttacks = MonoSingleton<GUIBehaviour>.get.FindForm<FormLastAttacks>();
        if (formLastAttacks != null)
        {
            // Integer Random.Range excludes the upper bound, so stars is 0 or 1, attacker_level is
            // 1 to 200 and fame is 1 to 20.
            SyncData.Attack attack = new SyncData.Attack();
            attack.stars = UnityEngine.Random.Range(0, 2);
            attack.attacker_level = UnityEngine.Random.Range(1, 201);
            attack.fame = UnityEngine.Random.Range(1, 21);
            attack.attacker_name = string.Format("Bot #{0}", this._count);
            attack.battle_started_at = MonoSingleton<SyncQueue>.get.serverTimeSec + UnityEngine.Random.Range(1000, 1000000) - MonoSingleton<SyncQueue>.get.serverTimeSec;

            this._count++;
            this._listAttacks.Add(attack);

            // The whole accumulated list is reassigned on each click, so the form receives every
            // fake attack made so far; after three clicks that is Bot #1 to Bot #3.
            formLastAttacks.LastAttacks = this._listAttacks.ToArray();
        }
    }

    private void CloseDialog_PureMessage(object sender)
    {
        Close();

    }

    private void Restart_PureMessage(object sender)
    {
        // Closes the form, then asks App to replay its last response with forceSync true and force
        // false.
        Close();

        App singleton = MonoSingleton<App>.get;
        bool forceSync = true;
        bool force = false;

        singleton.ReReceiveLastResponse(forceSync, force);

    }
 
    private void ClearPrefs_PureMessage(object sender)
    {
        zalleZo.Debug(this, "Deleting all player prefs");

        // Deletes every PlayerPrefs key, not only the debug ones.
        PlayerPrefs.DeleteAll();
    }

    private void OpenLeaderboards_PureMessage(object sender)
    {
        zalleZo.Debug(this, "Opening leaderboards");
        MonoSingleton<SocialAPI>.get.showLeaderboardGUI();
    }

    private void OpenAchievements_PureMessage(object sender)
    {
        zalleZo.Debug(this, "Opening achievements");
        MonoSingleton<SocialAPI>.get.showAchievementGUI();
    }

    private void AttackYourself_PureMessage(object sender)
    {
        Close();

        MonoSingleton<App>.get.AttackYourself();
    }

    private void ToggleTopAttackButton_PureMessage(object sender)
    {
        FormTop formTop = MonoSingleton<GUIBehaviour>.get.FindForm<FormTop>();
        // Unity's object-to-bool check is false both for null and for a destroyed form. The sender
        // is cast to PureCheckBox and read directly, so this handler expects a checkbox click.
        if (formTop)
        {
            formTop.ShowAttackButton = (sender as PureCheckBox).IsChecked;
            
        }
    }

    private void ShitStormClicked_PureMessage(object sender)
    {
        Job.make(StartShitting());
    }

    private IEnumerator StartShitting()
    {
        int megs_to_fill = 5;        

        // Adds 5 * 1024 * 1024 / 4 = 1310720 zeros in one frame, about 5 MB of 4-byte ints, to the
        // static list. Nothing in this class clears the list, so each click adds another batch,
        // and the one-second wait afterwards releases nothing.
        for (int i = 0; i < ((megs_to_fill * 1024 * 1024) / 4); ++i)
        {
            FormDebugInfo.SHITSTORM.Add(0);
        }

        yield return new WaitForSeconds(1f);
    }
}
