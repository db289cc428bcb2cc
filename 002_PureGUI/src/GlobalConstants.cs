/*
 * Holds the game's shared literal values in one static class: numeric limits and timings, prefab
 * and effect codes, storage keys, layer and shader names, popup type strings, and composite format
 * strings for string.Format. The class has no methods. Its only state is three mutable static
 * flags, one mutable color and one mutable string. Everything else is const, so the compiler
 * copies each value into the code that reads it, and a change takes effect only after that code is
 * rebuilt. Regions group the values, and some groups repeat one value under several names, such as
 * the six default prefab codes.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class GlobalConstants {
    #region const

    /// <summary>
    /// 209715200 is 200 × 1024 × 1024, so the size is counted in bytes. Because the field is an
    /// int, the value cannot go past int.MaxValue, which is just under 2048 × 1024 × 1024.
    /// </summary>
    public const int MAX_UNITY_CACHE_SIZE = 209715200;
    //Cache 200 Mb

    public const int CHARTBOOST_OBSTACLE_CODE = 91119;

    /// <summary>
    /// Each of these effect endings starts with a dot, and the two SUFFIX names have the same form
    /// as the POSTFIX ones. Joining a code with one gives, for example, "47201" + ".deploy" =
    /// "47201.deploy".
    /// </summary>
    public const string DESTROY_EFFECT_POSTFIX      = ".destroy";
    public const string DESTROYED_EFFECT_POSTFIX    = ".destroyed";
    public const string DAMAGE_EFFECT_POSTFIX       = ".damage";
    public const string SELF_DESTROY_EFFECT_POSTFIX = ".selfdestroy";
    public const string BACKLAYER_POSTFIX           = ".backlayer";
    public const string DEFAULT_ASSET_VERSION       = "1";
    public const string MOVING_DESTROY_EFFECT_SUFFIX= ".moving";
    public const string DEPLOY_CAPSULE_CODE         = "47201";
    public const string DEPLOY_EFFECT_SUFFIX        = ".deploy";
    /// <summary>
    /// The deploy and retreat codes are consecutive numbers, but they are held as text, so they
    /// compare as strings rather than as numbers.
    /// </summary>
    public const string DEPLOY_EFFECT_CODE          = "4000000";
    public const string RETREAT_EFFECT_CODE         = "4000001";

    public const int SQUAD_SHOULD_TO_DOWNLOAD_PAGES_COUNT_ON_START = 10;
    public const float DELAY_FOR_SKIP_TUTORIAL = 13f;

    public const string AT_CHAR = "@";
    /// <summary>
    /// This is the same text as FormatOneParameterNoColor. string.Format with it returns the
    /// argument's text unchanged, so 42 gives "42".
    /// </summary>
    public const string EmptyTimerStringsLorlebexLabel    = "{0}";
    public const string Percentage = "%";
    public const string ParamWithPercentage = "{0}%";
    /// <summary>
    /// string.Format(ParamWithPercentage, 15) gives "15%", and this template gives "+15%". The plus
    /// sign is literal text, so -15 gives "+-15%".
    /// </summary>
    public const string ParamWithPlusPercentage = "+{0}%";
    public const float ConnectionLostShowIconInterval = 3f;
    /// <summary>
    /// The leading space is part of the format, so 5 gives " (-5)". That result can be appended
    /// directly after another value.
    /// </summary>
    public const string RoundBracketsMinusValue      = " (-{0})";
    public const string Error503FromWWWHeaders = "503_error_from_www_headers";
    public const string Error500FromWrapperTimeout = "500_error_from_client_timeout";
    public const float TopPreladerWaitTime = 5f;
    public const string WSA_LAST_RECEIPTS_DIC_KEY = "WSALastReceipts";

    /// <summary>
    /// Special uid ,due to which we see visiting base == this uid
    /// Note: OTHER PLAYers CAN HAVE THIS UID ALSO
    /// </summary>
    public const string VISITING_FAKE_UID = "__VISIT_UID__";
    public const int DEFAULT_WAVE_DEPTH = 400;

    public const int MaxWeightOccupied = 300;
    public const float WALL_HEIGHT = 2f;
    #region UI
    public const int SquadButtonCounterMaxDisplayValueRestriction = 19;
    public const int InboxButtonCounterMaxDisplayValueRestriction = 19;
    public const float TaskItemWidgetRecommendedAchievementOffset = -30f;
    public const int MaxSquadItemWidgetDisplayNameSymbolsCount = 20;
    #endregion UI
    #region ai
    public const int CellSizeUnit = 40;
    /// <summary>
    /// Both the float and the int form hold 100, so distances can be scaled in either kind of
    /// arithmetic without a cast.
    /// </summary>
    public const float DistanceAStarMultiplierFloat = 100f;
    public const int DistanceAStarMultiplierInt = 100;
    public const int BIG_PRIME = 16769023;

    #endregion
    public const int DRONE_CODE = 1;

    public const int UNITPATH_INDEX_TWO_POINTS = 100000;
    public const int BOT_CODE = 15;
    #region localization
    /// <summary>
    /// The short prefix begins with the full one, so any key starting with "shop_item_short_" also
    /// starts with "shop_item_". A prefix test must check the short form first to tell the two
    /// apart.
    /// </summary>
    public const string ItemsNamesLocalizationPrefix = "shop_item_";
    public const string ItemsShotNamesLocalizationPrefix = "shop_item_short_";
    #endregion
    #region PlayerPrefs
    /// <summary>
    /// These strings act as storage keys. Editing the text of any of them leaves values saved under
    /// the old text unreachable through the new one.
    /// </summary>
    public const string CHAT_LAST_MSG_TIMESTAMP_KEY = "chat_last_msg";
    public const string INBOX_LAST_MSG_TIMESTAMP_KEY = "inbox_last_msg";
    public const string MAINTENANCE_STATS_KEY = "maintanatnce_stats";
    public const string MESSAGE_INPUT_BOX_LAST_ENTERED_MESSAGE = "message_input_box_last_message";
    /// <summary>
    /// This key is the plain message key followed by "_squad_war", which keeps the two stored
    /// messages separate.
    /// </summary>
    public const string MESSAGE_INPUT_BOX_LAST_ENTERED_MESSAGE_SQUAD_WAR = "message_input_box_last_message_squad_war";
    public const string MESSAGE_COMMANDER_TO_SQUAD_LAST_ENTERED_MESSAGE = "commander_to_squad_last_message";


    public const string REPLAY_SHARED_TIMESTAMP_KEY = "replay_shared_time";
    public const string REPLAY_WAS_SHARED = "replay_was_shared";
    #endregion

    #region Snapshot render
    public const string BADGE_RTT_SNAPSHOT_CAMERA_PREFAB_NAME   = "UIPrefabs/BadgeRTTCamera";
    public const string BASE_EDITOR_SNAPSHOT_CAMERA_PREFAB_NAME = "UIPrefabs/BaseSnapshotCamera";
    #endregion

    public const string CHAT_MUTED_PLAYERS_KEY = "chat_muted_players";
    
    public const int AttackSpeedUnit = 1000;
    public const int MovementSpeedMultiplier = 100;
    public const int CommandCenterCode = 40101;
    public const string FinishNowButtonDefaultIconName = "bbl_ruby";
    public const string FinishNowButtonHealIconName = "bbl_heroes_heal";
    public const string DeployBackPlateNormalStateIconName = "back_standart_unit";

    public const string DeployBackPlateNormalStateIconNameYellow = "back_standart_unit_yellow";

    public const string HIGLIGHT_SHADER_NAME        = "FXGL/UnlitMainColored(s+4)";
    public const string TARGET_HIGLIGHT_SHADER_NAME = "FXGL/Unlit/UnlitMain(s+4)";

    public const string SHIP_SELECT_PREFAB_NAME = "SelectHiglightEffectHelper";

    public const string DoubleSpace       = "  ";
    public const string LandMineralTag    = "LandMineral";
    public const string LandUraniumTag    = "LandUranium";
    public const string CampaignAsteroidTag = "CampaignAsteroid";
    /// <summary>
    /// GameObjects of asteroids from huge asteroid field have names with such prefix
    /// </summary>
    public const string AsteroidNamePrefix = "asteroid_";
    public const string AsteroidsMapLayer = "AsteroidsMap";
    public const string AsteroidsSquadWarMapLayer = "AsteroidsMapSquadWar";
    /// <summary>
    /// default layer for objects on map
    /// </summary>
    public const string MainBubblesLayer  = "MainBubbles";
    public const string CampaingAsteroidsBubblesLayer = "AsteroidBubbles";
    public const string SquadWarAsteroidsBubblesLayer = "AsteroidBubblesSquadWar";
    /// <summary>
    /// TickTime × TargetFrameRate = 20 × 50 = 1000, which equals OneSecondTicks. Changing one of
    /// the three values breaks that product.
    /// </summary>
    public const int TickTime             = 20;
    public const float TargetDPI          = 300f;
    public const int TargetFrameRate      = 50;
    /// <summary>
    /// The L suffix and long type make arithmetic against this value run in 64 bits. OneSecond
    /// expresses the same second as an int count of 1.
    /// </summary>
    public const long OneSecondTicks      = 1000L;
    public const int OneSecond            = 1;
    public const float MeshHeight         = 0.05f;
    public const int MessageOnScreenTime  = 3;
    /// <summary>
    /// Kill ability timeout in seconds
    /// </summary>
    public const float InactiveTimeout    = 240f; // 4 minute
    public const float InactiveLastTouchTimeout = 120f; // 2 minute
    public const float LastTouchPrecision = 5f; // radius around selectedObject
    public const int SearchObjectRadius   = 1;
    public const string SaleTypeFB        = "fb";
    public const string ShopItemIconSaleTypeFB = "fb_sale_sml";
    public const string ShopItemIconSaleTypeHallowen = "icon_shop_sale_helloween";

    /// <summary>
    /// Cursor prefab
    /// </summary>
    public const string CursorPrefabCode                = "999990";
    /// <summary>
    /// No two codes in this helper block are equal. The six default codes further down, by
    /// contrast, all share one value.
    /// </summary>
    public const string SelectedObjectPlanePrefabCode   = "999992";
    public const string ObjectSelectionPrefabCode       = "999996";
    public const string MineralForBotPrefabCode         = "999981";
    public const string UraniumForBotPrefabCode         = "999982";
    public const string GoldOreForBotPrefabCode         = "999983";
    public const string MineralsToCollectPrefabCode     = "999994";
    public const string UraniumToCollectPrefabCode      = "999995";
    public const string MineralsUnableToCollectPrefabCode = "999997";
    public const string UraniumUnableToCollectPrefabCode = "999998";

    public const string GoldOreToCollectPrefabCode       = "999984";
    public const string GoldOreUnableToCollectPrefabCode = "999985";


    public const string RadiusPrefabCode = "999999";
    
    /// <summary>
    /// Attached to the same object that has selection model
    /// </summary>
    public const string NameAndLevelPrefabCode           = "800003";
    /// <summary>
    /// These 8000xx codes and the bubble codes below (800000–800007, 800100 and 800101) share one
    /// number range, and none of them repeats.
    /// </summary>
    public const string TargetPrefabCode                 = "800004";
    public const string HeroTargetPrefabCode             = "HeroControlBubble";
    public const string RadiusHeroTargetPrefabCode       = "ground_circles";
    public const string ResourcesCountPrefabCode         = "800005";

    /// <summary>
    /// On the 0–1 alpha scale used by Unity's Color, 0.25 is a quarter of full opacity.
    /// </summary>
    public const float LockedShopItemRendererAlpha = 0.25f;
    public const string BuildSitePrefabCode = "buildsite";
    
    public const string CrystalDropEffectPrefabCode = "crystal_drop";
    public const string GiftEffectPrefabCode = "gift_explosion";

    /// <summary>
    /// Y-coordinate of dragging contour
    /// </summary>
    public const float DragObjectHeight           = 2f;
    /// <summary>
    /// SelectionMovingTime is half of this value: 0.1 against 0.2.
    /// </summary>
    public const float ObjectsMovingTime          = 0.2f;
    public const float SelectionMovingTime        = 0.1f;
    public const string HitpointsBubbleCode       = "800000";
    public const string HitpointsBubbleCodeHero   = "800007";

    #region Bubbles pools
    /// <summary>
    /// Init bubbles pool size on map
    /// </summary>
    public const int HitpointsBubblesPool         = 20;
    public const int TargetBubblesPool            = 2;
    #endregion

    public const string ProgressBubbleCode        = "800001";
    public const string HintBubbleCode            = "800002";
    public const string UpgradeBubbleCode         = "800006";
    public const string AsteroidBubbleCode        = "800100";
    public const string AsteroidSquadWarBubbleCode = "800101";
    public const float BubbleHeight               = 2.5f;
    public const float SelectionBorderScaleAddMultiplier = 0.05f;
    public const float SelectionPrefabHeight      = 0.01f;
    public const float SelectionPrefabYScale      = 0.01f;
    /// <summary>
    /// This value exceeds SelectionPrefabHeight by 0.002 (0.012 against 0.01).
    /// </summary>
    public const float RadiusPrefabYAddition      = 0.012f;
    public const int BorderUvsFrequencyMultiplication = 10;

    public const int InboxWidgetOffsetBetwennTitleTextAndMessageText = 10;
    public const float SelectionGridY = 0f;
    /// <summary>
    /// Add x coordinate to collider size when buildings are forming into line
    /// </summary>
    public const float FormSelectedObjectFirstAndLastObjectsCollidersXAddition = 30f;
    /// <summary>
    /// Same as FirstAndLast addition but for the second line
    /// </summary>
    public const float FormSelectedObjectFirstAndLastObjectsCollidersYAddition = 30f;
    #endregion
    #region popups
    public const string PopupTypeCustom               = "custom";
    public const string PopupTypeInfo                 = "info";
    public const string PopupTypeHouston              = "houston";
    public const string PopupTypeWarning              = "warning";
    public const string PopupButtonColorGreen         = "green";
    public const string PopupButtonColorRed           = "red";
    public const string PopupButtonColorGray          = "gray";
    /// <summary>
    /// The interval of 0.05 is 20 steps per unit of time. One unit therefore covers the 0.6 delay
    /// plus 0.4 / 0.05 = 8 intervals.
    /// </summary>
    public const float BackspaceInStandaloneInputDelayBeforeFirstSymbolDeleting = 0.6f;
    public const float BackspaceInStandaloneDeletingInterval = 0.05f;
    public const string LocalizedPopupKey             = "localized";
    #endregion
    #region MODELS constants
    public const string StarSymbol                   = "★";
    /// <summary>
    /// {0}
    /// </summary>
    public const string FormatOneParameterNoColor    = "{0}";
    /// <summary>
    /// string.Format with "a" and "b" gives "(a) b". The variant below that brackets the second
    /// value gives "a (b)".
    /// </summary>
    public const string FormatTwoParametersWithBracketForFirst = "({0}) {1}";
    /// <summary>
    /// {0} ({1})
    /// </summary>
    public const string FormatTwoParametersWithBracketForSecondNoColor = "{0} ({1})";
    /// <summary>
    /// 25#G+100##
    /// </summary>
    public const string FormatTwoParametersGreen             = "{0}#G+{1}##";
    /// <summary>
    /// This has the same form as the green template above but with a minus: 25 and 10 give
    /// "25#G-10##". The sign is literal text, so a negative second argument adds a second sign.
    /// </summary>
    public const string FormatTwoParametersMinusGreen        = "{0}#G-{1}##";

    public const string FormatTwoParametersGreenNoPlus        = "{0}#G{1}##";
    public const string FormatTwoParametersGreenNoPlusWithBracket = "({0})#G{1}##";
    /// <summary>
    /// With 25, 20 and 5 this gives "25 (20)#G+5##". The TwoBuff version takes a fourth argument,
    /// so adding 3 gives "25 (20)#G+5+3##".
    /// </summary>
    public const string FormatTwoParametersWithBracketForSecondAndBuffGreen = "{0} ({1})#G+{2}##";
    /// <summary>
    /// The blue and green templates differ only in the letter after the first '#'. The closing "##"
    /// is the same in both.
    /// </summary>
    public const string FormatTwoParametersBlue              = "{0}#B+{1}##";
    public const string FormatThreeParametersGreen           = "{0}#G+{1}+{2}##";
    public const string FormatTwoParametersWithBracketForSecondAndTwoBuffGreen = "{0} ({1})#G+{2}+{3}##";
    public const string FormatThreeParametersBlue            = "{0}#B+{1}+{2}##";
    /// <summary>
    /// With 3 and 10 this gives "3/10". TwoParamsMinus puts spaces around the dash, giving "3 -
    /// 10".
    /// </summary>
    public const string TwoParamsSlash                       = "{0}/{1}";
    public const string TwoParamsMinus                       = "{0} - {1}";
    public const string OneParamsR8                          = "{0}r8";
    /// <summary>
    /// The custom format "0.#" keeps at least one integer digit and at most one decimal, so 2.0
    /// gives "2" and 0.34 gives "0.3". The two-parameter form appends its second argument directly,
    /// so 2.0 and "s" give "2s".
    /// </summary>
    public const string MillisecondsFormatOneParam           = "{0:0.#}";
    public const string MillisecondsFormatTwoParams          = "{0:0.#}{1}";
    #endregion
    #region Drone
    /// <summary>
    /// This is declared static rather than const. It is a field read at run time and can be
    /// reassigned, unlike the constants around it.
    /// </summary>
    public static string Redmin  = "redmin";
    
    #endregion


    #region behaviors constants
    public const int MAXIMUM_ACTIONS_PER_ITEM        = 5;
    public const int SquareRoot                      = 141;
    public const int OneHundredPercent               = 100;

    /// <summary>
    /// All six default codes share "7777777", so the kind of object cannot be told from the code
    /// alone.
    /// </summary>
    public const string DefaultObjectPrefabCode     = "7777777";
    public const string DefaultUnitPrefabCode       = "7777777";
    public const string DefaultIconPrefabCode       = "7777777";
    public const string DefaultEffectPrefabCode     = "7777777";
    public const string DefaultBulletPrefabCode     = "7777777";
    public const string DefaultOtherObjPrefabCode   = "7777777";
    #endregion
    #region definition classes
    /// <summary>
    /// The compiler computes REFERENCE_RATIO from these two consts, so changing either dimension
    /// updates it. For example, 1280 and 720 would give about 1.778.
    /// </summary>
    public const float REFERENCE_WIDTH = 960f;
    public const float REFERENCE_HEIGHT = 640f;
    public const float REFERENCE_RATIO = REFERENCE_WIDTH / REFERENCE_HEIGHT; // 1.5
    #endregion

    // if we switch it to true - than we need to rename every test model id_prefab, that has not this mark in its Scritable object's name
    public static bool UseTestBuildingsPrefabs = false;
    /// <summary>
    /// These flags are static fields, not const, so they can be switched while the game runs.
    /// </summary>
    public static bool UseTestUnitsPrefabs     = false;
    public static bool UseTestOtherPrefabs     = false;

    /// <summary>
    /// A Color32 converts to Color by dividing each byte by 255, so 128 becomes about 0.502 for
    /// every channel, alpha included. Color cannot be const, so this is a static field set when the
    /// class is initialized.
    /// </summary>
    public static Color FxTextGrayScaleColor = new Color32(128, 128, 128, 128);

    /// <summary>
    /// 500 is half of OneSecondTicks, and both values are long.
    /// </summary>
    public const long CameraWaypointInterval = 500;
    /// <summary>
    /// Each piece ends with a space so the words stay apart once joined. The compiler folds the
    /// pieces into one constant line with no breaks.
    /// </summary>
    public const string LoremIpsumString = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do " +
                                            "eiusmod tempor incididunt ut labore et dolore magna " +
                                            "aliqua. Ut enim ad minim veniam, quis nostrud " +
                                            "exercitation ullamco laboris nisi ut aliquip ex ea commodo " +
                                            "consequat. Duis aute irure dolor in reprehenderit in voluptate " +
                                            "velit esse cillum dolore eu fugiat nulla pariatur. Excepteur " + 
                                            "sint occaecat cupidatat non proident, sunt in culpa qui officia " +
                                            "deserunt mollit anim id est laborum.";

    /// <summary>
    /// The joined text has 15 lines separated by 14 '\n' characters, with no newline at the end.
    /// </summary>
    public const string LoremIpsumStringWithNewlines = "Lorem ipsum dolor sit amet,\n" +
                                                        "consectetur adipisicing elit,\n" +
                                                        "sed do eiusmod tempor incididunt\n" +
                                                        "ut labore et dolore magna aliqua.\n" +
                                                        "Ut enim ad minim veniam, quis\n" +
                                                        "nostrud exercitation ullamco\n" +
                                                        "laboris nisi ut aliquip ex ea\n" +
                                                        "commodo consequat. Duis aute\n" +
                                                        "irure dolor in reprehenderit in\n" +
                                                        "voluptate velit esse cillum\n" +
                                                        "dolore eu fugiat nulla pariatur.\n" +
                                                        "Excepteur sint occaecat cupidatat\n" +
                                                        "non proident, sunt in culpa qui\n" +
                                                        "officia deserunt mollit anim id\n" +
                                                        "est laborum.";
    #region strings
    public const string ResponseDecriptionError = "Response decription error!";
    #endregion

    #region popup atlas
    /// <summary>
    /// This holds the same "1" as DEFAULT_ASSET_VERSION, but it is a separate constant, so either
    /// one can change on its own.
    /// </summary>
    public const string SELECT_REPAIR_PLATE_VERSION = "1";
    #endregion
}
