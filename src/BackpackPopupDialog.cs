using System;
using UnityEngine;

/// <summary>
/// The backpack screen. It lives on its own object, which is only active while the screen is
/// shown. It shows the local player's inventory: the worn items, the hand item of the active item
/// set and the backpack grid. Clicking an item in the grid equips it (hand or worn slot); clicking
/// the hand item or a worn item puts it back in the grid. The grid size follows the worn
/// backpack's backpack_size.
/// </summary>
public class BackpackPopupDialog : MonoBehaviour
{
	public static BackpackPopupDialog thisInstance = null;
	public static bool visible = false;

	// The grid PlayerInventory fits items into: the worn backpack's, also for an inventory just
	// loaded, before the screen is first shown.
	public static eBackpackDisplaySize gridSize
	{
		get { return wornBackpackSize(); }
	}
	// The grid of the backpack worn now (the same value; PlayerInventory.canChangeBackpack reads it).
	public eBackpackDisplaySize backpackDisplaySize
	{
		get { return wornBackpackSize(); }
	}

	// The item sets (keys 1 and 2): the hand item of each. The active set's item is in the right
	// hand; the other sets' items are kept in slot NONE, out of the grid. A newly loaded inventory
	// rebuilds them on the next use.
	public static PlayerInventoryItem[] sets
	{
		get
		{
			syncItemSets();
			return itemSets;
		}
	}
	public static int activeSet = 0;
	private static PlayerInventoryItem[] itemSets = new PlayerInventoryItem[2];
	// The inventory the sets were taken from.
	private static PlayerInventory setsInventory = null;

	public int GuiDepth = 1;
	public int cellSize = 40;

	private void Awake()
	{
		thisInstance = this;
	}

	public static void showBackpack()
	{
		thisInstance.gameObject.SetActive(true);
		checkEquippedBackpack();
		visible = true;
	}

	public static void hideBackpack()
	{
		visible = false;
		thisInstance.gameObject.SetActive(false);
	}

	/// <summary>
	/// Brings the screen in line with the local inventory: the item sets (the hand item is taken
	/// in hand). The grid size always follows the worn backpack.
	/// </summary>
	public static void checkEquippedBackpack()
	{
		syncItemSets();
	}

