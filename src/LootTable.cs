/*
 * Loads item definitions from a CSV text asset into the static LootTable.loots dictionary, keyed
 * by entity name. On Awake, LootTable splits the text into a grid. It skips rows whose first cell
 * is null or begins with '#' and turns every other row into a LootEntry. Each LootEntry parses its
 * cells: grid size as "WxH", item code and enumerated attribute values by position in the static
 * string tables, durability, slash-separated attributes, and the quote. Attributes are stored
 * twice, once by name and once by code, and the typed getters read the by-code copy with a caller
 * default.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class LootEntry
{
    /// <summary>
    /// Key into LootTable.loots; when two rows share this value, only the first row is kept.
    /// </summary>
    public string entityName;     // primary lookup by entity name
    public eItemCode itemCode;
    public String itemQuote;
    public String itemName = "Unknown";
    /// <summary>
    /// Stays 1x1 unless column 2 parses as two positive integers.
    /// </summary>
    public int inventoryGridWidth = 1;
    public int inventoryGridHeight = 1;

    public int durability = 100;		// 100%  for wearables and weapons

    /// <summary>
    /// Keyed by the text before '(' exactly as written in the file, while hasProperty(String) looks
    /// up a lowercased name.
    /// </summary>
    public Dictionary<String, LootAttribute> attributes = new Dictionary<String, LootAttribute>();
    /// <summary>
    /// Holds the same LootAttribute objects as attributes; two entries that resolve to the same
    /// code share one slot here, and the later one replaces the earlier.
    /// </summary>
    public Dictionary<eItemAttributeCode, LootAttribute> attributesById = new Dictionary<eItemAttributeCode, LootAttribute>();      // for faster lookup

    // Loot csv position 0=entityname, 1=itemname, 2=itemwxh, 3=itemcode, 4=durability, 5=attributes, 6=itemquote.

    public LootEntry(string[] lootTableLine)
    {
        // Cells 0 to 6 are read, so a row with fewer than seven cells throws
        // IndexOutOfRangeException.
        entityName = lootTableLine[0];
        itemName = lootTableLine[1];
        // Parse out the grid width,height
        int sep = lootTableLine[2].IndexOf("x");
        // Requires text on both sides of the first lowercase 'x': "2x3" gives 2 by 3, while "x3",
        // "2x" and "0x3" all keep 1x1.
        if ((sep > 0) && (sep < lootTableLine[2].Length - 1))
        {
            String widthStr = lootTableLine[2].Substring(0, sep);
            String heightStr = lootTableLine[2].Substring(sep + 1);
            int width, height;
            if (Int32.TryParse(widthStr, out width))
            {
                if ((width > 0) && (Int32.TryParse(heightStr, out height)))
                {
                    if (height > 0)
                    {
                        inventoryGridWidth = width;
                        inventoryGridHeight = height;
                    }
                }
            }
        }
        // Parse out the entry code.
        itemCode = (eItemCode)convertStringToIndex(itemCodeStrings, lootTableLine[3]);
        // An unmatched string gets index 0 from convertStringToIndex and is rejected by throwing;
        // loadFromString does not catch it, so the rows after it are not loaded.
        if (itemCode == eItemCode.ITEM_CODE_NONE)
        {
            DebugConsole.LogError("Invalid item_type in the loot table. " + lootTableLine[3]);
            throw new TDLFileDataException("Invalid item_type in the loot table. " + lootTableLine[3]);
        }
        // Durability; an empty or unreadable cell keeps the default 100.
        if (!Int32.TryParse(lootTableLine[4], out durability))
            durability = 100;
        // Parse out the attributes of the entity		
        String[] attributeList = lootTableLine[5].Split('/');
        // "defense(5)/stackable" yields two entries; an empty cell yields a single empty string,
        // which parses as a bare name at index 0.
        foreach (String attr in attributeList)
        {
            String key;
            float f, fHi;
            eItemAttributeCode c;
            // A false result has already been logged inside parseAttributeEntry; only that
            // attribute is dropped and the row still loads.
            if (parseAttributeEntry(attr, out key, out f, out fHi, out c))
            {
                // The first occurrence of a name wins, and later ones only log a warning.
                if (attributes.ContainsKey(key))
                {
                    DebugConsole.LogWarning("duplicate attribute for loot table item " + itemName + ", attr=" + key);
                }
                else
                {
                    LootAttribute attrStruct = new LootAttribute(key, f, fHi, c);
                    attributes[key] = attrStruct;
                    attributesById[c] = attrStruct;
                }
            }
        }
        // Parse the item notes
        itemQuote = lootTableLine[6];

    }


    /// <summary>
    /// Position becomes the locked_quality value, e.g. "locked_quality(rare)" gives 6.
    /// </summary>
    public static String[] itemQualityStrings = {
		"none",
		"contaminated",
		"flawed",
		"common",
		"well_kept",
		"pristine",
		"rare",
		"unique",
		"precious",
		"sandswept",
		"community"
	};


    /// <summary>
    /// The cast turns a position here directly into the eItemCode value, e.g. "head" becomes 4, so
    /// reordering this table changes what every row means.
    /// </summary>
    public static String[] itemCodeStrings = {
		"none",
		"outer_chest", "inner_chest", "legs",
		"head", "neck", "hands",
		"feet", "wrist", "face",
		"backpack", "belt", "eyewear",
		"blunt_onehanded", "blunt_twohanded", "sharp_onehanded", "sharp_twohanded",
		"gun_handgun", "gun_shotgun", "gun_rifle", "gun_bow",
		"quickslot", "food",  "map", "misc"
	};

    /// <summary>
    /// Position is cast to eItemAttributeCode. Lookups lowercase their input before comparing, so
    /// entries must stay lowercase to be matched.
    /// </summary>
    public static String[] itemAttributeStrings = {
		"none",
		"defense", "speed", "bite_resist", "projectile_resist", "infection_reduction", "melee_damage_reduction",
		"tertiary_speed", "increase_reload_speed", "vaulting_speed", "male_only", "female_only", "fire_damage_reduction",
		"knockback_reduction", "increase_cleavage", "no_legs", "attack_speed", "increase_jump_height", "farming",
		"infection_reduction_melee", "headshot_reduction", "obscure_vision", "stamina", "physics_damage_reduction", "damage_to_animals",
		"lifesteal", "increase_fishing", "particle", "sharp_resist", "blunt_resist", "melee_attack_damage",
		"trip_chance", "kick_damage", "kick_knockback", "reduce_zombie_spot", "infection_diminish", "hide_name",
		"stamina_rate", "backpack_size", "fall_damage_reduction", "sharp_attack_damage", "night_vision", "consumes_battery",
		"no_lens_flare", "screen_tint", "kick_speed", "sprint_speed",
		"primary_melee_knockback", "secondary_melee_knockback", "melee_range",
		"primary_melee_damage", "secondary_melee_damage", "stun_target",
		"best_friend", "used_in_construction", "shield",
		"bulletproof", "flashlight", "secondary_container_fill",
		"secondary_fishingrod", "fire_heated", "dismemberment", "primary_projectile_damage",
		"total_magazines", "rounds_per_mag", "caliber", "primary_projectile_knockback",
		"ignite_target", "flare", "shot_spread",
		"scope", "scope_tactical", "hunger_fill", "perishable",
		"food_sickness", "attack_speed_buff", "all_buff",
		"hunger_burn", "salty", "infection_remove",
		"cookable", "skinnable", "strength_buff",
		"map", "stackable", "battery", 
		"locked_quality", "mixed_damage", "pull_enemy",
		"reload_buff", "ammo", "increase_aim_zoom",
		"semi_auto", "bolt_action", "full_auto",
		"drop_quantity", "indestructible", "campfire",
		"increased_attack_speed", "cutwood", "thrown"
	};


    public static String[] itemAttributeObscureVisionStrings = {
		"none",
		"riot", "baseballcap", "motorcyclehelmet", "footballhelmet", "hazmat", "hockeyhelmet",
		"knighthelmet", "crusaderhelmet", "paintballmask", "goaliemask", "gasmask_2hole", "gasmask_1hole",
		"gasmask_largehole", "weldingmask", "fencingmask"
	};

    public static String[] itemAttributeParticleStrings = {
		"none",
		"musicnotes", "blooddrip", "shiny"
	};

    /// <summary>
    /// Shared by the ammo and caliber attributes, so a gun's caliber and a round's ammoCaliber
    /// compare as the same number, e.g. "9mm" is 3 for both.
    /// </summary>
    public static string[] itemAttributeAmmoStrings = {
		"none",
		".22", ".44", "9mm", "flare", "5.56mm",
		".357", "12gauge", "20gauge", ".308", ".30-06",
		"7.62x39mm", "7.62x54mm", "arrow", "bolt"
	};

    public static String[] itemAttributeMapStrings = {
		"none",
		"compass" , "handdrawn", "gps" , "roadmap"
	};


    /// <summary>
    /// Linear scan that lowercases the input before each exact comparison, without trimming, so "
    /// head" matches nothing and returns 0.
    /// </summary>
    public static int convertStringToIndex(String[] choices, String s)
    {
        for (int i = 0; i < choices.Length; ++i)
        {
            if (choices[i] == s.ToLower())
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Reverse of convertStringToIndex; any index outside the table gives "none".
    /// </summary>
    public static String getChoice(String[] choices, int idx)
    {
        if ((idx < 0) || (idx >= choices.Length))
        {
            return "none";
        }
        return choices[idx];
    }


    /// <summary>
    /// Accepts "name" (value 1 for both bounds), "name(value)" or "name(lo;hi)". The bare form
    /// returns true even when the name is not in the table.
    /// </summary>
    public static bool parseAttributeEntry(String s, out String key, out float f, out float fHi, out eItemAttributeCode c)
    {
        f = 0.0f;
        fHi = 0.0f;
        key = String.Empty;
        c = eItemAttributeCode.ITEM_ATTRIBUTE_CODE_NONE;

        int a = s.IndexOf("(");
        if (a < 0)
        {
            key = s;
            c = (eItemAttributeCode)convertStringToIndex(itemAttributeStrings, key);
            fHi = f = 1.0f;
            return true;
        }
        // Only the text up to the first ')' is used, and anything after it is ignored.
        int b = s.IndexOf(")");
        if (b < 0)
        {
            DebugConsole.LogError("String " + s + " is missing a close parenthisis.");
            return false;
        }
        key = s.Substring(0, a);
        c = (eItemAttributeCode)convertStringToIndex(itemAttributeStrings, key);
        if (c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_NONE)
        {
            DebugConsole.LogError("String " + s + ", " + key + " is an invalid attribute name.");
            return false;
        }
        // For "defense(5)", key is "defense" and val is "5".
        String val = s.Substring(a + 1, b - a - 1);

        // Size words map to small 2, medium 3, large 4 and pockets 1; any other word leaves both
        // bounds at 0 but still succeeds.
        if (c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_BACKPACK_SIZE
            || c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_SECONDARY_CONTAINER_FILL
            || c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_SHOT_SPREAD
            || c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_CAMPFIRE
            || c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_MELEE_RANGE
        )
        {
            if (val == "small")
            {
                fHi = f = 2.0f;
            }
            else if (val == "medium")
            {
                fHi = f = 3.0f;
            }
            else if (val == "large")
            {
                fHi = f = 4.0f;
            }
            else if (val == "pockets")
            {
                fHi = f = 1.0f;
            }
            return true;
        }
        else if (c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_AMMO
            || c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_CALIBER
        )
        {
            // A value missing from the lookup table becomes 0 and is still accepted.
            fHi = f = convertStringToIndex(itemAttributeAmmoStrings, val);
            return true;
        }
        else if (c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_MAP)
        {
            fHi = f = convertStringToIndex(itemAttributeMapStrings, val);
            return true;
        }
        else if (c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_LOCKED_QUALITY)
        {
            fHi = f = convertStringToIndex(itemQualityStrings, val);
            return true;
        }
        else if (c == eItemAttributeCode.ITEM_ATTRIBUTE_CODE_OBSCURE_VISION)
        {
            fHi = f = convertStringToIndex(itemAttributeObscureVisionStrings, val);
            return true;
        }
        // Range form: "drop_quantity(2;5)" gives f=2 and fHi=5. h>0 requires text before ';', and
        // a half that fails to parse becomes 0 without failing the entry.
        int h = val.IndexOf(';');

        if (h>0)
        {
            String lo = val.Substring(0, h);
            String hi = val.Substring(h + 1);
            Single.TryParse(lo, out f);
            Single.TryParse(hi, out fHi);
            return true;
        }

        // A single value sets only f, so "defense(5)" leaves fHi at 0.
        if (Single.TryParse(val, out f))
        {
            return true;
        }

        DebugConsole.LogError("String " + s + " invalid entry");
        return false;
    }


    public override String ToString()
    {
        return entityName + ", " + itemName + ", " + inventoryGridWidth + "x" + inventoryGridHeight + ", " + itemCode + ", dur=" + durability;
    }

    public String ToStringCSV()
    {
        // Writes five fields only: attributes and quote are omitted, and itemCode is written as
        // its enum name without quoting.
        return csvEncode(entityName) + "," +
            csvEncode(itemName) + "," +
            csvEncode(inventoryGridWidth + "x" + inventoryGridHeight) + ", " +
            itemCode + "," +
            durability;
    }

    /// <summary>
    /// Wraps the text in quotes when it holds a comma, quote or line break, and doubles each
    /// embedded quote: a"b,c becomes "a""b,c".
    /// </summary>
    private String csvEncode(String str)
    {
        bool csvquote = str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n");
        if (csvquote)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            foreach (char ch in str)
            {
                sb.Append(ch);
                if (ch == '"')
                {
                    sb.Append('"');
                }
            }
            sb.Append("\"");

            return sb.ToString();
        }
        return str;
    }

    // ------------------ attributes ---------------------
    public bool hasProperty(String attrName)
    {
        return attributes.ContainsKey(attrName.ToLower());
    }

    public bool hasProperty(eItemAttributeCode c)
    {
        return attributesById.ContainsKey(c);
    }

    /// <summary>
    /// Returns null when the code is absent.
    /// </summary>
    public LootAttribute getAttribute(eItemAttributeCode c)
    {
        if (!attributesById.ContainsKey(c))
        {
            return null;
        }
        return attributesById[c];
    }

    public float getFloatAttribute(eItemAttributeCode c, float defaultValue)
    {
        if (!attributesById.ContainsKey(c))
        {
            return defaultValue;
        }
        return attributesById[c].f;
    }

    public float getFloatAttributeHi(eItemAttributeCode c, float defaultValue)
    {
        if (!attributesById.ContainsKey(c))
        {
            return defaultValue;
        }
        return attributesById[c].fHi;
    }

    public int getIntAttribute(eItemAttributeCode c, int defaultValue)
    {
        if (!attributesById.ContainsKey(c))
        {
            return defaultValue;
        }
        // The cast truncates toward zero, so 2.7 reads as 2.
        return (int)attributesById[c].f;
    }

    public int getIntAttributeHi(eItemAttributeCode c, int defaultValue)
    {
        if (!attributesById.ContainsKey(c))
        {
            return defaultValue;
        }
        return (int)attributesById[c].fHi;
    }

    /// <summary>
    /// For "2;5" this calls nextInRange(2, 6). For a single value such as "5", hi is 0, which is
    /// not above lo, so 5 is returned. An absent attribute returns defaultValue.
    /// </summary>
    public int getIntAttributeRandomInRange(eItemAttributeCode c, int defaultValue)
    {
        int lo = getIntAttribute(c,defaultValue);
        int hi = getIntAttributeHi(c,defaultValue);

        if (hi > lo)
        {
            return RandomGenerator.Singleton.nextInRange(lo, hi + 1);
        }
        return lo;
    }

    // ------------------ gun attributes ---------------------
    public bool isGun
    {
        get
        {
            // An item counts as a gun when it has a caliber attribute, and as ammo when it has an
            // ammo attribute.
            return hasProperty(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_CALIBER);
        }
    }
    public bool isAmmo
    {
        get
        {
            return hasProperty(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_AMMO);
        }
    }

    public int magazineCount
    {
        get
        {
            return getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_TOTAL_MAGAZINES, 1);
        }
    }

    public int roundsPerMagazine
    {
        get
        {
            return getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_ROUNDS_PER_MAG, 1);
        }
    }

    public float projectileDamage
    {
        get
        {
            return getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_PROJECTILE_DAMAGE, 50);
        }
    }

    public float meleeDamage
    {
        get
        {
            return getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_MELEE_DAMAGE, 10);
        }
    }

    public float meleeCutWood  {
        get
        {
            return getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_CUTWOOD, 10);
        }
    }

    public int caliber
    {
        get
        {
            // -1 when the attribute is absent; an unmatched caliber string gives 0.
            return getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_CALIBER, -1);
        }
    }

    public int ammoCaliber
    {
        get
        {
            return getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_AMMO, -1);
        }
    }


    // 0 = none, 1 = scope, 2 = tactical scope
    public int scope
    {
        get
        {
            // Tactical takes precedence; otherwise a bare "scope" gives 1.
            if (getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_SCOPE_TACTICAL, 0) != 0)
                return 2;
            return getIntAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_SCOPE, 0);
        }
    }
}

/// <summary>
/// =============================================================================================================
/// LootTable - read loot table file and inits structures with its values.
/// =============================================================================================================
/// </summary>
public class LootTable : MonoBehaviour
{
    /// <summary>
    /// Its name and text are read in Awake, so it must be assigned before the component wakes.
    /// </summary>
    public TextAsset lootTableFile;

    /// <summary>
    /// Static and shared by every LootTable instance; each loadFromString clears it, so the most
    /// recent load replaces all entries.
    /// </summary>
    public static Dictionary<String, LootEntry> loots = new Dictionary<String, LootEntry>();

    public void Awake()
    {
        XMLHelpers.currentFileName = lootTableFile.name;
        // Loading in Awake fills loots before any Start method runs for objects loaded in the same
        // scene.
        loadFromString(lootTableFile.text);


    }

    // Use this for initialization
    void Start()
    {
    }


    // Update is called once per frame
    void Update()
    {
    }

    // load a loot table from the file.
    public void loadFromString(String s)
    {
        loots.Clear();

        String[,] rows = CSVReader.SplitCsvGrid(s);
        // One buffer is reused for every row; LootEntry copies the cells it needs into its own
        // fields and does not keep the array.
        String[] columns = new String[rows.GetLength(1)];

        for (int i = 0; i < rows.GetLength(0); i++)
        {
            // Rows whose first cell begins with '#' are treated as comments.
            if ((rows[i, 0] != null) && (!rows[i, 0].StartsWith("#")))
            {
                for (int j = 0; j < rows.GetLength(1); j++)
                {
                    columns[j] = rows[i, j];
                }
                LootEntry le = new LootEntry(columns);

                // The first row for an entity name wins, and later rows only log a warning.
                if (loots.ContainsKey(le.entityName))
                {
                    DebugConsole.LogWarning("Duplicate entity name (item_name) in loot table. " + le.entityName);
                }
                else
                {
                    loots[le.entityName] = le;
                }

            }
        }
    }

}
