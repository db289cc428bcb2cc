/*
 * Packages a campaign defence battle result into a "campaign_defence_battle" request: damage done,
 * lost defenders, hero damage, shot counts of limited-shot towers, mission code, asteroid id and
 * the one-star flag.
 */
using System.Collections.Generic;

public class CampaignDefenceBattleAction : ActionBase
{
    public CampaignDefenceBattleAction(Dictionary<string, int> damageDone, Dictionary<int, int> lostDefenders, Dictionary<int, int> defenderHeroesDamage, List<TowerWithLimitedShots> towersWithLimitedShots, int asteroidId, int missionCode, bool oneStar) 
        : base(40101, -1, 1, 0)
    {
        // The optional maps and tower list are sent only when supplied, while damage_done is added
        // even if it is null.
        if (lostDefenders != null)
            AddParameter("lost_defenders", lostDefenders);
        if (defenderHeroesDamage != null)
            AddParameter("defender_heroes_damage", defenderHeroesDamage);

        AddParameter("damage_done", damageDone);
        if (towersWithLimitedShots != null)
        {
            Dictionary<int, int> prismaticsShots = new Dictionary<int, int>();
            // Keyed by tower ObjectId; two towers with the same ObjectId make Dictionary.Add
            // throw.
            for (int i = 0; i < towersWithLimitedShots.Count; i++)
                prismaticsShots.Add(towersWithLimitedShots[i].ObjectId, towersWithLimitedShots[i].AttacksCounterProp);

            AddParameter("prismatics_shots", prismaticsShots);
        }
        AddParameter("mission", missionCode);
        AddParameter("asteroid_id", asteroidId);
        AddParameter("one_star", oneStar);
    }

    public override string ActionName { get { return "campaign_defence_battle"; } }
}
