/*
 * Constant keys, codes and localizable default texts, plus a few helpers that read the loaded
 * Config. The key strings are matched exactly against model, config and server data, so changing
 * any value breaks those lookups. The class-id lists and the hero mapping are rebuilt by scanning
 * the config on every property read, and each read returns a new collection. Fields marked
 * Localizable or LocalizationCodePref are static, not const, so their defaults can be replaced at
 * run time. The button helpers position text from a stored initial Y, so repeated calls never add
 * up.
 */
using System.Collections.Generic;
using PureGUI;

/// <summary>
/// The members of GlobalConstants that its callers use and that no other piece holds.
/// </summary>
public static partial class GlobalConstants
{
	public static partial class HintsStrings
	{
		/// <summary>
		/// Filled by the static constructor: hints and loading-screen messages by language code.
		/// </summary>
		public static Dictionary<string, List<string>> Hints;
		/// <summary>
		/// The outer key is the language code and the inner key one of the message keys below, such
		/// as maintenance_title.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> PreloaderMessages;

		// Keys of the loading-screen messages; the screens and L10N look them up by these strings.
		public const string MaintenanceTitleKey = "maintenance_title";
		public const string MaintenanceMessageKey = "maintenance_message";
		public const string TryAgainKey = "try_again";
		public const string NetworkErrorTitleKey = "network_error_title";
		public const string NetworkErrorMessageKey = "network_error_message";
		public const string RestartKey = "restart";
		public const string HelpText = "help_text";
		/// <summary>
		/// The Popup keys all begin with server_popup_ and come in pairs: a _title key and a
		/// matching _desc key.
		/// </summary>
		public const string PopupMaintenanceTitleKey = "server_popup_maintenance_title";
		public const string PopupMaintenanceMessageKey = "server_popup_maintenance_desc";
		public const string PopupYouAreUnderAttackTitleKey = "server_popup_you_are_under_attack_title";
		public const string PopupYouAreUnderAttackMessageKey = "server_popup_you_are_under_attack_desc";
		public const string PopupGameIsRunningOnAnotherDeviceTitleKey = "server_popup_game_is_running_on_another_device_title";
		public const string PopupGameIsRunningOnAnotherDeviceMessageKey = "server_popup_game_is_running_on_another_device_desc";
		/// <summary>
		/// The three low-disk-space keys share the low_disk_space_popup_ prefix; callers use the
		/// constant names exactly as written.
		/// </summary>
		public const string LowDiskSpacePopupTitle = "low_disk_space_popup_title";
		public const string LowDiskSpacePopupWarning = "low_disk_space_popup_warning";
		public const string LowDiskSpacePupupButtonText = "low_disk_space_popup_button_text";
	}

	public static partial class GuiButtons
	{
		/// <summary>
		/// How far a pressed button's text moves down, in GUI units (y points down).
		/// </summary>
		public const float PressedTextOffsetY = 2f;

		/// <summary>
		/// Sets Y from the stored initial Y instead of adding to the current Y, so calling it on
		/// every state change never piles up offsets. For example, initialY 10 gives 12 when the
		/// state is Active or ActiveMarked and 10 otherwise.
		/// </summary>
		public static void SetupButtonTextYPosition(PureWidget buttonText, float initialY, WIDGET_VISUAL_STATE_ENUM state)
		{
			buttonText.Transform.Y = initialY + PressedOffset(state);
		}

		/// <summary>
		/// The counter group moves by the same offset as the text, each from its own initial Y. For
		/// example, text at 10 and counter at 30 become 12 and 32 while pressed, and go back to 10
		/// and 30 otherwise.
		/// </summary>
		public static void SetupButtonTextYPositionAndCounterGroup(PureWidget buttonText, float textInitialY, PureWidget counterGroup, float counterInitialY, WIDGET_VISUAL_STATE_ENUM state)
		{
			SetupButtonTextYPosition(buttonText, textInitialY, state);
			counterGroup.Transform.Y = counterInitialY + PressedOffset(state);
		}

		/// <summary>
		/// Only Active and ActiveMarked count as pressed; any other state value gives 0.
		/// </summary>
		private static float PressedOffset(WIDGET_VISUAL_STATE_ENUM state)
		{
			return state == WIDGET_VISUAL_STATE_ENUM.Active || state == WIDGET_VISUAL_STATE_ENUM.ActiveMarked ? PressedTextOffsetY : 0f;
		}
	}

