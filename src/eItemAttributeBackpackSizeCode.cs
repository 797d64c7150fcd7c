/// <summary>
/// The value of the backpack_size attribute (LootTable reads pockets as 1 .. large as 4); larger
/// packs compare greater.
/// </summary>
public enum eItemAttributeBackpackSizeCode
{
	ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_NONE = 0,
	ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_POCKETS = 1,
	ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_SMALL = 2,
	ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_MEDIUM = 3,
	ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_LARGE = 4
}
