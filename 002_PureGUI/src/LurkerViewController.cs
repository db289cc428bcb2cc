/*
 * Switches a creature's skin between a normal look and a hidden wire look through a timed
 * transition. SetVisibleState starts or reverses an AnimationControllerLinear, swaps the shared
 * materials to the transition set and subscribes a completion handler. Update advances the
 * animation and writes its value into a MaterialPropertyBlock; the handler then installs the final
 * materials and drops the block. In GUI mode the state toggles on its own every few unscaled
 * seconds.
 */
using UnityEngine;
using System;

public class LurkerViewController : EffectsControllerBase {

	public LurkerViewControllerPropHolder PropHolder;
	public Renderer LurkSkinRend;

	private const string MatPropName_OutlineWide = "_OutlineWide";
	private const string MatPropName_AshLevel = "_AshLevel";
	private const string RoarSound_Name = "lurker_roar";

	private LURKER_STATE m_currentState;
	private LURKER_STATE m_targetState;

	private Action m_animationCompliteHandler;
	private AnimationControllerLinear m_transitionAnimation;

    /// <summary>
    /// Static, so the roar counts attacks across all lurkers together, not per instance.
    /// </summary>
    private static int s_roarAttackCounter = 0;
    
	private static bool s_needInitParams = true;
	private static int s_PropID_OutlineWide = -1;
	private static int s_PropID_AshLevel = -1;

	/// <summary>
	/// Shared by every instance; whichever instance last calls UpdateHidenWireUV sets it for all.
	/// </summary>
	private static Vector4 m_hidenWireUV;

	private MaterialPropertyBlock m_propBlock;
	private const int IntervalBetweenRoarAttack = 4;

	private bool m_guiNow;
	private float m_currentStateTime;
	private float GUI_STATE_TIME = 4f;

	private enum LURKER_STATE
	{
		VISIBLE,
		TRANSITION,
		INVISIBLE,
	}

	void OnEnable()
	{
		if(s_needInitParams)
		{
			s_needInitParams = false;
			s_PropID_OutlineWide = Shader.PropertyToID(MatPropName_OutlineWide);
			s_PropID_AshLevel = Shader.PropertyToID(MatPropName_AshLevel);
		}
		UpdateHidenWireUV();
	}

	private void UpdateHidenWireUV()
	{
		// In GUI mode the aspect stays 1, so the wire is scaled evenly; otherwise X follows the
		// camera aspect, e.g. aspect 1.78 and WireScale 2 give (3.56, 2).
		float aspect = 1f;
		if(!m_guiNow)
		{
		if(MonoSingleton<GameCamera>.isInstantinated)
		{
				aspect = MonoSingleton<GameCamera>.@get.viewControl.mainCamera.aspect;
		}
		else
		{
			aspect = Camera.allCameras[0].aspect;
		}
		}
		m_hidenWireUV = new Vector4(aspect * PropHolder.WireScale, PropHolder.WireScale, 0f, 0f);
	}

	void OnDisable()
	{
		m_guiNow = false;
		ClearTransitionAnimation();
		m_currentState = LURKER_STATE.VISIBLE;
		m_targetState = m_currentState;
		SetActualMaterialsByState(m_currentState);
		if(m_propBlock != null)
		{
			m_propBlock.Clear();
		}
		SetTransitionMaterialProps(0f, m_currentState);
		m_propBlock = null;
	}

	public override void StartAttackRepeatableEffectsImpl()
	{
		s_roarAttackCounter++;
		if(s_roarAttackCounter >= IntervalBetweenRoarAttack)
		{
			s_roarAttackCounter = 0;
			MasterAudioHelper.Play3DSound(RoarSound_Name, transform);
		}
	}

	public override void OnGUISetupImpl(MapObject in_mapObject)
	{
		base.OnGUISetupImpl(in_mapObject);
		m_guiNow = true;
        UpdateHidenWireUV();
    }

