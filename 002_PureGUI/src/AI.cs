/*
 * Schedules timed actions of map objects and hands every unit and building the same shared target
 * collections. A single static instance holds references to the unit, squad, defender and building
 * collections and to both hero lists. Init swaps those references and empties the queue, and
 * SetTargets then gives the same collections to every building and unit. EnqueueAction pushes
 * object/time pairs onto a priority queue and marks the object as planned. Run pops pairs from the
 * top while their time has come and updates each object, so it relies on the comparer putting the
 * earliest pair on top.
 */
using System;
using System.Collections.Generic;

public class AI
{
    private const long MAX_TIME_DISTANCE = 2000L;

    static AI _instance;

	SortedDictionary<int, List<MapObject>> _units;
	SortedDictionary<int, List<MapObject>> _squadUnits;
	SortedDictionary<int, List<MapObject>> _defenders;
	SortedDictionary<int, MapObject> _buildings;
    List<MapObject> _attackerHeroes;
    List<MapObject> _defenderHeroes;

	/// <summary>
	/// Scheduled time of the last pair that Run actually executed; Reset sets it back to 0.
	/// </summary>
	public static long LastPerformedActionTime = 0;

	PriorityQueueB<ObjectActionTimePair> _actionsQueue;

    ObjectActionTimePairComparer _comparer = new ObjectActionTimePairComparer();

    AI ()
    {
        _actionsQueue = new PriorityQueueB<ObjectActionTimePair>(_comparer);
    }

    /// <summary>
    /// Chaining to the parameterless constructor builds the queue before Init calls Clear on it.
    /// </summary>
    AI(SortedDictionary<int, List<MapObject>> units, SortedDictionary<int, MapObject> buildings, SortedDictionary<int, List<MapObject>> squadUnits, SortedDictionary<int, List<MapObject>> defenders, List<MapObject> attackerHeroes, List<MapObject> defenderHeroes)
        : this()
    {
		Init (units, buildings, squadUnits, defenders, attackerHeroes, defenderHeroes);
    }

	public static bool DoNotCut = true;

    public static AI GetInstance()
    {
        if (_instance == null)
        {
            _instance = new AI();

        }

        return _instance;
    }

	/// <summary>
	/// The arguments are used only when no instance exists yet; an existing instance keeps its old
	/// collections until Init is called.
	/// </summary>
	public static AI GetInstance(SortedDictionary<int, List<MapObject>> units, SortedDictionary<int, MapObject> buildings, SortedDictionary<int, List<MapObject>> squadUnits, SortedDictionary<int, List<MapObject>> defenders, List<MapObject> attackerHeroes, List<MapObject> defenderHeroes)
    {
        if (_instance == null)
        {
            _instance = new AI(units, buildings, squadUnits, defenders, attackerHeroes, defenderHeroes);
        }

        return _instance;
    }

    public static void Reset()
    {
        _instance = null;
        LastPerformedActionTime = 0;
    }

    public void EnqueueAction(ObjectActionTimePair action)
	{
		_actionsQueue.Push(action);
		// Run clears this flag just before it executes the pair.
		action.Obj.ActionPlanned = true;
    }

	public void Init(SortedDictionary<int, List<MapObject>> units, SortedDictionary<int, MapObject> buildings, SortedDictionary<int, List<MapObject>> squadUnits, SortedDictionary<int, List<MapObject>> defenders, List<MapObject> attackerHeroes, List<MapObject> defenderHeroes)
	{
		_actionsQueue.Clear();

        _units = units;
        _buildings = buildings;
        _squadUnits = squadUnits;
        _defenders = defenders;
        _attackerHeroes = attackerHeroes;
        _defenderHeroes = defenderHeroes;
	}

