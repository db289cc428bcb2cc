/*
 * Extension helpers for scene trees, arrays, sequences, scroll lists and strings. The transform
 * helpers search only direct children, except `Childrens`, which walks the whole subtree
 * depth-first. `GetScriptInChildrens` and `GetScriptsInChildrens` sit on top of that walk. `Path`
 * and `GetTransformByPath` are roughly inverse: one builds a slash-separated name chain up to the
 * root, and the other follows such a chain back down from a given transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public static class Extentions
{
	/// <summary>
	/// Checks only direct children, not grandchildren, and returns the first one whose name matches
	/// exactly, or null when none does.
	/// </summary>
	public static Transform Search(this Transform target, string name)
	{
		for( int i = 0; i < target.childCount; i++ )
		{
			Transform child = target.GetChild( i );
			if( child.name == name )
			{
				return child;
			}	
		}
		
		return null;
	}
	public static Transform[] SearchAll(this Transform target, string name)
	{
		var result = new List< Transform >();
		for( int i = 0; i < target.childCount; i++ )
		{
			Transform child = target.GetChild( i );
			if( child.name == name )
			{
				result.Add( child );
			}	
		}
		// Returns null rather than an empty array when nothing matches, so callers must null-check
		// before using the result.
		if(result.Count == 0)
			return null;
		return result.ToArray();
	}
	
	/// <summary>
	/// Null or empty arrays give default(T) instead of throwing; for example, {3, 7} gives 7, and
	/// an empty int array gives 0.
	/// </summary>
	public static T Last<T>(this T[] target)
	{
		if(target == null || target.Length == 0)
			return default(T);
		return target[target.Length - 1];
	}
	
	/// <summary>
	/// Yields descendants in pre-order: each child comes first, then its whole subtree, before the
	/// next sibling. The starting transform itself is never yielded.
	/// </summary>
	public static IEnumerable<Transform> Childrens(this Transform transform)
	{
		for( int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild( i );
			yield return t;
			foreach( Transform child in t.Childrens())
				yield return child;
		}
	}
	
	/// <summary>
	/// The root object's own components are never examined, because `Childrens` yields only
	/// descendants. The first descendant in pre-order that carries a T wins.
	/// </summary>
	public static T GetScriptInChildrens<T>(this GameObject go) where T : Component
	{
		foreach( Transform t in go.transform.Childrens() )
		{
			var scripts = t.GetComponents<T>();
			
			if( scripts.Length > 0 )
				return scripts[0];
		}
		
		return null;
	}
	public static T GetScriptInChildrens<T>(this Transform go) where T : Component
	{
		foreach( Transform t in go.Childrens() )
		{
			var scripts = t.GetComponents<T>();
			
			if( scripts.Length > 0 )
				return scripts[0];
		}
		
		return null;
	}
	
	/// <summary>
	/// Gathers every T from every descendant, in pre-order. Returns an empty array, not null, when
	/// none is found.
	/// </summary>
	public static T[] GetScriptsInChildrens<T>(this GameObject go) where T : Component
	{
		var result = new List<T>();
		foreach( Transform t in go.transform.Childrens() )
		{
			var scripts = t.GetComponents<T>();
			result.AddRange( scripts );
		}
		
		return result.ToArray();
	}
	
	public static T[] GetScriptsInChildrens<T>(this Transform go) where T : Component
	{
		var result = new List<T>();
		foreach( Transform t in go.Childrens() )
		{
			var scripts = t.GetComponents<T>();
			result.AddRange( scripts );
		}
		
		return result.ToArray();
	}
	
	public static string Path(this Transform transform)
	{
		// Concat the path that corresponds for each Object: transform
		string pathName = transform.name;
		// Prepends each ancestor's name while walking up, so a leaf under Canvas/Panel produces
		// "Canvas/Panel/Leaf".
		while(transform.parent != null)
		{
			pathName = string.Format("{0}/{1}", transform.parent.name, pathName);
			transform = transform.parent;
		}

		return pathName;
	}
	
	public static T GetComponentByPath<T>( this Transform transform, string path ) where T : Component
	{
		transform = transform.GetTransformByPath( path );
		
		if( transform != null )
		{
			return transform.GetComponent<T>();
		}
		
		// When the path cannot be followed, a warning is logged and null is returned.
		zalleZo.Warn("Extentions -> GetComponentByPath<T>", string.Format(@"Transform {0} not found", path));
		return null;
	}
	
	public static Transform GetTransformByPath( this Transform transform, string path )
	{
		var pathes = new List<string>( path.Split('/') );
		var etor = pathes.GetEnumerator();
		if( etor.MoveNext() )
		{
			// The first path segment must name this transform itself, either exactly or with a
			// "(Clone)" suffix. For example, "Canvas/Panel" matches a transform named
			// "Canvas(Clone)" and then looks for a child "Panel".
			if( transform.name != etor.Current && transform.name != string.Format("{0}(Clone)", etor.Current))
			{
				return null;
			}
		}

		while( etor.MoveNext() )
		{
			// Each later segment is resolved one level down among direct children, and the walk
			// stops with null at the first missing link.
			transform = transform.FindChild( etor.Current );
			if( transform == null )
			{
				return null;
			}
		}
		
		return transform;
	}
	
	/// <summary>
	// Get the min value using comparer
	// </summary>
	public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source,
		Func<TSource, TKey> selector, IComparer<TKey> comparer)
	{
		using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
		{
			if (!sourceIterator.MoveNext())
			{
				// An empty source throws instead of returning a default value.
				throw new InvalidOperationException("Sequence was empty");
			}
			
			TSource min = sourceIterator.Current;
			TKey minKey = selector(min);
			
			while (sourceIterator.MoveNext())
			{
				TSource candidate = sourceIterator.Current;
				TKey candidateProjected = selector(candidate);
				
				// Uses a strict less-than, so among equal keys the earliest element is kept.
				if (comparer.Compare(candidateProjected, minKey) < 0)
				{
					min = candidate;
					minKey = candidateProjected;
				}
			}
			return min;
		}
	}
	public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
	{
		return source.MinBy(selector, Comparer<TKey>.Default);
	}
	
	public static IEnumerator<UIScrollItem> DownFrom( this List<UIScrollItem> list, int index )
	{
		// An out-of-range index yields nothing. For a valid index, items are yielded from index
		// down to 0; for example, index 2 yields items 2, 1, 0.
		if( index < 0 || index > list.Count - 1 )
			yield break;
		
		for( int i = index; i >= 0; i-- )
			yield return list[i];
	}
	
	/// <summary>
	/// Mirror of DownFrom: yields from index up to the last item, so index 2 in a list of 4 yields
	/// items 2 and 3.
	/// </summary>
	public static IEnumerator<UIScrollItem> UpFrom( this List<UIScrollItem> list, int index )
	{
		if( index < 0 || index > list.Count - 1 )
			yield break;
		
		for( int i = index; i < list.Count; ++i )
			yield return list[i];
	}
	
	public static string CapitalizeFirstLetter(this string s)
	{
		if (String.IsNullOrEmpty(s))
			return s;
		
		if (s.Length == 1)
			return s.ToUpper();
		
		// Uppercases only the first character using the current culture and keeps the rest
		// unchanged; for example, "hello" becomes "Hello".
		return s.Remove(1).ToUpper() + s.Substring(1);
	}
};
