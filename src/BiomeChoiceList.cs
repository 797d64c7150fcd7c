using System.Collections.Generic;

/// <summary>
/// The biomes a zone may get, each weighted by its percent.
/// </summary>
public class BiomeChoiceList {
	public List<ZoneBiomeAttrs> choices = new List<ZoneBiomeAttrs>();
	public float totalPercent = 0;

	public BiomeChoiceList() {
	}

	public void addChoice(ZoneBiomeAttrs zba) {
		choices.Add(zba);
		totalPercent += zba.percent;
	}

	/// <summary>
	/// A choice drawn with probability percent / totalPercent; null when the list is empty.
	/// </summary>
	public ZoneBiomeAttrs chooseBiome(RandomGenerator rand) {
		if (choices.Count == 0) {
			return null;
		}
		float pick = rand.nextFloatInRange(0, totalPercent);
		float sum = 0;
		foreach (ZoneBiomeAttrs zba in choices) {
			sum += zba.percent;
			if (pick < sum) {
				return zba;
			}
		}
		return choices[choices.Count - 1];
	}
}