    public void SetTargets()
    {
		// Only attacker buildings receive the unit, squad and attacker-hero collections, but every
		// building receives the defenders.
		foreach(MapObject building in _buildings.Values)
		{
			if (building is AttackerBattleMapObject)
			{
				AttackerBattleMapObject attacker = building as AttackerBattleMapObject;

				attacker.UnitsTargets = _units;
				attacker.SquadUnitsTargets = _squadUnits;
                attacker.AttackerHeroes = _attackerHeroes;
			}

			building.SetDefenders(_defenders);
		}

        SetTargetsForUnits(_units);
        SetTargetsForUnits(_squadUnits);
        SetTargetsForUnits(_defenders);

        SetTargetsForUnitsLIST(_attackerHeroes);
        SetTargetsForUnitsLIST(_defenderHeroes);
    }

    private void SetTargetsForUnits(SortedDictionary<int, List<MapObject>> units)
    {
        foreach (int Lvl in units.Keys)
        {
            SetTargetsForUnitsLIST(units[Lvl]);
        }
    }
    private void SetTargetsForUnitsLIST(List<MapObject> units)
    {
        foreach (MapObject unit in units)
        {
            SetTargetForOneUnit(unit);
        }
    }

	/// <summary>
	/// Each unit passed here must be an AttackerBattleMapObject, or the as cast gives null and the
	/// first assignment throws.
	/// </summary>
	public void SetTargetForOneUnit(MapObject unit)
	{
		(unit as AttackerBattleMapObject).UnitsTargets = _units;
		(unit as AttackerBattleMapObject).SquadUnitsTargets = _squadUnits;
		(unit as AttackerBattleMapObject).DefendersUnitsTargets = _defenders;
		(unit as AttackerBattleMapObject).BuildingsTargets = _buildings;
        (unit as AttackerBattleMapObject).AttackerHeroes = _attackerHeroes;
        (unit as AttackerBattleMapObject).DefenderHeroes = _defenderHeroes;
	}

	/// <summary>
	/// Shifts the time of queued pairs by add ms, but only for objects in the stopped builder state
	/// or the idle turret state, and copies the new time into the object's NextAction.
	/// </summary>
	public void AddTimeToAllActions(long add)
	{
	    for (int i = 0; i < _actionsQueue.Count; i++)
	    {
	        var obat = _actionsQueue[i];
            // Pairs without an object or a next action are left unchanged.
            if (obat.Obj == null || obat.Obj.NextAction == null)
                continue;
		    if (obat.Obj.ObjState is BuilderSceneStoppedState || obat.Obj.ObjState is TurretIdleState)
		    {
                obat.At = obat.At + add;
                if(obat.Obj != null && obat.Obj.NextAction!=null)
			        obat.Obj.NextAction.At = obat.At;
                _actionsQueue[i] = obat;
		    }
	    }
	}

	public void ClearQueue()
	{
		_actionsQueue.Clear();
	}

	public void Run(long limitTime = long.MaxValue)
	{
	    if (_actionsQueue.Count == 0) return;

	    // Caps the time Run may reach: with limitTime 5000 and Now 7000, only pairs due at or
	    // before 5000 run.
	    long at = Math.Min(limitTime, GameObjectState.Now());

	    ObjectActionTimePair pair = _actionsQueue.Peek();
		while (pair.At <= at)
		{
		    pair = _actionsQueue.Pop();
		    // While a battle view exists and its battle has begun, pairs flagged DoNotCallInBattle
		    // are popped and dropped without updating, and their ActionPlanned stays true.
		    if (!(pair.DoNotCallInBattle && MonoSingleton<App>.get.BattleMapView != null && MonoSingleton<App>.get.BattleMapView.BattleBegan))
		    {
		        pair.Obj.ActionPlanned = false;
		        // The object is updated at the pair's scheduled time, not the current time, so
		        // late pairs run in time order.
		        pair.Obj.Update(pair.At, true);
		        LastPerformedActionTime = pair.At;
		    }

		    // Stops before Peek would be called on an empty queue.
		    if (_actionsQueue.Count == 0) break;
            pair = _actionsQueue.Peek();
		}
	}
}
