/*
 * Sets up scene lighting and shadow quality and gives access to components on the scene's root
 * LEVEL object. Shadow changes go through SetShadowQuality, which switches the quality level,
 * flips paired global shader keywords, turns the main directional light on or off and passes the
 * shadow state to the wall and back-plate render managers. PrepareLight must run first to find or
 * create that light. SaveShadowsSetup and RestoreSavedShadowsSetup let callers stash one shadow
 * setup and apply it later, and the other helpers find named scene objects to toggle them or
 * create a throwaway battle replay object.
 */
using System;
using UnityEngine;

public class SceneRenderMgr : SubsystemMgrBase<SceneRenderMgr> {
    public enum SHADOW_QUALITY_ENUM {
        NONE = 0,
        SIMPLE,
        GOOD,
        EXCELLENT
    };

    private const string MAIN_SCENE_DIRECTIONAL_LIGHT_NAME = "SceneMainLightForShadow";

    private const string MAIN_SCENE_LEVEL_NAME = "LEVEL";

    private const string SHADOW_RECEIVE_GROUND_GLOBAL_KEYWORD = "SHADOW_RECEIVE_GROUND";

    private const string SHADOW_RECEIVE_MAIN_GLOBAL_KEYWORD = "SHADOW_RECEIVE_MAIN";

    /// <summary>
    /// Indices into the project's quality level list for the three shadow tiers; NONE uses level 0.
    /// </summary>
    private const int SHADOW_SIMPLE_INDEX = 4;

    private const int SHADOW_GOOD_INDEX = 5;

    private const int SHADOW_EXCELLENT_INDEX = 6;

    private const string MAIN_SCENE_LAND_PARTICLE_GROUP_NAME = "LandParticleGroup";

    private const string MAIN_PREVIEW_GROUP_NAME = "Preview";

    private const string FAKE_BATTLE_HUD_NAME = "FakeBattleHudObject(generated)";

    private SHADOW_QUALITY_ENUM m_currentShadowQuality;

    public bool IsShadowsSelfReceive { get { return m_isShadowsSelfReceive; } }

    public bool IsShadowsForUnitsEnable { get { return m_isShadowsForUnitsEnable; } }

    private GameObject m_mainSceneDirectionalLight;

    private Light m_lightComponent;

    private bool m_isShadowsSelfReceive;

    private bool m_isShadowsForUnitsEnable;

    /// <summary>
    /// A single saved setup; a second SaveShadowsSetup call overwrites the first.
    /// </summary>
    private SHADOW_QUALITY_ENUM _savedQuality;
    private bool _savedIsShadowsSelfReceive;
    private bool _savedIsShadowsForUnitsEnable;

    /// <summary>
    /// Caches the controllers found on the LEVEL object and records which of them exist; if that
    /// object isn't found, the references stay null and the flags false.
    /// </summary>
    public override void OnMgrCreated() {
        GameObject rootLevelObject = GetRootLevelObj();
        if (rootLevelObject != null) {
            m_globalMapEnvViewController = rootLevelObject.GetComponent<GlobalMapEnvViewController>();
            if (m_globalMapEnvViewController != null) {
                m_globalMapEnvViewControllerIsExist = true;
            }

            m_envViewController = rootLevelObject.GetComponent<EnvViewController>();
            if (m_envViewController != null) {
                m_envViewControllerIsExist = true;
            }

            m_snowShaderSetter = rootLevelObject.GetComponent<SnowShaderSetter>();
            if (m_snowShaderSetter != null) {
                m_snowShaderSetterIsExist = true;
            }
        }


    }

    /// <summary>
    /// Returns at once while a light is already held. A found object with a Light component is used
    /// as it is, and one without a Light component is not adopted. When no object has that name, a
    /// directional light is built from config: e.g. a shadow_strength_in_persent of 80 gives
    /// strength 0.8, and culling mask 1 limits it to layer 0.
    /// </summary>
    public void PrepareLight() {
        if (m_mainSceneDirectionalLight != null) return;

        GameObject directionalLightObject = GameObject.Find(MAIN_SCENE_DIRECTIONAL_LIGHT_NAME);
        if (directionalLightObject) {
            if (directionalLightObject.GetComponent<Light>()) {
                m_mainSceneDirectionalLight = directionalLightObject;
                m_lightComponent = directionalLightObject.GetComponent<Light>();
            } else {
                zalleZo.Warn(this, "!!! Main directinal light object found. but is light component is empty !!!");
            }
        } else {
            zalleZo.Warn(this, "Main directinal light object not found, create new");

            string directionalLightObjectName = "SceneMainLightForShadow(GENERATED)";
            m_mainSceneDirectionalLight = new GameObject(directionalLightObjectName);
            m_mainSceneDirectionalLight.transform.Rotate(ConfigConstants.ConvertStringToVector(ConfigConstants.shadow_light_rotation));
            m_mainSceneDirectionalLight.transform.Translate(0.0f, 10.0f, 0.0f);

            m_lightComponent = m_mainSceneDirectionalLight.AddComponent<Light>();
            m_lightComponent.type = LightType.Directional;
            m_lightComponent.shadowStrength = ConfigConstants.shadow_strength_in_persent / 100.0f;
            m_lightComponent.shadowNormalBias = 0.0f;
            m_lightComponent.cullingMask = 1;
        }

        // The light is left inactive here; SetShadowQuality activates it when a shadow tier is
        // chosen.
        m_mainSceneDirectionalLight.SetActive(false);
    }

