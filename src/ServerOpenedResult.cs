/*
 * Builds a reward result from a server JSON object: three troop-battle counters, lists of opened
 * items, updated items and new characters, weapons and soulstones, then links each opened item to
 * the new database object with the same row id. Each list starts empty and is replaced only when
 * its field is present. CreateOpenedResult parses every list before calling
 * ExtendOpenedItemsDbObject, which needs the new-object lists filled to find matches.
 */
using System.Collections.Generic;

public class ServerOpenedResult
{
    public class OpenedItem
    {
        public string table_type;
        public string item_name_id;
        public ulong row_id; //unsigned long int
        public int item_count;
        /// <summary>
        /// Set for every entry CreateOpenedItems keeps.
        /// </summary>
        public Item ItemObject;
        /// <summary>
        /// Star level of the matched new object, 0 when none matched.
        /// </summary>
        public int StarLevel;
        /// <summary>
        /// Holds the matched DbCharacterInfo, DbWeapon or DbSoulstone, else stays null.
        /// </summary>
        public object DbObject;
        /// <summary>
        /// Character full name when a character matched, else the item's own name text.
        /// </summary>
        public string OpenedItemFullName;
    };

    public int troop_battle_successive_victories;
    public int troop_battle_reward_battle_point;
    public int troop_battle_bonus_battle_point;
    public List<OpenedItem> OpenedItems = new List<OpenedItem>();
    public List<DbItemInfo> UpdatedItems = new List<DbItemInfo>();
    public List<DbCharacterInfo> NewCharacters = new List<DbCharacterInfo>();
    public List<DbWeapon> NewWeapons = new List<DbWeapon>();
    public List<DbSoulstone> NewSoulstones = new List<DbSoulstone>();

    private void ParseExtraResultData(JSONObject jsonOpenedResult)
    {
        // Each counter takes 0 as the default passed to GetField.
        jsonOpenedResult.GetField(ref this.troop_battle_successive_victories, "troop_battle_successive_victories", 0);
        jsonOpenedResult.GetField(ref this.troop_battle_reward_battle_point, "troop_battle_reward_battle_point", 0);
        jsonOpenedResult.GetField(ref this.troop_battle_bonus_battle_point, "troop_battle_bonus_battle_point", 0);
    }
    
    public static ServerOpenedResult CreateOpenedResult(JSONObject jsonOpenedResult)
    {
        ServerOpenedResult result = new ServerOpenedResult();
        result.ParseExtraResultData(jsonOpenedResult);

        JSONObject jsonOpenedItems = jsonOpenedResult.GetField("opened_items");
        JSONObject jsonUpdatedItems = jsonOpenedResult.GetField("updated_items");
        JSONObject jsonNewCharacters = jsonOpenedResult.GetField("new_characters");
        JSONObject jsonNewWeapons = jsonOpenedResult.GetField("new_weapons");
        JSONObject jsonNewSoulstones = jsonOpenedResult.GetField("new_soulstones");
        if (jsonOpenedItems != null)
            result.OpenedItems = CreateOpenedItems(jsonOpenedItems);

        if (jsonUpdatedItems != null)
            result.UpdatedItems = CreateUpdatedItems(jsonUpdatedItems);

        if (jsonNewCharacters != null)
            result.NewCharacters = GameLogIn.ReceiveDbCharacterInfos(jsonNewCharacters);

        if (jsonNewWeapons != null)
            result.NewWeapons = GameLogIn.ReceiveDbWeapons(jsonNewWeapons);

        if (jsonNewSoulstones != null)
            result.NewSoulstones = GameLogIn.ReceiveDbSoulstones(jsonNewSoulstones);

        // Must follow the list parsing above, since matching searches the new-object lists.
        result.ExtendOpenedItemsDbObject();

        return result;
    }

    public static List<DbItemInfo> CreateUpdatedItems(JSONObject jsonUpdatedItems)
    {
        List<DbItemInfo> updatedItems = new List<DbItemInfo>();

        // When the array yields no single object, an empty list is returned.
        JSONObject jsonDbItemInfo = JsonQueryParser.ArrayToSingleObject(jsonUpdatedItems);
        if (jsonDbItemInfo != null)
        {
            updatedItems = GameLogIn.ReceiveItems(jsonDbItemInfo);
        }

        return updatedItems;
    }

    public static List<OpenedItem> CreateOpenedItems(JSONObject jsonOpenedItems)
    {
        List<JSONObject> jsonItemInfoList = JsonQueryParser.SplitToArray(jsonOpenedItems);
        List<OpenedItem> resultItems = new List<OpenedItem>();

        ItemFactory itemFactory = ItemFactory.GetFactory();
        for (int i = 0; i < jsonItemInfoList.Count; i++)
        {
            OpenedItem theOpenedItem = new OpenedItem();
            theOpenedItem.table_type = string.Empty;
            theOpenedItem.item_name_id = string.Empty;
            theOpenedItem.row_id = 0;
            theOpenedItem.item_count = 0;
            jsonItemInfoList[i].GetField(ref theOpenedItem.table_type, "table_type", string.Empty);
            jsonItemInfoList[i].GetField(ref theOpenedItem.item_name_id, "item_name_id", string.Empty);
            jsonItemInfoList[i].GetField(ref theOpenedItem.row_id, "row_id", (ulong)0);
            jsonItemInfoList[i].GetField(ref theOpenedItem.item_count, "item_count", 0);

            // Entries with an empty item_name_id or one the factory does not know are skipped, so
            // the result may be shorter than the JSON array, and every kept entry has an
            // ItemObject.
            if (theOpenedItem.item_name_id != string.Empty)
            {
                Item itemObject = itemFactory.FindItem(theOpenedItem.item_name_id);
                if (itemObject != null)
                {
                    theOpenedItem.ItemObject = itemObject;

                    resultItems.Add(theOpenedItem);
                }
            }
        }

        return resultItems;
    }

    public void ExtendOpenedItemsDbObject()
    {
        // extend Item by searching the newly received db objects

        foreach (OpenedItem openedItem in this.OpenedItems)
        {
            if (openedItem.ItemObject == null)
                continue;

            // INIT
            openedItem.StarLevel = 0;
            // Defaults first: star level 0 and the item's name, kept when no match is found or the
            // table_type is none of the three cases.
            openedItem.OpenedItemFullName = openedItem.ItemObject.GetItemNameText().Text;

            switch (openedItem.table_type)
            {
                case "characters":
                    // Find returns null when no new character has this row_id; the item then keeps
                    // its defaults.
                    DbCharacterInfo newCharacter = this.NewCharacters.Find(x => x.character_id == openedItem.row_id);
                    if (newCharacter == null)
                        break;
                    openedItem.StarLevel = newCharacter.star_level;
                    openedItem.DbObject = newCharacter;
                    openedItem.OpenedItemFullName = newCharacter.FindCharacterFullName().Text;

                    break;

                case "weapons":
                    // Weapons and soulstones keep the item's name; only characters replace it.
                    // List.Find returns the first new object with this id.
                    DbWeapon newWeapon = this.NewWeapons.Find(x => x.weapon_id == openedItem.row_id);
                    if (newWeapon == null)
                        break;
                    openedItem.StarLevel = newWeapon.star_level;
                    openedItem.DbObject = newWeapon;

                    break;

                case "soulstones":
                    DbSoulstone newSoulstone = this.NewSoulstones.Find(x => x.soulstone_id == openedItem.row_id);
                    if (newSoulstone == null)
                        break;
                    openedItem.StarLevel = newSoulstone.star_level;
                    openedItem.DbObject = newSoulstone;

                    break;
            }            
        }
    }
}
