/*
 * Static helpers that highlight objects by swapping their materials' shader and setting a colour.
 * FindObjectsForHighlight gathers the material instances under a transform whose shader matches a
 * name. SetupHighlightShader and SetupHighlightColorForShader then apply the highlight, and
 * RestoreInitialShaders puts one fixed shader back. Both shaders are looked up lazily on first
 * access through the properties.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectHiglightOnSelect : MonoBehaviour
{
    public const float HIGLIGHT_EPSILON = 0.01f;
    public const float MAX_HIGLIGHT_VALUE = 0.6f;
    public const float ATTACK_RATE = 12.0f;
    public const float RELEASE_RATE = 2.0f;
    
    public AnimationCurve HighlightCurve;
    public AnimationCurve HighlightPulseCurve;
    
    #region HiglightResources
    private static Shader _higlightShader;
    private static Shader _shaderForRestore;
    private static bool _higlightResPrepared = false;
    
    public static Shader HiglightShader
    {
        get
        {
            TryPrepareHiglightRes();
            return _higlightShader;
        }
    }
    public static Shader ShaderForRestore
    {
        get
        {
            TryPrepareHiglightRes();
            return _shaderForRestore;
        }
    }
    public static bool HighlightResourcesPrepared
    {
        get
        {
            TryPrepareHiglightRes();
            return _higlightResPrepared;
        }
    }

    /// <summary>
    /// The flag is set before the lookups and then recomputed, so if either shader is not found it
    /// stays false and the next access searches again.
    /// </summary>
    private static void TryPrepareHiglightRes()
    {
        if (!_higlightResPrepared)
        {
            _higlightResPrepared = true;
            _shaderForRestore = Shader.Find("FXGL/Unlit/UnlitMain(s+4)");
            _higlightShader = Shader.Find("FXGL/UnlitMainColored(s+4)");
            _higlightResPrepared = _higlightShader != null && _shaderForRestore != null;
        }
    }

    #endregion
    
    public static void SetupHighlightColorForShader(List<Material> in_materialsToHighlight, float higlightValue)
    {
        if (in_materialsToHighlight == null || in_materialsToHighlight.Count == 0)
        {
            return;
        }

        // Multiplying Color.white also scales alpha, so a value of 0.6 gives (0.6, 0.6, 0.6, 0.6).
        Color newColor = Color.white * higlightValue;
        foreach (Material material in in_materialsToHighlight)
        {
            material.SetColor(ShaderPropertyIDHolder.Color, newColor);
        }
    }

    public static void FindObjectsForHighlight(List<Material> highlightTargets, Transform parentTransform, string targetShadersName)
    {
        Renderer renderer = parentTransform.gameObject.GetComponent<Renderer>();

        // Inactive objects are skipped, but their children are still visited; those are inactive
        // in the hierarchy too, so they add nothing.
        if (renderer != null && parentTransform.gameObject.activeInHierarchy)
        {
            Material targetMaterial = renderer.sharedMaterial;

            // Matching uses the shared material's shader name, but renderer.material adds this
            // renderer's own instance, so later edits do not reach the shared asset.
            if (targetMaterial != null &&
                targetMaterial.shader != null &&
                targetShadersName == targetMaterial.shader.name)
            {
                highlightTargets.Add(renderer.material);
            }
        }

        for (int i = 0; i < parentTransform.childCount; ++i)
        {
            FindObjectsForHighlight(highlightTargets, parentTransform.GetChild(i), targetShadersName);
        }
    }

    public static void RestoreInitialShaders(List<Material> in_materialsToHighlight)
    {
        if (in_materialsToHighlight == null || in_materialsToHighlight.Count == 0)
        {
            return;
        }

        foreach (Material material in in_materialsToHighlight)
        {
            // Every material gets the same restore shader, whatever shader it had before
            // highlighting.
            material.shader = ShaderForRestore;
        }
    }

    public static void SetupHighlightShader(List<Material> in_materialsToHighlight)
    {
        if (in_materialsToHighlight == null || in_materialsToHighlight.Count == 0)
        {
            return;
        }

        foreach (Material material in in_materialsToHighlight)
        {
            material.shader = HiglightShader;
        }
    }
}
