/*
 * Singleton store of favourite squads keyed by squad id. Add and Remove keep each squad's
 * `is_favorite` flag in step with membership and raise `shouldRefresh`, so readers of `Squads` can
 * tell that the list changed.
 */
using System.Collections.Generic;
using UnityEngine;

using static SyncData;
using DarkTonic.MasterAudio;

public class FavouriteSquads : ClassSingleton<FavouriteSquads> {
    public bool shouldRefresh = true;
    
    private Dictionary<int, SquadInfo> _squads = new Dictionary<int, SquadInfo>();
    
    public void Clear() {
        _squads.Clear();
    }

    public void Add(SquadInfo squad) {
        squad.is_favorite = true;
        // Indexing by id means adding a squad whose id is already present replaces the stored
        // entry instead of duplicating it.
        _squads[squad.id] = squad;
        shouldRefresh = true;
    }
    
    public void Remove(SquadInfo squad) {
        squad.is_favorite = false;
        _squads.Remove(squad.id);
        shouldRefresh = true;
    }
    
    /// <summary>
    /// Each read builds a new list in dictionary enumeration order, so callers may modify the
    /// result without affecting the store.
    /// </summary>
    public List<IScrollItemData> Squads {
        get {
            List<IScrollItemData> squads = new List<IScrollItemData>();
            foreach (KeyValuePair<int, SquadInfo> pair in _squads) {
                squads.Add(pair.Value);
            }
            return squads;
        }
    }
}
