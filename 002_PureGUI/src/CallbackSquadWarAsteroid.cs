/// <summary>
/// Handler that receives one SquadWarAsteroid and returns nothing.
/// </summary>
public delegate void CallbackSquadWarAsteroid(SquadWarAsteroid asteroid);
