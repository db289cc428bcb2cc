/// <summary>
/// Handler that receives a SquadWarAsteroid and an int unit code.
/// </summary>
public delegate void CallbackSquadWarAsteroidUnit(SquadWarAsteroid asteroid, int unitCode);
