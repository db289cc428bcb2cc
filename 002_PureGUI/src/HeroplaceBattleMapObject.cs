/*
 * Battle-side heroplace. It caches its HeroplaceEffectViewController lazily and turns the effect
 * to DISABLE on Clear. It reports defend mode from the "dont_defend" map flag read in the
 * opponent's world, and updates its visual effect on every state change. HeroDefender uses its
 * distance check to decide which targets wake the hero.
 */
using UnityEngine;

public class HeroplaceBattleMapObject : AttackerBattleMapObject, IHeroplaceMapObject
{
	protected bool m_viewControllerInited;
	protected HeroplaceEffectViewController m_viewController;
	/// <summary>
	/// Starts at -1 and is not assigned within this class.
	/// </summary>
	internal int HeroId = -1;

	/// <summary>
	/// The flag is set even when GameObject is null, so no further lookup happens until
	/// ResetViewController clears the flag.
	/// </summary>
	public void TryInitViewController()
	{
		if(m_viewControllerInited)
			return;

		m_viewControllerInited = true;

		if(GameObject != null)
		{
			m_viewController = GameObject.GetComponent<HeroplaceEffectViewController>();
		}
	}

	public HeroplaceEffectViewController GetViewController()
	{
		TryInitViewController();

		return m_viewController;
	}

	public override void Clear()
	{
		if(m_viewController != null)
		{
			m_viewController.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.DISABLE);
		}

		base.Clear();
	}

	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	/// <summary>
	/// Any state other than normal counts as not defending. Otherwise it defends unless the
	/// opponent's map entry has a non-zero dont_defend.
	/// </summary>
	public bool IsDefendState()
	{
		if (!RealStateIsNormal())
		{
			return false;
		}

		var defendActive = true;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(ClassSingleton<LibModel>.get.opponent, () =>
		{
			defendActive = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "dont_defend") == 0;
		});

		return defendActive;
	}

	public override void OnStateChanged()
	{
		var curObjectState = GetObjStateBasedOnState();
		// The visual effect is applied before the base state-change handling.
		HeroplaceHelperMapObject.SetVisualEffect(this, curObjectState);

		base.OnStateChanged();
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Heroplace;
	}
}
