/// <summary>
/// Lists the states an AI-driven character can be in, numbered implicitly from 0 to 17, so Ais_Idle
/// is the default value and Ais_Player is the last.
/// </summary>
public enum eAIState {
	Ais_Idle,
	Ais_Wander,
	Ais_Alert,
	Ais_PositionAggro,
	Ais_WaypointAggro,
	Ais_StraightLineAggro,
	Ais_Attacking,
	Ais_AttackingDoorOrWindow,
	Ais_Biting,
	Ais_Fleeing,
	Ais_Incubate,
	Ais_VaultingOverFence,
	Ais_VaultingToPlatform,
	Ais_VaultingWindow,
	Ais_Knockbacking,
	Ais_Dying,
	Ais_Dead,
	Ais_Player
};
