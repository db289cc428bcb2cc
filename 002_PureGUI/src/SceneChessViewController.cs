/*
 * Fades the _ChessSampleBright float on this object's renderer between zero and the value in its
 * shared material, writing through a property block so the material asset stays unchanged. A
 * four-state machine controls it: ShowChess acts only from DISABLE and HideChess only from ENABLE,
 * either jumping to the end value or starting a Job that runs AnimationRoutine. Before either,
 * StopJobIfExistAndRun kills any running fade and snaps a half-done fade to its end state, so
 * every new request starts from a settled state. OnEnable hides the effect at once and OnDisable
 * settles any fade.
 */
using UnityEngine;
using System.Collections;

public class SceneChessViewController : MonoBehaviour
{
	public AnimationCurve ChessSampleBrightFadeInCurve;
	public AnimationCurve ChessSampleBrightFadeOutCurve;
	
	private Job m_animationJob;
	private float m_startBrightValue;
	private int m_brightShaderPropID;
	private bool m_contentExist;
	private bool m_isInit = false;
	
	private Renderer m_renderer;
	private MaterialPropertyBlock m_propBlock;
	private bool m_featureAvalible;
	
	//PROPERTIES START==================	
	public bool FeatureAvalible
	{
		get
		{ 
			return m_featureAvalible;
		}
		
		// Setting true hides the effect at once, setting false shows it at once.
		set
		{
			m_featureAvalible = value;
			if( m_featureAvalible )
				HideChess( false );
			else
				ShowChess( false );
		}
	}
	//PROPERTIES END====================
	
	private enum ChessViewState_ENUM
	{
		DISABLE = 0,
		FADE_IN = 1,
		ENABLE = 2,
		FADE_OUT = 3
	}
	
	/// <summary>
	/// Starts at ENABLE so the HideChess call in OnEnable passes its state check and ends in
	/// DISABLE.
	/// </summary>
	private ChessViewState_ENUM m_currentState = ChessViewState_ENUM.ENABLE;
	
	private void TryInit( )
	{
		if( m_isInit )
			return;
		
		m_isInit = true;
		m_renderer = gameObject.GetComponent<Renderer>( );
		// The full brightness is read from the shared material, then the block sets zero at once,
		// so the effect starts hidden.
		if( m_renderer != null && m_renderer.sharedMaterial != null )
		{
			m_contentExist = true;
			m_brightShaderPropID = Shader.PropertyToID( "_ChessSampleBright");
			m_startBrightValue = m_renderer.sharedMaterial.GetFloat( m_brightShaderPropID );
			
			m_propBlock = new MaterialPropertyBlock( );
			m_propBlock.Clear( );
			m_propBlock.SetFloat( m_brightShaderPropID, 0f );
			m_renderer.SetPropertyBlock( m_propBlock );
		}
		else
		{
			// With no renderer or material only an error is logged and the property block is never
			// created.
			zalleZo.Error( this, "!!! Render or material is empty on object: " + gameObject.name );
		}
	}

	public void ShowChess( bool in_smooth = true )
	{
		TryInit( );
		
		StopJobIfExistAndRun( );
		
		if( m_currentState == ChessViewState_ENUM.DISABLE )
		{
			if( in_smooth )
			{
				m_currentState = ChessViewState_ENUM.FADE_IN;
				m_animationJob = new Job( AnimationRoutine( ) );
			}
			else
			{
				m_currentState = ChessViewState_ENUM.ENABLE;
				SetBrightValue( m_startBrightValue );
			}
		}
	}
	
	public void HideChess( bool in_smooth = true )
	{
		TryInit( );
		
		StopJobIfExistAndRun( );
		
		if( m_currentState == ChessViewState_ENUM.ENABLE )
		{
			if( in_smooth )
			{
				m_currentState = ChessViewState_ENUM.FADE_OUT;
				m_animationJob = new Job( AnimationRoutine( ) );
			}
			else
			{
				m_currentState = ChessViewState_ENUM.DISABLE;
				SetBrightValue( 0f );
			}
		}
	}
	
	/// <summary>
	/// Reuses the one property block, changing only this property.
	/// </summary>
	public void SetBrightValue( float in_value )
	{
		m_propBlock.SetFloat( m_brightShaderPropID, in_value );
		m_renderer.SetPropertyBlock( m_propBlock );
	}
	
	void OnEnable( )
	{
		HideChess( false );
	}

	void OnDisable( )
	{
		StopJobIfExistAndRun( );
	}
	
		
	/// <summary>
	/// Kills the fade job and finishes an interrupted fade: FADE_IN ends as ENABLE at full
	/// brightness, FADE_OUT as DISABLE at zero; settled states are left as they are.
	/// </summary>
	private void StopJobIfExistAndRun()
	{
		if( m_animationJob != null && m_animationJob.running )
			m_animationJob.kill( );
		
		switch( m_currentState )
		{
		case ChessViewState_ENUM.FADE_IN:
			m_currentState = ChessViewState_ENUM.ENABLE;
			SetBrightValue( m_startBrightValue );
			break;
			
		case ChessViewState_ENUM.FADE_OUT:
			m_currentState = ChessViewState_ENUM.DISABLE;
			SetBrightValue( 0f );
			break;
		}
	}
	
	IEnumerator AnimationRoutine( )
	{
		AnimationCurve actualCurve = null;
		
		// The state was set just before the job was created, so it chooses the fade-in or fade-out
		// curve.
		switch( m_currentState )
		{
		case ChessViewState_ENUM.FADE_IN:
			actualCurve = ChessSampleBrightFadeInCurve;
			break;
			
		case ChessViewState_ENUM.FADE_OUT:
			actualCurve = ChessSampleBrightFadeOutCurve;
			break;
		}
		
		float jobTime = 0f;
		// The fade lasts as long as the time of the curve's last key, e.g. a last key at 0.5 gives
		// about half a second of frames.
		float jobTimeLeft = actualCurve[actualCurve.length - 1].time;
		
		while( jobTimeLeft > 0f )
		{
			jobTimeLeft -= Time.smoothDeltaTime;
			jobTime += Time.smoothDeltaTime;
			// The curve acts as a factor on the full brightness, so 1 means the material's value
			// and 0 means dark.
			float brightValue = m_startBrightValue * actualCurve.Evaluate( jobTime );
			SetBrightValue( brightValue );
			
			yield return null;
		}
		
		// The final snap sets the exact end value whatever the curve's last value was, and records
		// the settled state.
		switch( m_currentState )
		{
		case ChessViewState_ENUM.FADE_IN:
			m_currentState = ChessViewState_ENUM.ENABLE;
			SetBrightValue( m_startBrightValue );
			break;
			
		case ChessViewState_ENUM.FADE_OUT:
			m_currentState = ChessViewState_ENUM.DISABLE;
			SetBrightValue( 0f );
			break;
		}

		yield return null;
	}
}
