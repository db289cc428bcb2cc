/*
 * Turns a cutscene prefab instance into a playable scene and can start it. Start makes sure a
 * JobManager singleton exists and runs InitRoutine as a Job. That routine parses the JSON in links
 * into store, swaps Placeholder objects for tagged scene roots or Resources prefabs, and binds the
 * child Cutscene's track groups to the actors named in store. It then switches effects and
 * animations to unscaled time, disables some components, caches groups and plays, yielding a frame
 * after each step. OnDisable and OnEnable pause and resume the jobs and the cutscene, and
 * OnDestroy kills the jobs and puts recorded scene actors back.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using CinemaDirector;
using Pathfinding.Serialization.JsonFx;

public class CutsceneController :
    MonoBehaviour
{

    /// <summary>
    /// Set to this GameObject's name in InitRoutine; FindActor uses it as the first segment of the
    /// path it looks up.
    /// </summary>
    string sceneName;
    public bool disableTrailRenderers;
    Job _initJob;
    /// <summary>
    /// Becomes true only when InitRoutine reaches its end; until then OnDisable and OnEnable leave
    /// the cutscene alone.
    /// </summary>
    public bool initialized;
    Job _cacheGroupsJob;
    Job _deserializeActorsJob;

    /// <summary>
    /// Prefabs loaded from Resources during DeserializeActors, keyed by placeholder link, so
    /// placeholders sharing a link load it once.
    /// </summary>
    Dictionary<string, GameObject> cache;
    /// <summary>
    /// Every object tagged "Root" when DeserializeActors starts; placeholders with findOnScene are
    /// matched against these by name.
    /// </summary>
    GameObject[] roots;
    Cutscene cutscene;
    [HideInInspector, SerializeField]
    string links = string.Empty;
    /// <summary>
    /// Parsed links: track group name to a link string, a string array for multi-actor groups, or a
    /// map of shot track name to camera links for director groups.
    /// </summary>
    Dictionary<string, object> store = new Dictionary<string, object>();
    public bool playOnStart = true;
    /// <summary>
    /// World position, rotation and localScale of scene actors taken by placeholders with
    /// restoreTransform, captured before they are moved and written back in OnDestroy.
    /// </summary>
    Dictionary<Transform, Dictionary<string, object>> transformCache = new Dictionary<Transform, Dictionary<string, object>>();

    void Start()
    {
        // Ensures the JobManager singleton exists before the first Job is created.
        if (!MonoSingleton<JobManager>.isInstantinated) {
            MonoSingleton<JobManager>.Create();
        }
        _initJob = new Job(InitRoutine());
    }

    private IEnumerator InitRoutine()
    {
        sceneName = gameObject.name;
        if (!string.IsNullOrEmpty(links)) {
            try {
                // A parse failure is logged and store stays the empty dictionary it was created
                // with, so no track group gets rebound.
                store = JsonReader.Deserialize<Dictionary<string, object>>(links);
                zalleZo.Debug(this, store.ToFxJson());
            } catch (System.Exception e) {
                zalleZo.Error(this, e.ToString());
            }
        }

        yield return null;

        // Binding below needs the real actors in place of placeholders, so the routine polls the
        // job each frame until it stops running.
        _deserializeActorsJob = new Job(DeserializeActors());
        while (_deserializeActorsJob.running) {
            yield return null;
        }

        // Also assigns the cutscene field; the unscaled-time step reads
        // cutscene.unscaledDeltaTime, so this call has to come first.
        DeserializeTrackLinks();
        yield return null;

        SetParticlesToUnscaledDeltaTime();
        yield return null;

        DisableRedundantScripts();
        yield return null;

        // With playOnStart off the cutscene is not played here, yet initialized still becomes
        // true, so a later OnEnable will start it.
        if (playOnStart && cutscene != null) {
            // Group caching runs as its own job and is awaited before Play.
            if (cutscene.CanOptimize) {
                _cacheGroupsJob = new Job(cutscene.CacheGroups());
                while (_cacheGroupsJob.running) {
                    yield return null;
                }
            }
            yield return null;
            cutscene.Play();
        }

        initialized = true;
    }

    /// <summary>
    /// Walks all children, inactive ones included. Effect setters and particle systems are always
    /// switched; the listed view components and every Animator (set to
    /// AnimatorUpdateMode.UnscaledTime) follow only when the cutscene has unscaledDeltaTime set.
    /// </summary>
    void SetParticlesToUnscaledDeltaTime()
    {
        var perkEffects = gameObject.GetComponentsInChildren<BasicEffectSetter>(true);
        foreach (var perk in perkEffects) {
            perk.UnscaledDeltaTime = true;
            perk.ParentLayer = true;
        }

        var particles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var particle in particles) {
            var go = particle.gameObject;
            // Checked first so an object never gets a second controller.
            if (go.GetComponent<UnscaledTimeParticleController>() == null) {
                go.AddComponent<UnscaledTimeParticleController>();
            }
        }

        if (cutscene.unscaledDeltaTime) {
            var perkUsage = gameObject.GetComponentsInChildren<PerkTapUsageAnimation>(true);
            foreach (var perk in perkUsage) {
                perk.UnscaledDeltaTime = true;
            }

            var perkUsage2 = gameObject.GetComponentsInChildren<DestroyAnimationScript>(true);
            foreach (var perk in perkUsage2) {
                perk.UnscaledDeltaTime = true;
            }

            var perkUsage3 = gameObject.GetComponentsInChildren<PerkStimpackViewController>(true);
            foreach (var perk in perkUsage3) {
                perk.UnscaledDeltaTime = true;
            }

            var animators = gameObject.GetComponentsInChildren<Animator>(true);
            foreach (var animator in animators) {
                animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            }

            var blinkAndLookAt = gameObject.GetComponentsInChildren<PerkIconBlinkAndLookAt>(true);
            foreach (var lookAt in blinkAndLookAt) {
                lookAt.UnscaledDeltaTime = true;
            }

            var bb = gameObject.GetComponentsInChildren<BillboardTransform>(true);
            foreach (var script in bb) {
                script.UnscaledDeltaTime = true;
            }

            var cannonScripts = gameObject.GetComponentsInChildren<CannonViewController>(true);
            foreach (var script in cannonScripts) {
                script.UnscaledDeltaTime = true;
            }

            var trapsWithUnitsScripts = gameObject.GetComponentsInChildren<TrapWithUnitsViewController>(true);
            foreach (var script in trapsWithUnitsScripts) {
                script.UnscaledDeltaTime = true;
            }

            var dragonflyScripts = gameObject.GetComponentsInChildren<DragonflyViewController>(true);
            foreach (var script in dragonflyScripts) {
                script.UnscaledDeltaTime = true;
            }
        }

        var animations = gameObject.GetComponentsInChildren<Animation>(true);
        // Legacy Animation components get an AnimationEx only when timeScale is 0 or less at this
        // moment; with any positive timeScale the method returns here.
        if (Time.timeScale > 0) {
            return;
        }
        foreach (var animation in animations) {
            var go = animation.gameObject;
            if (go.GetComponent<AnimationEx>() == null) {
                go.AddComponent<AnimationEx>();
            }
        }
    }

    /// <summary>
    /// TrailRenderers are disabled only when disableTrailRenderers is set; every
    /// JoltObjectProperties in the hierarchy, inactive included, is disabled regardless.
    /// </summary>
    void DisableRedundantScripts()
    {
        if (disableTrailRenderers) {
            var trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>(true);
            foreach (var trailRenderer in trailRenderers) {
                trailRenderer.enabled = false;
            }
        }

        var joltScripts = gameObject.GetComponentsInChildren<JoltObjectProperties>(true);
        foreach (var script in joltScripts) {
            script.enabled = false;
        }
    }

    /// <summary>
    /// Returns root itself when its name matches, else the GameObject of the first descendant
    /// Camera with that name, inactive included, else null; apart from root, objects without a
    /// Camera never match.
    /// </summary>
    GameObject FindCamera(GameObject root, string cameraName)
    {
        if (root.name == cameraName) {
            return root;
        }

        var cameras = root.GetComponentsInChildren<Camera>(true);
        foreach (var camera in cameras) {
            if (camera.gameObject.name == cameraName) {
                return camera.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves each Placeholder, one per frame, into an actor: a tagged root with the same name
    /// when findOnScene is set, otherwise an instance of the Resources prefab at placeholder.link.
    /// The actor then takes the placeholder's world position, rotation and localScale.
    /// </summary>
    IEnumerator DeserializeActors()
    {
        cache = new Dictionary<string, GameObject>();
        var placeholders = gameObject.GetComponentsInChildren<Placeholder>(true);
        roots = GameObject.FindGameObjectsWithTag("Root");
        foreach (var placeholder in placeholders) {
            GameObject prefab = null;
            GameObject actor = null;
            if (placeholder.findOnScene) {
                for (int i = 0; i < roots.Length; i++) {
                    if (roots[i].name == placeholder.name) {
                        actor = roots[i];
                        if (placeholder.serializedTransform && placeholder.restoreTransform) {
                            transformCache[actor.transform] = new Dictionary<string, object>();
                            transformCache[actor.transform]["position"] = actor.transform.position;
                            transformCache[actor.transform]["rotation"] = actor.transform.rotation;
                            transformCache[actor.transform]["localScale"] = actor.transform.localScale;
                        }
                        break;
                    }
                }
                // A scene match without serializedTransform keeps its own transform and skips
                // prefab loading; with serializedTransform but no match, the code falls through
                // and tries the prefab.
                if(!placeholder.serializedTransform)
                    continue;
            }
            if (actor == null) {
                if (cache.ContainsKey(placeholder.link)) {
                    prefab = cache[placeholder.link];
                } else {
                    // A missing prefab is not cached, so later placeholders with that link call
                    // Resources.Load again, and this placeholder stays in place.
                    prefab = Resources.Load<GameObject>(placeholder.link);
                    if (prefab != null) {
                        cache[placeholder.link] = prefab;
                    }
                }

                if (prefab != null) {
                    actor = (GameObject)Instantiate(prefab);
                    actor.name = placeholder.gameObject.name;
                    actor.SetActive(placeholder.gameObject.activeSelf);
                    // Keeps world position while reparenting under the placeholder's parent; the
                    // actor and the children from Childrens() then take that parent's layer.
                    actor.transform.SetParent(placeholder.transform.parent, true);
                    actor.gameObject.layer = actor.transform.parent.gameObject.layer;
                    var lod = actor.GetComponent<LODScript>();
                    if (lod != null) {
                        lod.SwitchToBestLookLOD();
                    }

                    foreach (var child in actor.transform.Childrens()) {
                        child.gameObject.layer = actor.transform.parent.gameObject.layer;
                    }

                    // Destroy only takes effect at the end of the frame, so the rename keeps name
                    // lookups from matching the placeholder in the meantime.
                    placeholder.gameObject.name = "to delete";
                    Destroy(placeholder.gameObject);
                }
            }
            if (actor != null) {
                actor.transform.position = placeholder.transform.position;
                actor.transform.rotation = placeholder.transform.rotation;
                actor.transform.localScale = placeholder.transform.localScale;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Resolves a link first as the path sceneName/link under this object, then via
    /// GameObject.Find, which sees only active objects. A hit without Placeholder is returned as
    /// is. A leftover placeholder is renamed so a Find on its old name reaches the real object; the
    /// GameCamera singleton and then each Root from Resources.FindObjectsOfTypeAll, inactive ones
    /// too, are fallbacks. The placeholder is destroyed whether or not a match turns up.
    /// </summary>
    Transform FindActor(string link)
    {
        var name = string.Format("{0}/{1}", sceneName, link);
        var actor = gameObject.transform.GetTransformByPath(name);
        if (actor == null) {
            var go = GameObject.Find(link);
            if (go != null) {
                actor = go.transform;
            }
        }
        if (actor != null) {
            var placeholder = actor.GetComponent<Placeholder>();
            if (placeholder == null) {
                return actor;
            }
            var oldName = placeholder.name;
            placeholder.gameObject.name = "to delete";
            var oldActor = GameObject.Find(oldName);
            if (oldActor == null) {
                if (oldName == "GameCamera") {
                    oldActor = MonoSingleton<GameCamera>.get.gameObject;
                } else {
                    var roots = Resources.FindObjectsOfTypeAll(typeof(Root));
                    foreach (Root root in roots) {
                        if (root.name == oldName) {
                            oldActor = root.gameObject;
                            break;
                        }
                    }
                }
            }
            Destroy(placeholder.gameObject);
            if (oldActor != null) return oldActor.transform;
        }
        else {
            zalleZo.Error("Wrong link", link);
        }

        return null;
    }

    /// <summary>
    /// For each store entry only the first track group with that name is bound; entries naming no
    /// group are skipped.
    /// </summary>
    void DeserializeTrackLinks()
    {
        cutscene = GetComponentInChildren<Cutscene>();
        if (cutscene != null) {
            Transform actor;
            foreach (var kvp in store) {
                var group = cutscene.TrackGroups.Where(t => t.name == kvp.Key).FirstOrDefault();
                if (group == null) {
                    continue;
                }
                if (group is ActorTrackGroup) {
                    var actorGroup = group as ActorTrackGroup;
                    actor = FindActor(kvp.Value.ToString());
                    if (actor != null) {
                        actorGroup.Actor = actor;
                    }
                }
                else if (group is MultiActorTrackGroup) {
                    var multiActorGroup = group as MultiActorTrackGroup;
                    // Cleared before the value is checked, so a value that is not a string array
                    // leaves the group with no actors.
                    multiActorGroup.Actors.Clear();
                    var actors = kvp.Value as string[];
                    if (actors != null) {
                        foreach (var link in actors) {
                            actor = FindActor(link);
                            if (actor != null) {
                                multiActorGroup.Actors.Add(actor);
                            }
                        }
                    }
                }
                else if (group is DirectorGroup) {
//**********Code for Shot Camera.
                    var directorGroup = group as DirectorGroup;
                    var tracks = kvp.Value as Dictionary<string, object>;
                    if (tracks != null) {
                        foreach (var track in tracks) {
                            var tr = directorGroup.GetTracks().Where(n => n.name == track.Key).FirstOrDefault();
                            if (tr != null && tr is ShotTrack) {
                                var shots = tr.GetTimelineItems();
                                var names = track.Value as string[];
                                // Names map to timeline items by index and only when the counts
                                // are equal: three shots need exactly three names, names[1] going
                                // to shots[1]; any other count leaves the track unchanged.
                                if (names != null && names.Length == shots.Length) {
                                    for (var i = 0; i < shots.Length; i++) {
                                        var shot = shots[i] as CinemaShot;
                                        if (shot != null) {
                                            actor = FindActor(names[i]);
                                            if (actor != null) {
                                                // An actor without a Camera component sets
                                                // shotCamera to null.
                                                shot.shotCamera = actor.GetComponent<Camera>();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void OnDisable()
    {
        JobHelper.pause_job(_initJob);
        JobHelper.pause_job(_cacheGroupsJob);
        JobHelper.pause_job(_deserializeActorsJob);
        // The initialized check keeps a disable during setup from pausing a cutscene that is not
        // yet bound.
        if (cutscene != null && initialized) {
            cutscene.Pause();
        }
    }

    void OnEnable()
    {
        JobHelper.resume_job(_initJob);
        JobHelper.resume_job(_cacheGroupsJob);
        JobHelper.resume_job(_deserializeActorsJob);
        // Plays on every re-enable after setup, even when playOnStart was false.
        if (cutscene != null && initialized) {
            cutscene.Play();
        }
    }

    void OnDestroy()
    {
        JobHelper.kill_job(_initJob);
        JobHelper.kill_job(_cacheGroupsJob);
        JobHelper.kill_job(_deserializeActorsJob);
        try {
            // Restores the transforms recorded in DeserializeActors; an exception is logged as a
            // warning and stops the restore at the entry that failed.
            foreach (var pair in transformCache) {
                pair.Key.position = (Vector3)pair.Value["position"];
                pair.Key.rotation = (Quaternion)pair.Value["rotation"];
                pair.Key.localScale = (Vector3)pair.Value["localScale"];
            }
        } catch (System.Exception ex) {
            zalleZo.Warn(this,"Exception during camera params restoring. e.Message = " + ex.Message);
        }
    }

    public void SetLinks(string links)
    {
        this.links = links;
    }
}
