/// <summary>
/// Item type of a loot table row. The value is the index of the type in LootEntry.itemCodeStrings
/// (LootTable casts the index), so the order must follow that table. The worn types share their
/// names with the worn slots of eEquipmentSlotType.
/// </summary>
public enum eItemCode
{
	ITEM_CODE_NONE = 0,
	ITEM_CODE_OUTER_CHEST = 1,
	ITEM_CODE_INNER_CHEST = 2,
	ITEM_CODE_LEGS = 3,
	ITEM_CODE_HEAD = 4,
	ITEM_CODE_NECK = 5,
	ITEM_CODE_HANDS = 6,
	ITEM_CODE_FEET = 7,
	ITEM_CODE_WRIST = 8,
	ITEM_CODE_FACE = 9,
	ITEM_CODE_BACKPACK = 10,
	ITEM_CODE_BELT = 11,
	ITEM_CODE_EYEWEAR = 12,
	ITEM_CODE_BLUNT_ONE_HANDED = 13,
	ITEM_CODE_BLUNT_TWO_HANDED = 14,
	ITEM_CODE_SHARP_ONE_HANDED = 15,
	ITEM_CODE_SHARP_TWO_HANDED = 16,
	ITEM_CODE_GUN_HANDGUN = 17,
	ITEM_CODE_GUN_SHOTGUN = 18,
	ITEM_CODE_GUN_RIFLE = 19,
	ITEM_CODE_GUN_BOW = 20,
	ITEM_CODE_QUICKSLOT = 21,
	ITEM_CODE_FOOD = 22,
	ITEM_CODE_MAP = 23,
	ITEM_CODE_MISC = 24,
}