    public void SaveShadowsSetup(SHADOW_QUALITY_ENUM quality, bool isShadowsSelfReceive, bool isShadowsForUnitsEnable) {
        _savedQuality = quality;
        _savedIsShadowsSelfReceive = isShadowsSelfReceive;
        _savedIsShadowsForUnitsEnable = isShadowsForUnitsEnable;
    }

    public void RestoreSavedShadowsSetup() {
        SetShadowQuality(_savedQuality, _savedIsShadowsSelfReceive, _savedIsShadowsForUnitsEnable);
    }

    public void DisableShadows() {
        SetShadowQuality(SHADOW_QUALITY_ENUM.NONE, false, false);
    }

    /// <summary>
    /// Returns early when the tier and both flags already match. The fields start as NONE, false
    /// and false, so a first DisableShadows call changes nothing. With NONE the stored flags are
    /// forced to false whatever is passed. Both branches use the light fields, so PrepareLight must
    /// have set them.
    /// </summary>
    public void SetShadowQuality(SHADOW_QUALITY_ENUM in_type, bool in_isShadowsSelfReceive = false, bool in_isShadowsForUnitsEnable = false) {

        if ( (m_currentShadowQuality == in_type) 
            && (m_isShadowsSelfReceive == in_isShadowsSelfReceive) 
            && (m_isShadowsForUnitsEnable == in_isShadowsForUnitsEnable)){
            return;
        }

        m_currentShadowQuality = in_type;

        if (in_type != SHADOW_QUALITY_ENUM.NONE) {
            m_isShadowsSelfReceive = in_isShadowsSelfReceive;
            m_isShadowsForUnitsEnable = in_isShadowsForUnitsEnable;

            // Tiers map to quality levels 4, 5 and 6, and any other value falls back to the SIMPLE
            // level; passing true also applies the changes that the quality settings API treats as
            // expensive.
            switch (in_type) {
                case SHADOW_QUALITY_ENUM.SIMPLE:
                    QualitySettings.SetQualityLevel(SHADOW_SIMPLE_INDEX, true);
                    break;
                case SHADOW_QUALITY_ENUM.GOOD:
                    QualitySettings.SetQualityLevel(SHADOW_GOOD_INDEX, true);
                    break;
                case SHADOW_QUALITY_ENUM.EXCELLENT:
                    QualitySettings.SetQualityLevel(SHADOW_EXCELLENT_INDEX, true);
                    break;
                default:
                    QualitySettings.SetQualityLevel(SHADOW_SIMPLE_INDEX, true);
                    break;
            }

            // The ground receives shadows whenever a tier is on; the main keyword follows the
            // self-receive flag.
            SetShadowShaderKeyword(SHADOW_RECEIVE_GROUND_GLOBAL_KEYWORD, true);
            SetShadowShaderKeyword(SHADOW_RECEIVE_MAIN_GLOBAL_KEYWORD, in_isShadowsSelfReceive);

            m_mainSceneDirectionalLight.SetActive(true);
            // The bias values are set again on every enable, so earlier changes to the light's
            // bias are overwritten.
            m_lightComponent.shadowBias = 0.1f;
            m_lightComponent.shadowNormalBias = 0.0f;
            m_lightComponent.shadows = LightShadows.Soft;

            WallRenderMgr.instance.SetupShadows(true, true);
            BackPlateRenderMgr.instance.ReceiveShadows = true;

        } else {
            m_isShadowsSelfReceive = false;
            m_isShadowsForUnitsEnable = false;

            QualitySettings.SetQualityLevel(0, true);
            SetShadowShaderKeyword(SHADOW_RECEIVE_GROUND_GLOBAL_KEYWORD, false);
            SetShadowShaderKeyword(SHADOW_RECEIVE_MAIN_GLOBAL_KEYWORD, false);

            m_mainSceneDirectionalLight.SetActive(false);
            WallRenderMgr.instance.SetupShadows(false, false);
            BackPlateRenderMgr.instance.ReceiveShadows = false;
        }


    }