	public void SetVisibleState(bool in_hideEnable)
	{
		LURKER_STATE targetState = in_hideEnable ? LURKER_STATE.INVISIBLE : LURKER_STATE.VISIBLE;
		// Repeated requests for the same target return at once, so it can be called every frame.
		if(targetState == m_targetState)
		{
			return;
		}

		m_targetState = targetState;

		if(m_currentState == LURKER_STATE.TRANSITION)
		{
			if(m_transitionAnimation == null)
			{
				zalleZo.Error(this, "Bug: animation on lurker is not exist, but is transition state now");
			}

			m_transitionAnimation.AnimationCompliteEvent -= m_animationCompliteHandler;
			// Mirrors the elapsed time against TransitionTime before the direction is flipped
			// below; e.g. TransitionTime 1 and CurrentTime 0.3 give 0.7.
			m_transitionAnimation.CurrentTime = PropHolder.TransitionTime - m_transitionAnimation.CurrentTime;
		}
		else
		{
			m_currentState = LURKER_STATE.TRANSITION;
			SetActualMaterialsByState(m_currentState);
			if(m_transitionAnimation != null)
			{
				zalleZo.Error(this, "Bug: animation on lurker is exist, previos animation not complite");
			}

		    m_transitionAnimation = new AnimationControllerLinear(PropHolder.TransitionTime, AnimationControllerValueBase.LOOP_MODE.ONCE, 0f, 1f);
		m_propBlock = new MaterialPropertyBlock();
		}

		if(targetState == LURKER_STATE.VISIBLE)
		{
			// Showing runs the value backward toward 0 and hiding runs it forward toward 1; the
			// handler is stored so it can be unsubscribed on reversal or clear.
			m_transitionAnimation.IsReverseAnimation = true;
			m_animationCompliteHandler = TransitionToVisibleStateComplite;
		}
		else// transition to invisible state
		{
			m_transitionAnimation.IsReverseAnimation = false;
			m_animationCompliteHandler = TransitionToInvisibleStateComplite;
		}
		m_transitionAnimation.AnimationCompliteEvent += m_animationCompliteHandler;
	}

	void ClearTransitionAnimation()
	{
		if(m_transitionAnimation != null)
		{
			m_transitionAnimation.AnimationCompliteEvent -= m_animationCompliteHandler;
			m_transitionAnimation = null;
		}
	}

	void TransitionToVisibleStateComplite()
	{
		ClearTransitionAnimation();
		m_currentState = LURKER_STATE.VISIBLE;
		SetActualMaterialsByState(m_currentState);
		m_propBlock.Clear();
		// With VISIBLE, only the emptied block is written, which removes every override.
		SetTransitionMaterialProps(0f, m_currentState);
		m_propBlock = null;
	}

	void TransitionToInvisibleStateComplite()
	{
		ClearTransitionAnimation();
		m_currentState = LURKER_STATE.INVISIBLE;
		SetActualMaterialsByState(m_currentState);
		m_propBlock.Clear();
		// The final hidden look keeps full outline width and colour alpha, with no ash level.
		SetTransitionMaterialProps(1f, m_currentState);
		m_propBlock = null;;
	}

	void Update()
	{
		if(m_guiNow)
		{
			m_currentStateTime += Time.unscaledDeltaTime;
			if(m_currentStateTime > GUI_STATE_TIME)
			{
				m_currentStateTime %= GUI_STATE_TIME;
				bool visibleState = m_targetState == LURKER_STATE.VISIBLE;
			// The argument is true when the target is currently visible, so each timeout flips the
			// target.
			SetVisibleState(visibleState);
			}

			if(m_transitionAnimation != null)
			{
        	    // The GUI clock drives the transition time directly here.
        	    m_transitionAnimation.CurrentTime = m_currentStateTime;
			}
		}

		if(m_currentState == LURKER_STATE.TRANSITION)
		{
			// The field is checked again after Update because a completion handler, which sets it
			// to null, may have run.
			m_transitionAnimation.Update();
			if(m_transitionAnimation != null)
				SetTransitionMaterialProps(m_transitionAnimation.CurrentValue, m_currentState);
		}
	}

	void SetTransitionMaterialProps(float in_value, LURKER_STATE in_state)
	{
		if(in_state != LURKER_STATE.VISIBLE)
		{
			// Outline width and colour alpha scale with the value, e.g. 0.5 gives half of
			// MaxOutlineWide and half of HidenColor's alpha.
			m_propBlock.SetFloat(s_PropID_OutlineWide, PropHolder.MaxOutlineWide * in_value);
			Color color = PropHolder.HidenColor;
			color.a *= in_value;
			m_propBlock.SetColor(ShaderPropertyIDHolder.Color, color);
			m_propBlock.SetVector(ShaderPropertyIDHolder.MainTextureUV, m_hidenWireUV);
		}

		if(in_state == LURKER_STATE.TRANSITION)
		{
			m_propBlock.SetFloat(s_PropID_AshLevel, in_value);
		}

		LurkSkinRend.SetPropertyBlock(m_propBlock);
	}

	void SetActualMaterialsByState(LURKER_STATE in_state)
	{
		// Calls Clear on a damage view controller on the same object, if there is one, before the
		// materials are replaced.
		var damageViewController = GetComponent<UniversalDamageViewControllerBase>();
		if(damageViewController != null)
		{
			damageViewController.Clear();
		}

		Material[] materials;
		switch(in_state)
		{
			case LURKER_STATE.TRANSITION:
				// During a transition the ash material and the hidden style render together as two
				// material slots.
				materials = new Material[] {PropHolder.AshTransitionMaterial, PropHolder.HidenStyleMaterial};
				break;
			case LURKER_STATE.INVISIBLE:
				materials = new Material[] {PropHolder.HidenStyleMaterial};
					break;
			default:
				materials = new Material[] {PropHolder.StandartMaterial};
				break;
		}
		LurkSkinRend.sharedMaterials = materials;
	}
}