	public static class UIFormsHoldersNames
	{
		/// <summary>
		/// Used as a plain string, so it must match the holder's name exactly, case included.
		/// </summary>
		public const string MainCanvas = "MainCanvas";
	}

	public static class Tutorial
	{
		/// <summary>
		/// Debug switches of the tutorial's widget hiding: log each hide and show, hide again what
		/// is already hidden.
		/// </summary>
		public static bool ShowHidden;
		/// <summary>
		/// Both switches are static bools with no initializer, so they are false until something
		/// sets them at run time.
		/// </summary>
		public static bool RestoreWidgets;
		/// <summary>
		/// The widgets that the tutorial hides besides each form's own; null while no tutorial set
		/// them.
		/// </summary>
		public static Widgets TutorialWidgets;

		/// <summary>
		/// A plain holder: a new instance has ConsoleWidget null until it is assigned.
		/// </summary>
		public class Widgets
		{
			public HideWidget ConsoleWidget;
		}
	}

	public static class ActionNames
	{
		/// <summary>
		/// The actions that get a button: those with a bubble icon, in the given order.
		/// </summary>
		public static List<string> AvailableToUserActions(List<string> actions)
		{
			// FindAll returns a new list in the original order and leaves actions unchanged. Any
			// action whose icon lookup is null or empty is dropped; for example, [a, b, c] with no
			// icon for b gives [a, c]. A null actions list throws when FindAll is called on it.
			return actions.FindAll(action => !string.IsNullOrEmpty(SelectedObjectIcons.Get(action)));
		}
	}

	public static class SquadUserActions
	{
		/// <summary>
		/// The squad action names are lowercase, snake_case where they have several words, and
		/// compared as exact strings.
		/// </summary>
		public const string Create = "create";
		public const string Save = "save";
		public const string Join = "join";
		public const string Leave = "leave";
		public const string Kick = "kick";
		public const string Promote = "promote";
		public const string Demote = "demote";
		public const string AcceptInvite = "accept_invite";
		public const string AcceptAll = "accept_all";
		public const string RejectAll = "reject_all";
		public const string RejectApplication = "reject_application";
		public const string SquadWarSetup = "squad_war_setup";
	}

	/// <summary>
	/// Keys of the quest and campaign records in the model and in the quest configs.
	/// </summary>
	public static class PVEModelKeys
	{
		public const string PVE = "pve";
		public const string Quests = "quests";
		public const string Status = "status";
		public const string Seen = "seen";
		public const string Reward = "reward";
		public const string Waiting = "waiting";
		public const string Stars = "stars";
		public const string Minerals = "minerals";
		public const string Uranium = "uranium";
		public const string Has_crystal = "has_crystal";
		public const string Crystal = "crystal";
	}

	/// <summary>
	/// User and Resources have the same values as VarDataKeys.USER_KEY and RESOURCES_COLLECTION.
	/// </summary>
	public static class QuestDetailsConsts
	{
		public const string User = "user";
		public const string Resources = "resources";
		public const string Stats = "stats";
		public const string Exp = "exp";
		public const string RewardResIfNoChanges = "reward_res_if_no_changes";
	}

	/// <summary>
	/// These repeat the values of QuestDetailsConsts.User and Resources; if only one set is
	/// changed, the two drift apart.
	/// </summary>
	public static class VarDataKeys
	{
		public const string USER_KEY = "user";
		public const string RESOURCES_COLLECTION = "resources";
	}

	/// <summary>
	/// Keys of the laboratory's and the unit upgrades' configs.
	/// </summary>
	public static class AdvancedResearchStrings
	{
		/// <summary>
		/// The casing is kept as is: level is lowercase while the Upgrade keys are PascalCase, and
		/// lookups match exactly.
		/// </summary>
		public const string LEVEL_CONFIG_KEY = "level";
		public const string UPGRADE_CLASSES_CONFIG_KEY = "UpgradeClasses";
		public const string UPGRADE_TO_CONFIG_KEY = "UpgradeTo";
		public const string UPGRADE_COST_CONFIG_KEY = "UpgradeCost";
		public const string UPGRADE_RESOURCE_CONFIG_KEY = "UpgradeResource";
	}

