/*
 * A plain holder of a widget's effect state: its native shader, a per-state material map, effect
 * and grayscale flags and a highlight value; the constructor always allocates the map with
 * capacity 4.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PureGUI
{
	public class PureWidgetEffectInfo
	{
		public Shader						m_nativeShader					= null;
		public Dictionary<PureState,Material> m_stateMaterialDictionary		= null;
		
		public bool							m_effectMaterialEnable			= false;
		public float						m_currentHiglightValue			= 0;
		public bool							m_isGrayscaleEffectOn			= false;
		
		public PureWidgetEffectInfo( )
		{
			this.m_nativeShader					= null;
			this.m_stateMaterialDictionary 		= new Dictionary<PureState,Material>(4);
			
			this.m_effectMaterialEnable			= false;
			this.m_currentHiglightValue			= 0;
			this.m_isGrayscaleEffectOn			= false;
		}
	}
}
