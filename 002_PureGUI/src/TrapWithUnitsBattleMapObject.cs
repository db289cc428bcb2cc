/*
 * Runs a bomb-type trap in one of two modes, air or ground, read from the world model's
 * "attack_ground" map entry for this object. That one answer sets which targets it reports it can
 * hit, which mode its child view controller shows, and which unit code it spawns. The world it
 * reads depends on app state: the visit world while visiting, the opponent during battle or
 * replay, and our own world otherwise. When it deals damage it first runs the self-destruction
 * check and then adds a unit of the chosen code to the battle at its own position.
 */
using UnityEngine;

public class TrapWithUnitsBattleMapObject : BombBattleMapObject
{
	#region properties

	/// <summary>
	/// Air and ground are exact opposites, and each read asks the world model again instead of
	/// caching the mode.
	/// </summary>
	public override bool CanAttackAirTargets
	{
		get {
			return CanAttackAir();
		}
	}
	
	public override bool CanAttackGroundTargets {
		get {
			return !CanAttackAir();
		}
	}

	#endregion

	#region overrides

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		
		// Syncs the view mode once base instantiation has finished; if there is no GameObject or
		// no TrapWithUnitsViewController in its children, nothing changes.
		SetActualMode();
	}

	internal override void	OnSwitchAttackType()
	{
		SetActualMode();
	}

	#endregion

	private void SetActualMode()
	{
		if(null != GameObject)
		{
			TrapWithUnitsViewController trapVC = GameObject.GetComponentInChildren<TrapWithUnitsViewController>();
			if(null != trapVC)
			{
				trapVC.SetTrapMode(CanAttackAir()
				                    ? TrapWithUnitsViewController.TRAP_MODE_ENUM.AIR
				                    : TrapWithUnitsViewController.TRAP_MODE_ENUM.GROUND);
			}
		}
	}

	public bool CanAttackAir()
	{
		// Picks the world to query: the visit world wins over battle or replay, and our own world
		// is the fallback.
		System.Collections.Generic.Dictionary<string, object> our_world = ClassSingleton<LibModel>.get.our_world;

		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			our_world = ClassSingleton<LibModel>.get.visit_world;
		}
		else if (MonoSingleton<App>.get.BattleOrReplay())
		{
			our_world = ClassSingleton<LibModel>.get.opponent;
		}

		// Starts as true, so the trap counts as air unless the callback sets it. An
		// "attack_ground" value of 0 means air, and any other value means ground.
		bool canAttackAll = true;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(our_world, () => 
		{
			canAttackAll = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "attack_ground") == 0;
		});
		return canAttackAll;
	}

	public int GetUnitsCode()
	{
		if (CanAttackAir())
		{
			// A missing unit code property yields 0.
			return (int)DictionaryUtils.GetValueOrDefault(Properties, "air_units_code", (object)0);
		}
		return (int)DictionaryUtils.GetValueOrDefault(Properties, "ground_units_code", (object)0);
	}

	protected override void DealDamage (long time, MapObjectType favouriteTarget)
	{
		CheckAttackSelfDestruction(time);
		// The spawned unit gets this trap's Position as both of its position arguments, plus a
		// fixed position computed from Position, Width and Height.
		MonoSingleton<App>.get.BattleMapView.AddUnitToBattle(GetUnitsCode(),
		                                                     time,
		                                                     Position,
		                                                     Position,
		                                                     true,
		                                                     true,
		                                                     false,
		                                                     true,
		                                                     false,
		                                                     true,
		                                                     new Vector3?(MapObject.GetFixedPosition(Position, Width, Height)));
	}
}
