// Stand-in for the game's servers, written for this project: the "opened result" shape the client's
// ServerOpenedResult and UserData.UpdateOpenedProductResult read (opened_items, updated_items,
// new_characters, new_weapons, new_soulstones, updated_regen_items, updated_lifetime_items).
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class OpenedResult
    {
        public readonly JsonArray OpenedItems = new JsonArray();
        public readonly JsonArray NewCharacters = new JsonArray();
        public readonly JsonArray NewWeapons = new JsonArray();
        public readonly JsonArray NewSoulstones = new JsonArray();
        public bool ItemsChanged;
        public bool RegenItemsChanged;
        public bool LifetimeItemsChanged;

        public void AddOpened(string tableType, string itemNameId, ulong rowId, int itemCount)
        {
            OpenedItems.Add(new JsonObject
            {
                ["table_type"] = tableType,
                ["item_name_id"] = itemNameId,
                ["row_id"] = rowId,
                ["item_count"] = itemCount,
            });
        }

        /// <summary>
        /// Writes the sections into a reply object (the whole reply or a nested result).
        /// </summary>
        public JsonObject WriteTo(JsonObject reply, StoredUser user)
        {
            if (OpenedItems.Count > 0)
            {
                reply["opened_items"] = OpenedItems.DeepClone();
            }
            if (ItemsChanged)
            {
                reply["updated_items"] = user.ItemsArray();
            }
            if (RegenItemsChanged)
            {
                reply["updated_regen_items"] = user.RegenItemsArray();
            }
            if (LifetimeItemsChanged)
            {
                reply["updated_lifetime_items"] = user.LifetimeItemsArray();
            }
            if (NewCharacters.Count > 0)
            {
                reply["new_characters"] = NewCharacters.DeepClone();
            }
            if (NewWeapons.Count > 0)
            {
                reply["new_weapons"] = NewWeapons.DeepClone();
            }
            if (NewSoulstones.Count > 0)
            {
                reply["new_soulstones"] = NewSoulstones.DeepClone();
            }
            return reply;
        }
    }
}
