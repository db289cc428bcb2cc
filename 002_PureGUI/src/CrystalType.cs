/// <summary>
/// The crystals that statues cost and give back, by the names the configs use.
/// </summary>
public enum CrystalType
{
	none,
	entity_fr,
	entity_sh,
	entity_cr,
	shadow_fr,
	shadow_sh,
	shadow_cr,
	impulse_fr,
	impulse_sh,
	impulse_cr,
	spirit_fr,
	spirit_sh,
	spirit_cr,
	statue_booster
}