	/// <summary>
	/// Field names and values of the configs and of the push messages' data.
	/// </summary>
	public static class ServerResponseFields
	{
		/// <summary>
		/// Mostly snake_case field names; ResourceTime alone is PascalCase and has to match the
		/// data in that form.
		/// </summary>
		public static class ConfigFields
		{
			public const string classes = "classes";
			public const string class_id = "class_id";
			public const string description_id = "description_id";
			public const string level = "level";
			public const string upgrade_class = "upgrade_class";
			public const string boost_till = "boost_till";
			public const string collected_at = "collected_at";
			public const string spaceport_storage = "spaceport_storage";
			public const string ResourceTime = "ResourceTime";
		}

		public static class class_type
		{
			public const string upgrade = "upgrade";
		}

		/// <summary>
		/// The category values up and upgrade are distinct strings; upgrade also appears with the
		/// same value in class_type and TimeMachine.
		/// </summary>
		public static class category
		{
			public const string shield = "shield";
			public const string up = "up";
			public const string upgrade = "upgrade";
			public const string building = "building";
			public const string asteroids = "asteroids";
			public const string heroes = "heroes";
			public const string lab = "lab";
			public const string recharged = "recharged";
			public const string tutorial = "tutorial";
			public const string units = "units";
			public const string resources = "resources";
		}

		public static class TimeMachine
		{
			public const string upgrade = "upgrade";
			public const string building = "building";
		}

		/// <summary>
		/// Lab.heroes has the same value as category.heroes, and Building.recharged the same as
		/// category.recharged.
		/// </summary>
		public static class Lab
		{
			public const string heroes = "heroes";
			public const string upgrades = "upgrades";
		}

		public static class Building
		{
			public const string recharged = "recharged";
		}

		public static class Harvester
		{
			public const string res = "res";
		}

		public static class Text
		{
			/// <summary>
			/// Takes its value from the constant ItemsNamesLocalizationPrefix; because
			/// shop_item_prefix is const, that member has to stay const too.
			/// </summary>
			public const string shop_item_prefix = ItemsNamesLocalizationPrefix;
			public const string unit_prefix = "unit_";
		}
	}

	/// <summary>
	/// Class ids of the objects of one config class, read from the loaded config.
	/// </summary>
	private static List<int> ClassIdsOf(string objectClass)
	{
		var ids = new List<int>();
		List<string> codes;
		// An unknown class name gives an empty list, never null, so callers can loop over the
		// result without a check.
		if (!MonoSingleton<Config>.get.classToCode.TryGetValue(objectClass, out codes))
		{
			return ids;
		}
		foreach (var code in codes)
		{
			// Each code is looked up first among the items and then among all units; the second
			// lookup runs only when the first gives null.
			var item = LibProcessor.GetConfigItemByCode(code) ?? LibProcessor.GetConfigAllUnitsByCode(code);
			// A code without a config, or a config without class_id, yields 0 through the boxed
			// default, and the next check drops it. The cast unboxes, so a stored class_id must be
			// a boxed int.
			int classId = item == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(item, "class_id", (object)0);
			// Contains keeps the first occurrence of each id in the order of codes; for example,
			// codes giving 5, 0, 5, 7 yield [5, 7]. Because Contains scans the list, the loop is
			// quadratic in the number of codes.
			if (classId != 0 && !ids.Contains(classId))
			{
				ids.Add(classId);
			}
		}
		return ids;
	}

	public static class HeroesClassIds
	{
		/// <summary>
		/// The list is recomputed from the config on every read, so callers that test many ids
		/// should keep one result.
		/// </summary>
		public static List<int> IdsList { get { return ClassIdsOf(ObjectClasses.Hero); } }
	}

	public static class PerksClassIds
	{
		public static List<int> IdsList { get { return ClassIdsOf(ObjectClasses.Perks); } }
	}

	/// <summary>
	/// This reads the AuroraPerk class, separately from PerksClassIds, so the two lists can differ.
	/// </summary>
	public static class AuroraPerksClassIds
	{
		public static List<int> IdsList { get { return ClassIdsOf(ObjectClasses.AuroraPerk); } }
	}

	public static class UnitCLassIds
	{
		public static List<int> IdsList { get { return ClassIdsOf(ObjectClasses.Units); } }
	}

