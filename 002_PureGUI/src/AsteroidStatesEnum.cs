/// <summary>
/// Numeric states of an asteroid in the world model; 6, 7 and 10 are also Asteroid's constants,
/// and 8 and 9 are the states MapObject maps to the captured and pirates states.
/// </summary>
public enum AsteroidStatesEnum
{
	EMPTY_ASTEROID_STATE = 6,
	ACTIVE_CAMPAIGN_ASTEROID_STATE = 7,
	CAPTURED_RESOURCE_ASTEROID_STATE = 8,
	CAPTURED_PIRATES_ASTEROID_STATE = 9,
	ACTIVE_BOSS_CAMPAIGN_ASTEROID_STATE = 10,
	ACTIVE_QUEST_ASTEROID_STATE = 11
}
