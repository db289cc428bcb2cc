/*
 * Switches a set of renderers to a dark overlay look and back. The first switch-on reads each
 * listed renderer's material instance and its original shader; switching on also saves each
 * current colour before setting the overlay shader and a fixed dark grey, and switching off puts
 * back shader and colour and forgets the saved colours. Disabling the component always turns the
 * look off.
 */
using System.Collections.Generic;
using UnityEngine;

public class PirateLookLikeMaterialSetter : MonoBehaviour
{
	private const string OVERLAY_SHADER_NAME = "FXGL/UnlitMainOverlay(s+4)";
	private static readonly Color PIRATE_DARK_COLOR = new Color(0.3f, 0.3f, 0.3f);
	
	public Renderer[] RenderArrayToChangeMaterial;
	
	private Shader m_overlayShader; 
	private bool m_isInit = false;
	private bool m_pirateLookLikeEnable = false;
	/// <summary>
	/// Keyed by material instance, so each renderer's own copy is saved and restored separately.
	/// </summary>
	private Dictionary<Material, Shader> m_normalShaderMap;
	private Dictionary<Material, Color> m_normalColorMap = new Dictionary<Material, Color>( );

	
	public void OnDisable()
	{
		SetPirateLook( false );
	}

	private void TryInit( )
	{
		if( m_isInit )
			return;
		
		m_isInit = true;
		m_overlayShader = Shader.Find( OVERLAY_SHADER_NAME );
		
		m_normalShaderMap = new Dictionary<Material, Shader>( );
		
		for( int i = 0; i < RenderArrayToChangeMaterial.Length; i++ )
		{
			Renderer tRenderer = RenderArrayToChangeMaterial[i];
			// Empty slots in the array are skipped.
			if( tRenderer != null )
				m_normalShaderMap.Add( tRenderer.material, tRenderer.material.shader );
		}
	}
	
	public void SetPirateLook( bool in_enable )
	{
		// A call with the current state does nothing, so repeated calls can't save the overlay
		// colour as the original.
		if( m_pirateLookLikeEnable == in_enable )
			return;
		
		m_pirateLookLikeEnable = in_enable;
		
		if( m_pirateLookLikeEnable )
		{
			TryInit( );
			
			// If the overlay shader isn't found, nothing changes, but the flag still reads as
			// enabled.
			if( m_overlayShader != null )
			{
				foreach( var item in m_normalShaderMap )
				{
					m_normalColorMap[item.Key] = item.Key.color;
					item.Key.shader = m_overlayShader;
					item.Key.color = PIRATE_DARK_COLOR;
				}
			}
		}
		else
		{
			// The shader and the colour saved when enabling are restored.
			foreach( var item in m_normalShaderMap )
			{
				item.Key.shader = item.Value;
				Color tColor;
				if( m_normalColorMap.TryGetValue( item.Key, out tColor ) )
					item.Key.color = tColor;
			}
			m_normalColorMap.Clear( );
		}
	}
	
	/// <summary>
	/// Only turns the look on, and only when the object carries this component.
	/// </summary>
	public static void SetPirateLook( GameObject in_gameObject )
	{
		if( in_gameObject != null )
		{
			PirateLookLikeMaterialSetter tSetter = in_gameObject.GetComponent<PirateLookLikeMaterialSetter>( );
			if( tSetter != null )
				tSetter.SetPirateLook( true );
		}
	}
}
