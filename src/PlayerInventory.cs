/*
 * Holds a player's inventory items, reads and writes them as XML, and answers grid-placement,
 * backpack-change, equipment and ammo queries over them. Items arrive through loadFromDoc from a
 * string, a document or the per-player file, and are written back by dumpToDoc. Changes made
 * through AddItem, RemoveItem or Changed set hasChanged and call FlushIf. FlushIf sends the
 * inventory to the server on a client, or writes the file otherwise. StartBatch and EndBatch hold
 * back that flush so several edits are flushed once, and the ammo methods wrap their paired
 * changes this way.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PlayerInventory : IEnumerable
{
	/// <summary>
	/// Selects the save file: getInventoryFilePathAndName builds the name from this value.
	/// </summary>
	public UInt64 SteamGamerUid = 0;
    /// <summary>
    /// Set by every mutating call and cleared only after a successful send or disk write, so an
    /// edit made while batched is flushed by the last EndBatch.
    /// </summary>
    private bool hasChanged = false;
    /// <summary>
    /// Nesting depth of StartBatch calls; FlushIf does nothing while it is above zero.
    /// </summary>
    private int inBatch=0;
    private List<PlayerInventoryItem> items = new List<PlayerInventoryItem>();

    public PlayerInventory()
    {
    }
    /// <summary>
    /// Parses inventory XML received over the network and loads it, replacing any items.
    /// </summary>
    public PlayerInventory(string xmlString)
	{
		// Labels the source as network data in XMLHelpers.currentFileName before parsing.
		XMLHelpers.currentFileName = "Network Data";
		XmlDocument doc = new XmlDocument ();
		// Data from a peer: no DTD and no resolver, so no entity is expanded or fetched.
		XmlReaderSettings settings = new XmlReaderSettings ();
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		doc.Load (XmlReader.Create (new StringReader (xmlString), settings));
		loadFromDoc (doc);
	}
    public PlayerInventory(XmlDocument doc)
    {
        loadFromDoc(doc);
    }
    /// <summary>
    /// Loads the player's file if it exists; otherwise the inventory stays empty with no error.
    /// </summary>
    public PlayerInventory(UInt64 steamGamerUid)
    {
        SteamGamerUid = steamGamerUid;
        loadFromDiskIf();
    }
	/// <summary>
	/// Enumerates the live list, so adding or removing items inside a foreach over this inventory
	/// makes List's enumerator throw.
	/// </summary>
	public System.Collections.IEnumerator GetEnumerator()
	{
		return items.GetEnumerator();
	}
    /// <summary>
    /// Replaces all items with those read from top-level "inventory" elements. Each "item" child
    /// becomes one entry, and unknown element names are skipped. Items are added with AddItemRaw,
    /// so loading neither sets hasChanged nor flushes.
    /// </summary>
    public void loadFromDoc(XmlDocument doc)
    {
        // Cleared first, so an exception partway through leaves only the items parsed before it.
        items.Clear();

        foreach (XmlNode inventoryTag in doc.ChildNodes)
        {
            if (inventoryTag.Name == "inventory")
            {
                foreach (XmlNode itemNode in inventoryTag.ChildNodes)
                {
                    if (itemNode.Name == "item")
                    {
                        PlayerInventoryItem newEntry = new PlayerInventoryItem();

                        XmlAttribute itemInfo = itemNode.Attributes["entity"];
                        if (itemInfo == null)
                        {
                            // An item with no entity attribute aborts the whole load.
                            throw new TDLFileDataException("Invalid player inventory entry, no name.");
                        }
                        newEntry.entityName = itemInfo.Value;
                        newEntry.entity = Entity.GetEntityByName(newEntry.entityName);

                        itemInfo = itemNode.Attributes["v1"];
                        if (itemInfo != null)
                        {
                            // TryParse leaves 0 in the field when the text is not a number, so
                            // malformed values read as 0 rather than failing.
                            float.TryParse(itemInfo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out newEntry.var1);
                        }
                        itemInfo = itemNode.Attributes["v2"];
                        if (itemInfo != null)
                        {
                            float.TryParse(itemInfo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out newEntry.var2);
                        }
						itemInfo = itemNode.Attributes["mag"];
						if (itemInfo != null)
						{
							int.TryParse(itemInfo.Value, out newEntry.currentMagazineIdx);
						}
						itemInfo = itemNode.Attributes["bpX"];
						if (itemInfo != null)
						{
							int.TryParse(itemInfo.Value, out newEntry.backpackXIdx);
						}
						itemInfo = itemNode.Attributes["bpY"];
						if (itemInfo != null)
						{
							int.TryParse(itemInfo.Value, out newEntry.backpackYIdx);
						}

                        // A missing or non-numeric inSlot leaves the item's default slot.
                        itemInfo = itemNode.Attributes["inSlot"];
                        int inSlotInt;
                        if (itemInfo != null && int.TryParse(itemInfo.Value, out inSlotInt))
                        {
                            newEntry.inSlot = (eEquipmentSlotType)inSlotInt;
                        }

						// An ammoSize of 0 yields an empty array, not null; dumpToDoc writes "0"
						// for a null array, so null becomes int[0] after a round trip.
						itemInfo = itemNode.Attributes["ammoSize"];
						if (itemInfo != null)
						{
							int size = 0;
							if (int.TryParse(itemInfo.Value, out size) && size >= 0)
							{
								// Capped at the child count; e.g. ammoSize 3 with two children
								// gives an array of length 2.
								size = Math.Min(size, itemNode.ChildNodes.Count);
								newEntry.ammo = new int[size];
								int arrayPos=0;
								foreach (XmlNode ammoNode in itemNode.ChildNodes)
								{
									if (ammoNode.Name == "ammo")
									{
										int bullets=0;
										itemInfo = ammoNode.Attributes["bullets"];
										if (itemInfo != null)
										{
											int.TryParse(itemInfo.Value, out bullets);
										}

										if (newEntry.ammo.Length>arrayPos)
										{
											newEntry.ammo[arrayPos] = bullets;
										}
									}
									// Advances on every child node, not only "ammo", so a bullet
									// count lands at its node's position among all children, and
									// counts past the array length are dropped.
									arrayPos++;
								}
							}
						}

						// Keeps the magazine index usable for indexing; e.g. mag 5 with two
						// magazines becomes 0.
						if (newEntry.ammo != null && (newEntry.currentMagazineIdx < 0 || newEntry.currentMagazineIdx >= newEntry.ammo.Length))
						{
							newEntry.currentMagazineIdx = 0;
						}

                        // World object UIDs are not stored in the XML, so every load assigns fresh
                        // ones.
                        newEntry.worldObjectUID = WorldObject.getNextUid();
                        if (LootTable.loots.ContainsKey(newEntry.entityName))
                        {
                            newEntry.lootEntry = LootTable.loots[newEntry.entityName];
                        }
                        else
                        {
                            // Entries missing from the loot table keep a null lootEntry. isClear
                            // logs an error for these; they block no backpack cell.
                            newEntry.lootEntry = null;
                        }

                        AddItemRaw(newEntry);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes a declaration, an "inventory" root and one "item" element per entry into doc.
    /// XmlDocument allows a single root element, so doc should be empty. The steamId and gamertag
    /// come from the local player, not from SteamGamerUid.
    /// </summary>
    public void dumpToDoc(XmlDocument doc)
    {
        doc.PrependChild(doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
        XmlElement rootElement = doc.CreateElement("inventory");
		rootElement.SetAttribute("steamId", LocalPlayerManager.p.steamUid.ToString());
		rootElement.SetAttribute("gamertag", LocalPlayerManager.p.gamerTag);

        doc.AppendChild(rootElement);

        foreach (PlayerInventoryItem i in items)
        {
            XmlElement itemElement = doc.CreateElement("item");
            itemElement.SetAttribute("entity", i.entityName);
            itemElement.SetAttribute("v1", i.var1.ToString(CultureInfo.InvariantCulture));
            itemElement.SetAttribute("v2", i.var2.ToString(CultureInfo.InvariantCulture));
			itemElement.SetAttribute("mag", i.currentMagazineIdx.ToString());
			itemElement.SetAttribute("bpX", i.backpackXIdx.ToString());
			itemElement.SetAttribute("bpY", i.backpackYIdx.ToString());
            itemElement.SetAttribute("inSlot", ((int)i.inSlot).ToString());
			// Records the array length so loadFromDoc can size the array before reading the "ammo"
			// children.
			itemElement.SetAttribute("ammoSize", i.ammo==null ? "0" : i.ammo.Length.ToString());

			if (i.ammo!=null && i.ammo.Length>0)
			{
				for (int a=0; a<i.ammo.Length; a++)
				{
					XmlElement ammoElement = doc.CreateElement("ammo");
					ammoElement.SetAttribute("bullets", i.ammo[a].ToString());
					itemElement.AppendChild(ammoElement);
				}
			}

            rootElement.AppendChild(itemElement);
        }
    }

	/// <summary>
	/// The directory sits under the current scenario's directory, so each scenario keeps its own
	/// inventories.
	/// </summary>
	public static string getInventoryDirectoryPath()
	{
		return Scenario.Singleton.scenarioDirectory + "/Inventories";
	}
	/// <summary>
	/// E.g. a uid of 42 gives "&lt;scenario&gt;/Inventories/inv42.iv".
	/// </summary>
	public string getInventoryFilePathAndName()
	{
		return getInventoryDirectoryPath() + "/inv" + SteamGamerUid.ToString() + ".iv";
	}

    /// <summary>
    /// Creates the directory if needed and overwrites any existing file for this SteamGamerUid.
    /// </summary>
    public void dumpToDisk()
    {
        XmlDocument doc = new XmlDocument();
        dumpToDoc(doc);

        // Write to file
        XMLHelpers.currentFileName = "Write to " + getInventoryFilePathAndName();
		Directory.CreateDirectory(getInventoryDirectoryPath());
		doc.Save(getInventoryFilePathAndName());
    }
    /// <summary>
    /// Strict load: a missing file is logged and raised as FileNotFoundException.
    /// </summary>
    public void loadFromDisk()
    {
		if (!File.Exists(getInventoryFilePathAndName()))
		{
			DebugConsole.LogError("Player inventory file not found. " + getInventoryFilePathAndName());
			throw new FileNotFoundException("Player inventory file not found. " + getInventoryFilePathAndName());
		}

        XmlDocument doc = new XmlDocument();
        XMLHelpers.currentFileName = getInventoryFilePathAndName();
		doc.Load(getInventoryFilePathAndName());
        loadFromDoc(doc);
    }
    /// <summary>
    /// Lenient load used by the uid constructor: a missing file returns with the items unchanged.
    /// </summary>
    public void loadFromDiskIf()
    {
		if (!File.Exists(getInventoryFilePathAndName()))
		{
			return;
		}

        XmlDocument doc = new XmlDocument();
		doc.Load(getInventoryFilePathAndName());
        loadFromDoc(doc);
    }

    /// <summary>
    /// Clears hasChanged first, then sends the local player's inventory, not necessarily this
    /// instance, as an RPC to the server.
    /// </summary>
    public void SendToServer()
    {
        hasChanged = false;
        DebugConsole.Assert(Network.isClient, "Only connected clients can send inventory to the server.");
        DebugConsole.Assert(LocalPlayerManager.p.inventory != null, "Internal error: Must have an inventory to send inventory to the server?");
        InventoryNetMsg im = new InventoryNetMsg(LocalPlayerManager.p.inventory);
        TheDeadLinger.sendRPC(RPCMode.Server, im, "Player Inventory");
    }
    /// <summary>
    /// Each call must be paired with EndBatch, and the flush happens when the count returns to
    /// zero.
    /// </summary>
    public void StartBatch()
    {
        inBatch++;
    }
    public void EndBatch()
    {
        inBatch--;
        DebugConsole.Assert(inBatch >= 0, "Internal Error: inBatch went negative.");
        FlushIf();
    }
    /// <summary>
    /// Flushes only when something changed and no batch is open. A client sends to the server, and
    /// any other peer writes its own file and clears the flag.
    /// </summary>
    public void FlushIf()
    {
        if (!hasChanged || inBatch>0)
            return;

        if (Network.isClient)
        {
            FlushToServerIf();
        }
        else
        {
            dumpToDisk();
            hasChanged = false;
        }
    }
    /// <summary>
    /// SendToServer clears hasChanged, so repeated calls send at most once per change.
    /// </summary>
    public void FlushToServerIf()
    {
        if (Network.isClient && inBatch == 0 && hasChanged)
            SendToServer();
    }
    /// <summary>
    /// Marks in-place edits to an item, such as ammo counts, that the list methods cannot see.
    /// </summary>
    public void Changed()
    {
        hasChanged = true;
        FlushIf();
    }
    public void AddItem(PlayerInventoryItem i)
    {
        hasChanged = true;
        AddItemRaw(i);
        FlushIf();
    }
    /// <summary>
    /// Adds without marking a change or flushing. It is used while loading, and callers that need
    /// persistence must call Changed afterwards.
    /// </summary>
    public void AddItemRaw(PlayerInventoryItem i)
    {
        // Items are identified by worldObjectUID, so the uid is asserted to be unique in the list.
        DebugConsole.Assert(!hasItemByWorldObjectUID(i.worldObjectUID), "Duplicate add of item to inventory, entityName=" + i.entityName + " world object UID=" + i.worldObjectUID);
        items.Add(i);
    }
    public void RemoveItem(PlayerInventoryItem i)
    {
        hasChanged = true;
        items.Remove(i);
        FlushIf();
    }

    /// <summary>
    /// Linear scan; a uid absent from the list gives false.
    /// </summary>
    public bool hasItemByWorldObjectUID(int uid)
    {
        foreach (PlayerInventoryItem i in items)
            if (i.worldObjectUID == uid)
                return true;
        return false;
    }
    public PlayerInventoryItem findByWorldObjectUID(int uid)
    {
        foreach (PlayerInventoryItem i in items)
            if (i.worldObjectUID == uid)
                return i;
        return null;
    }

    public int ItemCount { get { return items.Count; } }



    /// <summary>
    /// Scans rows, then columns, for the first top-left cell where canFitInGrid accepts the item
    /// and returns it in xx and yy. In the pocket layout only the 3x4 grid is searched. Otherwise
    /// rows 0-3 of the 10-wide grid are searched first, then the grid up to 8 rows for Double or
    /// Triple, then up to 12 rows for Triple. E.g. a 2x2 item in pockets tries xn 0-1 and yn 0-2.
    /// </summary>
    public bool findFit(LootEntry l, out int xx, out int yy)
    {
        xx = 0;
        yy = 0;

        // Extents minus one, so that start positions keep the item's far edge inside the grid.
        int dx = l.inventoryGridWidth - 1;
        int dy = l.inventoryGridHeight - 1;

        if (BackpackPopupDialog.gridSize == eBackpackDisplaySize.eBackpackDisplaySize_Pockets)
        {
            for (int yn=0; yn<4-dy; yn++)
                for (int xn=0; xn<3-dx; xn++)
                    if (canFitInGrid(l, xn, yn))
                    {
                        xx = xn;
                        yy = yn;
                        return true;
                    }
            return false;
        }
        
        for (int yn = 0; yn < 4 - dy; yn++)
            for (int xn = 0; xn < 10 - dx; xn++)
                if (canFitInGrid(l, xn, yn))
                {
                    xx = xn;
                    yy = yn;
                    return true;
                }
        if (BackpackPopupDialog.gridSize == eBackpackDisplaySize.eBackpackDisplaySize_Double || BackpackPopupDialog.gridSize == eBackpackDisplaySize.eBackpackDisplaySize_Triple) //remaining space at bottom of grid.
        {

        for (int yn = 0; yn < 8 - dy; yn++)
            for (int xn = 0; xn < 10 - dx; xn++)
                if (canFitInGrid(l, xn, yn))
                {
                    xx = xn;
                    yy = yn;
                    return true;
                }
        }

		if (BackpackPopupDialog.gridSize == eBackpackDisplaySize.eBackpackDisplaySize_Triple) //remaining space at bottom of grid.
		{

			for (int yn = 0; yn < 12 - dy; yn++)
				for (int xn = 0; xn < 10 - dx; xn++)
					if (canFitInGrid(l, xn, yn))
					{
						xx = xn;
						yy = yn;
						return true;
					}
		}

        return false;
    }

    /// <summary>
    /// Only items in the backpack can block a cell. Equipped or unplaced items, and items missing
    /// from the loot table, are skipped.
    /// </summary>
    private bool isClear(int x, int y, int dx, int dy)
    {
        foreach (PlayerInventoryItem otherItem in this.items)
        {
			if (otherItem.lootEntry == null)
			{
				DebugConsole.LogError("Invalid inventory entry.  Null loot reference");
				continue;
			}

            if (otherItem.inSlot != eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK)
                continue;

			//	If other item over lapls this box, not clear
			if (x < otherItem.backpackXIdx + otherItem.lootEntry.inventoryGridWidth && x + dx > otherItem.backpackXIdx && y < otherItem.backpackYIdx + otherItem.lootEntry.inventoryGridHeight && y + dy > otherItem.backpackYIdx)
				return false;
            
        }

        return true;
    }

    /// <summary>
    /// Decides whether the worn backpack may change. A null currentPack means none is worn, and a
    /// null otherPack means taking the worn one off. It returns false only when neither pack is
    /// given, or when a grid area that the change would remove still holds an item. Every other
    /// case returns true.
    /// </summary>
    public bool canChangeBackpack(PlayerInventoryItem otherPack, PlayerInventoryItem currentPack)
    {
        string debug = "Beginning backpack change debug: currentpack_is_null-" + (currentPack == null) + " otherpack_is_null-" + (otherPack == null) + "\n";

        debug += "checking for packs...\n";

        //both packs are empties
        if (currentPack == null && otherPack == null)
        {
            debug += "No packs found.\n";
            Debug.Log(debug);
            return false;
        }


        if (currentPack == null && otherPack != null)
        {
            debug += "No current bag. New bag accepted";
            Debug.Log(debug);
            return true;
        }

        debug += "checking if pockets is clear...\n";

        //if player is taking off current pack:
        //ok to unequip current backpack if the other pockets are clear.
        if (otherPack == null && currentPack != null)
        {
            // Taking off a pack leaves only the 3-column pockets, so columns 3-9 of rows 0-3 must
            // be empty, plus rows 4-7 and 8-11 for the larger layouts.
            if (BackpackPopupDialog.thisInstance.backpackDisplaySize == eBackpackDisplaySize.eBackpackDisplaySize_Single)
            {
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 3; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            debug += "Pockets is not clear\n";
                            Debug.Log(debug);
                            return false;
                        }
                    }
                }
            }
            if (BackpackPopupDialog.thisInstance.backpackDisplaySize == eBackpackDisplaySize.eBackpackDisplaySize_Double)
            {
                //check first 4 rows
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 3; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            debug += "Pockets is not clear\n";
                            Debug.Log(debug);
                            return false;
                        }
                    }
                }

                //check second four rows.
                for (int y = 4; y < 8; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            debug += "The second backpack area is not clear";
                            Debug.Log(debug);
                            return false;
                        }
                    }
                }
            }
            if (BackpackPopupDialog.thisInstance.backpackDisplaySize == eBackpackDisplaySize.eBackpackDisplaySize_Triple)
            {
                //check first 4 rows
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 3; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            debug += "Pockets is not clear\n";
                            Debug.Log(debug);
                            return false;
                        }
                    }
                }

                //check second four rows.
                for (int y = 4; y < 8; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            debug += "The second backpack area is not clear\n";
                            Debug.Log(debug);
                            return false;
                        }
                    }
                }

                //check third four rows.
                for (int y = 8; y < 12; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            debug += "The third backpack area is not clear\n";
                            Debug.Log(debug);
                            return false;
                        }
                    }
                }
            }
        }

        //player is trying to swap backpacks.
        else if (otherPack != null && currentPack != null)
        {
            Debug.Log("Preparing to swap: " + currentPack.entityName + " with " + otherPack.entityName);

            // Both packs' loot entries must carry a "backpack_size" attribute; its float value is
            // truncated to a size code.
            float backSize = otherPack.lootEntry.attributes["backpack_size"].f;

            eItemAttributeBackpackSizeCode backSizeCodeToSwitch = (eItemAttributeBackpackSizeCode)(int)backSize;
            eItemAttributeBackpackSizeCode oldBackSizeCode = (eItemAttributeBackpackSizeCode)(int)currentPack.lootEntry.attributes["backpack_size"].f;
            if (backSizeCodeToSwitch == oldBackSizeCode)
            {//no size chages dont check if cells are free
                Debug.Log("SAME BACKPACK");
                return true;
            }
            else if (backSizeCodeToSwitch == eItemAttributeBackpackSizeCode.ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_SMALL && oldBackSizeCode > backSizeCodeToSwitch)
            {
                for (int y = 4; y < 12; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            return false;
                        }
                    }
                }
            }
            else if (backSizeCodeToSwitch == eItemAttributeBackpackSizeCode.ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_MEDIUM && oldBackSizeCode > backSizeCodeToSwitch)
            {
                for (int y = 8; y < 12; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        if (!this.isClear(x, y, 1, 1))
                        {
                            return false;
                        }
                    }
                }
            }
            else if (backSizeCodeToSwitch == eItemAttributeBackpackSizeCode.ITEM_ATTRIBUTE_BACKPACK_SIZE_CODE_LARGE)
            {//moving to bigger pack
                return true;
            }
        }

        return true;
    }


    /// <summary>
    /// Sums attribute c over items in equipment slots only, skipping backpack and unplaced items;
    /// items lacking the attribute add nothing.
    /// </summary>
    public float getEquippedItemSumByAttribute(eItemAttributeCode c)
    {
        float sum = 0;
        foreach (PlayerInventoryItem i in items) 
        {
            if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE)
                continue;

            LootEntry l = i.lootEntry;
            if (l.hasProperty(c))
            {
                LootAttribute a = l.attributesById[c];
                sum += a.f;
            }
        }
        return sum;
    }
    /// <summary>
    /// Scales the equipped sum and clamps it to the range minVal to maxVal. E.g. a sum of 3, a
    /// scale of 5 and a range of 0-50 give 15.
    /// </summary>
    public float getCumulativeEquippedItemAttributeSum(eItemAttributeCode c, int minVal, int maxVal, float oneIsThisMuch)
    {
        float cSum = getEquippedItemSumByAttribute(c);
        cSum *= oneIsThisMuch;

        if (cSum < minVal)
            cSum = minVal;
        else if (cSum > maxVal)
            cSum = maxVal;

        return cSum;
    }
    /// <summary>
    /// Treats the clamped value as a percentage bonus, so 15 gives 1.15.
    /// </summary>
    public float getCumulativeEquippedItemAttributeSumFracIncrease(eItemAttributeCode c, int minVal, int maxVal, float oneIsThisMuch)
    {
        float cSum = getEquippedItemSumByAttribute(c);
        cSum *= oneIsThisMuch;

        if (cSum < minVal)
            cSum = minVal;
        else if (cSum > maxVal)
            cSum = maxVal;

        return 1f + (cSum / 100f);
    }
    /// <summary>
    /// Treats the clamped value as a percentage reduction, so 15 gives 0.85 and 100 gives 0.
    /// </summary>
    public float getCumulativeEquippedItemAttributeSumFracReduce(eItemAttributeCode c, int minVal, int maxVal, float oneIsThisMuch)
    {
        float cSum = getEquippedItemSumByAttribute(c);
        cSum *= oneIsThisMuch;

        if (cSum < minVal)
            cSum = minVal;
        else if (cSum > maxVal)
            cSum = maxVal;

        return 1f - (cSum / 100f);
    }


    /// <summary>
    /// Returns the first hammer held in any of the three weapon slots, or null.
    /// </summary>
    public PlayerInventoryItem getEquippedHammer()
    {
        foreach (PlayerInventoryItem i in items)
            if (i.entity.hammer)
                if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT)
                    return i;
        return null;
    }
    public PlayerInventoryItem getEquippedSledgeHammer()
    {
        foreach (PlayerInventoryItem i in items)
            if (i.entity.sledgehammer)
                if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT)
                    return i;
        return null;
    }
    /// <summary>
    /// Any equipped weapon-slot item whose entity has a chop style counts as an axe.
    /// </summary>
    public PlayerInventoryItem getEquippedAxe()
    {
        foreach (PlayerInventoryItem i in items)
            if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT)
                if (i.entity.chop!=eChopStyle.CHOP_NONE)
                    return i;
        return null;
    }
    /// <summary>
    /// Melee is decided by the loot item code, blunt or sharp, one- or two-handed.
    /// </summary>
    public PlayerInventoryItem getEquippedMeleeWeapon()
    {
        foreach (PlayerInventoryItem i in items)
            if (i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT || i.inSlot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT)
				if (i.lootEntry.itemCode == eItemCode.ITEM_CODE_BLUNT_ONE_HANDED || i.lootEntry.itemCode == eItemCode.ITEM_CODE_BLUNT_TWO_HANDED || i.lootEntry.itemCode == eItemCode.ITEM_CODE_SHARP_ONE_HANDED || i.lootEntry.itemCode == eItemCode.ITEM_CODE_SHARP_TWO_HANDED)
                    return i;
        return null;
    }
    /// <summary>
    /// The first item in a slot accepted by PlayerInventoryItem.isWeapon whose loot entry has
    /// primary projectile damage, or null.
    /// </summary>
    public PlayerInventoryItem getEquippedGun()
    {
        foreach (PlayerInventoryItem i in items)
            if (PlayerInventoryItem.isWeapon(i.inSlot))
                if (i.lootEntry.hasProperty(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_PROJECTILE_DAMAGE))
                    return i;
        return null;
    }
    public bool isEquippedGunScopped
    {
        get
        {
            PlayerInventoryItem i = getEquippedGun();
            if (i == null)
                return false;
            return i.lootEntry.scope > 0;
        }
    }


/////////////////////////////////////////////////////////////////////////////
//  Gun Ammo and Reloading 
/////////////////////////////////////////////////////////////////////////////


    private bool takeBulletFromInventory(PlayerInventoryItem gun, bool testOnly)
    {
		int caliber = gun.lootEntry.caliber;
		if (caliber==-1)
		{
			DebugConsole.LogError("Gun " + gun.entityName + " has no caliber.");
			return false;
		}
        foreach (PlayerInventoryItem stackItem in items)
        {
            int ammoCaliber = stackItem.lootEntry == null ? -1 : stackItem.lootEntry.ammoCaliber;
            if (ammoCaliber == caliber)
            {
                DebugConsole.Log("Found bullet, count " + (int)stackItem.var1);
                if (!testOnly)
                {
                    stackItem.var1--;
                    if (stackItem.var1 <= 0)
                        RemoveItem(stackItem);
                }
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Spends one round from the current magazine only; an empty current magazine fails without
    /// switching, which is left to swapMagazine or reload.
    /// </summary>
    public bool fireGunIf(PlayerInventoryItem gun)
    {
        if (gun.ammo == null)
            return false;

		if (gun.currentMagazineIdx < 0 || gun.currentMagazineIdx >= gun.ammo.Length)
			return false;

		if (gun.ammo [gun.currentMagazineIdx] > 0)
        {
			gun.ammo[gun.currentMagazineIdx]--;
			DebugConsole.Log("Gun fired a bullet.");
			Changed();
			return true;
        }

        return false;
    }
    public bool reloadIf(bool testOnly)
    {
        PlayerInventoryItem gun = getEquippedGun();
        if (gun == null)
            return false;
        return reload(gun, testOnly);
    }
    /// <summary>
    /// Adds a single round to the first magazine holding fewer than roundsPerMagazine; e.g. with 6
    /// per magazine, ammo [6,2] becomes [6,3]. With testOnly it only reports whether a matching
    /// round exists. setCurrentMagazineIdx runs in both modes, so canReload can also move
    /// currentMagazineIdx.
    /// </summary>
    public bool reload(PlayerInventoryItem gun, bool testOnly)
    {
        LootAttribute a = gun.lootEntry.getAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_CALIBER);
        if (a == null || gun.ammo==null)
		{
			DebugConsole.LogError("Gun " + gun.entityName + " has no caliber.");
            return false;
        }

		for (int idx=0; idx<gun.ammo.Length; idx++)
		{
			if (gun.ammo[idx] < gun.lootEntry.roundsPerMagazine)
			{
				// The batch lets takeBulletFromInventory's removal and the ammo increment produce
				// one flush at EndBatch.
				if (!testOnly)
					StartBatch();
				
				if (takeBulletFromInventory(gun, testOnly))
				{
					if (!testOnly)
					{
						gun.ammo[idx]++;
						Changed();
						EndBatch();
					}
					DebugConsole.Log("Gun now has " + gun.ammoSum() + " bullets");
					setCurrentMagazineIdx(gun);
					return true;
				}
				else
				{
					if (!testOnly)
						EndBatch();
					setCurrentMagazineIdx(gun);
					return false;
				}
			}
		}

		setCurrentMagazineIdx(gun);
        return false;
    }

	/// <summary>
	/// Selects magazine 0 if it holds rounds, else the first loaded one; e.g. [0,0,5] selects 2.
	/// When none are loaded the index stays 0 and false is returned.
	/// </summary>
	public bool setCurrentMagazineIdx(PlayerInventoryItem gun)
	{
		gun.currentMagazineIdx = 0;
		if (gun.ammo.Length > 0 && gun.ammo[gun.currentMagazineIdx] > 0)
		{
			return true;
		}
		for (int idx=0; idx<gun.ammo.Length; idx++)
		{
			if (gun.ammo[idx] > 0)
			{
				gun.currentMagazineIdx = idx;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Same test as setCurrentMagazineIdx without changing the gun.
	/// </summary>
	public bool canSetCurrentMagazineIdx(PlayerInventoryItem gun)
	{
		if (gun.currentMagazineIdx >= 0 && gun.currentMagazineIdx < gun.ammo.Length && gun.ammo[gun.currentMagazineIdx] > 0)
		{
			return true;
		}
		for (int idx=0; idx<gun.ammo.Length; idx++)
		{
			if (gun.ammo[idx] > 0)
			{
				return true;
			}
		}
		return false;
	}
    /// <summary>
    /// Reloads only guns with one magazine of one round, adding that round.
    /// </summary>
    public bool reloadSingleShotIf()
    {
        PlayerInventoryItem gun = getEquippedGun();
        if (gun == null)
            return false;
        if (gun.lootEntry.roundsPerMagazine == 1 && gun.lootEntry.magazineCount == 1)
        {
            return reloadIf(false);
        }
        return false;
    }
	public bool swapMagazine()
	{
		PlayerInventoryItem gun = getEquippedGun();
		if (gun == null)
			return false;

		return setCurrentMagazineIdx(gun);
	}
	public bool canSwapMagazine()
	{
		PlayerInventoryItem gun = getEquippedGun();
		if (gun == null)
			return false;
		
		return canSetCurrentMagazineIdx(gun);
	}

	/// <summary>
	/// Evaluated by a test-only reload, so reading it consumes no ammo.
	/// </summary>
	public bool canReload
	{
		get
		{
			PlayerInventoryItem gun = getEquippedGun();
			if (gun == null)
				return false;
			return reload(gun, true);
		}
	}



    /// <summary>
    /// Checks the item's box with inclusive corners (x1,y1) to (x2,y2) against the bounds of the
    /// current grid size, then against placed items. Items may not cross a 4-row section boundary.
    /// E.g. in Double a 2-high item at row 3 has y2 4 and is rejected.
    /// </summary>
    private bool canFitInGrid(LootEntry li, int xx, int yy)
    {
        int x1 = xx;
        int y1 = yy;

        int x2 = x1 + li.inventoryGridWidth-1;
        int y2 = y1 + li.inventoryGridHeight-1;

        eBackpackDisplaySize check = BackpackPopupDialog.gridSize;

        if (x1 < 0 || y1 < 0)
            return false;

        if (check == eBackpackDisplaySize.eBackpackDisplaySize_Pockets)
        {
            if (x2 >= 3)
                return false;

            if (y2 >= 4)
                return false;
        }

        else if (check == eBackpackDisplaySize.eBackpackDisplaySize_Single)
        {
            if (x2 >= 10)
                return false;

            if (y2 >= 4)
                return false;
        }

        else if (check == eBackpackDisplaySize.eBackpackDisplaySize_Double)
        {
            if (x2 >= 10)
                return false;

            if (y1 < 4 && y2 >= 4)
                return false;
            if (y1 >= 4 && y2 >= 8)
                return false;
        }

        else if (check == eBackpackDisplaySize.eBackpackDisplaySize_Triple)
        {
            if (x2 >= 10)
                return false;

            // Triple is three 4-row sections, rows 0-3, 4-7 and 8-11. An item may not straddle them.
            if (y1 < 4 && y2 >= 4)
                return false;
            if (y1 < 8 && y2 >= 8)
                return false;
            if (y1 >= 8 && y2 >= 12)
                return false;
        }


        // Overlap is checked against the backpack items of LocalPlayerManager.p.inventory,
        // skipping those with no loot entry.
        foreach (PlayerInventoryItem i2 in LocalPlayerManager.p.inventory)
        {
            if (i2.inSlot != eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK || i2.lootEntry == null)
                continue;

            // Logically AND my intervals to see if i2 is not right of me, 
            // or left of me, or above me, or below me.
            // If not true, return false.
            if (i2.overlapsGrid(x1, y1, x2, y2))
                return false;
        }

        return true;
    }
}
