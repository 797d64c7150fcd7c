using System;
using UnityEngine;

/// <summary>
/// One entry of a player's inventory: the item (entity and loot table row), where it is (a worn
/// or hand slot, or a cell of the backpack grid) and its counters. These are fields, not
/// properties, because PlayerInventory parses into them with out.
/// </summary>
public class PlayerInventoryItem
{
	public int worldObjectUID;
	public string entityName;
	public Entity entity;
	public LootEntry lootEntry;

	// var1 is the stack count of ammo (one round is taken per reload step); var2 is a spare value.
	public float var1 = 0.0f;
	public float var2 = 0.0f;

	// Rounds in each gun magazine, or null for items that are not guns.
	public int[] ammo;
	public int currentMagazineIdx = 0;

	// Top-left cell of the item in the backpack grid; only meaningful while inSlot is INBACKPACK.
	public int backpackXIdx = 0;
	public int backpackYIdx = 0;

	public eEquipmentSlotType inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE;

	public PlayerInventoryItem()
	{
	}

	public static bool isWeapon(eEquipmentSlotType slot)
	{
		return slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON
			|| slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT
			|| slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT;
	}

	private bool isTwoHanded
	{
		get
		{
			eItemCode c = lootEntry.itemCode;
			return c == eItemCode.ITEM_CODE_BLUNT_TWO_HANDED || c == eItemCode.ITEM_CODE_SHARP_TWO_HANDED
				|| c == eItemCode.ITEM_CODE_GUN_SHOTGUN || c == eItemCode.ITEM_CODE_GUN_RIFLE || c == eItemCode.ITEM_CODE_GUN_BOW;
		}
	}

	private bool isHandHeld
	{
		get
		{
			// Melee weapons and guns: blunt_onehanded .. gun_bow in the loot table's code list.
			return lootEntry.itemCode >= eItemCode.ITEM_CODE_BLUNT_ONE_HANDED && lootEntry.itemCode <= eItemCode.ITEM_CODE_GUN_BOW;
		}
	}

	/// <summary>
	/// Anything goes in the backpack. Weapon slots take melee weapons and guns, the left hand only
	/// one-handed ones. A worn slot takes the item whose loot code has the slot's name, e.g.
	/// ITEM_CODE_HEAD goes in EQUIPMENT_SLOT_TYPE_HEAD.
	/// </summary>
	public bool canGoInSlotType(eEquipmentSlotType slot)
	{
		if (lootEntry == null)
			return false;

		if (slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK)
			return true;
		if (slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE)
			return false;
		if (slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT)
			return isHandHeld && !isTwoHanded;
		if (isWeapon(slot))
			return isHandHeld;

		return slot.ToString().Substring("EQUIPMENT_SLOT_TYPE_".Length) == lootEntry.itemCode.ToString().Substring("ITEM_CODE_".Length);
	}

	/// <summary>
	/// Whether the cells this item covers in the backpack, from (backpackXIdx, backpackYIdx) over
	/// its loot grid width and height, meet the inclusive box x1..x2, y1..y2.
	/// </summary>
	public bool overlapsGrid(int x1, int y1, int x2, int y2)
	{
		int ix2 = backpackXIdx + lootEntry.inventoryGridWidth - 1;
		int iy2 = backpackYIdx + lootEntry.inventoryGridHeight - 1;

		return !(ix2 < x1 || backpackXIdx > x2 || iy2 < y1 || backpackYIdx > y2);
	}

	public int ammoSum()
	{
		if (ammo == null)
			return 0;

		int sum = 0;
		for (int i = 0; i < ammo.Length; i++)
			sum += ammo[i];
		return sum;
	}
}
