/*
 * Caches textures under string keys, holds a capped number of entries, and evicts the oldest when
 * full. Each entry is stored under its insertion time in ticks, so the sorted dictionary orders
 * entries by age and its first key is the oldest. Add ignores null textures and keys already
 * present. Fetch scans the values for the key and returns the first match, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SimplePoolTexture2D 
{
		private int _max_elements;
		private int _max_memory;
		
		/// <summary>
		/// The long key is the insertion tick and only orders entries; each lookup by string key
		/// scans every entry.
		/// </summary>
		private SortedDictionary<long, KeyValuePair<string,Texture2D>> _pool = new SortedDictionary<long, KeyValuePair<string, Texture2D>>();
		
		public SimplePoolTexture2D(int max_elements)
		{
				_max_elements = max_elements; 
		}
		
		private void CleanupOnAdd(Texture2D item)
		{
				// With a limit of 3 and 3 entries, 3 + 1 > 3, so the oldest entry is dropped
				// before the new one goes in. At most one entry is removed per add, and an empty
				// pool never evicts.
				if ((_pool.Count > 0) && (_pool.Count + 1 > _max_elements)) 
				{
						long key = _pool.Keys.First();
						
						_pool.Remove(key);
						zalleZo.Debug(this, string.Format("Max elements reached. Removed element from pool: {0}", key));	
				}
		}

		public void Add(string key, Texture2D item)
		{
				if (item == null) 
				{
						zalleZo.Debug(this, "Failed to add null item to pool at "+key);	
						return;
				}
				
				// A second Add with an existing key is ignored, so the first texture stays instead
				// of being replaced.
				if (_pool.Where(arg => arg.Value.Key == key).Count() != 0) {
						return;
				}
				
				CleanupOnAdd(item);
				long time_key = DateTime.Now.Ticks;
				// Two adds in the same tick would share a key, so the key is raised until it is
				// free, which keeps insertion order.
				while (_pool.ContainsKey(time_key)) {
						time_key++;
				}
				
				KeyValuePair<string, Texture2D> pair = new KeyValuePair<string, Texture2D>(key, item);
				_pool.Add(time_key, pair);
		}
		
		public Texture2D Fetch(string key)
		{
				var list = _pool.Where(arg => arg.Value.Key == key);
				if (list.Count() > 1) {
						zalleZo.Error(this, "More than one element in pool: "+key + ". Returning first");	
				}
				
				return list.Count() > 0 ? list.First().Value.Value : null;
		}
}