	/// <summary>
	/// The grid of the worn backpack: small 10x4, medium 10x8, large 10x12, none (or any other
	/// size) the 3x4 pockets.
	/// </summary>
	private static eBackpackDisplaySize wornBackpackSize()
	{
		PlayerInventoryItem pack = findWornBackpack();
		if (pack == null)
			return eBackpackDisplaySize.eBackpackDisplaySize_Pockets;
		eItemAttributeBackpackSizeCode code = (eItemAttributeBackpackSizeCode)pack.lootEntry.getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_BACKPACK_SIZE, 0);
		if (code == eItemAttributeBackpackSizeCode.ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_SMALL)
			return eBackpackDisplaySize.eBackpackDisplaySize_Single;
		if (code == eItemAttributeBackpackSizeCode.ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_MEDIUM)
			return eBackpackDisplaySize.eBackpackDisplaySize_Double;
		if (code == eItemAttributeBackpackSizeCode.ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_LARGE)
			return eBackpackDisplaySize.eBackpackDisplaySize_Triple;
		return eBackpackDisplaySize.eBackpackDisplaySize_Pockets;
	}

	/// <summary>
	/// Switches to the next item set: the hand item is put aside and the next set's item taken in
	/// hand.
	/// </summary>
	public void changeItemSet()
	{
		PlayerInventoryItem[] sets = BackpackPopupDialog.sets;
		PlayerInventory inv = LocalPlayerManager.p.inventory;

		inv.StartBatch();
		PlayerInventoryItem old = sets[activeSet];
		if (old != null)
		{
			old.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE;
			unequipped(old, eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT);
			inv.Changed();
		}
		activeSet = (activeSet + 1) % sets.Length;
		PlayerInventoryItem hand = sets[activeSet];
		if (hand != null)
		{
			hand.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT;
			equipped(hand);
			inv.Changed();
		}
		inv.EndBatch();

		DebugConsole.Log("Item set " + (activeSet + 1));
	}

	void OnGUI()
	{
		GUI.depth = GuiDepth;

		if (!visible)
			return;

		if (TDLMenuCommon.thisInstance.tdlSkin != null)
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;

		PlayerInventory inv = LocalPlayerManager.p.inventory;
		int cols, rows;
		gridDimensions(gridSize, out cols, out rows);

		float width = Mathf.Max(cols * cellSize, 400) + 20;
		Rect area = new Rect(Screen.width / 2 - width / 2, 60, width, 30 + 26 * (countWorn() + 6) + rows * cellSize + 40);
		GUI.Box(area, "Backpack");
		float x = area.x + 10;
		float y = area.y + 30;
		float w = width - 20;

		// Actions are taken after drawing, so nothing changes under the loops.
		PlayerInventoryItem use = null;
		PlayerInventoryItem takeOff = null;
		bool nextSet = false;
		bool close = false;

		// ---- Worn
		GUI.Label(new Rect(x, y, w, 24), "Worn");
		y += 26;
		bool anyWorn = false;
		foreach (PlayerInventoryItem i in inv)
		{
			if (isWorn(i))
			{
				anyWorn = true;
				if (GUI.Button(new Rect(x, y, w, 24), slotName(i.inSlot) + ": " + itemLabel(i)))
					takeOff = i;
				y += 26;
			}
		}
		if (!anyWorn)
		{
			GUI.Label(new Rect(x, y, w, 24), "Nothing worn");
			y += 26;
		}

		// ---- Hand of the active item set
		GUI.Label(new Rect(x, y, w / 2, 24), "Item set " + (activeSet + 1) + " of " + sets.Length);
		if (GUI.Button(new Rect(x + w / 2, y, w / 2, 24), "Change item set"))
			nextSet = true;
		y += 26;
		PlayerInventoryItem hand = sets[activeSet];
		if (hand == null)
			GUI.Label(new Rect(x, y, w, 24), "Hand: empty");
		else if (GUI.Button(new Rect(x, y, w, 24), "Hand: " + itemLabel(hand)))
			takeOff = hand;
		y += 26;

		// ---- Backpack grid, in sections of 4 rows
		GUI.Label(new Rect(x, y, w, 24), "Backpack " + cols + "x" + rows + " (" + backpackDisplaySize.ToString().Substring("eBackpackDisplaySize_".Length) + ")");
		y += 26;
		for (int s = 0; s < rows; s += 4)
		{
			GUI.Box(new Rect(x, y + s * cellSize, cols * cellSize, 4 * cellSize), String.Empty);
		}
		foreach (PlayerInventoryItem i in inv)
		{
			if (i.inSlot != eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK || i.lootEntry == null)
				continue;
			Rect r = new Rect(x + i.backpackXIdx * cellSize, y + i.backpackYIdx * cellSize, i.lootEntry.inventoryGridWidth * cellSize, i.lootEntry.inventoryGridHeight * cellSize);
			if (GUI.Button(r, itemLabel(i) + " [" + i.backpackXIdx + "," + i.backpackYIdx + " " + i.lootEntry.inventoryGridWidth + "x" + i.lootEntry.inventoryGridHeight + "]"))
				use = i;
		}
		y += rows * cellSize + 6;

		if (GUI.Button(new Rect(x + w - 100, y, 100, 26), "Close"))
			close = true;

		if (use != null || takeOff != null || nextSet || close)
			SfxScripts.PlaySfx("menu_click");
		if (use != null)
			useItem(use);
		if (takeOff != null)
			takeOffItem(takeOff);
		if (nextSet)
			changeItemSet();
		if (close)
			hideBackpack();
	}

	// ---- Equipping

	/// <summary>
	/// From the grid to the hand (weapons; the hand item goes back in the grid) or to its worn slot
	/// (the item worn there goes back in the grid; a backpack must pass canChangeBackpack). Nothing
	/// changes when the item put back finds no room.
	/// </summary>
	private void useItem(PlayerInventoryItem i)
	{
		PlayerInventory inv = LocalPlayerManager.p.inventory;
		int oldX = i.backpackXIdx;
		int oldY = i.backpackYIdx;

		if (i.canGoInSlotType(eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT))
		{
			PlayerInventoryItem old = sets[activeSet];
			i.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT;
			if (old != null)
			{
				if (!putInBackpack(old))
				{
					i.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
					return;
				}
				unequipped(old, eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT);
			}
			sets[activeSet] = i;
			equipped(i);
			inv.Changed();
			return;
		}

		eEquipmentSlotType slot;
		if (!wornSlotFor(i, out slot))
		{
			DebugConsole.Log(itemLabel(i) + " cannot be worn or held.");
			return;
		}
		PlayerInventoryItem current = null;
		foreach (PlayerInventoryItem o in inv)
		{
			if (o.inSlot == slot)
				current = o;
		}
		bool isPack = i.lootEntry.itemCode == eItemCode.ITEM_CODE_BACKPACK;
		if (isPack && !inv.canChangeBackpack(i, current))
		{
			DebugConsole.Log("The backpack cannot be changed: the items in the space it loses must be moved first.");
			return;
		}

		// The grid follows the pack worn: the one taken off is put in the new pack's grid.
		i.inSlot = slot;
		if (current != null)
		{
			current.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE;
			if (!putInBackpack(current))
			{
				current.inSlot = slot;
				i.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
				i.backpackXIdx = oldX;
				i.backpackYIdx = oldY;
				return;
			}
			unequipped(current, slot);
		}
		equipped(i);
		inv.Changed();
	}

	/// <summary>
	/// From the hand or a worn slot back into the first free place of the grid. Taking off the
	/// backpack must pass canChangeBackpack, and the pack itself must then fit in the pockets.
	/// </summary>
	private void takeOffItem(PlayerInventoryItem i)
	{
		PlayerInventory inv = LocalPlayerManager.p.inventory;
		eEquipmentSlotType oldSlot = i.inSlot;
		bool isPack = i.lootEntry.itemCode == eItemCode.ITEM_CODE_BACKPACK;

		if (isPack)
		{
			if (!inv.canChangeBackpack(null, i))
			{
				DebugConsole.Log("The backpack cannot be taken off: the items in the space it loses must be moved first.");
				return;
			}
			// Off the back, so it goes into the pockets' grid.
			i.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE;
		}
		if (!putInBackpack(i))
		{
			i.inSlot = oldSlot;
			return;
		}
		if (sets[activeSet] == i)
		{
			sets[activeSet] = null;
		}
		unequipped(i, oldSlot);
		inv.Changed();
	}

	private static bool putInBackpack(PlayerInventoryItem i)
	{
		int xx, yy;
		if (!LocalPlayerManager.p.inventory.findFit(i.lootEntry, out xx, out yy))
		{
			DebugConsole.Log("No room in the backpack for " + itemLabel(i) + ".");
			return false;
		}
		i.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
		i.backpackXIdx = xx;
		i.backpackYIdx = yy;
		return true;
	}

	private static void equipped(PlayerInventoryItem i)
	{
		LocalPlayerManager.p.itemEquipped(i.inSlot, i);
		// TDLPlayer sets the sight mode from the held item's scope.
		if (PlayerInventoryItem.isWeapon(i.inSlot) && LocalPlayerManager.p.tdlPlayer != null)
		{
			LocalPlayerManager.p.tdlPlayer.itemEquipped(i);
		}
	}

	private static void unequipped(PlayerInventoryItem i, eEquipmentSlotType fromSlot)
	{
		LocalPlayerManager.p.itemUnEquipped(fromSlot, i);
		if (PlayerInventoryItem.isWeapon(fromSlot) && LocalPlayerManager.p.tdlPlayer != null)
		{
			LocalPlayerManager.p.tdlPlayer.itemUnEquipped(i);
		}
	}

	/// <summary>
	/// The sets are not saved: for a newly loaded inventory set 1 holds the right-hand item and
	/// the other sets the items kept in slot NONE, and set 1 is active.
	/// </summary>
	private static void syncItemSets()
	{
		PlayerInventory inv = LocalPlayerManager.p.inventory;
		if (inv == setsInventory)
			return;
		setsInventory = inv;

		for (int s = 0; s < itemSets.Length; s++)
			itemSets[s] = null;
		activeSet = 0;
		int nextIdle = 1;
		foreach (PlayerInventoryItem i in inv)
		{
			if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT && itemSets[0] == null)
			{
				itemSets[0] = i;
			}
			else if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE && nextIdle < itemSets.Length)
			{
				itemSets[nextIdle++] = i;
			}
		}
		if (itemSets[0] != null)
		{
			equipped(itemSets[0]);
		}
	}

	// ---- Queries

	private static bool isWorn(PlayerInventoryItem i)
	{
		return i.inSlot != eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE
			&& i.inSlot != eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK
			&& !PlayerInventoryItem.isWeapon(i.inSlot);
	}

	private static PlayerInventoryItem findWornBackpack()
	{
		foreach (PlayerInventoryItem i in LocalPlayerManager.p.inventory)
		{
			if (isWorn(i) && i.lootEntry.itemCode == eItemCode.ITEM_CODE_BACKPACK)
				return i;
		}
		return null;
	}

	private int countWorn()
	{
		int n = 0;
		foreach (PlayerInventoryItem i in LocalPlayerManager.p.inventory)
		{
			if (isWorn(i))
				n++;
		}
		return n;
	}

	/// <summary>
	/// The worn slot named like the item's loot code (ITEM_CODE_HEAD: EQUIPMENT_SLOT_TYPE_HEAD).
	/// </summary>
	private static bool wornSlotFor(PlayerInventoryItem i, out eEquipmentSlotType slot)
	{
		string name = "EQUIPMENT_SLOT_TYPE_" + i.lootEntry.itemCode.ToString().Substring("ITEM_CODE_".Length);
		if (!Enum.TryParse(name, out slot))
			return false;
		return i.canGoInSlotType(slot) && slot != eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK && !PlayerInventoryItem.isWeapon(slot);
	}

	private static void gridDimensions(eBackpackDisplaySize size, out int cols, out int rows)
	{
		cols = 10;
		rows = 4;
		if (size == eBackpackDisplaySize.eBackpackDisplaySize_Pockets)
			cols = 3;
		else if (size == eBackpackDisplaySize.eBackpackDisplaySize_Double)
			rows = 8;
		else if (size == eBackpackDisplaySize.eBackpackDisplaySize_Triple)
			rows = 12;
	}

	private static string slotName(eEquipmentSlotType slot)
	{
		return slot.ToString().Substring("EQUIPMENT_SLOT_TYPE_".Length).ToLower().Replace('_', ' ');
	}

	/// <summary>
	/// The item's name, with the rounds loaded for a gun and the count for ammo.
	/// </summary>
	private static string itemLabel(PlayerInventoryItem i)
	{
		if (i.lootEntry == null)
			return i.entityName;
		if (i.lootEntry.isGun)
			return i.lootEntry.itemName + " (" + i.ammoSum() + " rounds)";
		if (i.lootEntry.isAmmo)
			return i.lootEntry.itemName + " x" + (int)i.var1;
		return i.lootEntry.itemName;
	}
}
