using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class ObjectsPool
{
    public const string SAVED_OBJECTS_KEY = "saved_objects";
    private const float MAX_TIME_PER_FRAME = 0.1f; // 100 msecs

    private static ObjectsPool _instance;

    private Job _pre_instantiation_job;

    public static bool PRELOADED;

    // <Unit code, pool>
    private Dictionary<string, List<GameObject>> objects_pool = new Dictionary<string, List<GameObject>>();

    // <Unit code, taken>
    private Dictionary<string, List<GameObject>> objects_taken = new Dictionary<string, List<GameObject>>();

    // <code, prefab>
    private Dictionary<string, GameObject> prefabs_by_code = new Dictionary<string, GameObject>();

    // <code, int[Entities.PERFORMANCE_LOW_STATUS]>
    private Dictionary<string, int[]> limits_by_code = new Dictionary<string, int[]>();

    // <target_id, <effect code, copies quantity>>
    private Dictionary<int, Dictionary<string, int>> copies_by_id = new Dictionary<int, Dictionary<string, int>>();

    // <job_id, Job>
    private Dictionary<int, Job> disable_effect_jobs = new Dictionary<int, Job>();

    private Dictionary<int, DisableEffectData> disable_effects_data = new Dictionary<int, DisableEffectData>();

    private int textureTypeCount = 4;
    private const string SHADOW_NAME = "shadow(generated)";
    private float SHADOW_PLANE_OFFSET = 0.075f;

    private int job_id = 0;

	public bool AddedDuringLastRequest = false;

    public enum UNIT_SHADOW_ENUM
    {
        LITE_GROUND_FORCES_SHADOW = 0,
        HEAVY_GROUND_FORCES_SHADOW = 1,
        LITE_FLIGHT_FORCES_SHADOW = 2,
        HEAVY_FLIGHT_FORCES_SHADOW = 3
    }

    private ObjectsPool()
    {
		InitMaxEffectsSameId();
        InitShadowInstantiator();
    }

    public static int MAX_EFFECTS_SAME_ID = 2;
    private void InitMaxEffectsSameId()
    {
        if (DeviceFeatures.IsLowMemoryDevice)
        {
            MAX_EFFECTS_SAME_ID = 1;
        }
    }

    public static ObjectsPool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ObjectsPool();
            }

            return _instance;
        }
    }

    public void save_loaded_objects_info()
    {
        Dictionary<string, int> objects_counts = new Dictionary<string, int>();

        foreach (KeyValuePair<string, List<GameObject>> pair in objects_taken)
        {
            if (pair.Value.Count == 0)
            {
                continue;
            }

            objects_counts[pair.Key] = pair.Value.Count;
        }

        string serialized_info = JsonWriter.Serialize(objects_counts);

        PlayerPrefsManager.SetString(SAVED_OBJECTS_KEY, serialized_info);
    }

    public void preload_objects()
    {
        PRELOADED = Random.Range(0, 2) == 0;
        if (!PRELOADED) return;

        if (!PlayerPrefsManager.HasKey(SAVED_OBJECTS_KEY))
        {
            return;
        }

        string serialized_info = PlayerPrefsManager.GetString(SAVED_OBJECTS_KEY);

        Dictionary<string, int> objects_counts = JsonReader.Deserialize<Dictionary<string, int>>(serialized_info);

        _pre_instantiation_job = new Job(pre_instantiation_routine(objects_counts));
    }

    public void delete_saved_objects()
    {
        PlayerPrefsManager.SetString(SAVED_OBJECTS_KEY, string.Empty);
    }

    private IEnumerator pre_instantiation_routine(Dictionary<string, int> codes)
    {
        yield return null;

        float started_at = Time.realtimeSinceStartup;

        foreach (KeyValuePair<string, int> item in codes)
        {
            check_and_fill(item.Key, string.Empty, ObjectPrefabType.Unknown, item.Value, true);

            if (Time.realtimeSinceStartup - started_at > MAX_TIME_PER_FRAME)
            {
                yield return null;

                started_at = Time.realtimeSinceStartup;
            }
        }
    }

    public void stop_pre_instantiating()
    {
        if (_pre_instantiation_job != null)
        {
            _pre_instantiation_job.kill();
        }
    }

    public void reset(bool clearTaken = false)
    {
        stop_all_jobs();

        // destroy all objects that are in the pool
        destroy_objects_from_dictionary(objects_pool);

        // remove references to destroyed objects in dictionary
        objects_pool.Clear();

        if (clearTaken)
        {
            if (UICamera.isInstantinated)
            {
                BubbleRotator br = UICamera.get.GetRotator();
                if (br != null)
                {
                    br.Clear();
                }
            }

            prefabs_by_code.Clear();
            limits_by_code.Clear();
            copies_by_id.Clear();

            destroy_objects_from_dictionary(objects_taken);

            objects_taken.Clear();
        }
    }

    private void destroy_objects_from_dictionary(Dictionary<string, List<GameObject>> objects)
    {
        foreach (var objectsList in objects.Values)
        {
            var count = objectsList.Count;
            for (int i = 0; i < count; i++)
            {
                var obj = objectsList[i];
                if (obj == null)
                {
                    continue;
                }

                Object.Destroy(obj);
            }
        }
    }

    public void stop_all_jobs()
    {
        if (disable_effect_jobs.Count > 0)
        {
            foreach (KeyValuePair<int, Job> pair in disable_effect_jobs)
            {
                pair.Value.kill();

                if (disable_effects_data.ContainsKey(pair.Key))
                {
                    DisableEffectData data = disable_effects_data[pair.Key];

                    return_effect(data.effect, data.code, data.target_id);
                }
            }

            disable_effects_data.Clear();
            disable_effect_jobs.Clear();
        }
    }

    public GameObject request_effect_instantiation(string code, string asset_version, Vector3 position, Quaternion rotation, int target_id, Transform ownerTransform = null, string soundName = null, float time_to_live_external = 0f, bool force_delete = false, bool prolong_existing_effect = false)
    {
        bool already_has_target = copies_by_id.ContainsKey(target_id);
        bool already_has_type = already_has_target && copies_by_id[target_id].ContainsKey(code);

        if (already_has_target && already_has_type)
        {
            if (prolong_existing_effect)
            {
                foreach (KeyValuePair<int, DisableEffectData> pair in disable_effects_data)
                {
                    if (target_id == pair.Value.target_id && code == pair.Value.code && pair.Value.effect != null &&
                        pair.Value.effect.transform.parent == ownerTransform)
                    {
                        Job ingamejob = DictionaryUtils.GetValueOrDefault(disable_effect_jobs, pair.Key);

                        if (JobHelper.is_running(ingamejob))
                        {
                            JobHelper.kill_job(ingamejob);

                            float prolonged_time_to_live = (time_to_live_external != 0f) ? time_to_live_external : pair.Value.time_to_live;

                            disable_effect_jobs[pair.Key] = new Job(disable_effect_routine(
                                pair.Value.effect, code, target_id, prolonged_time_to_live, pair.Key, force_delete));

                            GameObject ret_obj4 = pair.Value.effect;

                            return ret_obj4;
                        }

                        break;
                    }
                }

                if (copies_by_id[target_id][code] >= MAX_EFFECTS_SAME_ID)
                {
                    return null;
                }
            }
            else
            {
                if (copies_by_id[target_id][code] >= MAX_EFFECTS_SAME_ID)
                {
                    return null;
                }
            }
        }

        if (ownerTransform != null)
        {
            position = ownerTransform.position;
        }

        bool can_attach_to_gameobject;
        float time_to_live;
        GameObject effect = request_object(code, asset_version, position, rotation, ObjectPrefabType.Effect, out time_to_live,
            out can_attach_to_gameobject);

        if (effect == null)
        {
            return null;
        }

        effect.transform.parent = null;

        if (!already_has_target)
        {
            copies_by_id.Add(target_id, new Dictionary<string, int>());
        }

        if (!already_has_type)
        {
            copies_by_id[target_id].Add(code, 0);
        }

        copies_by_id[target_id][code]++;

        if (ownerTransform != null && ownerTransform.gameObject.activeInHierarchy)
        {
            if (can_attach_to_gameobject)
            {
                effect.transform.parent = ownerTransform;
            }
        }

        if (MasterAudioConstants.SoundEnabledAndExists(soundName))
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(soundName, effect.transform);
        }

        if (time_to_live_external != 0f)
        {
            time_to_live = time_to_live_external;
        }
        make_disable_effect_job(code, target_id, time_to_live, effect, force_delete);

        return effect;
    }

    private void make_disable_effect_job(string code, int target_id, float time_to_live, GameObject effect, bool force_delete)
    {
        job_id++;

		if (disable_effects_data.ContainsKey(job_id)) {
			kill_effect_job_and_return_to_pool(job_id);		
		}

		disable_effect_jobs[job_id] = new Job(disable_effect_routine(effect, code, target_id, time_to_live, job_id, force_delete));
        disable_effects_data[job_id] = new DisableEffectData
        {
            effect = effect,
            code = code,
            target_id = target_id,
            force_delete = force_delete,
            time_to_live = time_to_live
        };
    }

    public void disable_effect_immediate(GameObject effect)
    {
        if (effect == null)
        {
            return;
        }

        int job_id = -1;

        foreach (KeyValuePair<int, DisableEffectData> pair in disable_effects_data)
        {
            if (pair.Value.effect == effect)
            {
                job_id = pair.Key;
                break;
            }
        }

        kill_effect_job_and_return_to_pool(job_id);
    }

    private void kill_effect_job_and_return_to_pool(int job_id)
    {
        if (job_id >= 0)
        {
            if (!disable_effect_jobs.ContainsKey(job_id))
            {
                return;
            }

            JobHelper.kill_job(disable_effect_jobs[job_id]);

            disable_effect_jobs.Remove(job_id);

            if (disable_effects_data.ContainsKey(job_id))
            {
                DisableEffectData data = disable_effects_data[job_id];

                return_effect(data.effect, data.code, data.target_id, data.force_delete);

                disable_effects_data.Remove(job_id);
            }
        }
    }

    private IEnumerator disable_effect_routine(GameObject effect, string code, int target_id, float time_to_live, int job, bool force_delete)
    {
        var started_at = Time.time;
        while (Time.time < started_at + time_to_live && (App.isInstantinated || App.TEST_HIJACK_MODE))
        {
            yield return null;
        }

        return_effect(effect, code, target_id, force_delete);

        disable_effect_jobs.Remove(job);
        disable_effects_data.Remove(job);
    }

    private void return_effect(GameObject effect, string code, int target_id, bool force_delete = false)
    {
        if (effect != null)
        {
            effect.transform.parent = null;

            return_object_to_pool(effect, code, force_delete);
        }

        copies_by_id[target_id][code]--;
    }

    private void return_object_to_pool(GameObject obj, string code, bool force_delete)
    {
		#if !UNITY_EDITOR		
        if (!App.TEST_HIJACK_MODE)
        {
            if (!App.isInstantinated || App.get.isQuit)
            {
                return;
            }
        }
		#endif
		
        obj.gameObject.SetActive(false);

        RectTransform recTransform = obj.GetComponent<RectTransform>();
        if (recTransform != null)
        {
            recTransform.SetParent(null);
        }
        else if (obj.transform != null)
        {
            obj.transform.parent = null;
        }

        if (objects_taken.ContainsKey(code))
        {
            objects_taken[code].Remove(obj);
        }

        if (force_delete)
        {
            Object.Destroy(obj);

            return;
        }

        if (prefabs_by_code.ContainsKey(code))
        {
            ObjectPropertiesCommon properties = prefabs_by_code[code].GetComponent<ObjectPropertiesCommon>();

            if (properties != null && !properties.StoreInPool)
            {
                Object.Destroy(obj);

                return;
            }
        }

        if (!objects_pool.ContainsKey(code))
        {
            objects_pool[code] = new List<GameObject>();
        }

        if (!objects_pool[code].Contains(obj))
        {
            objects_pool[code].Add(obj);
        }
    }

    private GameObject request_object(string code, string asset_version, Vector3 position, Quaternion rotation,
        ObjectPrefabType type, out float time_to_live, out bool set_parent)
    {
		AddedDuringLastRequest = false;
		
        time_to_live = 0f;
        set_parent = false;

        if(App.TEST_CHECK_MODE)
        {
            return null;
        }

        bool object_exist = prefabs_by_code.ContainsKey(code);
        bool pool_exist = objects_pool.ContainsKey(code);
        bool objects_exist = objects_taken.ContainsKey(code);
        bool hasLimits = limits_by_code.ContainsKey(code);

        if (objects_exist && hasLimits && PerformanceMonitor.isInstantinated &&
            objects_taken[code].Count >= limits_by_code[code][PerformanceMonitor.get.CurrentStatus])
        {
            return null;
        }

        GameObject obj = null;

        // create pools/prefabs if they don't exist
        if (!pool_exist || objects_pool[code].Count == 0)
        {
            if (!object_exist)
            {
                bool success = add_to_prefabs_by_code(type, code, asset_version);

                if (!success)
                {
                    return null;
                }
            }

            if (!pool_exist)
            {
                objects_pool.Add(code, new List<GameObject>());
            }

            obj = (GameObject)Object.Instantiate(prefabs_by_code[code], position, rotation);
            Object.DontDestroyOnLoad(obj);
            AddedDuringLastRequest = true;
            
            
            if (DeviceFeatures.FakeMaterialUvFix && DeviceFeatures.MatHolder != null)
            {
                DeviceFeatures.MatHolder.SetUniqueMaterial(obj);
            }
            

        }
        else
        {
            // take existed from the pool
            obj = objects_pool[code][0];

            objects_pool[code].RemoveAt(0);

            // return to the initial state
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.gameObject.SetActive(true);
        }

        // attach object to list that lists taken from pool objects
        if (!objects_exist)
        {
            objects_taken.Add(code, new List<GameObject>());
        }

        objects_taken[code].Add(obj);

        ObjectPropertiesCommon properties = obj.GetComponent<ObjectPropertiesCommon>();

        bool hasNoProperties = (properties == null);
        if (!hasLimits && !hasNoProperties)
        {
            limits_by_code.Add(code, properties.LODPoolLimit);
        }

        if (!hasNoProperties)
        {
            time_to_live = properties.DamageEffectTimeToLive;
            set_parent = properties.SetDamagePointAsParent;
        }

        return obj;
    }

    private GameObject add_to_pool(string code, Vector3 position, Quaternion rotation)
    {
        if (!objects_pool.ContainsKey(code))
        {
            objects_pool.Add(code, new List<GameObject>());
        }

        GameObject obj = (GameObject)Object.Instantiate(prefabs_by_code[code], position, rotation);
        Object.DontDestroyOnLoad(obj);
        objects_pool[code].Add(obj);

        return obj;
    }


    private bool m_replacePrefabsFromPreviewFolder;
    public bool ReplacePrefabsFromPreviewFolder
    {
        get
        {
            return m_replacePrefabsFromPreviewFolder;
        }
        set
        {
            if (m_replacePrefabsFromPreviewFolder != value)
            {
                Debug.LogWarning("ReplacePrefabsFromPreviewFolder " + value);
                m_replacePrefabsFromPreviewFolder = value;
                reset();
            }
        }
    }
    
    private bool add_to_prefabs_by_code(ObjectPrefabType type, string code, string asset_version)
    {
        GameObject prefab = null;

        switch (type)
        {
            case ObjectPrefabType.Effect:
                prefab = ResourcesManager.FindPrefabForEffect(code, asset_version);
                break;

            case ObjectPrefabType.Bullet:
                prefab = ResourcesManager.FindPrefabForBullet(code, asset_version);
                break;

            case ObjectPrefabType.BasicEffect:
                prefab = ResourcesManager.FindPrefabForBasicEffect(code);
                break;

            case ObjectPrefabType.Bubble:
                prefab = ResourcesManager.FindPrefabForOtherObj(code, asset_version);
                break;

            default:
                prefab = ResourcesManager.FindPrefabForPath(code);
                break;
        }

        if (prefab == null)
        {
            return false;
        }

        prefabs_by_code[code] = prefab;

        return true;
    }

    public GameObject request_bullet_instance(int code, string asset_version, Vector3 position, Quaternion rotation)
    {
        float duration;
        bool can_attach_to_gameobject;
        GameObject bullet = request_object(code.ToString(), asset_version, position, rotation, ObjectPrefabType.Bullet,
            out duration, out can_attach_to_gameobject);

        return bullet;
    }

    public void disable_bullet(GameObject bullet, int code, bool force_delete = false)
    {
        if (bullet.GetComponentInChildren<TrailRenderer>() != null)
        {
            string key = code.ToString();
            if (objects_taken.ContainsKey(key))
            {
                objects_taken[code.ToString()].Remove(bullet);
                Object.Destroy(bullet);
            }
        }
        else
        {
            return_object_to_pool(bullet, code.ToString(), force_delete);
        }
    }

    public GameObject request_basic_effect_instance(string code, Vector3 position, Quaternion rotation)
    {
        float duration;
        bool can_attach_to_gameobject;
        GameObject effect = request_object(code, string.Empty, position, rotation, ObjectPrefabType.BasicEffect, out duration, out can_attach_to_gameobject);

        return effect;
    }

    public void disable_basic_effect(GameObject effect, string code)
    {
        if (objects_taken.ContainsKey(code))
        {
            objects_taken[code].Remove(effect);

            Object.Destroy(effect);
        }
    }

    private Material m_shadowMaterialPrefubCache;

    private void InitShadowInstantiator()
    {
        var go = ResourcesManager.FindPrefabForShadow("ShadowMaterialHolder");
        if (go != null)
        {
            m_shadowMaterialPrefubCache = go.GetComponent<MeshRenderer>().sharedMaterial;
        }
    }

    private Dictionary<string, Mesh> m_shadowMeshMap = new Dictionary<string, Mesh>();

    private void SetPlaneShadowForUnit(Unit in_unit, string in_code, bool in_enable)
    {
        if (in_unit.ObjectTransform == null ||
            in_unit.GOPropertiesCommon == null ||
            !in_unit.GOPropertiesCommon.ShadowPlaneEnable)
        {
            return;
        }

        Transform oldShadow = in_unit.ObjectTransform.FindChild(SHADOW_NAME);
        if (oldShadow != null)
        {
            oldShadow.gameObject.SetActive(in_enable);
        }
        else if (in_enable == true)
        {
            Vector2 shadowHalfSize = in_unit.GOPropertiesCommon.ShadowSize;
            int shadowType = in_unit.GOPropertiesCommon.ShadowType;

            GameObject newShadow = new GameObject();
            newShadow.name = SHADOW_NAME;

            MeshRenderer meshRenderer = newShadow.AddComponent<MeshRenderer>();
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.sharedMaterial = m_shadowMaterialPrefubCache;

            Mesh mesh = null;

            if (!m_shadowMeshMap.ContainsKey(in_code))
            {
                Vector3[] vertices = new Vector3[4];
                vertices[0] = new Vector3(-shadowHalfSize.x, SHADOW_PLANE_OFFSET, -shadowHalfSize.y);
                vertices[1] = new Vector3(-shadowHalfSize.x, SHADOW_PLANE_OFFSET, shadowHalfSize.y);
                vertices[2] = new Vector3(shadowHalfSize.x, SHADOW_PLANE_OFFSET, shadowHalfSize.y);
                vertices[3] = new Vector3(shadowHalfSize.x, SHADOW_PLANE_OFFSET, -shadowHalfSize.y);

                float shadowtexSize = 1.0f / textureTypeCount;

                float shadowUVstart = shadowtexSize * shadowType;
                float shadowUVend = shadowUVstart + shadowtexSize;

                Vector2[] uvShadow = new Vector2[4];
                uvShadow[0] = new Vector2(shadowUVstart, 0.0f);
                uvShadow[1] = new Vector2(shadowUVstart, 1.0f);
                uvShadow[2] = new Vector2(shadowUVend, 1.0f);
                uvShadow[3] = new Vector2(shadowUVend, 0.0f);

                int[] indices = new[] { 0, 1, 2, 2, 3, 0 };

                mesh = new Mesh();
                mesh.name = in_code + "_shadow_mesh";
                mesh.vertices = vertices;
                mesh.uv = uvShadow;
                mesh.SetTriangles(indices, 0);

                m_shadowMeshMap.Add(in_code, mesh);
            }
            else
            {
                mesh = m_shadowMeshMap[in_code];
            }

            MeshFilter meshFilter = newShadow.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;

            TransformHelper.LinkAndResetTransform(in_unit.ObjectTransform, newShadow.transform);
        }
    }                          

    public void request_shadow_instance(Unit in_unit, string in_code)
    {
        SetPlaneShadowForUnit(in_unit, in_code, true);

        if (!Feature.ShadowsEnabled()) return;

        if (SubsystemMgrBase<SceneRenderMgr>.instance.IsShadowsForUnitsEnable)
        {
            if (in_unit.LODScript != null)
            {
                in_unit.LODScript.SetCastShadowsForAllLods(true);
            }
        }
        else
        {
            if (in_unit.LODScript != null)
            {
                in_unit.LODScript.SetCastShadowsForAllLods(false);
            }
        }
    }         
    
    public GameObject request_obj_instance(string code, string asset_version, Vector3 position, Quaternion rotation, ObjectPrefabType type = ObjectPrefabType.Bubble)
    {
        GameObject obj = null;
        float duration;
        bool can_attach_to_gameobject;
        if (Feature.IsItStage() && m_replacePrefabsFromPreviewFolder)
        {
            string previewCode = UpdateCodeForType(code, asset_version, type);
            string[] parts = previewCode.Split(new char[] { '/' });
            if (parts.Length > 0)
            {
                string prevew_code = "Preview/";
                prevew_code += parts[parts.Length - 1];

                obj = request_object(prevew_code, asset_version, position, rotation, type, out duration, out can_attach_to_gameobject);
            }

            if (obj == null)
            {
                code = UpdateCodeForType(code, asset_version, type);
                obj = request_object(code, asset_version, position, rotation, type, out duration, out can_attach_to_gameobject);        
            }
        }
        else
        {
            code = UpdateCodeForType(code, asset_version, type);
            obj = request_object(code, asset_version, position, rotation, type, out duration, out can_attach_to_gameobject);        
        }

        return obj;        
    }

    private string UpdateCodeForType(string code, string asset_version, ObjectPrefabType type)
    {
        if (type == ObjectPrefabType.DestroyEffect)
        {
            string new_code = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".destroy");
            code = new_code;
        }
        else if (type == ObjectPrefabType.DamageEffect)
        {
            string new_code = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".damage");
            code = new_code;
        }
        else if (type == ObjectPrefabType.SelfDestroyEffect)
        {
            string new_code = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".selfdestroy");
            code = new_code;
        }
        else if (type == ObjectPrefabType.Backlayer)
        {
            string newCode = string.Format("{0}{1}.{2}{3}", "Other/", code, asset_version, ".backlayer") ;
            code = newCode;
        }
        else if (type == ObjectPrefabType.MapObject)
        {
            string newCode = string.Format("{0}{1}.{2}", "MapObjects/", code, asset_version);
            code = newCode;
        }
        else if (type == ObjectPrefabType.Asteroid)
        {
            string newCode = string.Format("{0}{1}", "Asteroids/", code);
            code = newCode;
        }
        else if (type == ObjectPrefabType.Obstacle)
        {
            string newCode = string.Format("{0}{1}.{2}", "Obstacles/", code, asset_version);
            code = newCode;
        }
        else if (type == ObjectPrefabType.Decor)
        {
            string newCode = string.Format("{0}{1}.{2}", "Decor/", code, asset_version);
            code = newCode;
        }
        else if (type == ObjectPrefabType.Unit)
        {
            string newCode = string.Format("{0}{1}.{2}", "Units/", code, asset_version);
            code = newCode;
        }
        else if (type == ObjectPrefabType.Destroyed)
        {
            string newCode = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".destroyed");
            code = newCode;
        }

        return code;
    }

    public void disable_obj(GameObject obj, string code, string asset_version, ObjectPrefabType type = ObjectPrefabType.Bubble, bool force_delete = false)
    {
        code = UpdateCodeForType(code, asset_version, type);

        return_object_to_pool(obj, code, force_delete);
    }

    public void check_and_fill(string code, string asset_version, ObjectPrefabType type, int required,
        bool use_code = false)
    {
        if (!use_code)
        {
			code = UpdateCodeForType(code, asset_version, type);
		}

        bool success = true;
        if (!prefabs_by_code.ContainsKey(code))
        {
            success = add_to_prefabs_by_code(type, code, asset_version);
        }

        if (!success)
        {
            return;
        }

        ObjectPropertiesCommon properties = prefabs_by_code[code].GetComponent<ObjectPropertiesCommon>();
        if (properties != null && !properties.StoreInPool)
        {
            return;
        }

        if (!objects_pool.ContainsKey(code))
        {
            objects_pool.Add(code, new List<GameObject>());
        }

        if (objects_pool[code].Count < required)
        {
            for (int i = objects_pool[code].Count; i < required; i++)
            {
                GameObject obj = add_to_pool(code, Vector3.zero, Quaternion.identity);
                obj.gameObject.SetActive(false);
            }
        }
    }

    private struct DisableEffectData
    {
        public GameObject effect;
        public string code;
        public int target_id;
        public bool force_delete;
        public float time_to_live;
    }
}
