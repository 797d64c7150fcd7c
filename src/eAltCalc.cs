/// <summary>
/// Names three internal, implicitly numbered ways of computing eAltCalc: a point case and two
/// lowest cases.
/// </summary>
enum eAltCalc {
	AltCalc_Point,
	AltCalc_lowest_1,
	AltCalc_lowest_2
}