	/// <summary>
	/// Class ids of the map objects: every item of the config's "items" section.
	/// </summary>
	public static class ObjectsClassIds
	{
		public static List<int> IdsList
		{
			get
			{
				var ids = new List<int>();
				// Reads the items section directly instead of classToCode, so it covers items of
				// every class; when the section comes back null the list is empty.
				var items = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("items");
				if (items == null)
				{
					return ids;
				}
				foreach (var item in items.Values)
				{
					// An entry that is not a dictionary gives 0 and is skipped, just like an item
					// without class_id.
					var config = item as Dictionary<string, object>;
					int classId = config == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(config, "class_id", (object)0);
					if (classId != 0 && !ids.Contains(classId))
					{
						ids.Add(classId);
					}
				}
				return ids;
			}
		}
	}

	/// <summary>
	/// Hero class id to the class id of the map object that hires it: the first config item whose
	/// CanBuildClasses lists the hero.
	/// </summary>
	public static class HeroesToHeroplace
	{
		public static Dictionary<int, int> Mapping
		{
			get
			{
				var mapping = new Dictionary<int, int>();
				var items = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("items");
				if (items == null)
				{
					return mapping;
				}
				// The hero list is taken once before the loop, because each read of IdsList scans
				// the config again.
				var heroes = HeroesClassIds.IdsList;
				foreach (var item in items.Values)
				{
					var config = item as Dictionary<string, object>;
					// CanBuildClasses must be stored as a string array; any other type gives null
					// through as, and the item is skipped.
					var canBuild = config == null ? null : DictionaryUtils.GetValueOrDefault(config, "CanBuildClasses", null) as string[];
					if (canBuild == null)
					{
						continue;
					}
					foreach (var classId in canBuild)
					{
						int heroClassId;
						// An entry that is not an integer, is not a hero class, or is already
						// mapped is skipped, so the first item in enumeration order wins. For
						// example, if items A and B both list hero 12, hero 12 maps to A's
						// class_id.
						if (int.TryParse(classId, out heroClassId) && heroes.Contains(heroClassId) && !mapping.ContainsKey(heroClassId))
						{
							// An item without class_id maps its heroes to 0 instead of being
							// skipped.
							mapping.Add(heroClassId, (int)DictionaryUtils.GetValueOrDefault(config, "class_id", (object)0));
						}
					}
				}
				return mapping;
			}
		}
	}

	/// <summary>
	/// Language code to the number of its flag icon, in the order of languageMap.
	/// </summary>
	public static class LanguageFlagIcons
	{
		/// <summary>
		/// A public static field that can be changed, so any change affects every reader. Keys are
		/// lowercase and written without separators: "ptbr" gives 8, while "pt-BR" is not found.
		/// </summary>
		public static Dictionary<string, int> LanguageToIconsMap = new Dictionary<string, int>
		{
			{"en", 0}, {"ru", 1}, {"ko", 2}, {"de", 3}, {"fr", 4}, {"ja", 5}, {"es", 6},
			{"it", 7}, {"ptbr", 8}, {"zh", 9}, {"vi", 10}, {"hi", 11}, {"fa", 12}
		};
	}

	/// <summary>
	/// The error codes of actions. L10N turns this class into LocalizationCodes: each code to the
	/// text of its key, or to the key while no text is loaded.
	/// </summary>
	public static class ActionsErrorsCodes
	{
		/// <summary>
		/// Starts empty, unlike the dictionaries below, so until L10N fills it, lookups find no
		/// code; TryGetValue or ContainsKey avoid a KeyNotFoundException.
		/// </summary>
		public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();

