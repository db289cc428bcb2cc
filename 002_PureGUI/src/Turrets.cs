/// <summary>
/// Turret type IDs, where LightTurret is 10101.
/// </summary>
public enum Turrets
{
    LightTurret = 10101,
}
