/*
 * A building whose splash step launches a bouncer bullet at the current Target instead of
 * splashing. The bullet starts at the first shot point, or at the grid position, and is given this
 * building's damage and code.
 */
using static AI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Bouncer : AttackerBattleMapObject
{
    protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
    {
        if (Target == null)
        {
            zalleZo.Warn(this, "WARN: Trying to deal damage without having a target");
            return;
        }

        if (!(Target is BattleMapObject))
        {
            zalleZo.Warn(this, string.Format("Target is not BattleMapObject. Target is {0}. Attacker is {1}. Attacker ObjId {2}", Target, this, ObjectId));
            return;
        }

        // A target that cannot currently be targeted gets no bullet.
        if (!Target.CanBeTarget())
        {
            return;
        }

        BattleMapView view = MonoSingleton<App>.Instance.BattleMapView;
        var pos = ShotPoints != null && ShotPoints.Length > 0 ? ShotPoints[0].position : Position.ToVector3_XZ();
        // The bullet type comes from the BulletItemCode property. If the spawned unit is not a
        // BouncerBullet, the cast gives null and nothing is fired.
        var bullet = view.AddUnitToBattle((int)Properties.GetValueOrDefault("BulletItemCode", -1),
        time,
            Position, Position, true, true, false, false, false, true, pos) as BouncerBullet;
		
        if (bullet != null)
        {
            // The vertical offset keeps the bullet at the shot point's height. Deploy runs before
            // damage and target are set.
            bullet.PositionOffset = new Vector3(0.0f, pos.y, 0.0f);
            bullet.Position = Position;
            bullet.Deploy(time);
            bullet.SetDamage(Damage);
            bullet.SetAttackerCodeForStats(Code);
            bullet.SetBulletTarget(time, Target);
        }
    }
}
