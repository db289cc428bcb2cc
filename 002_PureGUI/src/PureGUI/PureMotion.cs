/*
 * Asset holding motion settings for a form: a screenshot flag, a position Motion built from X and
 * Y curves with a delay, and a Form reference that exists only at runtime.
 */
using System;
using UnityEngine;

namespace PureGUI
{
	public class PureMotion : ScriptableObject
	{
		[Serializable]
		public class Motion
		{
			public bool Use;
			
			public AnimationCurve X = new AnimationCurve();
			public AnimationCurve Y = new AnimationCurve();
			
			public float  Delayed ;
			
			public Motion()
			{
			}
			
			/// <summary>
			/// Both curves get the same two keys: val0 at time 0 and val1 at time 1.
			/// </summary>
			public Motion( float val0, float val1 )
			{
				X.AddKey( 0, val0 );
				Y.AddKey( 0, val0 );
				
				X.AddKey( 1, val1 );
				Y.AddKey( 1, val1 );
			}
		}

		public bool TakeScreenshoot; 
		
		public Motion Position = new Motion( 0, 0 );
		
		/// <summary>
		/// Auto-property, so Unity does not serialize it with the asset.
		/// </summary>
		public PureForm Form {
			get;
			set ; 
		}
	}
}
