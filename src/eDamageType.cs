/// <summary>
/// What dealt the damage; DeathReasonsLoader maps the death reason causes onto it and
/// TakeDamageNetMsg sends it as a byte.
/// </summary>
public enum eDamageType
{
	eDamageType_EmptyHand,
	eDamageType_Bite,
	eDamageType_Sharp,
	eDamageType_Blunt,
	eDamageType_Projectile,
	eDamageType_Fall,
	eDamageType_Infection,
	eDamageType_Starved
}
