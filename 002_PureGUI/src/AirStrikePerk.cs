using System;
using System.Collections.Generic;

/// <summary>
/// Perk that sends rockets at cells drawn around its position within RandomRadius. The draws use
/// the perk's seeded generator, so a replay strikes the same cells. TimePairCoords tells when and
/// where each rocket lands; the first lands when the perk attacks, the next BurstSpeed apart.
/// </summary>
public class AirStrikePerk : Perk
{
	public List<AtCoordPair> TimePairCoords = new List<AtCoordPair>();

	public override void Deploy(long time)
	{
		base.Deploy(time);
		if (!IsDeployed)
		{
			return;
		}
		TimePairCoords.Clear();
		int rockets = Math.Max(BurstCount, 1);
		for (int i = 0; i < rockets; i++)
		{
			Int2 coord = new Int2(Position.x + Rnd.Next(-RandomRadius, RandomRadius + 1), Position.y + Rnd.Next(-RandomRadius, RandomRadius + 1), true);
			TimePairCoords.Add(new AtCoordPair { At = time + ActivationTime + i * BurstSpeed, Coord = coord, Period = BurstSpeed });
		}
	}

	protected override void PerformAttack(long time)
	{
		for (int i = 0; i < TimePairCoords.Count; i++)
		{
			DealSplashDamageForDefenders(time, TimePairCoords[i].Coord);
		}
	}
}
