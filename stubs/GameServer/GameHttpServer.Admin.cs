// Stand-in for the game's servers, written for this project: the paths of the admin and operation
// tools. Each carries the admin account (db_user_id, db_user_password), checked against the
// settings; any other account gets "error".
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RouteAdmin()
        {
            Route("/hack_users/load", Admin(HackUsersLoad));
            Route("/userdb/users/remove", Admin(UsersRemove));
            Route("/userdb/users/remove_range", Admin(UsersRemoveRange));
            Route("/user_mail/send", Admin(UserMailSend));
            Route("/events/set", Admin(EventsSet));
            Route("/events/remove", Admin(EventsRemove));
            Route("/rules/notices/set", Admin(NoticesSet));
            Route("/rules/quests/set", Admin(QuestsSchemaSet));
            Route("/rules/default_characters/set", Admin(DefaultCharactersSet));
            Route("/rules/new_version_code/set", Admin(NewVersionCodeSet));
            Route("/maintenance_break/set", Admin(ServerBreakSet));
            Route("/extended/basic_fields/set", Admin(ExtendedMigration));
            Route("/extended/to_star_level/change", Admin(ExtendedMigration));
            Route("/extended/reinforcement_levels/change", Admin(ExtendedMigration));
            Route("/extended/export_all_quests", Admin(ExportAllQuests));
            Route("/gcm/all/send", Admin(GcmAllSend));
            Route("/gcm/users/send", Admin(GcmUsersSend));
        }

        Func<HttpRequestData, HttpReply> Admin(Func<HttpRequestData, HttpReply> handler)
        {
            return request =>
            {
                string id = Json.Str(request.Body, "db_user_id");
                string password = Json.Str(request.Body, "db_user_password");
                if (id == null || password == null)
                {
                    return HttpReply.ParamError;
                }
                if (id != Settings.AdminUserId || password != Settings.AdminPassword)
                {
                    return HttpReply.Error;
                }
                return handler(request);
            };
        }

        /// <summary>Reloads the list of users whose requests are refused ("hack_user") from their flags.</summary>
        HttpReply HackUsersLoad(HttpRequestData request)
        {
            store.HackUserIds.Clear();
            foreach (StoredUser user in store.Users.Values)
            {
                if (user.IsHackUser)
                {
                    store.HackUserIds.Add(user.UserId);
                }
            }
            return HttpReply.Ok;
        }

        /// <summary>
        /// Removes a user's game data; with remove_userdb the account goes too, else the account stays
        /// and starts again from the starting data.
        /// </summary>
        void RemoveUser(StoredUser user, bool removeUserDb)
        {
            store.Users.Remove(user.UserId);
            store.HackUserIds.Remove(user.UserId);
            store.FriendshipRequests.RemoveAll(x => x.FromId == user.UserId || x.ToId == user.UserId);
            foreach (StoredUser other in store.Users.Values)
            {
                other.Friends.Remove(user.UserId);
            }
            if (!removeUserDb)
            {
                StoredUser restarted = store.CreateUser(user.AccountKind, user.AccountKey, user.Password, string.Empty);
                restarted.UserName = user.UserName;
                restarted.UserNameEditableCount = user.UserNameEditableCount;
            }
        }

        HttpReply UsersRemove(HttpRequestData request)
        {
            JsonArray removing = Json.Arr(request.Body, "removing_users");
            if (removing == null)
            {
                return HttpReply.ParamError;
            }
            bool removeUserDb = Json.Bool(request.Body, "remove_userdb") ?? false;
            int removed = 0;
            foreach (JsonNode entry in removing)
            {
                StoredUser user = null;
                ulong? userId = Json.U64(entry, "user_id");
                string emailId = Json.Str(entry, "email_id");
                if (userId.HasValue)
                {
                    user = store.Find(userId.Value);
                }
                else if (!string.IsNullOrEmpty(emailId))
                {
                    foreach (StoredUser candidate in store.Users.Values)
                    {
                        if (candidate.AccountKey == emailId && candidate.AccountKind != "fake")
                        {
                            user = candidate;
                            break;
                        }
                    }
                }
                if (user != null)
                {
                    RemoveUser(user, removeUserDb);
                    removed += 1;
                }
            }
            return HttpReply.Json(new JsonObject { ["removed_count"] = removed });
        }

        HttpReply UsersRemoveRange(HttpRequestData request)
        {
            JsonObject range = Json.Obj(request.Body, "removing_users_range");
            ulong? first = Json.U64(range, "base");
            ulong? last = Json.U64(range, "end");
            if (!first.HasValue || !last.HasValue)
            {
                return HttpReply.ParamError;
            }
            bool removeUserDb = Json.Bool(request.Body, "remove_userdb") ?? false;
            int removed = 0;
            foreach (StoredUser user in new List<StoredUser>(store.Users.Values))
            {
                if (first.Value <= user.UserId && user.UserId <= last.Value)
                {
                    RemoveUser(user, removeUserDb);
                    removed += 1;
                }
            }
            return HttpReply.Json(new JsonObject { ["removed_count"] = removed });
        }

        /// <summary>Mails to users: a product (IsProduct, ItemId names it) or ItemCount of the item ItemId.</summary>
        HttpReply UserMailSend(HttpRequestData request)
        {
            JsonArray events = Json.Arr(request.Body, "events");
            if (events == null)
            {
                return HttpReply.ParamError;
            }
            int sent = 0;
            foreach (JsonNode mailEvent in events)
            {
                StoredUser user = store.Find(Json.U64(mailEvent, "UserId") ?? 0);
                string itemId = Json.Str(mailEvent, "ItemId");
                if (user == null || string.IsNullOrEmpty(itemId))
                {
                    continue;
                }
                string message = Json.Str(mailEvent, "mail_message") ?? string.Empty;
                if (Json.Bool(mailEvent, "IsProduct") ?? false)
                {
                    store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, itemId, null, message);
                }
                else
                {
                    store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, "ServerProduct", new List<Grant> { Grant.Item(itemId, Json.I32(mailEvent, "ItemCount") ?? 1) }, message);
                }
                sent += 1;
            }
            return HttpReply.Json(new JsonObject { ["sent_count"] = sent });
        }

        HttpReply EventsSet(HttpRequestData request)
        {
            JsonArray events = Json.Arr(request.Body, "events");
            if (events == null)
            {
                return HttpReply.ParamError;
            }
            long now = UserStore.NowMs();
            foreach (JsonNode entry in events)
            {
                string fullId = Json.Str(entry, "event_full_id");
                if (string.IsNullOrEmpty(fullId))
                {
                    continue;
                }
                LoginEvent gameEvent = store.Events.Find(x => x.EventFullId == fullId);
                if (gameEvent == null)
                {
                    gameEvent = new LoginEvent { EventFullId = fullId, StartMs = now };
                    store.Events.Add(gameEvent);
                }
                if (Json.Bool(entry, "start_now") ?? false)
                {
                    gameEvent.StartMs = now;
                }
                gameEvent.EndMs = gameEvent.StartMs + (Json.I32(entry, "duration_hours") ?? 0) * 3600000L;
                gameEvent.RewardItemId = Json.Str(entry, "reward_item_id") ?? string.Empty;
                gameEvent.RewardItemCount = Json.I32(entry, "reward_item_count") ?? 0;
                gameEvent.RewardProductId = Json.Str(entry, "reward_product_id") ?? string.Empty;
                gameEvent.RewardProductCount = Json.I32(entry, "reward_product_count") ?? 0;
                gameEvent.MailMessage = Json.Str(entry, "mail_message") ?? string.Empty;
            }
            return HttpReply.Ok;
        }

        HttpReply EventsRemove(HttpRequestData request)
        {
            JsonArray events = Json.Arr(request.Body, "events");
            if (events == null)
            {
                return HttpReply.ParamError;
            }
            foreach (JsonNode entry in events)
            {
                string fullId = Json.Str(entry, "event_full_id");
                store.Events.RemoveAll(x => x.EventFullId == fullId);
            }
            return HttpReply.Ok;
        }

        HttpReply NoticesSet(HttpRequestData request)
        {
            JsonNode notices = request.Body["notices"];
            if (notices == null)
            {
                return HttpReply.ParamError;
            }
            store.Notices = notices.DeepClone();
            return HttpReply.Ok;
        }

        /// <summary>
        /// Keeps the quest schema; new users start with zero progress on every quest in it, and known
        /// users get entries for the quests they did not have.
        /// </summary>
        HttpReply QuestsSchemaSet(HttpRequestData request)
        {
            JsonObject quests = Json.Obj(request.Body, "quests");
            JsonObject schema = Json.Obj(quests, "schema");
            if (schema == null)
            {
                return HttpReply.ParamError;
            }
            store.QuestSchema = (JsonObject)schema.DeepClone();
            store.QuestSchemaVersion = Json.Str(quests, "schema_version") ?? string.Empty;
            foreach (StoredUser user in store.Users.Values)
            {
                foreach (KeyValuePair<string, JsonNode> category in store.QuestSchema)
                {
                    if (!(category.Value is JsonObject types))
                    {
                        continue;
                    }
                    foreach (KeyValuePair<string, JsonNode> type in types)
                    {
                        if (type.Value is JsonArray list && list.Count > 0)
                        {
                            QuestState(user, category.Key, type.Key, list.Count - 1);
                        }
                    }
                }
            }
            return HttpReply.Ok;
        }

        /// <summary>The starting heroes and creature of new users (the rule_characters_defaults export).</summary>
        HttpReply DefaultCharactersSet(HttpRequestData request)
        {
            if (Json.Arr(request.Body, "default_characters") == null)
            {
                return HttpReply.ParamError;
            }
            store.SetStartCharacters(request.Body);
            return HttpReply.Ok;
        }

        HttpReply NewVersionCodeSet(HttpRequestData request)
        {
            int? version = Json.I32(Json.Obj(request.Body, "new_version_code"), "version");
            if (!version.HasValue)
            {
                return HttpReply.ParamError;
            }
            Settings.VersionCode = version.Value;
            return HttpReply.Ok;
        }

        /// <summary>Announces (or calls off) a server break to the players through /regular_check/get.</summary>
        HttpReply ServerBreakSet(HttpRequestData request)
        {
            bool? isBreak = Json.Bool(request.Body, "is_maintenance_break");
            if (!isBreak.HasValue)
            {
                return HttpReply.ParamError;
            }
            Settings.ServerBreak = isBreak.Value;
            Settings.ServerBreakStartMs = UserStore.NowMs() + (Json.I32(request.Body, "maintenance_break_after_min") ?? 0) * 60000L;
            Settings.ServerBreakDurationMin = Json.I32(request.Body, "maintenance_break_duration_min") ?? 0;
            return HttpReply.Ok;
        }

        /// <summary>
        /// The /extended/* tools bring rows of an older database form up to date. The stand-in's
        /// store only ever holds rows in the current form, so there is nothing to change.
        /// </summary>
        HttpReply ExtendedMigration(HttpRequestData request)
        {
            return HttpReply.Ok;
        }

        HttpReply ExportAllQuests(HttpRequestData request)
        {
            JsonArray users = new JsonArray();
            foreach (StoredUser user in store.Users.Values)
            {
                if (user.AccountKind != "fake")
                {
                    users.Add(new JsonObject { ["user_id"] = user.UserId, ["quests"] = Json.Print(user.Quests) });
                }
            }
            return HttpReply.Json(users);
        }

        /// <summary>There is no push service here: the messages are kept in the store, one per user with a token.</summary>
        HttpReply GcmSend(JsonNode msgs, IEnumerable<StoredUser> users)
        {
            int count = 0;
            foreach (StoredUser user in users)
            {
                if (string.IsNullOrEmpty(user.GcmToken))
                {
                    continue;
                }
                store.PushMessages.Add(new PushMessage { UserIds = new List<ulong> { user.UserId }, GcmToken = user.GcmToken, Text = Json.Print(msgs) });
                count += 1;
            }
            return HttpReply.Json(new JsonObject { ["sent_count"] = count });
        }

        HttpReply GcmAllSend(HttpRequestData request)
        {
            JsonNode msgs = request.Body["msgs"];
            if (msgs == null)
            {
                return HttpReply.ParamError;
            }
            return GcmSend(msgs, new List<StoredUser>(store.Users.Values));
        }

        HttpReply GcmUsersSend(HttpRequestData request)
        {
            JsonNode msgs = request.Body["msgs"];
            JsonArray ids = Json.Arr(request.Body, "user_ids");
            if (msgs == null || ids == null)
            {
                return HttpReply.ParamError;
            }
            List<StoredUser> users = new List<StoredUser>();
            foreach (ulong id in Json.U64List(ids))
            {
                StoredUser user = store.Find(id);
                if (user != null)
                {
                    users.Add(user);
                }
            }
            return GcmSend(msgs, users);
        }
    }
}
