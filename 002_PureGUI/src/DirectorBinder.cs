/*
 * Binds the cutscene's actor track groups to scene objects in Awake, from a JSON map of group name
 * to object name loaded from Resources, and plays in Start when playOnStart is set.
 */
using System.Collections.Generic;
using System.Linq;
using CinemaDirector;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

[RequireComponent(typeof(Cutscene))]
public class DirectorBinder : MonoBehaviour
{
    public bool playOnStart = false;

    private Cutscene _cutscene;

    private void Awake()
    {
        _cutscene = GetComponent<Cutscene>();

        // Drops the "(Clone)" suffix, so an instance named Intro(Clone) loads
        // Cutscenes/Intro_binding.
        string fileName = string.Format("Cutscenes/{0}_binding", gameObject.name.Replace("(Clone)", string.Empty));
        var bindingAsset = Resources.Load(fileName) as TextAsset;

        // Without a binding file every group keeps its existing actor.
        if (bindingAsset == null)
            return;

        Dictionary<string, string> actorBindings = JsonReader.Deserialize<Dictionary<string, string>>(bindingAsset.text);

        foreach (var actor in actorBindings)
        {
            zalleZo.Debug(this, string.Format("Group: {0}, Actor: {1}", actor.Key, actor.Value));

            // GameObject.Find sees only active objects; the GameCamera singleton is the fallback
            // for that one name.
            var go = GameObject.Find(actor.Value);

            if (go == null && actor.Value == "GameCamera") {
                go = MonoSingleton<GameCamera>.get.gameObject;
            }

            if (go == null) continue;
            var group = _cutscene.TrackGroups.Where(t => t.name == actor.Key).FirstOrDefault();
            // Only the first group with the key's name is used, and only when it is an
            // ActorTrackGroup.
            if (group == null || !(group is ActorTrackGroup)) continue;

            var actorGroup = group as ActorTrackGroup;
            actorGroup.Actor = go.transform;
        }
    }

    private void Start()
    {
        // Play on start is disabled to give a change to do all binding to init cutscene
        // scripts before the graph begins play
        if (playOnStart)
            _cutscene.Play();
    }
}
