/*
 * A hero perk that hands a chosen target to its hero. SetHeroAndTarget must run before Deploy.
 * Deploy goes ahead only when a hero is set and the cooldown stored under perk code plus hero code
 * has run out. It then has the hero save the target and queues SelectControlledTarget. Storing
 * cooldowns under that combined id gives each hero its own cooldown for the same perk.
 */
using System;
using UnityEngine;
using static AI;
using System.Collections.Generic;

public class ControlPerk : HeroPerk
{
    private MapObject _targetForHero;

    protected override void ActivatePerkEffect()
    {
    }

	/// <summary>
	/// Perk code 500 and hero code 20 give the id 520.
	/// </summary>
	public static int GetHeroControlPerkCooldownId(int perkCode, int heroCode)
	{
		return perkCode + heroCode;
	}
    
    protected override void PerformAttack(long time)
    {
        // With ResetControlOnAttack set and a live unit hero, an attack resets the hero's
        // controlled target.
        if ((bool)Properties.GetValueOrDefault("ResetControlOnAttack", false) && 
            PerkHero != null && PerkHero is Unit && !(PerkHero as Unit).IsDestroyed)
        {
            (PerkHero as Unit).ResetControlledTargetOnCooldown(time);
        }
    }

    public override void Deploy(long time)
    {
		if( null == PerkHero || false == Perk.PerkIsAvailable( GetHeroControlPerkCooldownId( Code, PerkHero.Code ), time ) )
			return;
		    
		base.Deploy(time);
		
		// The deploy stops after logging if the hero is not deployed and alive.
		if (!HeroIsDeployedAndAlive()) return;
		
		var hero = PerkHero as Hero;

		// The hero saves the target and returns whether to act. Only then are the selection action
		// and sound queued.
		var shouldPerformAction = hero.SaveControlTarget(_targetForHero, long.MaxValue);
        if(shouldPerformAction)
        {
			hero.EnqueueExternalAIAction( new AIAction( time, Vector3.zero, new CallbackL(hero.SelectControlledTarget), 0 ) );
			hero.MapObjPlay3DSound("units", "control_hero");
        }
    }

    protected override void SetLocalCooldown(long time)
    {
		int perkCode = GetHeroControlPerkCooldownId(Code, PerkHero.Code);

        // Math.Max keeps the later expiry. With an existing expiry of 5000, time 3000 and a
        // cooldown of 1000, it stays 5000. A missing key counts as 0.
        _cooldownsByCode[perkCode] = Math.Max(_cooldownsByCode.GetValueOrDefault(perkCode), time + PerkCooldown);
    }

    protected override void SetGlobalCooldownFor(long time, int perkCode)
    {
		int correctedPerkCode = perkCode;
		// Only this perk's own code is moved to the hero-specific id, and other perk codes are
		// used as given.
		if (perkCode == Code)
		{
			correctedPerkCode = GetHeroControlPerkCooldownId(Code, PerkHero.Code);
		}
        _cooldownsByCode[correctedPerkCode] = Math.Max(_cooldownsByCode.GetValueOrDefault(correctedPerkCode), time + GlobalCooldown);
    }

    protected override void CheckAttackSelfDestruction(long time)
    {
        if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie)
        {
            base.CheckAttackSelfDestruction(time);
            // The saved target is dropped only when the attack limit is reached.
            _targetForHero = null;
        }
    }

    internal void SetHeroAndTarget(MapObject targetForHero, Hero hero)
    {
        _targetForHero = targetForHero;
        PerkHero = hero;
    }

    protected override void AddDeployEntryToLog(long time)
    {
		// The log uses 0 as the target id when no target is set. A deploy entry with the hero and
		// target ids is followed at once by a De entry.
		int targetObjectId = _targetForHero != null ? _targetForHero.ObjectId : 0;
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, false, !NotDeployIgnoreAndDefender(),
            Position,false,null,0,PerkHero.ObjectId, targetObjectId);
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.De, false, !NotDeployIgnoreAndDefender(),
            Position);
    }
}
