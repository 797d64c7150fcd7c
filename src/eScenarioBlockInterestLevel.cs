/// <summary>
/// Members count up from None as 0, so later members mean a higher interest level.
/// </summary>
public enum eScenarioBlockInterestLevel
{
	eScenarioBlockInterestLevel_None,
	eScenarioBlockInterestLevel_Token,
	eScenarioBlockInterestLevel_Far,
	eScenarioBlockInterestLevel_Near,

	eScenarioBlockInterestLevel_Count	//not an interest level, only for array sizes

}