		/// <summary>
		/// The attribute gives the text key and the const gives the error code, and the two usually
		/// differ: code insufficient_resource goes with key aec_insufficient_resource.
		/// </summary>
		[Localizable("aec_insufficient_resource")]
		public const string InsufficientResource = "insufficient_resource";
		[Localizable("aec_insufficient_resource_builders")]
		public const string InsufficientResourceBuilders = "insufficient_resource_builders";
		[Localizable("aec_insufficient_resource_uranium")]
		public const string InsufficientResourceUranium = "insufficient_resource_uranium";
		[Localizable("aec_insufficient_resource_minerals")]
		public const string InsufficientResourceMinerals = "insufficient_resource_minerals";
		[Localizable("aec_insufficient_resource_gold_ore")]
		public const string InsufficientResourceGoldOre = "insufficient_resource_gold_ore";
		[Localizable("aec_insufficient_resource_spice")]
		public const string InsufficientResourceSpice = "insufficient_resource_spice";
		[Localizable("aec_insufficient_resource_currency")]
		public const string InsufficientResourceCurrency = "insufficient_resource_currency";
		/// <summary>
		/// These two values already carry the err_aec_ prefix, so here the code and its key are the
		/// same string.
		/// </summary>
		[Localizable("err_aec_insufficient_resource_format")]
		public const string InsufficientResourceFormat = "err_aec_insufficient_resource_format";
		[Localizable("err_aec_insufficient_resources")]
		public const string InsufficientResources = "err_aec_insufficient_resources";
		/// <summary>
		/// Codes are free-form strings: several contain spaces and some are whole English
		/// sentences, so they are matched as whole strings.
		/// </summary>
		[Localizable("aec_limit_has_been_reached")]
		public const string LimitHasBeenReached = "limit has been reached";
		[Localizable("aec_storage_or_collector_limit_reached")]
		public const string StorageOrCollectorLimitReached = "storage or collector limit reached";
		[Localizable("aec_limit_has_been_reached_no_format")]
		public const string LimitHasBeenReachedNoFormat = "limit_has_been_reached_no_format";
		/// <summary>
		/// This default text holds one {0} placeholder, which needs a single argument when
		/// formatted.
		/// </summary>
		[Localizable("aec_build_more_or_upgrade_existing")]
		public const string BuildMoreOrUpgradeExisting = "Build more or upgrade existing {0}!";
		[Localizable("aec_build_uranium_collector")]
		public const string BuildUraniumCollector = "Build uranium collector!";
		[Localizable("aec_upgrade_collectors_uranium")]
		public const string UpgradeCollectorsUranium = "Upgrade collectors to increase maximum capacity of uraniums";
		[Localizable("aec_build_mineral_storage")]
		public const string BuildMineralStorage = "Build mineral storage!";
		[Localizable("aec_upgrade_storages_minerals")]
		public const string UpgradeStoragesMinerals = "Upgrade storages to increase maximum capacity of minerals";
		[Localizable("aec_build_gold_ore_storage")]
		public const string BuildGoldOreStorage = "Build gold ore storage!";
		[Localizable("aec_upgrade_storages_gold_ore")]
		public const string UpgradeStoragesGoldOre = "Upgrade storages to increase maximum capacity of gold ore";
		[Localizable("aec_too_early_to_finish")]
		public const string TooEarlyToFinish = "too_early_to_finish";
		[Localizable("aec_nodata")]
		public const string NoData = "nodata";
		[Localizable("aec_wrong_format")]
		public const string WrongFormat = "wrong format";
		[Localizable("aec_command_unlike")]
		public const string CommandUnlike = "command_unlike";
		[Localizable("aec_command_center_upgrade_level_mismatch")]
		public const string CommandCenterUpgradeLevelMismatch = "command center upgrade level mismatch";
		[Localizable("aec_building_is_not_available_on_this_level")]
		public const string BuildingIsNotAvailableOnThisLevel = "building is not available on this level";
		[Localizable("aec_no_asteroids")]
		public const string NoAsteroids = "no asteroids";
		[Localizable("aec_buff_cap_reached")]
		public const string BuffCapReached = "Buff cap reached";
	}

	// Localized names of enum values: L10N fills each dictionary with value name to the text of
	// the key prefix + value name.
	public static class ResourceTypeLocalizationValues
	{
		/// <summary>
		/// There is no initializer, so the dictionary is null until L10N sets it; reading it before
		/// then gives null, not an empty dictionary.
		/// </summary>
		[LocalizationCodePref(typeof(ResourceType), "resource_type_")]
		public static Dictionary<string, string> LocalizationCodes;
	}

	public static class MapObjectTypeLocalizationValues
	{
		/// <summary>
		/// Each prefix is the snake_case form of its enum's name followed by an underscore, as in
		/// map_object_type_ for MapObjectType.
		/// </summary>
		[LocalizationCodePref(typeof(MapObjectType), "map_object_type_")]
		public static Dictionary<string, string> LocalizationCodes;
	}

	public static class ShopCategoryLocalizationValues
	{
		[LocalizationCodePref(typeof(ShopCategory), "shop_category_")]
		public static Dictionary<string, string> LocalizationCodes;
	}

	public static class SquadMemberRoleLocalizationValues
	{
		[LocalizationCodePref(typeof(SquadMemberRole), "squad_member_role_")]
		public static Dictionary<string, string> LocalizationCodes;
	}

