/// <summary>
/// Numeric state of the player's asteroid in the world model while pirates hold it (the state
/// MapObject maps to PiratesAsteroidState), so a battle there recaptures it.
/// </summary>
public enum AsteroidState
{
	recapturing = 9
}
