// Stand-in for the game's servers, written for this project: the user's own settings, slots,
// shop, mail, quest rewards, client storages and the store receipts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RouteUserAndShop()
        {
            Route("/users/user/max_slots/expand", UsersMaxSlotsExpand);
            Route("/users/user/user_character_id/set", UsersUserCharacterIdSet);
            Route("/users/user/lang/set", UsersLangSet);
            Route("/userdb/users/user/user_name/set", UserNameSet);
            Route("/products/buy", ProductsBuy);
            Route("/equipments/set", EquipmentsSet);
            Route("/mails/mail/accept", MailsMailAccept);
            Route("/mails/all/accept", MailsAllAccept);
            Route("/quests/reward/accept", QuestsRewardAccept);
            Route("/storages_for_client/set", StoragesForClientSet);
            Route("/storages_for_client/key_storage/clear", StoragesKeyStorageClear);
            Route("/google/receipts/receipt/gen_payload", GoogleGenPayload);
            Route("/google/receipts/receipt/consume", GoogleReceiptConsume);
            Route("/google/receipts/unconsumed/consume", GoogleUnconsumedConsume);
        }

        /// <summary>Adds SlotExpandCount slots of slot_type ("characters", "weapons", "soulstones") for SlotExpandPrice.</summary>
        HttpReply UsersMaxSlotsExpand(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string slotType = Json.Str(request.Body, "slot_type");
            int current;
            switch (slotType)
            {
                case "characters": current = user.MaxCharacters; break;
                case "weapons": current = user.MaxWeapons; break;
                case "soulstones": current = user.MaxSoulstones; break;
                default: return HttpReply.ParamError;
            }
            if (current >= Settings.SlotExpandMax)
            {
                return Result("max");
            }
            if (!store.Pay(user, Settings.SlotExpandPriceItem, Settings.SlotExpandPrice))
            {
                return Result("not_enough");
            }
            int expanded = Math.Min(Settings.SlotExpandMax, current + Settings.SlotExpandCount);
            switch (slotType)
            {
                case "characters": user.MaxCharacters = expanded; break;
                case "weapons": user.MaxWeapons = expanded; break;
                default: user.MaxSoulstones = expanded; break;
            }
            return HttpReply.Json(new JsonObject
            {
                ["result"] = "ok",
                ["max_" + slotType + "_count"] = expanded,
                ["updated_items"] = user.ItemsArray(),
            });
        }

        HttpReply UsersUserCharacterIdSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredCharacter character = MyCharacter(request, user, "user_character_id", out failure);
            if (character == null)
            {
                return failure;
            }
            user.UserCharacterId = character.CharacterId;
            return HttpReply.Ok;
        }

        HttpReply UsersLangSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string lang = Json.Str(request.Body, "lang");
            if (lang == null)
            {
                return HttpReply.ParamError;
            }
            user.Lang = lang;
            return HttpReply.Ok;
        }

        /// <summary>A new nickname: "failed" once the edits are used up, "overlap" when taken.</summary>
        HttpReply UserNameSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string userName = Json.Str(request.Body, "user_name");
            if (string.IsNullOrEmpty(userName))
            {
                return HttpReply.ParamError;
            }
            if (user.UserNameEditableCount <= 0)
            {
                return HttpReply.Word("failed");
            }
            if (store.UserNameIsTaken(userName, user.UserId))
            {
                return HttpReply.Json(new JsonObject { ["result"] = "overlap", ["nickname"] = userName });
            }
            user.UserName = userName;
            user.UserNameEditableCount -= 1;
            return HttpReply.Json(new JsonObject { ["result"] = "ok", ["nickname"] = userName });
        }

        /// <summary>
        /// Sells a product of the settings for its in-game price; it goes to the mail or opens at once.
        /// A product without an in-game price (bought in the store) is not sold here.
        /// </summary>
        HttpReply ProductsBuy(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string productId = Json.Str(request.Body, "product_id");
            if (string.IsNullOrEmpty(productId))
            {
                return HttpReply.ParamError;
            }
            ProductRule product;
            if (!Settings.Products.TryGetValue(productId, out product) || string.IsNullOrEmpty(product.PriceItem))
            {
                return HttpReply.Error;
            }
            if (!store.Pay(user, product.PriceItem, product.Price))
            {
                return HttpReply.Error;
            }
            if (product.SendToMail)
            {
                StoredMail mail = store.SendMail(user, Settings.ShopMailFromId, string.Empty, productId, null, string.Empty);
                JsonObject mailProduct = new JsonObject
                {
                    ["mail_id"] = mail.MailId.ToString(CultureInfo.InvariantCulture),
                    ["product_id"] = productId,
                    ["updated_items"] = user.ItemsArray(),
                };
                return HttpReply.Json(new JsonObject { ["mail_product"] = mailProduct });
            }
            OpenedResult result = new OpenedResult { ItemsChanged = true };
            foreach (Grant grant in product.Items)
            {
                store.Give(user, grant, result);
            }
            AnnounceGot(user, productId, result);
            JsonObject opened = result.WriteTo(new JsonObject { ["product_id"] = productId }, user);
            return HttpReply.Json(new JsonObject { ["opened_result"] = opened });
        }

        /// <summary>Tells the user's chat room about characters and weapons just got.</summary>
        void AnnounceGot(StoredUser user, string productId, OpenedResult result)
        {
            if (chat == null)
            {
                return;
            }
            foreach (JsonNode row in result.NewCharacters)
            {
                chat.AnnounceGotCharacter(user.UserId, user.UserName, productId, Json.I32(row, "character_info_id") ?? 0, Json.I32(row, "star_level") ?? 1);
            }
            foreach (JsonNode row in result.NewWeapons)
            {
                chat.AnnounceGotWeapon(user.UserId, user.UserName, Json.Str(row, "item_name_id") ?? string.Empty, Json.I32(row, "star_level") ?? 1);
            }
        }

        HttpReply EquipmentsSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray equipments = Json.Arr(request.Body, "equipments");
            if (equipments == null)
            {
                return HttpReply.ParamError;
            }
            foreach (JsonNode equipment in equipments)
            {
                string itemNameId = Json.Str(equipment, "item_name_id");
                bool? isEquip = Json.Bool(equipment, "is_equip");
                if (string.IsNullOrEmpty(itemNameId) || !isEquip.HasValue || !user.Equipments.ContainsKey(itemNameId))
                {
                    continue;
                }
                user.Equipments[itemNameId] = isEquip.Value ? 1 : 0;
            }
            return HttpReply.Json(new JsonObject { ["equipments"] = user.EquipmentsArray() });
        }

        /// <summary>Gives what a mail holds (its own items, or its product's) and takes it out of the mailbox.</summary>
        void OpenMail(StoredUser user, StoredMail mail, OpenedResult result)
        {
            user.Mails.Remove(mail);
            List<Grant> items = mail.Items;
            ProductRule product;
            if (mail.ProductId != "ServerProduct" && Settings.Products.TryGetValue(mail.ProductId, out product))
            {
                items = product.Items;
            }
            foreach (Grant grant in items)
            {
                store.Give(user, grant, result);
            }
            AnnounceGot(user, mail.ProductId, result);
        }

        HttpReply MailsMailAccept(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? mailId = Json.U64(request.Body, "mail_id");
            if (!mailId.HasValue)
            {
                return HttpReply.ParamError;
            }
            StoredMail mail = user.Mails.Find(x => x.MailId == mailId.Value);
            if (mail == null)
            {
                return HttpReply.Word("unmatched mail");
            }
            OpenedResult result = new OpenedResult { ItemsChanged = true };
            OpenMail(user, mail, result);
            JsonObject reply = new JsonObject { ["mail_id"] = mail.MailId, ["product_id"] = mail.ProductId };
            return HttpReply.Json(result.WriteTo(reply, user));
        }

        HttpReply MailsAllAccept(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? lastMailId = Json.U64(request.Body, "last_mail_id");
            if (!lastMailId.HasValue)
            {
                return HttpReply.ParamError;
            }
            OpenedResult result = new OpenedResult { ItemsChanged = true };
            JsonArray resolved = new JsonArray();
            foreach (StoredMail mail in new List<StoredMail>(user.Mails))
            {
                if (mail.MailId <= lastMailId.Value)
                {
                    OpenMail(user, mail, result);
                    resolved.Add(mail.MailId);
                }
            }
            JsonObject reply = new JsonObject { ["resolved_mails"] = resolved };
            return HttpReply.Json(result.WriteTo(reply, user));
        }

        /// <summary>
        /// Rewards a quest step whose count reached its target and moves the quest to its next step.
        /// The step's reward comes from the quest schema set by /rules/quests/set.
        /// </summary>
        HttpReply QuestsRewardAccept(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string category = Json.Str(request.Body, "quest_category");
            string type = Json.Str(request.Body, "quest_type");
            int? index = Json.I32(request.Body, "quest_index_id");
            if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(type) || !index.HasValue || index.Value < 0)
            {
                return HttpReply.ParamError;
            }
            JsonObject state = QuestState(user, category, type, index.Value);
            JsonArray status = (JsonArray)state["status"];
            JsonArray counts = (JsonArray)state["counts"];
            int step = (int)(Json.ToU64(status[index.Value]) ?? 0);
            int count = (int)(Json.ToU64(counts[index.Value]) ?? 0);

            JsonObject stepRule = QuestStepRule(category, type, index.Value, step);
            string productId = "ServerProduct";
            OpenedResult result = new OpenedResult();
            if (stepRule != null)
            {
                if (count < (Json.I32(stepRule, "TargetCount") ?? 0))
                {
                    return HttpReply.Error;
                }
                string rewardItem = Json.Str(stepRule, "RewardItem");
                int rewardCount = Json.I32(stepRule, "RewardItemCount") ?? 0;
                ProductRule product;
                if ((Json.Bool(stepRule, "IsProduct") ?? false) && !string.IsNullOrEmpty(rewardItem) && Settings.Products.TryGetValue(rewardItem, out product))
                {
                    productId = rewardItem;
                    foreach (Grant grant in product.Items)
                    {
                        store.Give(user, grant, result);
                    }
                }
                else if (!string.IsNullOrEmpty(rewardItem) && rewardCount > 0)
                {
                    store.Give(user, Grant.Item(rewardItem, rewardCount), result);
                }
            }
            status[index.Value] = step + 1;
            counts[index.Value] = 0;
            JsonObject reply = new JsonObject { ["product_id"] = productId, ["opened_items"] = new JsonArray() };
            result.WriteTo(reply, user);
            reply["quests"] = user.QuestsSection(UserStore.DailyVersion());
            return HttpReply.Json(reply);
        }

        /// <summary>One step of a quest in the schema (category → type → [quest{QuestSteps[]}]); null when unknown.</summary>
        JsonObject QuestStepRule(string category, string type, int index, int step)
        {
            JsonArray quests = store.QuestSchema == null ? null : Json.Arr(Json.Obj(store.QuestSchema, category), type);
            if (quests == null || index >= quests.Count)
            {
                return null;
            }
            JsonArray steps = Json.Arr(quests[index], "QuestSteps");
            if (steps == null || step >= steps.Count)
            {
                return null;
            }
            return steps[step] as JsonObject;
        }

        HttpReply StoragesForClientSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonObject storages = Json.Obj(request.Body, "client_storages");
            if (storages == null)
            {
                return HttpReply.ParamError;
            }
            StoreClientStorages(user, storages);
            return HttpReply.Ok;
        }

        HttpReply StoragesKeyStorageClear(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string key = Json.Str(request.Body, "storage_key");
            if (string.IsNullOrEmpty(key))
            {
                return HttpReply.ParamError;
            }
            user.Storages.Remove(key);
            return HttpReply.Ok;
        }

        /// <summary>A payload id the store purchase must carry back (developerPayload).</summary>
        HttpReply GoogleGenPayload(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string payloadId = Guid.NewGuid().ToString("N");
            store.IssuedPayloads[payloadId] = user.UserId;
            return HttpReply.Json(new JsonObject { ["payload_id"] = payloadId });
        }

        /// <summary>
        /// A store receipt is only honoured when it carries a payload this server issued to the user
        /// and the store confirms the purchase. There is no store to confirm it here, so nothing is
        /// granted: every receipt is "failed".
        /// </summary>
        HttpReply GoogleReceiptConsume(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonObject receipt = Json.Obj(request.Body, "receipt");
            if (receipt == null || Json.Str(receipt, "productId") == null)
            {
                return HttpReply.ParamError;
            }
            return Result("failed");
        }

        /// <summary>No purchase is ever confirmed here, so none is waiting to be settled.</summary>
        HttpReply GoogleUnconsumedConsume(HttpRequestData request)
        {
            HttpReply failure;
            if (Me(request, out failure) == null)
            {
                return failure;
            }
            return HttpReply.Word("none");
        }
    }
}
