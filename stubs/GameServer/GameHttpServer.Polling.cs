// Stand-in for the game's servers, written for this project: the paths the lobby's singletons poll
// (regular check, server times, regen items, mail, gcm token, quest report, rankings).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RoutePolling()
        {
            Route("/regular_check/get", RegularCheckGet);
            Route("/server_times/get", ServerTimesGet);
            Route("/regen_items/refresh", RegenItemsRefresh);
            Route("/mails/get", MailsGet);
            Route("/settings/gcm_token/set", GcmTokenSet);
            Route("/quests/report", QuestsReport);
            Route("/friends/ranking/get", FriendsRankingGet);
            Route("/ranking/get", RankingGet);
        }

        HttpReply RegularCheckGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray lastMailIds = new JsonArray();
            if (user.Mails.Count > 0)
            {
                lastMailIds.Add(new JsonObject { ["user_id"] = user.UserId, ["mail_id"] = LastMailId(user) });
            }
            long now = UserStore.NowMs();
            bool breakComing = Settings.ServerBreak && now < Settings.ServerBreakStartMs + Settings.ServerBreakDurationMin * 60000L;
            return HttpReply.Json(new JsonObject
            {
                ["last_mail_id_list"] = lastMailIds,
                ["server_break_list"] = new JsonObject
                {
                    ["is_break"] = breakComing,
                    ["break_after"] = breakComing ? Math.Max(0, (Settings.ServerBreakStartMs - now) / 1000) : 0,
                    ["break_duration"] = breakComing ? Settings.ServerBreakDurationMin : 0,
                },
                ["requested_friends_count"] = store.RequestedFriendsCount(user.UserId),
            });
        }

        HttpReply ServerTimesGet(HttpRequestData request)
        {
            HttpReply failure;
            if (Me(request, out failure) == null)
            {
                return failure;
            }
            return HttpReply.Json(UserStore.ServerTimes());
        }

        HttpReply RegenItemsRefresh(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            store.RefreshRegenItems(user);
            return HttpReply.Json(new JsonObject
            {
                ["now"] = UserStore.NowMs(),
                ["regen_items"] = user.RegenItemsArray(),
            });
        }

        /// <summary>The user's mails newer than the client's latest (client_mail_id).</summary>
        HttpReply MailsGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? clientMailId = Json.U64(request.Body, "client_mail_id");
            if (!clientMailId.HasValue)
            {
                return HttpReply.ParamError;
            }
            JsonArray mails = new JsonArray();
            foreach (StoredMail mail in user.Mails)
            {
                if (mail.MailId > clientMailId.Value)
                {
                    mails.Add(store.MailRow(user, mail));
                }
            }
            return HttpReply.Json(mails);
        }

        HttpReply GcmTokenSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string token = Json.Str(request.Body, "gcm_token");
            if (token == null)
            {
                return HttpReply.ParamError;
            }
            user.GcmToken = token;
            return HttpReply.Ok;
        }

        /// <summary>
        /// Stores the reported counts ({categories{category{type:[{index_id,count}]}}}) and answers the
        /// quest state as the client assigns it.
        /// </summary>
        HttpReply QuestsReport(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonObject quests = Json.Obj(request.Body, "quests");
            if (quests == null)
            {
                return HttpReply.ParamError;
            }
            ApplyReportedQuests(user, quests);
            return HttpReply.Json(new JsonObject { ["quests"] = user.QuestsSection(UserStore.DailyVersion()) });
        }

        void ApplyReportedQuests(StoredUser user, JsonObject quests)
        {
            JsonObject categories = Json.Obj(quests, "categories");
            if (categories == null)
            {
                return;
            }
            foreach (KeyValuePair<string, JsonNode> category in categories)
            {
                JsonObject types = category.Value as JsonObject;
                if (types == null)
                {
                    continue;
                }
                foreach (KeyValuePair<string, JsonNode> type in types)
                {
                    JsonArray entries = type.Value as JsonArray;
                    if (entries == null)
                    {
                        continue;
                    }
                    foreach (JsonNode entry in entries)
                    {
                        int? indexId = Json.I32(entry, "index_id");
                        int? count = Json.I32(entry, "count");
                        if (!indexId.HasValue || !count.HasValue || indexId.Value < 0)
                        {
                            continue;
                        }
                        JsonObject state = QuestState(user, category.Key, type.Key, indexId.Value);
                        ((JsonArray)state["counts"])[indexId.Value] = count.Value;
                    }
                }
            }
        }

        /// <summary>The {status[], counts[]} of one quest type, long enough for the index.</summary>
        static JsonObject QuestState(StoredUser user, string category, string type, int index)
        {
            JsonObject types = user.Quests[category] as JsonObject;
            if (types == null)
            {
                types = new JsonObject();
                user.Quests[category] = types;
            }
            JsonObject state = types[type] as JsonObject;
            if (state == null)
            {
                state = new JsonObject { ["status"] = new JsonArray(), ["counts"] = new JsonArray() };
                types[type] = state;
            }
            JsonArray status = (JsonArray)state["status"];
            JsonArray counts = (JsonArray)state["counts"];
            while (status.Count <= index)
            {
                status.Add(0);
            }
            while (counts.Count <= index)
            {
                counts.Add(0);
            }
            return state;
        }

        JsonObject TroopRanker(StoredUser user)
        {
            StoredCharacter character = user.RepresentCharacter();
            return new JsonObject
            {
                ["user_id"] = user.UserId,
                ["battle_revision"] = user.TroopBattleRevision,
                ["battle_point"] = user.TroopBattlePoint,
                ["battle_win"] = user.TroopBattleWin,
                ["battle_lose"] = user.TroopBattleLose,
                ["battle_tier_index"] = user.TroopBattleTierIndex,
                ["user_name"] = user.UserName,
                ["character_info_id"] = character == null ? 0 : character.CharacterInfoId,
                ["user_star_level"] = character == null ? 1 : character.StarLevel,
            };
        }

        static int ByTroopPoints(StoredUser a, StoredUser b)
        {
            return b.TroopBattlePoint != a.TroopBattlePoint ? b.TroopBattlePoint.CompareTo(a.TroopBattlePoint) : a.UserId.CompareTo(b.UserId);
        }

        /// <summary>The friends, best troop battle points first (the client adds the user's own row).</summary>
        HttpReply FriendsRankingGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            List<StoredUser> rankers = new List<StoredUser>();
            foreach (ulong friendId in user.Friends.Keys)
            {
                StoredUser friend = store.Find(friendId);
                if (friend != null)
                {
                    rankers.Add(friend);
                }
            }
            rankers.Sort(ByTroopPoints);
            JsonArray ranking = new JsonArray();
            foreach (StoredUser ranker in rankers)
            {
                ranking.Add(TroopRanker(ranker));
            }
            return HttpReply.Json(new JsonObject { ["friends_ranking"] = ranking });
        }

        const int TopRankerCount = 100;

        /// <summary>Every player by troop battle points (the best hundred).</summary>
        HttpReply RankingGet(HttpRequestData request)
        {
            List<StoredUser> rankers = new List<StoredUser>();
            foreach (StoredUser user in store.Users.Values)
            {
                if (user.AccountKind != "fake")
                {
                    rankers.Add(user);
                }
            }
            rankers.Sort(ByTroopPoints);
            JsonArray ranking = new JsonArray();
            for (int i = 0; i < rankers.Count && i < TopRankerCount; ++i)
            {
                StoredUser ranker = rankers[i];
                StoredCharacter character = ranker.RepresentCharacter();
                ranking.Add(new JsonObject
                {
                    ["user_id"] = ranker.UserId,
                    ["troop_battle_point"] = ranker.TroopBattlePoint,
                    ["troop_battle_win"] = ranker.TroopBattleWin,
                    ["troop_battle_lose"] = ranker.TroopBattleLose,
                    ["troop_battle_tier_index"] = ranker.TroopBattleTierIndex,
                    ["user_name"] = ranker.UserName,
                    ["user_character_info_id"] = character == null ? 0 : character.CharacterInfoId,
                    ["user_star_level"] = character == null ? 1 : character.StarLevel,
                });
            }
            return HttpReply.Json(ranking);
        }
    }
}
