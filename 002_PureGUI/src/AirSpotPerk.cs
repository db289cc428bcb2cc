/// <summary>
/// Air-strike attack: outside campaign defence it picks a building lying under Position, skipping
/// untriggered sentry cannons and bombs, decor, obstacles and statues, attacks that target, then
/// deals splash damage to defenders.
/// </summary>
public class AirSpotPerk : Perk
{
    /// <summary>
    /// Нанесение урона (если перк)
    /// Здесь определяется список целей исходя, из типа перка (бомба бочка и т.д.)
    /// </summary>
    protected override void PerformAttack(long time)
    {
        if (!ClassSingleton<LibModel>.get.CampaignDefence)
        {
            foreach (MapObject value in BuildingsTargets.Values)
            {
                if (value is SentryCannon && !(value as SentryCannon).Triggered)
                {
                    continue;
                }

                var type = value.GetObjectType();
                if (type == MapObjectType.Bomb || type == MapObjectType.Decor || type == MapObjectType.Obstacle ||
                    type == MapObjectType.Statue)
                {
                    continue;
                }

                // The first qualifying building in dictionary enumeration order that contains
                // Position becomes the target.
                if (value.CoordIsInsideObject(Position, true))
                {
                    Target = value;
                    break;
                }
            }
        }
        else
        {
            // In campaign defence no building is chosen, so AttackCurrentTarget runs with a null
            // Target.
            Target = null;
        }

        AttackCurrentTarget(time, UnitIndex, Position);
        // Target is reset after each step, so none remains set once the attack finishes.
        Target = null;

        DealSplashDamageForDefenders(time, Position);
        Target = null;
    }
}
