/// <summary>
/// How WorldRect.randomPositionInRectangle spreads its points.
/// </summary>
public enum eDistributionStyle
{
	DistribStyle_CenterBiased,
	DistribStyle_ClumpyDistributionKm,
	DistribStyle_ClumpyDistribution100m
}
