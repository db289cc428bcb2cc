/*
 * Two empty BattleViewHelperBase subclasses, one for siege battles and one for siege replays.
 */
using UnityEngine;


public class SiegeBattleViewHelper : BattleViewHelperBase
{
}

public class SiegeReplayViewHelper : BattleViewHelperBase
{
}
