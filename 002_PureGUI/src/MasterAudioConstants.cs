/*
 * Collects the string keys used to play sounds and playlists through MasterAudio, together with a
 * process-wide sound switch. SoundEnabledAndExists combines the _soundsEnabled flag with a lookup
 * of the name as a MasterAudio group. A caller therefore gets false when sounds are off, the name
 * is empty, no MasterAudio instance exists or no group has that name. The volume and pause helpers
 * also forward to PrismaticRayViewController.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
/// <summary>
/// Constants naming for sounds in Editor/Audio/Sounds/
/// </summary>
public static class MasterAudioConstants
{
    /// <summary>
    /// AvailablePlaylistsEnumStr returns the member name itself, so each member's exact spelling,
    /// underscores included, is the string the caller receives: additional_battle becomes
    /// "additional_battle".
    /// </summary>
    public enum AvailablePlaylistsEnum
    {
        none,
        ambience,
        victory,
        defeat,
        builder,
        battle,
        additional_battle,
        additional_drama,
        scan
    };

    /// <summary>
    /// Converts a playlist value to its name with Enum.GetName. The "ambience" default comes back
    /// only when GetName throws. For an integer with no named member, such as
    /// (AvailablePlaylistsEnum)42, GetName returns null instead, and that null is returned.
    /// </summary>
    public static string AvailablePlaylistsEnumStr(AvailablePlaylistsEnum e)
    {
        string playlistToPlay = "ambience";

        try
        {
            playlistToPlay = Enum.GetName(typeof(AvailablePlaylistsEnum), e);
        }
        catch (Exception e1)
        {
            zalleZo.Warn("MasterAudioConstants -> AvailablePlaylistsEnumStr", "Failed to cast " + e + " to AvailablePlaylistsEnum");
            zalleZo.Error(e1);
        }

        return playlistToPlay;
    }

    /// <summary>
    /// Wherever one of these constants reaches SoundExists, it is matched as an exact string
    /// against MasterAudio group names. A changed value then silently stops that sound from playing
    /// rather than raising an error.
    /// </summary>
    public const string Activation = "activation";
    public const string Triggered = "triggered";
    public const string AmbiencePlanet = "ambience_planet";

    public const string BuildingProcessComplete = "building_complete";
    public const string BuildingProcessStart = "building_start";

    //PLEASE ASK BEFORE MODIFYING
    public const string ButtonClick = "button_click";
    public const string BuyRubin = "buy_rubin";

    public const string ChangeResources = "change_resources";
    public const string Close = "close";
    public const string Collect = "collect";

    public const string CleanOver = "clean_over";
    public const string CleanStarted = "clean_started";
    public const string CleanSpiceFound = "clean_spice";

    public const string Destroy = "destroy";
    public const string Death = "death";
    public const string Defeat = "defeat";
    public const string Explosion = "explosion";
    public const string LevelUp = "level_up";
    public const string Open = "open";
    public const string NpcDialog = "npc_dialog";

    public const string Over = "over";

    //PLEASE ASK BEFORE MODIFYING
    public const string Placed = "placed";
    public const string Jump = "jump";
    public const string PlacedDenied = "placed_denied";

    public const string Repair = "repair";
    public const string Ready = "ready";
    public const string Rubin = "rubin";
    public const string SelfDestroy = "self_destroy";
    public const string ShotAir = "shot_air";
    public const string Shot = "shot";
    public const string Star = "star";
    public const string Start = "start";
    public const string Steal = "steal";
    public const string Take = "take";

    //PLEASE ASK BEFORE MODIFYING
    public const string TapCasual = "tap_casual";
    public const string TapMilitary = "tap_military";
    public const string TapResourse = "tap_resource";
    public const string TapObstacle = "tap_obstacle";
    public const string TapStatue = "tap_statue";
    public const string TapDecor = "tap_decor";
    public const string TapUniversal = "tap_universal";
    public const string TapWall = "tap_wall";

    public const string ProcessComplete = "process_complete";
    public const string DissectionStatue = "dissection_statue";
    public const string Healing = "healing";
    public const string Deploy = "deploy";
    public const string AchievedMission = "achieved_mission";
    public const string NewRecommendedAchievement = "new_mission";
    public const string AccelerationCrystals = "acceleration_crystals";
    public const string ShipEnergyStart = "energy_start";
    public const string ShipEnergyEnd = "energy_end";

    public const string TapCommandCenter = "tap_command_center";
    public const string TapSquadBase = "tap_squad_base";
    public const string TapFactory = "tap_factory";
    public const string TapFactoryWorking = "tap_factory_working";
    public const string TapMilitaryBase = "tap_mil_base";
    public const string TapDataCenter = "tap_data_center";
    public const string TapLaboratory = "tap_laboratory";
    public const string TapLaboratoryResearch = "tap_laboratory_research";
    public const string TapShip = "tap_ship";
    public const string TapAtlasHeroplace = "tap_atlas_heroplace";
    public const string TapKratosHeroplace = "tap_kratos_heroplace";
    public const string TapCriusHeroplace = "tap_crius_heroplace";
    public const string TapDroneBay = "tap_drone_bay";
    public const string TapMine = "tap_mine";
    public const string TapUraniumCollector = "tap_uranium_storage";
    public const string TapUraniumReactor = "tap_uranium_reactor";
    public const string TapMineralStorage = "tap_minerals_storage";
    public const string TapMineralExtractor = "tap_minerals_extractor";
    public const string TapGoldOreStorage = "tap_gold_ore_storage";
    public const string TapGoldOreExtractor = "tap_gold_ore_extractor";
    public const string TapHeroplace = "tap_heroplace";

    public const string Victory = "victory";
    public const string MessageRecd = "message_recd";
    public const string MessageSent = "message_sent";
    public const string MessageHelp = "message_help";
    public const string TextOutput = "text_output";
    public const string GuiPostPref = "gui";
    public const string AvatarsPostPref = "avatars";
    public const string BuildingsPostPref = "buildings";
    public const string CrystalDrop = "drop_crystal";

    public const string SpaceportStorageTap = "tap_spaceport";
    public const string UnitsPref = "units";
    public const string ObstaclesPref = "obstacles";
    public const string PerksPref = "perks";
    public const string Airship = "airship";
    public const string ControlHero = "control_hero";

    public const string BULLET_SOUND_POSTFIX = "bullet";

    //!!!WE USE ONLY PLACEHOLDERS AND "EMPTY"!!!
    public const string UseSpecialAbility = "use_special_ability";

    /// <summary>
    /// Starts as true and is held only in memory, so a disabled state lasts until EnableSounds is
    /// called or the process restarts.
    /// </summary>
    private static bool _soundsEnabled = true;

    public static bool SoundsEnabled()
    {
        return _soundsEnabled;
    }

    /// <summary>
    /// Callers such as the play helpers use this as their single gate before asking MasterAudio to
    /// play.
    /// </summary>
    public static bool SoundEnabledAndExists(string soundName)
    {
        return (SoundsEnabled() && SoundExists(soundName));
    }

    /// <summary>
    /// The checks run in order and short-circuit: a null or empty name, or a missing MasterAudio
    /// instance, returns false before GetGroupInfo is called. For example, "" returns false at
    /// once, and "shot" returns true only if a group named shot exists.
    /// </summary>
    public static bool SoundExists(string soundName)
    {
        return !String.IsNullOrEmpty(soundName) &&
               MasterAudio.SafeInstance != null &&
               MasterAudio.GetGroupInfo(soundName) != null;
    }

    public static void EnableSounds()
    {
        _soundsEnabled = true;
    }

    public static void DisableSounds()
    {
        _soundsEnabled = false;
    }

    /// <summary>
    /// Without a MasterAudio instance the call does nothing, so the prismatic volume is not updated
    /// either. Otherwise both receive the same value.
    /// </summary>
    public static void SetGlobalSFXValue(float in_value)
    {
        if (MasterAudio.SafeInstance == null)
        {
            return;
        }

        MasterAudio.MasterVolumeLevel = in_value;
        PrismaticRayViewController.SetGlobalSoundVolume(in_value);
    }

    // Hack to make pause/resume for Prismatic SFX from Global SFX ( enable/disable sounds in main menu )
    public static void PauseGlobalSFX()
    {
        // Only the prismatic sound is faded, and MasterAudio playback and _soundsEnabled stay as
        // they are. Ordinary sounds are muted through DisableSounds instead.
        PrismaticRayViewController.FadeinFadeoutPrismaticsSound(false);
    }

    /// <summary>
    /// This is the counterpart of PauseGlobalSFX and does not set _soundsEnabled back to true.
    /// </summary>
    public static void ResumeGlobalSFX()
    {
        PrismaticRayViewController.FadeinFadeoutPrismaticsSound(true);
    }
}