	public static class SquadTypeLocalizationValues
	{
		[LocalizationCodePref(typeof(SquadType), "squad_type_")]
		public static Dictionary<string, string> LocalizationCodes;
	}

	public static class DeployHeroControlResultLocalizationValues
	{
		[LocalizationCodePref(typeof(DeployHeroControlResult), "deploy_hero_control_result_")]
		public static Dictionary<string, string> LocalizationCodes;
	}

	public static class LoadingTextStrings
	{
		/// <summary>
		/// Static and not readonly, so each default English text can be replaced at run time under
		/// its key.
		/// </summary>
		[Localizable("lts_loading")]
		public static string Loading = "Loading...";
		[Localizable("lts_returning_home")]
		public static string ReturningHome = "Returning home...";
		[Localizable("lts_scanning")]
		public static string Scanning = "Scanning...";
	}

	public static class BubblesStrings
	{
		[Localizable("bbl_activate")]
		public static string Activate = "Activate";
		[Localizable("bbl_not_activated")]
		public static string NotActivated = "Not activated";
		[Localizable("bbl_ready")]
		public static string Ready = "Ready";
		[Localizable("bbl_full")]
		public static string Full = "Full";
		[Localizable("bbl_produce")]
		public static string Produce = "Produce";
		[Localizable("bbl_research")]
		public static string Research = "Research";
		[Localizable("bbl_request")]
		public static string Request = "Request";
		[Localizable("bbl_repair")]
		public static string Repair = "Repair";
		[Localizable("bbl_reload")]
		public static string Reload = "Reload";
		[Localizable("bbl_recover")]
		public static string Recover = "Recover";
		[Localizable("bbl_recharge")]
		public static string Recharge = "Recharge";
		[Localizable("bbl_rearm")]
		public static string Rearm = "Rearm";
		[Localizable("bbl_deploy")]
		public static string Deploy = "Deploy";
		[Localizable("bbl_create")]
		public static string Create = "Create";
		/// <summary>
		/// {0} the formatted time.
		/// </summary>
		[Localizable("bbl_total_time_format")]
		public static string TotalTimeFormat = "{0}";
		/// <summary>
		/// {0} the energy, {1} the energy and recharges.
		/// </summary>
		[Localizable("bbl_energy_progress")]
		public static string BubbleEnergyProgress = "{0}/{1}";
	}

