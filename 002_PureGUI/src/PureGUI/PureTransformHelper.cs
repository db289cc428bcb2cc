/*
 * Static helpers over the PureTransform hierarchy: forced recomputation from a root down, widget
 * lookup by name, messages sent up the parent chain, and a debug path string. UpdateAll first
 * refreshes inactive forms registered in GUIBehaviour. It then refreshes every top-level scene
 * object that carries a PureTransform. Each refresh recurses through Unity child transforms,
 * updating a node before its children.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace PureGUI
{
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	[System.Serializable]
	// This class helps to manage transforms of widgets
	public class PureTransformHelper
	{
		public static void UpdateAll()
		{
			UpdateUnactiveForms();
			
			UpdateActiveObjects();
		}
		
		private static void UpdateActiveObjects()
		{
			// FindObjectsOfType does not return inactive objects, so inactive forms are reached
			// only through UpdateUnactiveForms.
			GameObject[] roots = (GameObject[])GameObject.FindObjectsOfType( typeof( GameObject ) );
			foreach( GameObject go in roots )
			{
				if( go == null || go.transform == null || go.transform.parent != null )
					continue;
				
				PureTransform transform = go.GetComponent< PureTransform >();
				if( transform != null )
				{
					ForceUpdate( transform, true );
				}
			}
		}
		
		private static void UpdateUnactiveForms()
		{
			if( GUIBehaviour.isInstantinated && GUIBehaviour.get.Initialized )
			{
				foreach( KeyValuePair< string, PureForm > pair in GUIBehaviour.get.forms_instances )
				{
					if( pair.Value == null || pair.Value.gameObject == null )
						continue;

					if( pair.Value.Widget.Active )
						continue;
					
					PureTransform transform = pair.Value.gameObject.GetComponent< PureTransform >();
					if( transform != null )
					{
						ForceUpdate( transform, true );
					}
				}
			}
		}
		
		/// <summary>
		/// With full, the default, the walk starts at the topmost PureTransform parent and
		/// refreshes the whole tree; otherwise it refreshes only this subtree.
		/// </summary>
		public static void ForceUpdate( PureTransform transform, bool full = true )
		{
			ForceUpdateRecursive( full ? GetRoot( transform ) : transform );
		}
		
		/// <summary>
		/// Recursion stops at a child without a PureTransform, so that child's descendants are not
		/// refreshed even if they have one.
		/// </summary>
		private static void ForceUpdateRecursive( PureTransform t )
		{
			if( t == null )
				return;
			
			t.UpdateTransformForce();
			
			foreach( Transform transform in t.transform )
			{
				ForceUpdateRecursive( transform.GetComponent< PureTransform >() );
			}
		}
		
		public static PureTransform GetRoot( PureTransform transform )
		{
			if( transform == null )
				return null;
			
			PureTransform root = transform;
			while( root.Parent != null )
				root = root.Parent;
			
			return root;
		}
		
		/// <summary>
		/// Checks the given transform's widget first, then every PureTransform beneath it, inactive
		/// ones included, and returns the first match. A transform without a widget returns null
		/// without searching its children.
		/// </summary>
		public static PureWidget FindWidgetByName( PureTransform transform, string name )
		{
			PureWidget widget = transform == null ? null : transform.Widget;
			if( widget == null )
				return null;
			
			if( widget.Name == name )
				return widget;
			
			PureTransform[] transforms = transform.GetComponentsInChildren< PureTransform >( true );
			if( transforms == null )
				return null;
			
			for( int i = 0; i < transforms.Length; i++ )
			{
				widget = transforms[i].Widget;
				if( widget == null )
					continue;
				
				if( widget.Name == name )
					return widget;
			}
			
			return null;
		}
		
		/// <summary>
		/// Depth-first search that stops descending at any node lacking a PureTransform or a
		/// widget.
		/// </summary>
		private static PureTransform GetByWidgetNameRecursive( PureTransform t, string name )
		{
			if( t == null || t.Widget == null )
				return null;
			
			if( t.Widget.Name == name )
				return t;
			
			PureTransform result;
			
			foreach( Transform transform in t.transform )
			{
				result = GetByWidgetNameRecursive( transform.GetComponent< PureTransform >(), name );
				if( result != null )
					return result;
			}
			
			return null;
		}
		
		/// <summary>
		/// Every receiver, from the starting transform up to the root, gets the starting
		/// transform's widget as its argument.
		/// </summary>
		public static void SentMessageToParents( PureTransform transform, string message )
		{
			PureTransform root = transform;

			while( transform != null )
			{
				transform.gameObject.SendMessage( message, root.Widget, SendMessageOptions.DontRequireReceiver );
				transform = transform.Parent;
			}
		}
		
		/// <summary>
		/// Same upward walk but passes val, and DontRequireReceiver lets objects without the method
		/// be skipped silently.
		/// </summary>
		public static void SendMessageToParents( PureTransform transform, string message, object val = null )
		{
			while( transform != null )
			{
				transform.gameObject.SendMessage( message, val, SendMessageOptions.DontRequireReceiver );
				transform = transform.Parent;
			}
		}
		#region Used for debug purpose.
		/// <summary>
		/// Names are gathered leaf first and appended in reverse, giving e.g. ' -&gt; Root -&gt;
		/// Panel -&gt; Button' with a leading arrow.
		/// </summary>
		public static string GetHierarchyPathToRoot(PureTransform in_PureTransform)
		{
			List<string> allName = new List<string>(8);
			AddHierarchyParentName(in_PureTransform,allName);
			StringBuilder str = new StringBuilder();
			for(int i =allName.Count-1; i>=0; i--)
			{
				str.Append(" -> ");
				str.Append(allName[i]);
			}
			return str.ToString();

		}
		public static void AddHierarchyParentName(PureTransform in_PureTransform, List<string> inout_nameList)
		{
			if(in_PureTransform != null)
			{
				inout_nameList.Add(in_PureTransform.gameObject.name);
				PureTransform parent = in_PureTransform.Parent;
				AddHierarchyParentName(parent, inout_nameList);
			}
		}
		#endregion Used for debug purpose.
	}
}