    /// <summary>
    /// Enables one keyword of a pair and disables the other: SHADOW_RECEIVE_MAIN with true enables
    /// SHADOW_RECEIVE_MAIN_ON and disables SHADOW_RECEIVE_MAIN_OFF. Both calls act on global shader
    /// keywords.
    /// </summary>
    private static void SetShadowShaderKeyword(string in_keyword, bool in_isEnable) {
        string enableKeyword = in_keyword + ((in_isEnable == true) ? "_ON" : "_OFF");
        string disableKeyword = in_keyword + ((in_isEnable == true) ? "_OFF" : "_ON");
        Shader.EnableKeyword(enableKeyword);
        Shader.DisableKeyword(disableKeyword);
    }


    private bool m_globalMapEnvViewControllerIsExist;
    private GlobalMapEnvViewController m_globalMapEnvViewController;
    public GlobalMapEnvViewController GetGlobalMapEnvViewController() {
        return m_globalMapEnvViewController;
    }

    /// <summary>
    /// Dereferences the cached controller, so it needs a GlobalMapEnvViewController on the LEVEL
    /// object.
    /// </summary>
    public Transform GlobalMapObjectsRootTransform() {
        return GetGlobalMapEnvViewController().GlobalMapObjectsRootTransform;
    }

    private bool m_envViewControllerIsExist;
    private EnvViewController m_envViewController;
    public EnvViewController GetEnvViewController() {
        return m_envViewController;
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so an inactive LEVEL object counts as missing.
    /// </summary>
    public GameObject GetRootLevelObj() {
        return GameObject.Find(MAIN_SCENE_LEVEL_NAME);
    }

    /// <summary>
    /// Does nothing when no GlobalMapEnvViewController was cached at creation.
    /// </summary>
    public void SetupSkyboxBlurScreenMode(bool in_splashScreenOn, bool in_isBlurScreen, int in_layer = 0) {
        if (m_globalMapEnvViewControllerIsExist) {
            m_globalMapEnvViewController.SetupSkyboxBlurScreenMode(in_splashScreenOn, in_isBlurScreen, in_layer);
        }

    }

    public void PrepareLandParticle(bool in_isActive) {
        GameObject landParticleGroupObject = GameObject.Find(MAIN_SCENE_LAND_PARTICLE_GROUP_NAME);
        if (landParticleGroupObject != null) {
            landParticleGroupObject.SetActive(in_isActive);
        } else {
            zalleZo.Warn(this, "!!! Cant FindObject LandParticleGroup for land particle setup");
        }
    }

    /// <summary>
    /// Toggles the Preview object's first child, not Preview itself, so Preview can still be found
    /// by name on later calls.
    /// </summary>
    public void SetActiveRenderToPreviewGroup(bool in_isActive) {
        GameObject previewObject = GameObject.Find(MAIN_PREVIEW_GROUP_NAME);
        if (previewObject != null) {
            Transform previewObjHolder = previewObject.transform.GetChild(0);
            previewObjHolder.gameObject.SetActive(in_isActive);
        } else {
            zalleZo.Warn(this, "!!! Cant FindObject Preview for preview setup");
        }
    }

    private bool m_chessViewInit;

    /// <summary>
    /// Like GlobalMapObjectsRootTransform, this needs the EnvViewController cached at creation.
    /// </summary>
    public SceneChessViewController GetChessViewController() {
        return GetEnvViewController().GetChessViewController();
    }


    private bool m_snowShaderSetterIsExist;
    private SnowShaderSetter m_snowShaderSetter;
    public SnowShaderSetter GetSnowShaderSetter() {
        return m_snowShaderSetter;
    }


    private bool m_fakeBattleObjectIsActive = false;
    private GameObject m_fakeBattleObject = null;

    /// <summary>
    /// Acts only on a change of state: a second true creates no second object, and false destroys
    /// the object made by the last true.
    /// </summary>
    public void ToggleFakeBattleHUDHandler(bool in_active) {
        if (in_active == true && m_fakeBattleObjectIsActive == false) {
            m_fakeBattleObjectIsActive = true;
            m_fakeBattleObject = new GameObject(FAKE_BATTLE_HUD_NAME);
            m_fakeBattleObject.AddComponent<FakeSceneReplayStarter>();
        }

        if (in_active == false && m_fakeBattleObjectIsActive == true) {
            m_fakeBattleObjectIsActive = false;
            if (m_fakeBattleObject != null) {
                UnityEngine.Object.DestroyObject(m_fakeBattleObject);
                m_fakeBattleObject = null;
            }
        }

    }
}