	public static class ShopStrings
	{
		/// <summary>
		/// Follows the same pattern as the groups above: static defaults that can be replaced, with
		/// keys that share the shop_ prefix.
		/// </summary>
		[Localizable("shop_title")]
		public static string ShopTitle = "Shop";
		[Localizable("shop_back")]
		public static string BackText = "Back";
		[Localizable("shop_none")]
		public static string NoneText = "None";
		[Localizable("shop_new")]
		public static string NewText = "New";
		[Localizable("shop_hot")]
		public static string HotText = "Hot";
		[Localizable("shop_sale")]
		public static string SaleText = "Sale";
		[Localizable("shop_bonus")]
		public static string BonusText = "Bonus";
		[Localizable("shop_available")]
		public static string AvailableText = "Available";
		[Localizable("shop_cooldown")]
		public static string CooldownText = "Cooldown";
		[Localizable("shop_not_available")]
		public static string NotAvailable = "Not available";
		[Localizable("shop_item_is_locked_now")]
		public static string ItemIsLockedNow = "This item is locked now";
		[Localizable("shop_limit_reached")]
		public static string LimitReached = "Limit reached";
		[Localizable("shop_limit_reached_full")]
		public static string LimitReachedFull = "You have reached the limit for this item";
		[Localizable("shop_cant_get_more_than_limit")]
		public static string CantGetMoreThanLimit = "You can't get more than the limit";
		[Localizable("shop_wait_for_cooldown")]
		public static string WaitForCooldown = "Wait for the cooldown";
		[Localizable("shop_storages_are_filled")]
		public static string StoragesAreFilled = "Storages are filled";
		[Localizable("shop_ore_storage_needed")]
		public static string OreStorageNeededText = "Gold ore storage needed";
		[Localizable("shop_need_more_factories")]
		public static string NeedMoreFactories = "Need more factories";
		[Localizable("shop_need_more_factories_text")]
		public static string NeedMoreFactoriesText = "Build more factories to get this item";
		/// <summary>
		/// Not localized itself: the prefix of the key of the "no asteroids" text, followed by the
		/// resource type.
		/// </summary>
		public const string NoAsteroidsPref = "shop_no_asteroids_";
		/// <summary>
		/// The Format strings take one argument in {0}; for example, LevelFormat with 5 gives
		/// "Level 5".
		/// </summary>
		[Localizable("shop_level_format")]
		public static string LevelFormat = "Level {0}";
		[Localizable("shop_rise_user_level_format")]
		public static string RiseUserLevelFormat = "Reach level {0}";
		[Localizable("shop_build_more_command_center_level_format")]
		public static string BuildMoreCommandCenterLevelFormat = "Upgrade the command center to level {0} to build more";
		[Localizable("shop_unlock_command_center_level_format")]
		public static string UnlockCommandCenterLevelFormat = "Unlocks at command center level {0}";
		[Localizable("shop_category_disabled_format")]
		public static string ShopCategoryDisabledFormat = "{0} is not available now";
		/// <summary>
		/// Only {0} is replaced; the % is plain text, so 25 gives "25% off".
		/// </summary>
		[Localizable("shop_procent_off")]
		public static string ProcentOff = "{0}% off";
		[Localizable("shop_time_till")]
		public static string TimeTillText = "Till {0}";
		[Localizable("shop_minerals_count")]
		public static string MineralsCount = "{0} minerals";
		[Localizable("shop_uraniums_count")]
		public static string UraniumsCount = "{0} uranium";
		[Localizable("shop_special_offers_layout")]
		public static string SpecialOffersLayout = "Special offers";
		[Localizable("shop_redmin_layout")]
		public static string RedminLayout = "Redmins";
		[Localizable("shop_minerals_layout")]
		public static string MineralsLayout = "Minerals";
		[Localizable("shop_uranium_layout")]
		public static string UraniumLayout = "Uranium";
		[Localizable("shop_gold_ore_layout")]
		public static string GoldOreLayout = "Gold ore";
		/// <summary>
		/// It has the same default text as SpecialOffersLayout but its own key, so the two can be
		/// translated differently.
		/// </summary>
		[Localizable("shop_special_offers_title")]
		public static string SpecialOffersTitleText = "Special offers";
		[Localizable("shop_start_offers_title")]
		public static string StartOffersTitleText = "Starter offers";
		[Localizable("shop_special_offer_redmin")]
		public static string ShopItemSpecialOfferRedmin = "{0} Redmins";
		/// <summary>
		/// {0} is the share of the storages in percent and {1} the amount; for example, 50 and 1200
		/// give "50% of the storages: 1200 minerals".
		/// </summary>
		[Localizable("shop_special_offer_minerals")]
		public static string ShopItemSpecialOfferMinerals = "{0}% of the storages: {1} minerals";
		[Localizable("shop_special_offer_uranium")]
		public static string ShopItemSpecialOfferUranium = "{0}% of the storages: {1} uranium";
		[Localizable("shop_special_offer_gold_ore")]
		public static string ShopItemSpecialOfferGoldOre = "{0}% of the storages: {1} gold ore";
		/// <summary>
		/// {0} is the number of days and {1} the Redmins per day.
		/// </summary>
		[Localizable("shop_special_offer_subscription")]
		public static string ShopItemSpecialOfferSubscription = "{0} days: {1} Redmins every day";
		[Localizable("shop_special_offer_bonus_subscription")]
		public static string ShopItemSpecialOfferBonusSubscription = "Bonus: {0} days, {1} Redmins every day";
		/// <summary>
		/// The arguments are the other way round here: {0} is the Redmins per day and {1} the
		/// number of days, so 10 and 30 give "10 Redmins every day for 30 days".
		/// </summary>
		[Localizable("shop_subscription_everyday_reward")]
		public static string SubscriptionEverydayRewardText = "{0} Redmins every day for {1} days";
		[Localizable("shop_subscription_is_active_days_left")]
		public static string SubscriptionIsActiveDaysLeft = "Active: {0} days left";
		[Localizable("shop_subscription_total_reward")]
		public static string SubscriptionTotalReward = "Total: {0} Redmins";
		[Localizable("shop_subscription_should_claim")]
		public static string SubscriptionShouldClaim = "Claim your Redmins";
		[Localizable("shop_subscription_wait_next_day")]
		public static string SubscriptionWaitNextDay = "Come back tomorrow";
	}
}
