/*
 * Swaps the materials of a GameObject's renderers for effects and restores them later, keyed by
 * root object and effect type. Renderers come either from a MaterialEffectObjectSet component or
 * from a shader map loaded at creation, which holds source shaders for each effect type. Each
 * chosen renderer gets a holder that records its original shared material and, optionally, a clone
 * that replaces it. RemoveEffectMaterialFromGameObject puts the originals back and destroys the
 * clones. The selection highlight builds on this: a per-object helper claims the HIGHLIGHT
 * renderers, puts the highlight shader on their clones and animates their colour through property
 * blocks until stopped.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class GameObjectMaterialSwitchMgr : SubsystemMgrBase<GameObjectMaterialSwitchMgr>
{
	//----------------------------------------------------------------
	// FIELDS
	//----------------------------------------------------------------

	private bool m_isHiglightInit;

	/// <summary>
	/// Per root object, the effects applied to it and the renderers already claimed. An entry lives
	/// until its last effect type is removed.
	/// </summary>
	private Dictionary<GameObject, AllEffectsHelpInfo>  m_EffectHelperDictionaty = new Dictionary<GameObject, AllEffectsHelpInfo> ();
	/// <summary>
	/// Filled once by FillShaderSwitсhMap. Its keys decide which renderers the fallback scan in
	/// SetupMaterialEffectToGameObject accepts.
	/// </summary>
	private Dictionary<EFFECT_TYPE_ENUM, EffectTypeShaderPairs> m_EffectTypeShaderPairsDictionary = new Dictionary<EFFECT_TYPE_ENUM, EffectTypeShaderPairs>();
    /// <summary>
    /// Objects with a running selection highlight. Filled by StartHiglightSelectForObject and
    /// emptied by StopHiglightSelectForObject.
    /// </summary>
    private Dictionary<GameObject, HiglightObjectHelper> m_higlightDictionary = new Dictionary<GameObject, HiglightObjectHelper>();


    //----------------------------------------------------------------
    // STRUKT TYPE
    //----------------------------------------------------------------
    public enum EFFECT_TYPE_ENUM
    {
		NONE = 0,
        BOOST , 
        HIGHLIGHT , 
        FREEZE , 
        DAMAGED,
		ALTAR_STENSIL,
        INCINERATION,
    };


    //----------------------------------------------------------------
    // NESTED CLASS TYPE
    //----------------------------------------------------------------
    private class EffectTypeShaderPairs
	{
		public Dictionary <Shader, Shader> m_ShaderPairsDictionary = new Dictionary<Shader, Shader> ();
	}

	/// <summary>
	/// Holders for one effect type on one root, keyed by the renderer they changed.
	/// </summary>
	private class SingleEffectHelpInfo
	{
        public Dictionary<Renderer, EffectChangeHolder> m_ObjectToEffectChangeHolderDict = new Dictionary<Renderer, EffectChangeHolder>();
    }
	private class AllEffectsHelpInfo
	{
		public Dictionary<EFFECT_TYPE_ENUM , SingleEffectHelpInfo> m_effectDict = new Dictionary<EFFECT_TYPE_ENUM, SingleEffectHelpInfo>();

		/// <summary>
		/// Shared by every effect type on the same root, so a renderer already changed by one
		/// effect is skipped by the others until that effect is removed.
		/// </summary>
		public HashSet<Renderer> m_usedRenders = new HashSet<Renderer>();
	}


	/// <summary>
	/// baseMaterial is the shared material found before the swap. currentCloneEffectMaterial stays
	/// null when cloning was not requested.
	/// </summary>
	public class EffectChangeHolder
	{
		public Renderer renderer;
		public Material baseMaterial;
		public Material currentCloneEffectMaterial;
    }


    //----------------------------------------------------------------
    // NESTED CLASS TYPE
    //----------------------------------------------------------------
    public class HiglightObjectHelper
    {
        /// <summary>
        /// Wraps UpdateHiglightRoutine. While it runs, further StartHiglight calls return early.
        /// </summary>
        private Job m_HiglightRoutineJob;


        private HashSet<EffectChangeHolder> m_holderSet;


        /// <summary>
        /// Depends on the curves and shader that TryHiglightInit sets, because the routine reads
        /// them on every frame.
        /// </summary>
        public void StartHiglight(GameObject in_obj)
        {
            if (m_HiglightRoutineJob != null && m_HiglightRoutineJob.running)
            {
                return;
            }


            m_holderSet = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.SetupMaterialEffectToGameObject(in_obj, EFFECT_TYPE_ENUM.HIGHLIGHT);
            if (m_holderSet != null && m_holderSet.Count > 0)
            {
                foreach (EffectChangeHolder holder in m_holderSet)
                {
                    // Only the clones get the shader, so the original shared materials and any
                    // other users of them stay unchanged.
                    holder.currentCloneEffectMaterial.shader = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.HiglightShader;
                }

            }

            m_HiglightRoutineJob = Job.make(UpdateHiglightRoutine());
        }

        /// <summary>
        /// Kills the routine first so it cannot set a property block again after the blocks are
        /// cleared. It then restores the materials through the manager.
        /// </summary>
        public void ForceStopHiglight(GameObject in_obj)
        {
            JobHelper.kill_job(m_HiglightRoutineJob);

            if (m_holderSet != null)
            {
                MaterialPropertyBlock emptyBlock = new MaterialPropertyBlock();
                foreach (EffectChangeHolder holder in m_holderSet)
                {
                    if (holder.renderer != null)
                    {
                        // An empty block drops the highlight colour override that the routine left
                        // on the renderer.
                        holder.renderer.SetPropertyBlock(emptyBlock);
                    }
                }
            }

            SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.RemoveEffectMaterialFromGameObject(in_obj, EFFECT_TYPE_ENUM.HIGHLIGHT);
        }


        /// <summary>
        /// Runs in two phases: StartHighlightCurve plays once, then PulseHighlightCurve repeats
        /// until the job is killed. Each frame the curve value scales white into the Color property
        /// of one shared property block.
        /// </summary>
        private IEnumerator UpdateHiglightRoutine()
        {
            var curve = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StartHighlightCurve;
            // The start phase lasts as long as the time of the curve's last key. If that key is at
            // 0.5, it ends on the first frame where the summed deltaTime reaches 0.5.
            Keyframe keyframe = curve[curve.length - 1];
            float timeLeft = keyframe.time;


            float currentTime = 0.0f;
            MaterialPropertyBlock matPropBlock = new MaterialPropertyBlock();


            while (timeLeft > 0.0f)
            {
                timeLeft -= Time.deltaTime;
                currentTime += Time.deltaTime;
                float higlightValue = curve.Evaluate(currentTime);

                Color hlColor = Color.white;
                hlColor *= higlightValue;
                matPropBlock.SetColor(ShaderPropertyIDHolder.Color, hlColor);


                if (m_holderSet != null && m_holderSet.Count > 0)
                {
                    foreach (EffectChangeHolder matToPrepareObj in m_holderSet)
                    {
                        matToPrepareObj.renderer.SetPropertyBlock(matPropBlock);
                    }

                }

                yield return null;
            }




            curve = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.PulseHighlightCurve;
            float pulseTimeLenght = curve[curve.length -1].time;
            currentTime = 0.0f;


            // This loop has no exit. Only ForceStopHiglight, which kills the job, ends it.
            while (true)
            {
                currentTime += Time.deltaTime;
                if (currentTime >= pulseTimeLenght)
                {
                    // Wraps time around the pulse length. With a length of 2.0, a time of 1.95
                    // plus a delta of 0.1 gives 2.05, which becomes 0.05.
                    currentTime %= pulseTimeLenght;
                }
                float higlightValue = curve.Evaluate(currentTime);

                Color hlColor = Color.white;
                hlColor *= higlightValue;
                matPropBlock.SetColor(ShaderPropertyIDHolder.Color, hlColor);


                if (m_holderSet != null && m_holderSet.Count > 0)
                {
                    foreach (EffectChangeHolder matToPrepareObj in m_holderSet)
                    {
                        matToPrepareObj.renderer.SetPropertyBlock(matPropBlock);
                    }

                }

                yield return null;
            }

        }
    }


    //----------------------------------------------------------------
    // MGR INHERIT
    //----------------------------------------------------------------
    public override void OnMgrCreated ()
	{
		// The shader map must be loaded before any fallback renderer search. Without it, only
		// objects that carry MaterialEffectObjectSet lists get effects.
		FillShaderSwitсhMap ();
	}

    //----------------------------------------------------------------
    // PUBLIC PROPS
    //----------------------------------------------------------------
    public AnimationCurve StartHighlightCurve
    {
        get; private set;
    }

    public AnimationCurve PulseHighlightCurve
    {
        get; private set;
    }

    public Shader HiglightShader
    {
        get; private set;
    }

    //----------------------------------------------------------------
    // PUBLIC METHOD
    //----------------------------------------------------------------
    public HashSet<EffectChangeHolder> SetupMaterialEffectToGameObject(GameObject in_rootGameObject, EFFECT_TYPE_ENUM in_effectType)
    {
        // Clones by default, so the caller receives materials it can change per object.
        return SetupMaterialEffectToGameObject(in_rootGameObject, in_effectType, true);
    }

    // From used effect obj get renders, and save theirs MaterialPath in dictionary, 
    public HashSet<EffectChangeHolder> SetupMaterialEffectToGameObject(GameObject in_rootGameObject, EFFECT_TYPE_ENUM in_effectType, bool in_cloneAndReplaceMaterial)
	{
		// Returns null for NONE, for a null root, or when no renderer qualifies. It returns an
		// empty set when every qualifying renderer is already claimed by an effect on this root.
		if (in_effectType == EFFECT_TYPE_ENUM.NONE)
		{
			return null;
		}


		if (in_rootGameObject == null)
		{ 
			return null;
		}
		
		Renderer[]  allRenderersRef = null;
		bool        isUseMapBasedInfo = true;
		
		
		
		MaterialEffectObjectSet  currentEffectSet = in_rootGameObject.GetComponent<MaterialEffectObjectSet>();
		
		if (currentEffectSet != null)
		{
			// Only four effect types have explicit lists. ALTAR_STENSIL and INCINERATION always
			// use the shader map scan.
			switch (in_effectType)
			{
                    case EFFECT_TYPE_ENUM.BOOST:		allRenderersRef = currentEffectSet.m_boost;  break;
                    case EFFECT_TYPE_ENUM.HIGHLIGHT:	allRenderersRef = currentEffectSet.m_higlight;  break;
                    case EFFECT_TYPE_ENUM.FREEZE:		allRenderersRef = currentEffectSet.m_freeze;  break;
                    case EFFECT_TYPE_ENUM.DAMAGED:		allRenderersRef = currentEffectSet.m_damaged;  break;
			}

			
			// An empty or missing list counts as no list, so the search falls back to the shader
			// map.
			if (allRenderersRef != null && allRenderersRef.Length > 0)
			{
				isUseMapBasedInfo = false;			
			}
		}
		
		if (isUseMapBasedInfo)
		{
            if (m_EffectTypeShaderPairsDictionary.TryGetValue(in_effectType,out var pairDict))
            {
                // Passing true includes renderers on inactive children. Only renderers whose
                // shared material's shader is a source key for this effect type are kept.
                var allRenderers = in_rootGameObject.GetComponentsInChildren<Renderer>(true);

                if (allRenderers != null && allRenderers.Length > 0)
                {
                    List<Renderer> renderersToHiglight = new List<Renderer>();
                    for (int i = 0; i < allRenderers.Length; ++i)
                    {
                        Renderer objToProcess = allRenderers[i];
                        if (objToProcess != null)
                        {
                            Material    currentMat = objToProcess.sharedMaterial;
                            if (currentMat != null)
                            {
                                var matShader = currentMat.shader;
                                if (matShader != null)
                                {
                                    if (pairDict.m_ShaderPairsDictionary.ContainsKey(matShader))
                                    {
                                        renderersToHiglight.Add(objToProcess);
                                    }
                                }
                            }
                        }
                        
                    }

                    allRenderersRef = renderersToHiglight.ToArray();
                }
            }
		}
		
		
		if (allRenderersRef == null){
            return null;
		}
		
		//----------------------------------
		
		if ( allRenderersRef.Length <= 0) {
			return null;
		}

		
		
		// The entries for the root and the effect type are created even if no holder is added
		// later.
		AllEffectsHelpInfo  allEffectHelpInfo = null;
		
		if (m_EffectHelperDictionaty.ContainsKey(in_rootGameObject))
		{
			allEffectHelpInfo = m_EffectHelperDictionaty[in_rootGameObject];
		}
		else
		{
			allEffectHelpInfo = new AllEffectsHelpInfo();
			m_EffectHelperDictionaty.Add(in_rootGameObject,allEffectHelpInfo);
		}
		
		
		SingleEffectHelpInfo    currentEffectHelpInfo = null;
		
		if (allEffectHelpInfo.m_effectDict.ContainsKey(in_effectType))
		{
			currentEffectHelpInfo = allEffectHelpInfo.m_effectDict[in_effectType];
		}
		else
		{
			currentEffectHelpInfo = new SingleEffectHelpInfo();
			allEffectHelpInfo.m_effectDict.Add(in_effectType,currentEffectHelpInfo);
		}



        HashSet<EffectChangeHolder> holdersToHiglight = new HashSet<EffectChangeHolder>();

        foreach (Renderer rendererObject in allRenderersRef) 
		{
			// Skips renderers that another effect on the same root already holds. This keeps
			// baseMaterial pointing at the true original rather than another effect's clone.
			if (allEffectHelpInfo.m_usedRenders.Contains(rendererObject))
			{
				continue;
			}

			allEffectHelpInfo.m_usedRenders.Add(rendererObject);
            var holder = PrepareMatPairToGameObject(rendererObject, in_cloneAndReplaceMaterial);
            if (holder != null)
            {
                // A renderer that appears twice in the list is skipped the second time by the
                // check above, so this Add does not meet a duplicate key.
                currentEffectHelpInfo.m_ObjectToEffectChangeHolderDict.Add(rendererObject, holder);
                holdersToHiglight.Add(holder);
            }
		}

        return holdersToHiglight;
    }


	
	/// <summary>
	/// Reverses SetupMaterialEffectToGameObject for one effect type. It restores each base
	/// material, destroys each clone and releases each renderer for other effects.
	/// </summary>
	public void RemoveEffectMaterialFromGameObject(GameObject in_rootGameObject, EFFECT_TYPE_ENUM in_effectType)
	{
		if (in_rootGameObject == null)
		{ 
			return;
		}
		
		if (m_EffectHelperDictionaty.ContainsKey(in_rootGameObject))
		{
			AllEffectsHelpInfo  allEffectHelpInfo = m_EffectHelperDictionaty[in_rootGameObject];
			
			
			if (allEffectHelpInfo.m_effectDict.ContainsKey(in_effectType))
			{
				SingleEffectHelpInfo    currentEffectHelpInfo = allEffectHelpInfo.m_effectDict[in_effectType];

                foreach (var v in currentEffectHelpInfo.m_ObjectToEffectChangeHolderDict)
                {
                    var holder = v.Value;

                    // Uses the renderer stored as the key; a destroyed renderer
                    // compares equal to null and is skipped, while its clone is still destroyed.
                    Renderer rendererRef = v.Key;
                    if (rendererRef != null)
                    {
                        rendererRef.sharedMaterial = holder.baseMaterial;
                    }



                    if (holder.currentCloneEffectMaterial != null)
                    { 
                        GameObject.Destroy(holder.currentCloneEffectMaterial);
                    }


                    // Releasing the renderer lets a later setup for any effect on this root claim
                    // it again.
                    allEffectHelpInfo.m_usedRenders.Remove(v.Key);

                }
				
				currentEffectHelpInfo.m_ObjectToEffectChangeHolderDict.Clear();
				allEffectHelpInfo.m_effectDict.Remove(in_effectType);

            }
			
			
			// Dropping the root entry once no effect types remain keeps the dictionary from
			// holding the object.
			if (allEffectHelpInfo.m_effectDict.Count == 0)
			{
				m_EffectHelperDictionaty.Remove(in_rootGameObject);
			}
		}
	}
	

    /// <summary>
    /// Returns null for a missing renderer or material. Otherwise the holder always records the
    /// original. The clone copies the current material, gets an "(effect)" suffix on its name and
    /// becomes the renderer's shared material.
    /// </summary>
    private static EffectChangeHolder PrepareMatPairToGameObject(Renderer in_rendererObject, bool in_cloneAndReplaceMaterial)
    {
        EffectChangeHolder holder = null;

        if (in_rendererObject != null && in_rendererObject.sharedMaterial != null)
        {
            holder = new EffectChangeHolder();
            holder.renderer = in_rendererObject;
            holder.baseMaterial = in_rendererObject.sharedMaterial;
            if (in_cloneAndReplaceMaterial)
            {
                Material newMat = new Material(in_rendererObject.sharedMaterial);
                newMat.name = newMat.name + "(effect)";

                holder.currentCloneEffectMaterial = newMat;
                in_rendererObject.sharedMaterial = newMat;

            }
        }
        

		return holder;
	}



    //----------------------------------------------------------------
    private void FillShaderSwitсhMap()
	{
		// If the asset is missing, the map stays empty and only component lists can supply
		// renderers.
		MaterialEffectsShaderMapHolder map = Resources.Load<MaterialEffectsShaderMapHolder> ("Other/MaterialEffectsShaderMapHolder");
		if (map == null) { 
			return;
		}; 
		
		List <MaterialEffectsShaderMapHolder.ShaderPairMapForEffectType> allShaderPairMaps = map.ElementsList;
		for (int i = 0 ; i < allShaderPairMaps.Count ; ++i )
		{
			MaterialEffectsShaderMapHolder.ShaderPairMapForEffectType	effectType = allShaderPairMaps[i];
			EffectTypeShaderPairs	effectTypeShaderPairs = new EffectTypeShaderPairs();

            foreach (MaterialEffectsShaderMapHolder.ShaderPair pair in effectType.ShaderPairsArray)
            {
                // Dictionary.Add throws if a source shader repeats within one effect type. The Add
                // of the effect type below throws likewise if that type appears twice.
                effectTypeShaderPairs.m_ShaderPairsDictionary.Add(pair.SourceShader, pair.VariantShader);
            }
			
			m_EffectTypeShaderPairsDictionary.Add(effectType.EffectType, effectTypeShaderPairs);
		}
	}



	/// <summary>
	/// Returns null when the effect type has no map or the source shader has no variant.
	/// </summary>
	public Shader	GetShaderVariantByEffectType(EFFECT_TYPE_ENUM in_effectType,Shader in_sourceShader )
	{
		Shader  resShader = null;

		if (m_EffectTypeShaderPairsDictionary.TryGetValue(in_effectType, out var pair))
		{
			pair.m_ShaderPairsDictionary.TryGetValue(in_sourceShader, out resShader);
		}

		return resShader;
	}
		


    /// <summary>
    /// Does nothing if the object is already highlighted, so a running highlight is never restarted
    /// or given a second helper.
    /// </summary>
    public void StartHiglightSelectForObject(GameObject in_obj)
    {
        TryHiglightInit();


        if (!m_higlightDictionary.ContainsKey(in_obj))
        {
            var higlightHelper = new HiglightObjectHelper();
            higlightHelper.StartHiglight(in_obj);

            m_higlightDictionary.Add(in_obj, higlightHelper);
        }
    }

    public void StopHiglightSelectForObject(GameObject in_obj)
    {
        if (in_obj == null)
        {
            return;
        }

        if (m_higlightDictionary.ContainsKey(in_obj))
        {
            var higlightHelper = m_higlightDictionary[in_obj];

            higlightHelper.ForceStopHiglight(in_obj);


            m_higlightDictionary.Remove(in_obj);
        }
    }
    
    /// <summary>
    /// Runs once. The prefab is instantiated only to read the curve settings from its component and
    /// is destroyed straight away. If the prefab or component is missing, the curves stay unset.
    /// </summary>
    private void TryHiglightInit()
    {
        if (!m_isHiglightInit)
        {
            m_isHiglightInit = true;

            GameObject selectHiglightPrefab = ResourcesManager.FindPrefabForOtherObj("SelectHiglightEffectHelper","1");
            if (selectHiglightPrefab != null)
            {
                GameObject createdObj = GameObject.Instantiate(selectHiglightPrefab);
                ObjectHiglightOnSelect higlightComp = createdObj.GetComponent<ObjectHiglightOnSelect>();

                if (higlightComp != null)
                {
                    StartHighlightCurve =  higlightComp.HighlightCurve;
                    PulseHighlightCurve = higlightComp.HighlightPulseCurve;
                }

                GameObject.Destroy(createdObj);
            }

            HiglightShader = Shader.Find("FXGL/UnlitMainColored(s+4)");
        }
    }
}
