/*
 * Swaps the shaders of registered map objects' materials to a boost highlight shader and animates
 * its highlight and rim parameters every frame from curves. OnMgrCreated reads the shader,
 * property IDs, default texture, color and scale, timings and the set of swappable shaders from an
 * inactive copy of a helper prefab. The per-frame routine starts only if all of these are found.
 * RegisterMapObject records each matching material's original shader before replacing it, and
 * BoostUpdate advances per-object time, loops the pulse while an object is on, and restores the
 * shaders once a turned-off object passes the curve end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoostGameObjectRenderMgr : SubsystemMgrBase<BoostGameObjectRenderMgr>
{
    private const string BOOST_HELP_PREFAB_NAME = "BoostEffectHelper";
    private const string HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME = "_HighlightLevel";
    private const string RIM_HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME = "_HexagonRimHiglight";
    private const string HIGHLIGHT_TEXTURE_SCALE_SHADER_PROPETRY_NAME = "_HexagonScale";
    private const string HIGHLIGHT_TEXTURE_MAP_SHADER_PROPETRY_NAME = "_HexagonBase";
    private const string HIGHLIGHT_COLOR_PROPETRY_NAME = "_Color";

    private Shader m_boostShader;

    private int m_higlightValueShaderPropID;
    private int m_rimHiglightValueShaderPropID;
    private int m_higlightTextureScaleShaderPropID;
    private int m_higlightTextureMapShaderPropID;
    private int m_colorShaderPropID;

    private Texture m_baseHexagonTexture;
    private Color m_color;
    private float m_baseHexagonTextureScaleValue = 1.0f;

    private bool m_resourcesExist = false;

    private BoostAnimationProperties m_animationProp;

    private float m_releaseStartTime = -1.0f;
    private float m_animationEndTime = -1.0f;

    private Dictionary<MapObject, BoostHelpInfo> m_registeredMapObjectsDict;
    private HashSet<MapObject> m_removeHelpSet;
    
    private HashSet<Shader> m_allowToChangeShaders;

    public override void OnMgrCreated() 
    {
        // If either early return below is taken, the dictionaries stay null and m_resourcesExist
        // stays false, so every public method except GetBoostShader returns at its guard.
        bool createdSuccessfully = true;

        if(!ResourcesManager.isInstantinated)
        {
            return;
        }

        GameObject boostHelper = ResourcesManager.FindPrefabForOtherObj(BOOST_HELP_PREFAB_NAME, "1");
        
        if(boostHelper == null)
        {
            return;
        }

        // The copy is deactivated at once; it is only read for its material, component values and
        // children.
        boostHelper = UnityEngine.Object.Instantiate(boostHelper, Vector3.zero, Quaternion.identity) as GameObject;

        if(boostHelper != null)
        {
            boostHelper.SetActive(false);

            MeshRenderer renderer = boostHelper.GetComponent<MeshRenderer>();
            if(renderer)
            {
                Material currentMaterial = renderer.sharedMaterial;

                if(currentMaterial != null)
                {
                    m_boostShader = currentMaterial.shader;

                    // IDs are cached so the per-frame SetFloat calls avoid string lookups.
                    m_higlightValueShaderPropID = Shader.PropertyToID(HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME);
                    m_rimHiglightValueShaderPropID = Shader.PropertyToID(RIM_HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME);
                    m_higlightTextureScaleShaderPropID = Shader.PropertyToID(HIGHLIGHT_TEXTURE_SCALE_SHADER_PROPETRY_NAME);
                    m_higlightTextureMapShaderPropID = Shader.PropertyToID(HIGHLIGHT_TEXTURE_MAP_SHADER_PROPETRY_NAME);
                    m_colorShaderPropID = Shader.PropertyToID(HIGHLIGHT_COLOR_PROPETRY_NAME);

                    // These defaults are written again onto every swapped material in
                    // SetDefaultShaderParams.
                    m_baseHexagonTexture = currentMaterial.GetTexture(m_higlightTextureMapShaderPropID);
                    m_color = currentMaterial.GetColor(m_colorShaderPropID);
                    m_baseHexagonTextureScaleValue = currentMaterial.GetFloat(m_higlightTextureScaleShaderPropID);
                }
                else
                {
                    createdSuccessfully = false;
                }
            }
            else
            {
                createdSuccessfully = false;
            }

            m_animationProp = boostHelper.GetComponent<BoostAnimationProperties>();

            if(m_animationProp)
            {
                // Pulse phase ends at attack plus hold, e.g. 0.5 + 1.0 = 1.5; the end time is the
                // last key of the highlight curve, which must have at least one key or the index
                // -1 throws.
                m_releaseStartTime = m_animationProp.attackEffectTimeLong + m_animationProp.pulseHoldTimeLong;
                AnimationCurve animationCurve = m_animationProp.BoostAnimationHighlightCurve;
                m_animationEndTime = animationCurve.keys[animationCurve.length - 1].time;
            }
            else
            {
                createdSuccessfully = false;
            }

            // Only materials whose shader is in this set are swapped; with no children on the
            // helper it stays empty and nothing is ever changed.
            m_allowToChangeShaders = new HashSet<Shader>();

            //work with child gameobjecrs
            if(boostHelper.transform.childCount != 0)
            {
                HashSet<Material> shadersSet = new HashSet<Material>();

                // Shared materials are read here so no material instances are created for the
                // helper; only the first child's subtree is scanned.
                AddAllChildMatToSet(shadersSet, boostHelper.transform.GetChild(0), true);

                foreach (Material currMat in shadersSet)
                {
                    m_allowToChangeShaders.Add(currMat.shader);
                }
            }
        }
        else
        {
            createdSuccessfully = false;
        }

        if(!createdSuccessfully)
        {
            Debug.LogWarning("!!! Resource  BoostEffectHelper for BOOST not found !!!");
        }
        else
        {
            m_resourcesExist = true;
        }

        m_registeredMapObjectsDict = new Dictionary<MapObject, BoostHelpInfo>(8);
        m_removeHelpSet = new HashSet<MapObject>();
        
        if(m_resourcesExist)
        {
            // BoostUpdateRoutine calls BoostUpdate and yields null in an endless loop; it is
            // passed to Job.make.
            Job.make(BoostUpdateRoutine());
        }
    }

    public Shader GetBoostShader()
    {
        return m_boostShader;
    }

    /// <summary>
    /// Does nothing until resources exist; otherwise replaces mainTexture on every registered
    /// material whose name matches the texture's.
    /// </summary>
    public void SetMaterialTexture(Texture2D tex)
    {
        if(!m_resourcesExist)
        {
            return;
        }

        foreach(var currObj in m_registeredMapObjectsDict)
        {
            foreach (var currMat in currObj.Value.materialSet)
            {
                // Unity appends " (Instance)" to instanced material names; e.g. "Tank (Instance)"
                // becomes "Tank", which matches a texture "Tank_Red" because either name
                // containing the other counts.
                string matName = currMat.material.name.Replace(" (Instance)", string.Empty);

                if(matName.Contains(tex.name) || tex.name.Contains(matName))
                {
                    currMat.material.mainTexture = tex;
                }
            }
        }
    }

    public void Create()
    { }

    /// <summary>
    /// A known object only has isTurnOn set back to true, keeping its time and materials, so an
    /// object fading out returns to the pulse loop.
    /// </summary>
    public void RegisterMapObject(MapObject in_object, bool in_withFadeInAnimation)
    {
        if(!m_resourcesExist)
        {
            return;
        }

        //Add new BoostHelpInfo for object
        if(!m_registeredMapObjectsDict.ContainsKey(in_object))
        {
            BoostHelpInfo newView = new BoostHelpInfo();
            newView.isTurnOn = true;
            m_registeredMapObjectsDict.Add(in_object, newView);

            //find and copy shaders of mapobj to boost helper info
            CreateMaterialList(newView, in_object.ObjectTransform);

            //set animation time to high for skip near all animation 
            if(!in_withFadeInAnimation)
            {
                // Starting at the attack end skips the fade-in and begins directly in the pulse
                // phase.
                newView.currentAnimationTime = m_animationProp.attackEffectTimeLong;
            }
        }
        else 
        {
            m_registeredMapObjectsDict[in_object].isTurnOn = true; //reset
        }
    }   

    /// <summary>
    /// Restores the original shaders and rescans the hierarchy, picking up renderers or materials
    /// changed since registration; the animation time and isTurnOn are kept.
    /// </summary>
    public void Reset(MapObject in_object)
    {
        if(!m_resourcesExist)
        {
            return;
        }
        if(m_registeredMapObjectsDict.ContainsKey(in_object))
        {
            BoostHelpInfo boostInfo = m_registeredMapObjectsDict[in_object];
            RestoreAndClearAllMaterials(boostInfo);
            CreateMaterialList(boostInfo, in_object.ObjectTransform);
        }
    }

    /// <summary>
    /// Uses instanced materials (renderer.material), so the shader swap affects only this object
    /// and not others sharing the asset.
    /// </summary>
    private void CreateMaterialList(BoostHelpInfo in_boostHelpInfoObj, Transform in_rootTransform)
    {
        HashSet<Material> tmpMaterialSet = new HashSet<Material>();
        AddAllChildMatToSet(tmpMaterialSet, in_rootTransform, false);

        foreach (Material currMat in tmpMaterialSet)
        {
            if(m_allowToChangeShaders.Contains(currMat.shader))
            {
                MaterialAndBaseShaderPair newMaterialPair = new MaterialAndBaseShaderPair();
                newMaterialPair.material = currMat;
                newMaterialPair.baseShader = currMat.shader;
                in_boostHelpInfoObj.materialSet.Add(newMaterialPair);

                currMat.shader = m_boostShader;
                SetDefaultShaderParams(currMat);
            }
        }

        // New materials start at zero highlight until the next BoostUpdate sets curve values.
        SetShaderParam(in_boostHelpInfoObj, 0.0f, 0.0f);
    }

    /// <summary>
    /// Depth-first walk; an IgnoreBoost component excludes its transform and its whole subtree, and
    /// only each renderer's first material is taken from either renderer type.
    /// </summary>
    private void AddAllChildMatToSet(HashSet<Material> inout_set, Transform in_rootTransform, bool in_isSharedMat)
    {
        if(in_rootTransform.GetComponent<IgnoreBoost>() != null)
        {
            return;
        }

        SkinnedMeshRenderer skinMeshRenderer = in_rootTransform.GetComponent<SkinnedMeshRenderer>();
        Material currMaterial;

        if(skinMeshRenderer != null)
        {
            currMaterial = in_isSharedMat ? skinMeshRenderer.sharedMaterial : skinMeshRenderer.material;

            if(currMaterial != null)
            {
                inout_set.Add(currMaterial);
            }
        }

        MeshRenderer standartRenderer = in_rootTransform.GetComponent<MeshRenderer>();
        if(standartRenderer != null)
        {
            currMaterial = in_isSharedMat ? standartRenderer.sharedMaterial : standartRenderer.material;

            if(currMaterial != null)
            {
                inout_set.Add(currMaterial);
            }
        }

        int childCount = in_rootTransform.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            AddAllChildMatToSet(inout_set, in_rootTransform.GetChild(i), in_isSharedMat);
        }
    }

    /// <summary>
    /// Leaves materialSet empty, so a later SetShaderParam on this entry touches nothing.
    /// </summary>
    private void RestoreAndClearAllMaterials(BoostHelpInfo in_boostHelpInfoObj)
    {
        foreach (MaterialAndBaseShaderPair currPair in in_boostHelpInfoObj.materialSet)
        {
            //restore original materials
            currPair.material.shader = currPair.baseShader;
        }
        //clear material set
        in_boostHelpInfoObj.materialSet.Clear();
    }

    /// <summary>
    /// With fade, the entry stays until BoostUpdate lets its time run past the curve end; without
    /// fade, shaders are restored and the entry removed at once.
    /// </summary>
    public void UnregisterMapObject(MapObject in_object, bool in_withFadeout)
    {
        if(!m_resourcesExist)
        {
            return;
        }

        if(m_registeredMapObjectsDict.ContainsKey(in_object))
        {
            if(in_withFadeout)
            {
                m_registeredMapObjectsDict[in_object].isTurnOn = false;
            }
            else 
            {
                //restore original shaders
                foreach (MaterialAndBaseShaderPair currPair in m_registeredMapObjectsDict[in_object].materialSet)
                {
                    currPair.material.shader = currPair.baseShader;
                }
                m_registeredMapObjectsDict.Remove(in_object);
            }
        }
    }

    /// <summary>
    /// Drops all entries without restoring shaders, so their materials keep the boost shader.
    /// </summary>
    public void UnsafeClearAll()
    {
        if(!m_resourcesExist)
        {
            return;
        }

        m_registeredMapObjectsDict.Clear();
    }

    public void ClearAllWithRestoreMaterial()
    {
        if(!m_resourcesExist)
        {
            return;
        }

        foreach(var currPair in m_registeredMapObjectsDict)
        {
            RestoreAndClearAllMaterials(currPair.Value);
        }
        m_registeredMapObjectsDict.Clear();
    }

    private void SetDefaultShaderParams(Material in_material)
    {
        in_material.SetTexture(m_higlightTextureMapShaderPropID, m_baseHexagonTexture);
        in_material.SetColor(m_colorShaderPropID, m_color);
        in_material.SetFloat(m_higlightTextureScaleShaderPropID, m_baseHexagonTextureScaleValue);
    }

    /// <summary>
    /// Example with attack 0.5, hold 1.0, end 2.5: at 1.49 plus a 0.02 frame the time 1.51 exceeds
    /// 1.5; a turned-on object jumps back to 0.5, looping between 0.5 and 1.5, while a turned-off
    /// one continues to 2.5 and is then queued for removal.
    /// </summary>
    private void BoostUpdate()
    {        
        foreach(var registeredMapObjectPair in m_registeredMapObjectsDict)
        {
            BoostHelpInfo boostInfo = registeredMapObjectPair.Value;

            float currentTimeClamped = boostInfo.currentAnimationTime;

            currentTimeClamped += Time.deltaTime;

            //release remove stage
            if(currentTimeClamped > m_releaseStartTime)
            {
                if(boostInfo.isTurnOn)
                {
                    //return to pulse effect
                    currentTimeClamped = m_animationProp.attackEffectTimeLong;
                }
                else if(currentTimeClamped > m_animationEndTime)
                {
                    // Removal is deferred to the set because changing the dictionary while it is
                    // being enumerated throws.
                    m_removeHelpSet.Add(registeredMapObjectPair.Key);
                    continue; //skip shader set
                }
            }

            boostInfo.currentAnimationTime = currentTimeClamped;

            //animation set
            float highlihtLevel = m_animationProp.BoostAnimationHighlightCurve.Evaluate(currentTimeClamped);
            float rimHighlightLevel = m_animationProp.BoostAnimationRimHighlightCurve.Evaluate(currentTimeClamped);

            SetShaderParam(boostInfo, highlihtLevel, rimHighlightLevel);
        }

        foreach(MapObject removingObject in m_removeHelpSet)
        {
            // Runs after the loop, restoring the original shaders before the entry is dropped.
            UnregisterMapObject(removingObject, false);
            m_registeredMapObjectsDict.Remove(removingObject);
        }
        m_removeHelpSet.Clear();
    }

    private System.Collections.IEnumerator BoostUpdateRoutine()
    {
        while(true)
        {
            BoostUpdate();
            yield return null;
        }
    }

    private void SetShaderParam(BoostHelpInfo in_boostHelpInfoObj, float in_higlightLevel, float in_rimHighlight)
    {
        foreach(var materialPair in in_boostHelpInfoObj.materialSet)
        {
            materialPair.material.SetFloat(m_higlightValueShaderPropID, in_higlightLevel);
            materialPair.material.SetFloat(m_rimHiglightValueShaderPropID, in_rimHighlight);
        }
    }

    /// <summary>
    /// Stored in a HashSet, so equality is the default struct comparison of both fields.
    /// </summary>
    private struct MaterialAndBaseShaderPair
    {
        public Material material;
        public Shader baseShader;
    }

    /// <summary>
    /// Per-object state: isTurnOn false means fading out, and currentAnimationTime is the position
    /// on both curves.
    /// </summary>
    private class BoostHelpInfo
    {
        public bool isTurnOn;
        public float currentAnimationTime;
        public HashSet<MaterialAndBaseShaderPair> materialSet;

        public BoostHelpInfo()
        {
            isTurnOn = true;
            currentAnimationTime = 0.0f;
            materialSet = new HashSet<MaterialAndBaseShaderPair>();
        }
    }
}
