/*
 * An attacking tower with limited ammunition. The stored attacks_left, read from the world
 * matching the app state, caps how many attacks it makes in a battle, and AttacksCounter counts
 * them. Each Attack fires only while ammunition remains. It then updates the fill level and
 * freezes once none is left. Subclasses can rename the stored fields and supply fill visuals and
 * post-attack checks through the virtual hooks.
 */
using UnityEngine;

public class TowerWithLimitedShots : AttackerBattleMapObject
{
	public virtual string GetAttacksLeftFieldName()
	{
		return "attacks_left";
	}

	public virtual string GetMaxAttacksFieldName()
	{
		return "max_attacks";
	}

	protected bool AmmunitionForAttacksIsAvailable()
	{
		// With attacks_left 3, counter values 0, 1 and 2 allow a shot, and at 3 the result is
		// false.
		return AttacksCounter < AttacksLeft();
	}

	public int AttacksLeft()
	{
		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			return ClassSingleton<LibModel>.get.GetFromVisitWorldNoDry("map", ObjectId.ToString(), GetAttacksLeftFieldName());
		}
		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), GetAttacksLeftFieldName());
		}
		return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), GetAttacksLeftFieldName());
	}

	public int MaxAttacks()
	{
		return Config.GetBuffedValueForItem(ClassId, GetMaxAttacksFieldName(), Properties, IsOurWorldForProperty());
	}

	public int AttacksLeftInBattle()
	{
		return AttacksLeft() - AttacksCounter;
	}

	public override void Attack(long time)
	{
		// CheckAttacks runs even when no shot fired, so a tower with no ammunition freezes on its
		// first Attack.
		DelayAttackBegin();
		if (AmmunitionForAttacksIsAvailable())
		{
			base.Attack(time);
		}
		CheckAttacks();
	}

	protected void CheckAttacks()
	{
		UpdateFillLevel(true);
		AfterAttackCheck();
		if (!AmmunitionForAttacksIsAvailable())
		{
			SetState(new FreezeState(this));
		}
	}

	public override void UpdateHintBubble()
	{
		if (ClassSingleton<LibModel>.get.TutorialCompleted() && !Full() && !Selected && !(base.ObjState is BuildingProcessState) && MonoSingleton<App>.get.AppState == AppState.Builder && base.ObjectTransform != null)
		{
			if (!RequestAndSetupHintBubble())
			{
				return;
			}
			HintBubble component = _hintBubble.GetComponent<HintBubble>();
			component.UpdateHint(GlobalConstants.BubblesStrings.Reload, "recharge");
		}
		else if (_hintBubble != null)
		{
			ReturnHintBubbleToPool();
		}
	}

	protected virtual void AfterAttackCheck()
	{
	}

	public virtual float GetFillLevel()
	{
		if (base.ObjState is DeactivatedState)
		{
			return 0f;
		}
		// The fill level is remaining shots over the buffed maximum. With 2 left and a maximum of
		// 5, it is 0.4. A deactivated tower reads 0.
		return (float)AttacksLeftInBattle() / (float)MaxAttacks();
	}

	public void UpdateFillLevel(bool in_smooth)
	{
		UpdateFillLevelImpl(GetFillLevel(), in_smooth);
	}

	public virtual void UpdateFillLevelBySelectTool()
	{
	}

	public virtual void UpdateFillLevelImpl(float in_lvl, bool in_smooth)
	{
	}

	public bool Full()
	{
		// The tower is full only when the stored attacks left equals the buffed maximum. Anything
		// else makes UpdateHintBubble offer the reload prompt.
		return AttacksLeft() == MaxAttacks();
	}
}
