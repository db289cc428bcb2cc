/*
 * Holds shared game constants and lookup tables, along with a few helpers that read from them.
 * Most collections are filled by field initializers, but the bullet class lists, icon tables,
 * text-tag colours and buff-code groups are built in the static constructor, which runs before any
 * member of the class is first used. GetDefendBuffs walks the protection buff group and formats
 * one text per active buff through LibModel and LibProcessor. TargetFrameTime and
 * InstantiateMaxTime cache their results in private static floats, and only the frame time can be
 * cleared through ResetTargetFrameTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public static partial class GlobalConstants
{
	/// <summary>
	/// Buff codes are kept as strings, because that is the form GetDefendBuffs passes to
	/// LibProcessor.GetConfigItemByCode and LibModel.Get. The grouping lists in the static
	/// constructor are built from these fields, so a code changed here changes every group that
	/// contains it.
	/// </summary>
	public static class AllBuffs
	{
		public static string GroundUnitsDMG = "20001";

		public static string AirUnitsDMG = "20002";

		public static string BattleLoot = "20003";

		public static string CrystalDrop = "20004";

		public static string BuildingsHP = "20005";

		public static string BuildingsDMG = "20006";

		public static string AirUnitsHP = "20007";

		public static string GroundUnitsHP = "20008";

		public static string AllUnitsDMG = "20009";

		public static string AllUnitsHP = "20010";

		public static string AllResourcesProduction = "20011";

		public static string MineralsProduction = "20012";

		public static string UraniumProduction = "20013";

		public static string GoldOreProduction = "20014";
	}
	
	/// <summary>
	/// Fills the collections that have no initializer. Until this body has run, those fields are
	/// null, and it runs before any static member of the class is first accessed.
	/// </summary>
	static GlobalConstants()
	{
		// Value 700 appears only in this list and not in ClassesWithBullets below.
		ClassesWithBulletsVsAir = new List<int> {700};

		// The list mixes literal class numbers with AttackSpeedUnit, a member of GlobalConstants
		// taken as an int.
		ClassesWithBullets = new List<int>
		{
			10500,
			10400,
			10800,
			10600,
			14100,
			15100,
			200,
			600,
			AttackSpeedUnit,
			1400,
			1700,
			6000,
			6100,
			6200,
		};

		// Every resource type, energy included, has an entry here, so indexing by any of these
		// five types succeeds. Each IconSetup is built from a sprite name and a float, and the
		// float differs per resource and per table.
		UIResourcesIconsBig = new Dictionary<ResourceType, UIIconValueCostCounter.IconSetup>
		{
			{ResourceType.spice, new UIIconValueCostCounter.IconSetup("ui_icon_ruby_big", 37f)},
			{ResourceType.uranium, new UIIconValueCostCounter.IconSetup("ui_icon_uranium_big", 46f)},
			{ResourceType.minerals, new UIIconValueCostCounter.IconSetup("ui_icon_minerals_big", 46f)},
			{ResourceType.gold_ore, new UIIconValueCostCounter.IconSetup("ui_icon_gold_ore_big", 44f)},
			{ResourceType.energy, new UIIconValueCostCounter.IconSetup("ui_icon_energy_capacity", 45f)}
		};

		// Same sprite names as the big table except for spice, uranium, minerals and gold ore,
		// which switch to the small sprites with their own float values.
		UIResourcesIconsDefault = new Dictionary<ResourceType, UIIconValueCostCounter.IconSetup>
		{
			{ResourceType.spice, new UIIconValueCostCounter.IconSetup("ui_icon_ruby_small", 26f)},
			{ResourceType.uranium, new UIIconValueCostCounter.IconSetup("ui_icon_uranium_small", 37f)},
			{ResourceType.minerals, new UIIconValueCostCounter.IconSetup("ui_icon_minerals_small", 34f)},
			{ResourceType.gold_ore, new UIIconValueCostCounter.IconSetup("ui_icon_gold_ore_small", 34f)},
			{ResourceType.energy, new UIIconValueCostCounter.IconSetup("ui_icon_energy_capacity", 34f)}
		};

		// Shares the sprites of the default table but uses smaller float values, for example 20f
		// instead of 26f for spice.
		UIResourcesIconsSmall = new Dictionary<ResourceType, UIIconValueCostCounter.IconSetup>
		{
			{ResourceType.spice, new UIIconValueCostCounter.IconSetup("ui_icon_ruby_small", 20f)},
			{ResourceType.uranium, new UIIconValueCostCounter.IconSetup("ui_icon_uranium_small", 30f)},
			{ResourceType.minerals, new UIIconValueCostCounter.IconSetup("ui_icon_minerals_small", 28f)},
			{ResourceType.gold_ore, new UIIconValueCostCounter.IconSetup("ui_icon_gold_ore_small", 28f)},
			{ResourceType.energy, new UIIconValueCostCounter.IconSetup("ui_icon_energy_capacity", 28f)}
		};

		// Each crystal family uses three sprites, small, medium and big, for its fr, sh and cr
		// types, with floats of 18.8, 28 and 35. statue_booster uses a separate sprite with 36f.
		UICrystallsIconsDefault = new Dictionary<CrystalType, UIIconValueCostCounter.IconSetup>
		{
			{CrystalType.entity_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_green_small", 18.8f)},
			{CrystalType.entity_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_green_medium", 28f)},
			{CrystalType.entity_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_green_big", 35f)},

			{CrystalType.shadow_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_magent_small", 18.8f)},
			{CrystalType.shadow_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_magent_medium", 28f)},
			{CrystalType.shadow_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_magent_big", 35f)},

			{CrystalType.spirit_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_blue_small", 18.8f)},
			{CrystalType.spirit_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_blue_medium", 28f)},
			{CrystalType.spirit_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_blue_big", 35f)},

			{CrystalType.impulse_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_orange_small", 18.8f)},
			{CrystalType.impulse_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_orange_medium", 28f)},
			{CrystalType.impulse_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_orange_big", 35f)},

			{CrystalType.statue_booster, new UIIconValueCostCounter.IconSetup("ui_icon_boost_obelisk_small", 36f)}
		};

		// Uses the same sprite names as UICrystallsIconsDefault, but every entry, statue_booster
		// included, gets the same float of 26f.
		UICrystallsIconsHistory = new Dictionary<CrystalType, UIIconValueCostCounter.IconSetup>
		{
			{CrystalType.entity_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_green_small", 26f)},
			{CrystalType.entity_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_green_medium", 26f)},
			{CrystalType.entity_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_green_big", 26f)},

			{CrystalType.shadow_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_magent_small", 26f)},
			{CrystalType.shadow_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_magent_medium", 26f)},
			{CrystalType.shadow_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_magent_big", 26f)},

			{CrystalType.spirit_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_blue_small", 26f)},
			{CrystalType.spirit_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_blue_medium", 26f)},
			{CrystalType.spirit_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_blue_big", 26f)},

			{CrystalType.impulse_fr, new UIIconValueCostCounter.IconSetup("ui_crystal_orange_small", 26f)},
			{CrystalType.impulse_sh, new UIIconValueCostCounter.IconSetup("ui_crystal_orange_medium", 26f)},
			{CrystalType.impulse_cr, new UIIconValueCostCounter.IconSetup("ui_crystal_orange_big", 26f)},

			{CrystalType.statue_booster, new UIIconValueCostCounter.IconSetup("ui_icon_boost_obelisk_small", 26f)}
		};

		// Keys with an "l" prefix map to exactly the same colours as the plain keys. "В", "О" and
		// "М" look like "B", "O" and "M" but have to be different characters, because a repeated
		// key in a collection initializer throws ArgumentException and that would fail the whole
		// static constructor.
		FxTextTagsColorMapping = new Dictionary<string, Color>
		{
			{"R", new Color(1f, 0f, 0f)},
			{"G", new Color(0.31f, 0.73f, 0.06f)},
			{"B", new Color(0.28f, 0.64f, 1f)},
			{"В", new Color(0.28f, 0.64f, 1f)},
			{"O", new Color(1f, 0.52f, 0f)},
			{"О", new Color(1f, 0.52f, 0f)},
			{"g", new Color(0.65f, 1f, 0.61f)},
			{"Y", new Color(1f, 0.78f, 0f)},
			{"M", new Color(0.76f, 0.94f, 0.94f)},
			{"М", new Color(0.76f, 0.94f, 0.94f)},

			{"lR", new Color(1f, 0f, 0f)},
			{"lG", new Color(0.31f, 0.73f, 0.06f)},
			{"lB", new Color(0.28f, 0.64f, 1f)},
			{"lВ", new Color(0.28f, 0.64f, 1f)},
			{"lO", new Color(1f, 0.52f, 0f)},
			{"lО", new Color(1f, 0.52f, 0f)},
			{"lg", new Color(0.65f, 1f, 0.61f)},
			{"lY", new Color(1f, 0.78f, 0f)},
			{"lM", new Color(0.76f, 0.94f, 0.94f)},
			{"lМ", new Color(0.76f, 0.94f, 0.94f)}
		};

		// Single-code groups are still lists, so callers can loop over every group in the same
		// way.
		BattleLootBuffsCodes = new List<string>
		{
			AllBuffs.BattleLoot,
		};

		CrystalDropBuffsCodes = new List<string>
		{
			AllBuffs.CrystalDrop,
		};

		// GetDefendBuffs walks this group in order, so a result lists the building HP text before
		// the building damage text. BuildingsHP and BuildingsDMG also appear on their own in the
		// two lists below.
		ProtectionBuffsCodes = new List<string>
		{
			AllBuffs.BuildingsHP,
			AllBuffs.BuildingsDMG
		};

		UnitsHPBuffsCodes = new List<string>
		{
			AllBuffs.AirUnitsHP,
			AllBuffs.GroundUnitsHP,
			AllBuffs.AllUnitsHP,
		};

		UnitsDMGBuffsCodes = new List<string>
		{
			AllBuffs.GroundUnitsDMG,
			AllBuffs.AirUnitsDMG,
			AllBuffs.AllUnitsDMG,
		};

		BuildingsHPBuffsCodes = new List<string>
		{
			AllBuffs.BuildingsHP
		};

		BuildingsDMGBuffsCodes = new List<string>
		{
			AllBuffs.BuildingsDMG
		};

		// Built with fully qualified names, but the codes are the same AllBuffs fields used by the
		// other groups.
		ResourcesProductionBuffsCodes = new List<string>
		{
			GlobalConstants.AllBuffs.AllResourcesProduction,
			GlobalConstants.AllBuffs.MineralsProduction,
			GlobalConstants.AllBuffs.UraniumProduction,
			GlobalConstants.AllBuffs.GoldOreProduction
		};
	}

	/// <summary>
	/// Returns one short text for each protection buff whose base part is above zero, so the result
	/// has at most as many entries as ProtectionBuffsCodes. A null world, or a world with no
	/// "buffs" dictionary, gives an empty list.
	/// </summary>
	public static List<string> GetDefendBuffs(Dictionary<string, object> world)
	{
		// The list is created outside the callback and filled inside it, so whatever the callback
		// adds is what gets returned.
		var protectionBuffsStrings = new List<string>();
		if (world != null)
		{
			ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
			{
				// The world's own "buffs" entry is used only as a gate. The counts themselves are
				// read through LibModel.Get inside the ExecuteOnWorld callback.
				var buffs = DictionaryUtils.GetValueOrDefault(world, "buffs", null) as Dictionary<string, object>;
				if (buffs != null)
				{
					for (var i = 0; i < GlobalConstants.ProtectionBuffsCodes.Count; i++)
					{
						// Codes without a config item are skipped, because the cap and the display
						// code both come from that item.
						var configItem = LibProcessor.GetConfigItemByCode(GlobalConstants.ProtectionBuffsCodes[i]);
						if (configItem == null)
						{
							continue;
						}

						// The total from "buffs" includes the boost part, which is read separately
						// from "buffs_boosts" so the two can be split apart below.
						var baseBuffCount = ClassSingleton<LibModel>.get.Get("buffs", GlobalConstants.ProtectionBuffsCodes[i], "value");
						var boostBuffCount = ClassSingleton<LibModel>.get.Get("buffs_boosts", GlobalConstants.ProtectionBuffsCodes[i], "value");

						// The cap falls back to the unclamped total read above. For example, with
						// a total of 30, a boost of 10 and a buff_cap of 25, the base becomes
						// Clamp(20, 0, 25) = 20. With no buff_cap, it becomes Clamp(20, 0, 30) =
						// 20.
						baseBuffCount = Mathf.Clamp(baseBuffCount - boostBuffCount, 0, (int)DictionaryUtils.GetValueOrDefault<string, object>(configItem, "buff_cap", baseBuffCount));
						// The boost gets its own clamp. Continuing the example, Clamp(10, 0, 25) =
						// 10, so the text shows 20 + 10 = 30.
						boostBuffCount = Mathf.Clamp(boostBuffCount, 0, (int)DictionaryUtils.GetValueOrDefault<string, object>(configItem, "buff_cap", boostBuffCount));

						// A buff that is made up entirely of boost gives no text. For example, a
						// total of 10 with a boost of 10 leaves a base of 0, so nothing is added
						// even though the boost is 10.
						if (baseBuffCount > 0)
						{
							// The display code is read from the config item's "code" entry, with 0
							// when that entry is absent, and not from the string code used for the
							// lookups.
							protectionBuffsStrings.Add(Statue.GetShortBuffText(
									(int)DictionaryUtils.GetValueOrDefault(configItem, "code", 0),
									(baseBuffCount + boostBuffCount))
							);
						}
					}
				}
			});
		}

		return protectionBuffsStrings;
	}

	/// <summary>
	/// Setting the cache to zero makes the next TargetFrameTime call compute the value again from
	/// Application.targetFrameRate.
	/// </summary>
	public static void ResetTargetFrameTime()
	{
		_targetFrameTime = 0f;
	}

	/// <summary>
	/// Returns seconds per frame. For example, a targetFrameRate of 60 gives 1/60 ≈ 0.0167 s on the
	/// first call, and every later call returns that cached value.
	/// </summary>
	public static float TargetFrameTime()
	{
		// Treats a targetFrameRate of 0 or below (such as -1) as 30 fps and caches the result. If
		// the rate later changes, the cached 1/30 s stays until ResetTargetFrameTime clears it.
		if (Application.targetFrameRate <= 0)
		{
			_targetFrameTime = 1.0f / 30f;
		}
		// The cache is filled only once. Any change to Application.targetFrameRate needs
		// ResetTargetFrameTime to take effect.
		if (_targetFrameTime == 0f)
		{
			_targetFrameTime = 1.0f / Application.targetFrameRate;
		}
		return _targetFrameTime;
	}

	/// <summary>
	/// Before the tutorial is completed, this returns float.MaxValue on every call and caches
	/// nothing. After it is completed, it returns 1/30 × 2 ≈ 0.0667 s, and no method in the class
	/// clears that cache.
	/// </summary>
	public static float InstantiateMaxTime()
	{
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			if (_instantiateMaxTime == 0f)
			{
				// Zero means the value has not been computed yet, so the fixed value is stored on
				// the first call after the tutorial is completed.
				_instantiateMaxTime = 1.0f / 30f * 2f;
			}
		}
		else
		{
			return float.MaxValue;
		}
		return _instantiateMaxTime;
	}

	/// <summary>
	/// Each colour is opaque, because only three components are passed to Color.
	/// </summary>
	public static class HitpointsBubbleColors
	{
		// Bubbles colors
		public static Color UnitsSpriteColor = new Color(0f, 0.89f, 0f);
		public static Color ObjectsSpriteColor = new Color(0.824f, 0.39f, 0.94f);
		public static Color HerculesSpriteColor = new Color(0f, 0.5f, 1f);
		public static Color NotMyHeroSpriteColor = new Color(0.584f, 0.286f, 0.721f);
		public static Color MyHeroSpriteColor = new Color(0.992f, 0.965f, 0.011f);
	}

	/// <summary>
	/// Maps an icon type to a sprite name. Looking up a type that has no entry here throws
	/// KeyNotFoundException.
	/// </summary>
	public static class FieldInfoConstants
	{
		public static Dictionary<FieldInfoData.IconType, string> IconsMapping = new Dictionary<FieldInfoData.IconType, string>
		{
			{FieldInfoData.IconType.FavoriteTarget, "ui_icon_favorite_target"},
			{FieldInfoData.IconType.Target, "ui_icon_target"},
			{FieldInfoData.IconType.DamageArea, "ui_icon_damage_area_pictogramm"},
			{FieldInfoData.IconType.DamageType, "ui_icon_damage_type"},
			{FieldInfoData.IconType.Energy, "ui_icon_energy_cost_lite"},
			{FieldInfoData.IconType.HousingSpace, "ui_icon_housing_space"},
			{FieldInfoData.IconType.MovementSpeed, "ui_icon_moovment_speed"},
			{FieldInfoData.IconType.TrainingTime, "ui_icon_training_time"},
			{FieldInfoData.IconType.Unit, "ui_icon_units"}
		};
	}
	/// <summary>
	/// A timeout in seconds, per its name.
	/// </summary>
	public static float TCP_TRANSPORT_INITIALIZATION_TIMEOUT_SEC = 3f;

	public static string FB_ID_STAGE = "FACEBOOK_APP_ID_STAGE";
	public static string FB_ID_PROD = "FACEBOOK_APP_ID_PROD";

	public static string GOOGLE_PLAY_GAME_SERVICES_ID = "GOOGLE_PLAY_GAME_SERVICES_ID";

	public static Color COLOR_FOR_SELECTION_GRID = new Color(0f, 1f, 0f, 0.5f);

	/// <summary>
	/// Stays null until the static constructor assigns it, like every other field declared here
	/// without an initializer.
	/// </summary>
	public static List<int> ClassesWithBulletsVsAir;

	public static List<int> ClassesWithBullets;

	public static Dictionary<ResourceType, UIIconValueCostCounter.IconSetup> UIResourcesIconsBig;

	public static Dictionary<ResourceType, UIIconValueCostCounter.IconSetup> UIResourcesIconsDefault;

	public static Dictionary<ResourceType, UIIconValueCostCounter.IconSetup> UIResourcesIconsSmall;

	public static Dictionary<CrystalType, UIIconValueCostCounter.IconSetup> UICrystallsIconsDefault;

	public static Dictionary<CrystalType, UIIconValueCostCounter.IconSetup> UICrystallsIconsHistory;

	/// <summary>
	/// Filled in the static constructor. Lookups are exact string matches, so "B" and the
	/// look-alike key are separate entries that happen to share one colour.
	/// </summary>
	public static Dictionary<string, Color> FxTextTagsColorMapping;

	public static List<string> BattleLootBuffsCodes;

	public static List<string> CrystalDropBuffsCodes;

	public static List<string> ProtectionBuffsCodes;

	public static List<string> UnitsHPBuffsCodes;

	public static List<string> UnitsDMGBuffsCodes;

	public static List<string> BuildingsHPBuffsCodes;

	public static List<string> BuildingsDMGBuffsCodes;

	public static List<string> ResourcesProductionBuffsCodes;

	public static string UPSIGHT_ANDROID_TOKEN_STAGE = ("UPSIGHT_ANDROID_TOKEN_STAGE");

	public static string UPSIGHT_ANDROID_TOKEN = ("UPSIGHT_ANDROID_TOKEN");

	public static string UPSIGHT_IOS_TOKEN_STAGE = ("UPSIGHT_IOS_TOKEN_STAGE");

	public static string UPSIGHT_IOS_TOKEN = ("UPSIGHT_IOS_TOKEN");

	public static string UPSIGHT_WEB_TOKEN_STAGE = ("UPSIGHT_WEB_TOKEN_STAGE");

	public static string UPSIGHT_WEB_TOKEN = ("UPSIGHT_WEB_TOKEN");

	public static string staticsUrl = ("https://statics.example/");

	public static string fb_inject_url = ("https://statics.example/fb_inject/fb_inject.js");

	/// <summary>
	/// Cache for TargetFrameTime, where zero means "not computed yet".
	/// </summary>
	private static float _targetFrameTime;

	/// <summary>
	/// Cache for InstantiateMaxTime, filled only once the tutorial is completed.
	/// </summary>
	private static float _instantiateMaxTime;

	public static int BombDamageFormIconCode = 1000009;

	public static int BombDamageRadiusFormIconCode = 1000010;

	public static int BombRearmCostFormIconCode = 1000011;

	public static int BombHitpointsScaleIconCode = 1000000;

	public static int BombDurationScaleIconCode = 1000018;

	public static int ShipEnergyScaleIconCode = 1000019;

	public static int BombTriggerRadiusIconCode = 1000012;

	public static int BombDamageRadiusIconCode = 1000013;

	public static int BombDamageTypeIconCode = 1000014;

	public static int BombTargetsIconCode = 1000015;

	public static int BombFavouriteTargetIconCode = 1000016;

	public static int BombEnergyCostIconCode = 1000017;

	/// <summary>
	/// These action lists are shared, mutable instances, so a caller that changes one changes it
	/// for every other user.
	/// </summary>
	public static List<String> AcceptRefuseActions = new List<string>()
	{
		"accept",
		"refuse",
	};
	public static List<String> AcceptRefuseRotateActions = new List<string>()
	{
		"accept",
		"refuse",
		"rotate",
	};

	public static List<String> AcceptAction = new List<string>()
	{
		"accept",
	};

	/// <summary>
	/// Each array holds two sprite names, the normal sprite first and the sprite ending in "_press"
	/// second. The keys are the PopupButtonColor members of GlobalConstants.
	/// </summary>
	public static Dictionary<string, string[]> PopupButtonInAtlasColoredSpriteNames = new Dictionary<string, string[]>
	{
		{PopupButtonColorGreen, new[] {"btn_middle_green", "btn_middle_green_press"}},
		{PopupButtonColorRed, new[] {"btn_middle_red", "btn_middle_red_press"}}
	};

	/// <summary>
	/// Uses the same two-element layout as above, with the normal sprite first and the pressed
	/// sprite second. Gray is the only colour whose sprite names have no colour suffix.
	/// </summary>
	public static Dictionary<ColorsValues, string[]> LeaveButtonInAtlasColoredSpriteNames = new Dictionary<ColorsValues, string[]>
	{
		{ColorsValues.Green, new[] {"btn_leave_green", "btn_leave_green_press"}},
		{ColorsValues.Red, new[] {"btn_leave_red", "btn_leave_red_press"}},
		{ColorsValues.Blue, new[] {"btn_leave_blue", "btn_leave_blue_press"}},
		{ColorsValues.Gray, new[] {"btn_leave", "btn_leave_press"}}
	};

	/// <summary>
	/// Covers the same thirteen crystal types as UICrystallsIconsDefault, but maps each one to a
	/// plain sprite name without a float.
	/// </summary>
	public static Dictionary<CrystalType, string> CrystallsIcons = new Dictionary<CrystalType, string>
	{
		{CrystalType.entity_fr, "icon_crisltall_obelisk_green_small"},
		{CrystalType.entity_sh, "icon_crisltall_obelisk_green_medium"},
		{CrystalType.entity_cr, "icon_crisltall_obelisk_greent_max"},

		{CrystalType.shadow_fr, "icon_crisltall_obelisk_magent_small"},
		{CrystalType.shadow_sh, "icon_crisltall_obelisk_magent_medium"},
		{CrystalType.shadow_cr, "icon_crisltall_obelisk_magent_max"},

		{CrystalType.spirit_fr, "icon_crisltall_obelisk_blue_small"},
		{CrystalType.spirit_sh, "icon_crisltall_obelisk_blue_medium"},
		{CrystalType.spirit_cr, "icon_crisltall_obelisk_blue_max"},

		{CrystalType.impulse_fr, "icon_crisltall_obelisk_orange_small"},
		{CrystalType.impulse_sh, "icon_crisltall_obelisk_orange_medium"},
		{CrystalType.impulse_cr, "icon_crisltall_obelisk_orange_max"},

		{CrystalType.statue_booster, "icon_boost_obelisk_small"}
	};

	/// <summary>
	/// Has entries only for minerals, uranium and gold ore, so indexing it with spice or energy
	/// throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<ResourceType, string> ResourceTypeIconsMapping = new Dictionary<ResourceType, string>
	{
		{ResourceType.minerals, "icon_minerals"},
		{ResourceType.uranium, "icon_uranium"},
		{ResourceType.gold_ore, "icon_minerals_yellow"},
	};

	/// <summary>
	/// Has no energy entry, so an indexed lookup for energy throws.
	/// </summary>
	public static Dictionary<ResourceType, int> BonusTypeToItemCodeMapping = new Dictionary<ResourceType, int>
	{
		{ResourceType.minerals, 1111211},
		{ResourceType.uranium, 1111311},
		{ResourceType.gold_ore, 1111411},
		{ResourceType.spice, 1111111},
	};

	/// <summary>
	/// The colours come in pairs, a base scale colour followed by a matching "Increase" colour.
	/// </summary>
	public static Color RedScaleColor = new Color(0.95f, 0.29f, 0f);

	public static Color RedScaleIncreaseColor = new Color(0.95f, 0.67f, 0f);

	public static Color GreenScaleColor = new Color(0.007f, 0.64f, 0.007f);

	public static Color GreenScaleIncreaseColor = new Color(0.48f, 0.96f, 0.05f);

	public static Color BlueScaleColor = new Color(0.06f, 0.27f, 0.8f);

	public static Color BlueScaleIncreaseColor = new Color(0.47f, 0.46f, 0.91f);

	public static Color PurpleScaleColor = new Color(0.63f, 0.27f, 0.97f);

	public static Color PurpleScaleIncreaseColor = new Color(0.84f, 0.45f, 0.92f);

	public static Color MineralsScaleColor = new Color(0.76f, 0.93f, 0.93f);

	public static Color MineralsScaleIncreaseColor = new Color(0.47f, 0.68f, 0.9f);

	public static Color YellowScaleColor = new Color(0.82f, 0.62f, 0f);

	public static Color YellowScaleIncreaseColor = new Color(0.99f, 0.96f, 0.01f);

	/// <summary>
	/// Each language has two keys, its SystemLanguage name and its short code, and both map to the
	/// same code. This lets a lookup work with either form, for example "Portuguese" and "ptbr"
	/// both giving "ptbr". Hindi and Farsi are keyed by literal names rather than by SystemLanguage
	/// members.
	/// </summary>
	public static Dictionary<string, string> languageMap = new Dictionary<string, string>
	{
		{SystemLanguage.English.ToString(), "en"},       {"en", "en"},
		{SystemLanguage.Russian.ToString(), "ru"},       {"ru", "ru"},
		{SystemLanguage.Korean.ToString(), "ko"},        {"ko", "ko"},
		{SystemLanguage.German.ToString(), "de"},        {"de", "de"},
		{SystemLanguage.French.ToString(), "fr"},        {"fr", "fr"},
		{SystemLanguage.Japanese.ToString(), "ja"},      {"ja", "ja"},
		{SystemLanguage.Spanish.ToString(), "es"},       {"es", "es"},
		{SystemLanguage.Italian.ToString(), "it"},       {"it", "it"},
		{SystemLanguage.Portuguese.ToString(), "ptbr"},{"ptbr", "ptbr"},
		{SystemLanguage.Chinese.ToString(), "zh"},       {"zh", "zh"},
		{SystemLanguage.Vietnamese.ToString(), "vi"},    {"vi", "vi"},
		{"Hindi", "hi"},            {"hi", "hi"},
		{"Farsi", "fa"},            {"fa", "fa"}
	};

	/// <summary>
	/// The message and title are fixed English text and are not run through languageMap.
	/// </summary>
	public static string ChartBoostFailureMessage = "Video is currently unavailable. Please check back later.";

	public static string ChartBoostFailureTitle = "Video unavailable";

	public static List<int> ClassesShouldBeTeleportedInFactory = new List<int>
	{
		900,
		1200,
		1300,
		1400
	};

	public static int PerkEffectCodeOffset = 10000000;

	/// <summary>
	/// Like the four arrays after it, this one holds twelve entries made of one three-offset
	/// pattern repeated four times. Entry i therefore always equals entry i % 3, and each pattern
	/// is the zero cell followed by two neighbouring offsets on the X or Z axis.
	/// </summary>
	public static Vector3[] CellsHorizontal = new Vector3[] // E-W
	{
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(1, 0, 0)
	};

	public static Vector3[] CellsVertical = new Vector3[] // N-S
	{
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(0, 0, 1),
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(0, 0, 1),
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(0, 0, 1),
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(0, 0, 1)
	};

	/// <summary>
	/// The offsets step one cell along negative X and one along positive Z. SW uses the opposite
	/// pair of steps in the opposite order.
	/// </summary>
	public static Vector3[] CellsDiagonalNE = new Vector3[]
	{
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, 1),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, 1),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, 1),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, 1)
	};

	public static Vector3[] CellsDiagonalSW = new Vector3[]
	{
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(0, 0, -1), new Vector3(1, 0, 0)
	};

	/// <summary>
	/// Pairs +Z with +X, while SE below pairs −X with −Z.
	/// </summary>
	public static Vector3[] CellsDiagonalNW = new Vector3[]
	{
		Vector3.zero, new Vector3(0, 0, 1), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(0, 0, 1), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(0, 0, 1), new Vector3(1, 0, 0),
		Vector3.zero, new Vector3(0, 0, 1), new Vector3(1, 0, 0)
	};

	public static Vector3[] CellsDiagonalSE = new Vector3[]
	{
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, -1),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, -1),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, -1),
		Vector3.zero, new Vector3(-1, 0, 0), new Vector3(0, 0, -1)
	};

	/// <summary>
	/// Holds nine offsets in the XZ plane, with y always 0. Entry 0 is the zero offset, so the
	/// first item keeps its exact position.
	/// </summary>
	public static Vector3[] BulletsSpreadingOut = new Vector3[]
	{
		new Vector3(0.0f, 0f, 0.0f),
		new Vector3(1.4f, 0f, 0.4f),
		new Vector3(-1.1f, 0f, 1.4f),
		new Vector3(0.4f, 0f, 1.2f),
		new Vector3(-1.3f, 0f, -1.2f),
		new Vector3(0.4f, 0f, -0.5f),
		new Vector3(0.7f, 0f, 0.7f),
		new Vector3(-1.4f, 0f, -0.4f),
		new Vector3(1.4f, 0f, -1.5f)
	};

	/// <summary>
	/// Holds fourteen XZ offsets that all stay within ±0.5 on each axis, starting from the cell
	/// centre at entry 0.
	/// </summary>
	public static Vector3[] PositionsWithinCell = new Vector3[]
	{
		new Vector3(0.0f, 0f, 0.0f),
		new Vector3(0.4f, 0f, 0.4f),
		new Vector3(-0.1f, 0f, 0.4f),
		new Vector3(-0.4f, 0f, 0.5f),
		new Vector3(0.3f, 0f, -0.2f),
		new Vector3(-0.15f, 0f, -0.35f),
		new Vector3(0.45f, 0f, 0.35f),
		new Vector3(0.35f, 0f, 0.15f),
		new Vector3(-0.3f, 0f, -0.25f),
		new Vector3(-0.2f, 0f, 0.25f),
		new Vector3(0.25f, 0f, 0.4f),
		new Vector3(-0.35f, 0f, -0.45f),
		new Vector3(0.15f, 0f, -0.3f),
		new Vector3(-0.45f, 0f, 0.45f)
	};

	/// <summary>
	/// Holds five XZ offsets. Unlike PositionsWithinCell, the first entry is not the centre but
	/// sits 0.25 along Z.
	/// </summary>
	public static Vector3[] PositionsWithinCellDrones = new Vector3[]
	{
		new Vector3(0f, 0f, 0.25f),
		new Vector3(-0.15f, 0f, 0.15f),
		new Vector3(0.15f, 0f, 0.5f),
		new Vector3(-0.1f, 0f, 0.15f),
		new Vector3(0.5f, 0f, 0.15f)
	};

	/// <summary>
	/// Offsets only along the y axis, taking the values 0, 0.5, 1, 1.5 and 0.75 in that order.
	/// </summary>
	public static Vector3[] PositionsWithinCellHeight = new Vector3[]
	{
		new Vector3(0.0f, 0f, 0),
		new Vector3(0.0f, 0.5f, 0),
		new Vector3(0.0f, 1f, 0),
		new Vector3(0.0f, 1.5f, 0),
		new Vector3(0.0f, 0.75f, 0)
	};

	/// <summary>
	/// A mutable flag that starts as true. Any code can change it for every reader.
	/// </summary>
	public static bool ShowShopIcons = true;

}
