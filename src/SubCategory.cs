/// <summary>
/// One child of a Category: an entity or category name, its weight in the random choice and an
/// optional subgroup.
/// </summary>
public class SubCategory {
	public string name;
	public float freq;
	public string subgroup;

	public SubCategory() {
	}
}
