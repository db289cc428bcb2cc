/*
 * Hero whose perk config supplies an aura: while it is deployed, GetAuraEffect cuts damage to
 * other deployed non-perk units within AuraRadius of it by AuraDmgReduction percent. It also
 * tracks whether it stands on a wall. ApplyMovingToTypeEffect sets _aboveWall and starts the jump
 * effect, and MoveToNextPoint clears the flag after the hero steps off. Both restart the animation
 * so GetAnimationForCurrentState picks the wall variants. The CriusHeroViewController is looked up
 * lazily and switched into or out of its wrath state by the perk enable and disable calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CriusHero : Hero
{
	public const string FORCED_IDLE_ANIMATION_NAME_IN_BATTLE = "idle_1";

	private bool _criusViewControllerInited;
	private CriusHeroViewController _criusViewController;

	private bool _aboveWall;
	/// <summary>
	/// -1 marks the squared radius as not yet computed; AuraRadiusSqr fills it on first read and
	/// keeps it afterwards.
	/// </summary>
	private int _auraRadiusSqr = -1;

	public override bool UsedPerk()
	{
		// A missing perk config or an absent AttackSpeed entry both give 0, which counts as the
		// perk already being used.
		if (GetPerkAuraValue("AttackSpeed") == 0)
		{
			return true;
		}
		return base.UsedPerk();
	}

	/// <summary>
	/// Reads an integer from this hero's perk config, returning 0 when there is no config or no
	/// such entry.
	/// </summary>
	private int GetPerkAuraValue(string propertyName)
	{
		Dictionary<string, object> configData = GetPerkConfigData();
		if (configData == null)
		{
			return 0;
		}
		return (int)configData.GetValueOrDefault(propertyName, 0);
	}

	private Dictionary<string, object> GetPerkConfigData()
	{
		return LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
	}

	public int AuraRadius
	{
		get
		{
			return GetPerkAuraValue("AuraRadius");
		}
	}

	public int AuraDmgReduction
	{
		get
		{
			return GetPerkAuraValue("AuraDmgReduction");
		}
	}

	private int AuraRadiusSqr
	{
		get
		{
			if (_auraRadiusSqr < 0)
			{
				_auraRadiusSqr = AuraRadius * AuraRadius;
			}
			return _auraRadiusSqr;
		}
	}

	internal override int GetAuraEffect(MapObject obj, int damage)
	{
		Unit unit = obj as Unit;
		// Units of the same class (this hero included) and perks are left unchanged, as is
		// everything while this hero is not deployed or is destroyed.
		if (!IsDeployed || IsDestroyed || unit == null || !unit.IsDeployed || unit is Perk || unit.ClassId == ClassId)
		{
			return damage;
		}
		// Squared distances are compared, so no square root is needed.
		if (Position.GetDistanceSquared(unit.Position) > AuraRadiusSqr)
		{
			return damage;
		}
		// Integer math: 250 damage with a reduction of 30 gives 250 - 75 = 175, and 7 damage gives
		// 7 - 2 = 5.
		return damage - damage * AuraDmgReduction / 100;
	}

	protected override void PlayDeploySound()
	{
		MapView.PlaySound2D(ClassId.ToString(), "deploy");
	}

	public override void EnablePerkEffect(HeroPerk perk)
	{
		TryInitCriusController();
		if (_criusViewController != null && perk.Code == GetHeroPerkCode())
		{
			_criusViewController.SetWrathState(true);
		}
	}

	public override void DisablePerkEffect(HeroPerk perk)
	{
		TryInitCriusController();
		if (_criusViewController != null && perk.Code == GetHeroPerkCode())
		{
			_criusViewController.SetWrathState(false);
		}
	}

	private void TryInitCriusController()
	{
		// The flag is set before the lookup, so a missing component is not searched for again
		// until ResetViewController clears it.
		if (!_criusViewControllerInited)
		{
			_criusViewControllerInited = true;
			if (GameObject != null)
			{
				_criusViewController = GameObject.GetComponent<CriusHeroViewController>();
			}
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		// Drops the cached controller so the next perk toggle looks it up again on the current
		// GameObject.
		ResetViewController();
	}

	protected override void ResetViewController()
	{
		_criusViewControllerInited = false;
		_criusViewController = null;
	}

	protected override void ApplyMovingToTypeEffect(MapObjectType originalType)
	{
		if (WallsAreWalkable && IsGeneralMovingState())
		{
			if (originalType == MapObjectType.Wall)
			{
				// Sound and effect start only on the step onto a wall, not on every wall cell.
				if (!_aboveWall)
				{
					MapObjPlay3DSound(ClassId.ToString(), "jump");
					EffectsControllerBaseHelper.OnStartSpecialMoveEffect(EffectsController, this);
				}
				_aboveWall = true;
				// Restarting lets GetAnimationForCurrentState switch to the wall animation at
				// once.
				RestartAnimation();
			}
			else
			{
				EffectsControllerBaseHelper.OnStopSpecialMoveEffect(EffectsController, this);
			}
		}
	}

	public override void MoveToNextPoint(long time)
	{
		// Records whether the hero stood on a wall before moving; the animation is restarted only
		// when it steps off one.
		bool flag = false;
		UnitPath pathMap = UnitPath.GetPathMap(Code);
		if (pathMap != null)
		{
			flag = pathMap.IsPositionOfType(Position, MapObjectType.Wall);
		}
		base.MoveToNextPoint(time);
		if (pathMap != null && !pathMap.IsPositionOfType(Position, MapObjectType.Wall))
		{
			_aboveWall = false;
			if (flag)
			{
				RestartAnimation();
			}
		}
	}

	private void RestartAnimation()
	{
		StopAnimation();
		PlayAnimationForCurrentState();
	}

	public override string GetAnimationForCurrentState()
	{
		string text = base.GetAnimationForCurrentState();
		if (_aboveWall)
		{
			if (IsGeneralMovingState())
			{
				text = SelectRandomAnimation(SelfDestroyAnimationsList);
			}
			else if (ObjState is DeadState)
			{
				text = "Death_on_wall";
			}
		}
		else if (ObjState is DeadState)
		{
			text = SelectRandomAnimation(DieAnimationsList);
		}
		// In battle or replay, any idle animation is replaced by idle_1, including one picked
		// above.
		if (IdleAnimationsList != null && App.isInstantinated && App.get.BattleOrReplay() && Array.IndexOf(IdleAnimationsList, text) != -1)
		{
			text = FORCED_IDLE_ANIMATION_NAME_IN_BATTLE;
		}
		return text;
	}
}
