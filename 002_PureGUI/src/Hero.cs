/*
 * Hero unit that adds player control and base-scene behaviour to Unit. A controlled target gets a
 * pooled bubble and ground circles, released when control clears, when the hero is destroyed, or
 * when the target is gone. The number of controls is capped by the user_controls property. Outside
 * battle and replay, state changes make the hero sit at its heroplace entrance. SetRegenState and
 * SetStoppedState choose regen, stopped or roaming states from the heroplace's state. Casting a
 * perk switches to a casting state with working animations and transforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hero : Unit
{
	/// <summary>
	/// Raised with the damaged hero after each hit taken while the hero is alive.
	/// </summary>
	public static Action<Hero> OnHeroReceiveDamage;

	public MapObject Heroplace;

	public List<MapObject> HeroObjectsForRoaming;

	private bool _heroPerkActive;

	private int _userControlsUsed;

	private GameObject _heroTargetBubble;

	/// <summary>
	/// Bubble offset per hero ClassId; classes not listed get a zero offset.
	/// </summary>
	private Dictionary<int, Vector3> _heroControlBubbleOffsetByType;

	public bool HeroPerkActive
	{
		get
		{
			return this._heroPerkActive;
		}
		set
		{
			this._heroPerkActive = value;
		}
	}

	public int UserControls
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "user_controls", 0);
		}
	}

	public int UserControlsUsed
	{
		get
		{
			return this._userControlsUsed;
		}
	}

	public Hero()
	{
		Dictionary<int, Vector3> dictionary = new Dictionary<int, Vector3>();
		dictionary.Add(6000, new Vector3(-0.7f, 0f, 0f));
		dictionary.Add(6100, new Vector3(0.7f, 0f, 0f));
		dictionary.Add(6200, new Vector3(0f, 0f, 0f));
		this._heroControlBubbleOffsetByType = dictionary;
	}

	/// <summary>
	/// True when the hero has no perk code or has already used its perk.
	/// </summary>
	public virtual bool UsedPerk()
	{
		return base.GetHeroPerkCode() == 0 || this.HeroPerkUsed;
	}

	public override void CheckAndAndApplyBuffsAndDebuffs(long time)
	{
		// Buffs and debuffs are not applied while the hero perk is active.
		if (this.HeroPerkActive)
		{
			return;
		}
		base.CheckAndAndApplyBuffsAndDebuffs(time);
	}

	public override bool SaveControlTarget(MapObject target, long targetTill)
	{
		// The control bubble is shown only when the base accepted the target.
		if (!base.SaveControlTarget(target, targetTill))
		{
			return false;
		}
		this.RequestHeroTargetBubble(target);
		return true;
	}

	private void RequestHeroTargetBubble(MapObject target)
	{
		if (target == null || target.GameObject == null)
		{
			return;
		}
		Vector3 vector = target.GetFixedPosition();
		this.CreateRadiusEffect(vector, target);
		// The bubble instance is kept and reused across targets until it is released back to the
		// pool.
		if (this._heroTargetBubble == null)
		{
			this._heroTargetBubble = ObjectsPool.instance.request_obj_instance("HeroControlBubble", "1", vector, Quaternion.identity, ObjectPrefabType.Bubble);
		}
		if (this._heroTargetBubble == null)
		{
			return;
		}
		UIFormManager.Instance.AttachBubble(this._heroTargetBubble, "MainBubbles");
		this.SetupHeroControlTargetBubble(vector);
		UIHeroControlBubble component = this._heroTargetBubble.GetComponent<UIHeroControlBubble>();
		component.SetupAndShow(this.ClassId, this.Code);
	}

	private void CreateRadiusEffect(Vector3 position, MapObject target)
	{
		// Together with the offset below, this lifts the circles 0.022 above the target's fixed
		// position.
		position.y += 0.01f;
		GameObject gameObject = ObjectsPool.instance.request_effect_instantiation("ground_circles", "1", position + new Vector3(0f, 0.012f, 0f), Quaternion.identity, -1, null, string.Empty, 0f, false, false);
		if (gameObject != null)
		{
			GroundCirclesEffect component = gameObject.GetComponent<GroundCirclesEffect>();
			if (component != null)
			{
				component.UpdateScaleCurveMultiplier(target.Width);
			}
		}
	}

	private void SetupHeroControlTargetBubble(Vector3 position)
	{
		this._heroTargetBubble.transform.position = position;
		BubblesRotation component = this._heroTargetBubble.GetComponent<BubblesRotation>();
		// Clearing obj_transform pins the bubble to the given position instead of having it follow
		// a transform.
		component.obj_transform = null;
		component.no_obj_transform_position = position;
		component.bubble_offset = this.GetHeroControlBubbleOffset();
		component.AutoScaling = true;
	}

	protected override void TargetUpdateBubble(MapObject target)
	{
		// While a controlled target is active, the normal target bubble is left unchanged.
		if (base.HasControlledTarget(this.LastActionAt))
		{
			return;
		}
		base.TargetUpdateBubble(target);
	}

	private Vector3 GetHeroControlBubbleOffset()
	{
		return DictionaryUtils.GetValueOrDefault<int, Vector3>(this._heroControlBubbleOffsetByType, this.ClassId, Vector3.zero);
	}

	private void ReleaseHeroTargetBubble()
	{
		if (this._heroTargetBubble == null)
		{
			return;
		}
		ObjectsPool.instance.disable_obj(this._heroTargetBubble, "HeroControlBubble", "1", ObjectPrefabType.Bubble, false);
		this._heroTargetBubble = null;
	}

	public override void ClearControlledTarget()
	{
		base.ClearControlledTarget();
		this.ReleaseHeroTargetBubble();
	}

	protected override void OnDestroyed(long time)
	{
		this.ReleaseHeroTargetBubble();
		base.OnDestroyed(time);
	}

	protected override void ControlTargetCheckNoTarget()
	{
		this.ReleaseHeroTargetBubble();
	}

	public bool CanPerformUserControl()
	{
		// With user_controls 2, two controls are allowed. IncrementControlUsed counts them, and
		// nothing here resets the count.
		return !this.IsDestroyed && this._userControlsUsed < this.UserControls;
	}

	public override void InstantiateUnitInSamePositionAndRotation()
	{
		base.InstantiateUnitInSamePositionAndRotation();
		// Re-applies the bubble rotation script after the model is recreated, keeping the height
		// of the position offset.
		if (this._hitpointsBubble == null)
		{
			return;
		}
		Vector3 zero = Vector3.zero;
		zero.y = this.PositionOffset.y;
		base.SetBubbleRotationScript(this._hitpointsBubble, this.BubbleOffset + zero, true, null);
		base.UpdateHitpointsBubble(true);
	}

	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 in_damageCenterPos)
	{
		if (this.IsDestroyed)
		{
			return;
		}
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, in_damageCenterPos);
		this.NotifyOnHPChange();
	}

	public void NotifyOnHPChange()
	{
		if (Hero.OnHeroReceiveDamage != null)
		{
			Hero.OnHeroReceiveDamage.Invoke(this);
		}
	}

	public void SetBuilderStoppedState()
	{
		this.UpdateHitpointsBubble(true);
		this.SetState(new BuilderSceneStoppedState(this), false);
		this.SyncModelPositionWithPositionOnce();
	}

	public void SetRegenState(Int2 targetPos)
	{
		// Already regenerating at the requested cell: re-enter regen. The hitpoints bubble is
		// hidden when the hero is at the entrance of a heroplace in regen or upgrade, and shown
		// otherwise.
		if (this.ObjState is RegenState && targetPos == this.Position)
		{
			HeroplaceBuilderMapObject heroplaceBuilderMapObject = this.Heroplace as HeroplaceBuilderMapObject;
			this.CheckBubble(heroplaceBuilderMapObject != null && heroplaceBuilderMapObject.GetEntrancePoint() == this.Position && heroplaceBuilderMapObject.IsRegenOrUpgradeState());
			this.SetState(new RegenState(this), false);
			this.SyncModelPositionWithPositionOnce();
			return;
		}
		// At the cell but not regenerating: stop there. Otherwise the hero roams to the cell.
		if (targetPos == this.Position)
		{
			this.SetStoppedState();
			this.SyncModelPositionWithPositionOnce();
			return;
		}
		this.SetRoamingToPosition(targetPos);
	}

	private void CheckBubble(bool disable)
	{
		if (disable)
		{
			this.ReturnBubbleToPool();
		}
		else
		{
			this.UpdateHitpointsBubble(true);
		}
	}

	public void SetRoamingToPosition(Int2 targetPos)
	{
		this.UpdateHitpointsBubble(true);
		this.BuildPath(targetPos);
		this.SetState(new RoamingState(this), false);
	}

	public override void MoveToNextPointBuilder(long time)
	{
		if (this.IgnoreEffectsAndAnimationLogic)
		{
			return;
		}
		this.Position = this.NextPoint;
		this._pathIndex++;
		this.OnUnitMoved();
	}

	public override void OnStateChanged()
	{
		// Outside battle and replay, the hero sits when it is in a regen, stopped or waiting state
		// at the entrance of a heroplace that is not moving. The second Sit argument is true only
		// in builder state. In every other case the hero stands.
		if (!MonoSingleton<App>.get.BattleOrReplay())
		{
			bool flag = this.ObjState is RegenState || this.ObjState is BuilderSceneStoppedState || this.ObjState is WaitingState;
			bool flag2 = this.Heroplace != null && this.Heroplace.GetEntrancePoint() == this.Position;
			if (!flag || !flag2 || this.Heroplace.IsMoving)
			{
				this.Sit(false, flag2 && !this.Heroplace.IsMoving);
			}
			else if (flag && flag2)
			{
				this.Sit(true, MonoSingleton<App>.get.AppState == AppState.Builder);
			}
		}
		base.OnStateChanged();
	}

	protected override void IgnoreEffectsChanged()
	{
		if (!this.IgnoreEffectsAndAnimationLogic && this.Heroplace != null)
		{
			base.RotateModel(this.Heroplace.GetFixedPosition());
		}
	}

	public override void SetStoppedState()
	{
		HeroplaceBuilderMapObject heroplaceBuilderMapObject = this.Heroplace as HeroplaceBuilderMapObject;
		// Without a builder heroplace, no state is set.
		if (heroplaceBuilderMapObject == null)
		{
			return;
		}
		bool flag = heroplaceBuilderMapObject.IsRegenOrUpgradeState();
		bool flag2 = !heroplaceBuilderMapObject.IsDefendState();
		// Regen is chosen when the heroplace is regenerating, upgrading or not defending; only a
		// defending heroplace lets the hero stop normally.
		if (flag || flag2)
		{
			this.CheckBubble(heroplaceBuilderMapObject != null && heroplaceBuilderMapObject.GetEntrancePoint() == this.Position && flag);
			this.SetState(new RegenState(this), false);
		}
		else
		{
			base.SetStoppedState();
		}
	}

	public override Int2 GetRallyPosition()
	{
		if (this.HeroObjectsForRoaming != null && this.HeroObjectsForRoaming.Count > 0)
		{
			MapObject mapObject = this.HeroObjectsForRoaming[UnityEngine.Random.Range(0, this.HeroObjectsForRoaming.Count)];
			Int2 position = mapObject.Position;
			// Picks a random roaming object and moves y toward its middle row. Height 3 gives 1 +
			// 1 - 1 = 1, and Height 4 gives 2 + 0 - 1 = 1. With no roaming objects, the default
			// Int2 is returned.
			position.y += mapObject.Height / 2 + mapObject.Height % 2 - 1;
			return position;
		}
		return default(Int2);
	}

	public void StartCasting(long time)
	{
		// Ignored unless the hero is deployed and alive. CastPerk runs before the casting state is
		// entered.
		if (!this.DeployedAndAlive())
		{
			return;
		}
		this.CastPerk();
		this.SetState(new AttackerHeroCastingState(this), false);
	}

	public void SetStateAfterCasting(long time)
	{
		this.SetState(new MovingState(this), false);
	}

	protected override void LogDeployAction(long time)
	{
		BattleLogBuilder.Instance().AddEntryUnit(this.Code, this.UnitIndex, time, UnitLogAction.D, this.IsHero(), !base.NotDeployIgnoreAndDefender(), this.Position, this.SquadUnit, null, 0, this.ObjectId, 0, this.DeployIgnore, this.SummonedUnitsCode, string.Empty);
	}

	public virtual void CastPerk()
	{
	}

	public override string GetAnimationForCurrentState()
	{
		string result = base.GetAnimationForCurrentState();
		if (this.ObjState is AttackerHeroCastingState)
		{
			result = MapObject.SelectRandomAnimation(this.WorkingAnimationsList);
		}
		// Returns an empty string when the hero has neither animation item.
		return this.AnimationItem != null || this.BasicAnimationItem != null ? result : string.Empty;
	}

	public override void EnableCurrentStateEffects()
	{
		base.EnableCurrentStateEffects();
		if (this.ObjState is AttackerHeroCastingState)
		{
			this.EnableWorkingTransforms();
		}
	}

	public override void DisableCurrentStateEffects()
	{
		base.DisableCurrentStateEffects();
		if (this.ObjState is AttackerHeroCastingState)
		{
			this.DisableWorkingTransforms();
		}
	}

	public virtual void EnablePerkEffect(HeroPerk perk)
	{
	}

	public virtual void DisablePerkEffect(HeroPerk perk)
	{
	}

	public void IncrementControlUsed()
	{
		this._userControlsUsed++;
	}
}
