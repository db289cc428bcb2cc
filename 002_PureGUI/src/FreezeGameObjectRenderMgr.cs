/*
 * Plays a timed freeze effect on registered map objects. It swaps each object's materials for
 * clones of a freeze material and drives one shader float per frame from an animation curve.
 * Creation loads the material, the animation properties and two time thresholds from a helper
 * prefab. Only when all of these load does it create the dictionary and start the per-frame
 * coroutine; otherwise every public call returns at once. While an object is switched on, its
 * animation time loops between the attack end and the release start. Once switched off, the time
 * runs to the curve's end and the object is unregistered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreezeGameObjectRenderMgr:SubsystemMgrBase<FreezeGameObjectRenderMgr>
{
    private const string FREEZE_HELP_PREFAB_NAME = "FreezeEffectHelper";
    private const string GRANGE_LEVEL_SHADER_PROPETRY_NAME = "_GrangeLevel";

    private Material m_freezeMaterial;
    private int m_grangeValueShaderPropID;
    private bool m_resourcesExist = false;

    private BoostAnimationProperties m_animationProp;
    private Dictionary<MapObject, FreezeHelpInfo> m_registeredMapObjectsDict;

    private float m_releaseStartTime = -1f;
    private float m_animationEndTime = -1f;

    public override void OnMgrCreated()
    {
        // Starts true and is set false when any piece is missing, so true below means every
        // resource was found.
        bool resourceFail = true;
        // 读取冰冻特效的helpPrefab
        GameObject freezeEffectHelper = ResourcesManager.FindPrefabForOtherObj(FREEZE_HELP_PREFAB_NAME, "1");
        if(freezeEffectHelper != null)
        {
            var meshRenderer = freezeEffectHelper.GetComponent<MeshRenderer>();
            if(meshRenderer)
            {
                m_freezeMaterial = freezeEffectHelper.GetComponent<MeshRenderer>().sharedMaterial;
                // 计算冰冻范围ShaderProperty的hashID
                if (m_freezeMaterial != null)
                {
                    // The ID is computed once here, so the per-frame updates avoid string lookups.
                    m_grangeValueShaderPropID = Shader.PropertyToID(GRANGE_LEVEL_SHADER_PROPETRY_NAME);
                }
                else
                {
                    resourceFail = false;
                }
            }
            else
            {
                resourceFail = false;
            }
            // 读取冰冻范围动画参数
            m_animationProp = freezeEffectHelper.GetComponent<BoostAnimationProperties>();
            if (m_animationProp)
            {
                // With an attack time of 1 and a hold time of 0.5, looping snaps back once the
                // time passes 1.5.
                m_releaseStartTime = m_animationProp.attackEffectTimeLong + m_animationProp.pulseHoldTimeLong;
                var animationCurve = m_animationProp.BoostAnimationHighlightCurve;
                m_animationEndTime = animationCurve.keys[animationCurve.length - 1].time;   // 冰冻动画曲线最后一个Key的time
            }
            else
            {
                resourceFail = false;
            }

        }
        else
        {
            resourceFail = false;
        }

        if(!resourceFail)
        {
            Debug.LogWarning("!!! Resource  FreezeEffectHelper for BOOST not found !!!");
        }
        else
        {
            m_resourcesExist = true;
            m_registeredMapObjectsDict = new Dictionary<MapObject, FreezeHelpInfo>(8);
            Job.make(FreezeUpdateRoutine());
        }
        
    }

    public void RegisterMapObject(MapObject in_object, bool in_withFadeInAnimation)
    {
        if (!m_resourcesExist || in_object.ObjectTransform == null)
        {
            return;
        }
        if (!m_registeredMapObjectsDict.ContainsKey(in_object))
        {
            // set freeze material
            var holderSet = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.SetupMaterialEffectToGameObject(in_object.GameObject, GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.FREEZE, false);
            
            // If the material switch returns no holders, the object is not stored, so a later call
            // can try again.
            if (holderSet != null && holderSet.Count > 0)
            {
                FreezeHelpInfo helpInfo = new FreezeHelpInfo();
                helpInfo.isTurnOn = true;
                m_registeredMapObjectsDict.Add(in_object, helpInfo);

                GameObjectMaterialSwitchMgr.EffectChangeHolder[] holders = new GameObjectMaterialSwitchMgr.EffectChangeHolder[holderSet.Count];
                holderSet.CopyTo(holders);
                helpInfo.m_holderArray = holders;

                for (int i = 0; i < holders.Length; i++)
                {
                    var oneHolder = holders[i];

                    // Each renderer gets its own clone, which keeps that renderer's original main
                    // texture on top of the freeze shader.
                    Material clone = new Material(m_freezeMaterial);
                    oneHolder.currentCloneEffectMaterial = clone;
                    oneHolder.renderer.sharedMaterial = clone;
                    clone.mainTexture = oneHolder.baseMaterial.mainTexture;
                }

                SetGrangeLevelToMaterials(helpInfo, 0);
                if (!in_withFadeInAnimation)
                {
                    // Starting at the attack end skips the rising part of the curve.
                    helpInfo.currentAnimationTime = m_animationProp.attackEffectTimeLong;
                }
            }
        }else
        {
            // Re-registering an object that is fading out switches it back on, so it returns to
            // the hold loop.
            m_registeredMapObjectsDict[in_object].isTurnOn = true;
        }
    }

    public void UnregisterMapObject(MapObject in_object, bool in_withFadeout)
    {
        if (!m_resourcesExist)
        {
            return;
        }
        if (m_registeredMapObjectsDict.ContainsKey(in_object)){
            if (in_withFadeout)
            {
                // Only the flag changes; FreezeUpdate plays the rest of the curve and then removes
                // the object.
                m_registeredMapObjectsDict[in_object].isTurnOn = false;
            }else
            {
                // Immediate path: restores the original materials and drops the entry at once.
                SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.RemoveEffectMaterialFromGameObject(in_object.GameObject, GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.FREEZE);

                m_registeredMapObjectsDict.Remove(in_object);
            }
        }
    }

    /// <summary>
    /// 管理冰冻特效起始时间
    /// ——被附着对象的“动画时间轴”
    /// 单个冰冻特效播放时间结束后 unRegister 该动画对象
    /// </summary>
    private void FreezeUpdate()
    {
        FreezeHelpInfo helpInfoObj;
        HashSet<MapObject> objToRemove = null;
        foreach(var targetObjPair in m_registeredMapObjectsDict)
        {
            helpInfoObj = targetObjPair.Value;

            // Trace with release start 1.5 and curve end 2.5: an object that is on climbs from 0
            // and resets to the attack time each time it passes 1.5. Once off, it runs past 1.5
            // and is queued for removal after 2.5.
            float grangeLevelTime = helpInfoObj.currentAnimationTime;
            grangeLevelTime += Time.deltaTime;
            if(grangeLevelTime > m_releaseStartTime)
            {
                if (helpInfoObj.isTurnOn)
                {
                    grangeLevelTime = m_animationProp.attackEffectTimeLong;
                }
                else if (grangeLevelTime > m_animationEndTime)
                {
                    // if remove key from m_registeredMapObjectsDict in this foreach statement, will cause Exception !
                    if (objToRemove == null)
                    {
                        objToRemove = new HashSet<MapObject>();
                    }
                    objToRemove.Add(targetObjPair.Key);
                    continue;
                }
            }
            helpInfoObj.currentAnimationTime = grangeLevelTime;
            float grangeValue = m_animationProp.BoostAnimationHighlightCurve.Evaluate(grangeLevelTime);
            SetGrangeLevelToMaterials(helpInfoObj, grangeValue);
        }

        if (objToRemove != null)
        {
            foreach(var obj in objToRemove)
            {
                // Called with false, so the original materials are restored immediately.
                UnregisterMapObject(obj, false);
                m_registeredMapObjectsDict.Remove(obj);
            }
            objToRemove.Clear();
        }
    }

    private IEnumerator FreezeUpdateRoutine()
    {
        while (true)
        {
            FreezeUpdate();
            yield return null;
        }
    }

    // 获得与Material不一样的 MaterialPropertyBlock 实例，设置 freze范围   来实现同屏冰冻效果
    private void SetGrangeLevelToMaterials(FreezeHelpInfo in_helpInfoObj, float in_grangeLevel)
    {
        // One block per object is shared by all its renderers, so the float overrides the clone
        // materials without editing them.
        in_helpInfoObj.m_MPB.SetFloat(m_grangeValueShaderPropID, in_grangeLevel);
        for (int i = 0; i < in_helpInfoObj.m_holderArray.Length; i++)
        {
            in_helpInfoObj.m_holderArray[i].renderer.SetPropertyBlock(in_helpInfoObj.m_MPB);
        }
    }

    /// <summary>
    /// Per-object freeze state; m_holderArray is filled in RegisterMapObject right after
    /// construction.
    /// </summary>
    private class FreezeHelpInfo
    {
        public bool isTurnOn;
        public float currentAnimationTime;
        public MaterialPropertyBlock m_MPB;
        public GameObjectMaterialSwitchMgr.EffectChangeHolder[] m_holderArray;

        public FreezeHelpInfo()
        {
            isTurnOn = true;
            currentAnimationTime = 0.0f;
            m_MPB = new MaterialPropertyBlock();
        }
    }
}
