// Stand-in for the game's servers, written for this project: battle start and end, lineups,
// opponents and partners, and the multiplay room tickets the relay checks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RouteBattle()
        {
            Route("/battle/start", BattleStart);
            Route("/battle/end", BattleEnd);
            Route("/battle_characters/set", BattleCharactersSet);
            Route("/battle_characters/creature/set", BattleCharactersCreatureSet);
            Route("/troop_battle/random_matching/get", TroopBattleRandomMatchingGet);
            Route("/battle/players/get", BattlePlayersGet);
            Route("/battle/players/fake_users/get", BattlePlayersFakeUsersGet);
            Route("/multiplay/room/random/in", MultiplayRoomRandomIn);
            Route("/multiplay/room/channel/in", MultiplayRoomChannelIn);
        }

        /// <summary>
        /// The game id object {BattleId, ChapterId, Difficulty, StageIndexId} as one text, for room matching.
        /// </summary>
        static string GameIdText(JsonObject gameId)
        {
            return (Json.Str(gameId, "BattleId") ?? string.Empty) + "." + (Json.Str(gameId, "ChapterId") ?? string.Empty) + "." +
                   (Json.Str(gameId, "Difficulty") ?? string.Empty) + "." + (Json.I32(gameId, "StageIndexId") ?? 0).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes the entry tickets, draws the battle's drops and gold, and answers the runtime the
        /// client plays with (game_key identifies it at /battle/end).
        /// </summary>
        HttpReply BattleStart(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonObject gameId = Json.Obj(request.Body, "game_id");
            if (gameId == null || Json.Str(gameId, "BattleId") == null)
            {
                return HttpReply.ParamError;
            }
            store.RefreshRegenItems(user);
            if (!store.Pay(user, Settings.BattleTicketItem, Settings.BattleTicketCost))
            {
                return HttpReply.Error;
            }

            BattleRuntime runtime = new BattleRuntime();
            do
            {
                runtime.GameKey = store.Random.Next(1, int.MaxValue);
            }
            while (user.Battles.ContainsKey(runtime.GameKey));
            runtime.BeginMs = UserStore.NowMs();
            runtime.BattleId = Json.Str(gameId, "BattleId");
            runtime.ChapterId = Json.Str(gameId, "ChapterId") ?? string.Empty;
            runtime.Difficulty = Json.Str(gameId, "Difficulty") ?? string.Empty;
            runtime.StageIndexId = Json.I32(gameId, "StageIndexId") ?? 0;
            for (int i = 0; i < runtime.DropIndices.Length; ++i)
            {
                bool drops = i < Settings.BattleDropSlots && Settings.BattleDrops.Count > 0;
                runtime.DropIndices[i] = drops ? store.Random.Next(Settings.BattleDrops.Count) : -1;
            }
            runtime.MonsterGold = store.Random.Next(Settings.MonsterGoldMin, Math.Max(Settings.MonsterGoldMin, Settings.MonsterGoldMax) + 1);
            runtime.MonsterExp = Settings.MonsterExp;
            user.Battles[runtime.GameKey] = runtime;

            JsonObject row = new JsonObject
            {
                ["user_id"] = user.UserId,
                ["game_key"] = runtime.GameKey,
                ["begin_time"] = runtime.BeginMs,
                // The runtime's battle_id is the number of the battle id (its place in the client's BATTLE_ID).
                ["battle_id"] = Math.Max(0, Settings.BattleIds.IndexOf(runtime.BattleId)),
                ["chapter_id"] = runtime.ChapterId,
                ["difficulty"] = runtime.Difficulty,
                ["stage_index_id"] = runtime.StageIndexId,
            };
            for (int i = 0; i < runtime.DropIndices.Length; ++i)
            {
                row["drop_item_index" + i.ToString(CultureInfo.InvariantCulture)] = runtime.DropIndices[i];
            }
            row["is_rewarded"] = 0;
            row["exp_up_item"] = 0;
            row["monster_gold"] = runtime.MonsterGold;
            row["monster_exp"] = runtime.MonsterExp;

            OpenedResult pay = new OpenedResult { ItemsChanged = true, RegenItemsChanged = true };
            return HttpReply.Json(new JsonObject
            {
                ["pay_results"] = pay.WriteTo(new JsonObject(), user),
                ["runtimes"] = new JsonArray(row),
            });
        }

        /// <summary>
        /// Settles a battle begun by /battle/start: the caught drops, the gold of the monsters killed,
        /// the experience of a cleared battle (the heroes' ExpBoostFactor times with an unexpired exp boost),
        /// the troop battle record and win reward, and the quest and storage reports sent along.
        /// </summary>
        HttpReply BattleEnd(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            int? gameKey = Json.I32(request.Body, "game_key");
            string endType = Json.Str(request.Body, "battle_end_type");
            if (!gameKey.HasValue || endType == null)
            {
                return HttpReply.ParamError;
            }
            BattleRuntime runtime;
            if (!user.Battles.TryGetValue(gameKey.Value, out runtime))
            {
                return HttpReply.Json(new JsonObject { ["res_result"] = "error" });
            }
            user.Battles.Remove(gameKey.Value);
            bool cleared = endType == "battle_end_clear";

            OpenedResult dropped = new OpenedResult();
            HashSet<int> caughtSlots = new HashSet<int>();
            foreach (ulong slot in Json.U64List(Json.Arr(request.Body, "dropped_items")))
            {
                if (slot < (ulong)runtime.DropIndices.Length && runtime.DropIndices[slot] != -1 && caughtSlots.Add((int)slot))
                {
                    store.Give(user, Settings.BattleDrops[runtime.DropIndices[slot]], dropped);
                }
            }
            double killedRatio = Math.Clamp(Json.F64(request.Body, "killed_ratio") ?? 0.0, 0.0, 1.0);
            int gold = (int)Math.Ceiling(runtime.MonsterGold * killedRatio);
            user.Items[Settings.GoldItem] = user.GetItem(Settings.GoldItem) + gold;

            long expBoostEndMs;
            bool expUp = user.LifetimeItems.TryGetValue(Settings.ExpBoostItem, out expBoostEndMs) && UserStore.NowMs() < expBoostEndMs;
            JsonArray updatedCharacters = new JsonArray();
            if (cleared)
            {
                ScenarioChapter chapter;
                int firstStageIndex;
                if (Settings.ClearedIndexChapters.TryGetValue(runtime.BattleId + "." + runtime.ChapterId, out chapter) &&
                    chapter.FirstStageIndices.TryGetValue(runtime.Difficulty, out firstStageIndex))
                {
                    // Only rises: replaying an earlier stage keeps the furthest clear.
                    int stageIndex = firstStageIndex + runtime.StageIndexId;
                    int clearedIndex;
                    if (!user.ClearedIndex.TryGetValue(chapter.ScenarioId, out clearedIndex) || clearedIndex < stageIndex)
                    {
                        user.ClearedIndex[chapter.ScenarioId] = stageIndex;
                    }
                }
                user.UserExp += runtime.MonsterExp;
                BattleLineup lineup;
                if (user.Lineups.TryGetValue(runtime.BattleId, out lineup))
                {
                    foreach (ulong characterId in lineup.Characters)
                    {
                        StoredCharacter character = user.FindCharacter(characterId);
                        if (character != null)
                        {
                            character.CharExp += expUp ? runtime.MonsterExp * Settings.ExpBoostFactor : runtime.MonsterExp;
                            updatedCharacters.Add(user.CharacterRow(character));
                        }
                    }
                }
            }

            JsonObject reply = new JsonObject
            {
                ["res_result"] = "ok",
                ["dropped_result"] = dropped.WriteTo(new JsonObject(), user),
                // updated_characters only when some changed: the client reads an empty list as none and fails on it.
                ["killed_result"] = updatedCharacters.Count > 0 ? new JsonObject { ["updated_characters"] = updatedCharacters, ["is_exp_up"] = expUp } : new JsonObject { ["is_exp_up"] = expUp },
                ["user_exp_result"] = new JsonObject { ["user_level"] = user.UserLevel, ["user_exp"] = user.UserExp },
            };

            JsonObject rewarded = new JsonObject();
            if (runtime.BattleId == "troop_battle")
            {
                user.TroopBattleRevision = UserStore.WeekRevision();
                int rewardPoint = 0;
                if (cleared)
                {
                    user.TroopBattleWin += 1;
                    user.TroopSuccessiveVictories += 1;
                    rewardPoint = Settings.TroopBattleWinPoint;
                    user.TroopBattlePoint += rewardPoint;
                    OpenedResult won = new OpenedResult();
                    foreach (Grant grant in Settings.TroopBattleWinRewards)
                    {
                        store.Give(user, grant, won);
                    }
                    won.WriteTo(rewarded, user);
                }
                else
                {
                    user.TroopBattleLose += 1;
                    user.TroopSuccessiveVictories = 0;
                }
                rewarded["troop_battle_successive_victories"] = user.TroopSuccessiveVictories;
                rewarded["troop_battle_reward_battle_point"] = rewardPoint;
                rewarded["troop_battle_bonus_battle_point"] = 0;
                reply["updated_troop_battles"] = new JsonArray(user.TroopBattleRow());
            }
            reply["rewarded_result"] = rewarded;
            // After every grant of the battle (the gold, the drops, a troop win's reward).
            reply["updated_items"] = user.ItemsArray();

            JsonObject quests = Json.Obj(request.Body, "quests");
            if (quests != null)
            {
                ApplyReportedQuests(user, quests);
                reply["quests"] = user.QuestsSection(UserStore.DailyVersion());
            }
            StoreClientStorages(user, Json.Obj(request.Body, "client_storages"));

            string roomId = Json.Str(request.Body, "room_id");
            if (!string.IsNullOrEmpty(roomId) && relay != null)
            {
                relay.SendBattleEndReward(roomId, user.UserId, rewarded.DeepClone());
            }
            return HttpReply.Json(reply);
        }

        static void StoreClientStorages(StoredUser user, JsonObject storages)
        {
            if (storages == null)
            {
                return;
            }
            foreach (KeyValuePair<string, JsonNode> storage in storages)
            {
                string text = storage.Value is JsonValue value && value.TryGetValue(out string s) ? s : null;
                if (text != null && storage.Key != "user_id")
                {
                    user.Storages[storage.Key] = text;
                }
            }
        }

        HttpReply BattleCharactersSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string battleId = Json.Str(request.Body, "battle_id");
            JsonObject characterIds = Json.Obj(request.Body, "character_ids");
            int? leader = Json.I32(request.Body, "leader");
            if (string.IsNullOrEmpty(battleId) || characterIds == null || !leader.HasValue || leader.Value < 0 || leader.Value > 2)
            {
                return HttpReply.ParamError;
            }
            ulong[] characters = new ulong[3];
            for (int i = 0; i < 3; ++i)
            {
                ulong? characterId = Json.U64(characterIds, battleId + i.ToString(CultureInfo.InvariantCulture));
                if (!characterId.HasValue || (characterId.Value != 0 && user.FindCharacter(characterId.Value) == null))
                {
                    return HttpReply.Error;
                }
                characters[i] = characterId.Value;
            }
            BattleLineup lineup;
            if (!user.Lineups.TryGetValue(battleId, out lineup))
            {
                lineup = new BattleLineup();
                user.Lineups[battleId] = lineup;
            }
            lineup.Characters = characters;
            lineup.Leader = leader.Value;
            return HttpReply.Ok;
        }

        HttpReply BattleCharactersCreatureSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string battleId = Json.Str(request.Body, "battle_id");
            ulong? creatureId = Json.U64(request.Body, "creature_id");
            if (string.IsNullOrEmpty(battleId) || !creatureId.HasValue)
            {
                return HttpReply.ParamError;
            }
            if (user.FindCharacter(creatureId.Value) == null)
            {
                return HttpReply.Error;
            }
            BattleLineup lineup;
            if (!user.Lineups.TryGetValue(battleId, out lineup))
            {
                lineup = new BattleLineup();
                user.Lineups[battleId] = lineup;
            }
            lineup.Creature = creatureId.Value;
            return HttpReply.Ok;
        }

        /// <summary>A made-up player for matching when no real one is about (the first ones are reused).</summary>
        StoredUser FakeUser(int index)
        {
            int seen = 0;
            foreach (StoredUser user in store.Users.Values)
            {
                if (user.AccountKind == "fake" && seen++ == index)
                {
                    return user;
                }
            }
            return store.CreateFakeUser();
        }

        /// <summary>A random other player to fight (a made-up one when nobody else has an account).</summary>
        HttpReply TroopBattleRandomMatchingGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            List<StoredUser> others = new List<StoredUser>();
            foreach (StoredUser other in store.Users.Values)
            {
                if (other.UserId != user.UserId && other.AccountKind != "fake" && other.Characters.Count > 0)
                {
                    others.Add(other);
                }
            }
            StoredUser opponent = others.Count > 0 ? others[store.Random.Next(others.Count)] : FakeUser(0);
            return HttpReply.Json(new JsonObject { ["battle_users"] = new JsonArray(opponent.BattleUser()) });
        }

        HttpReply BattlePlayersGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray ids = Json.Arr(request.Body, "players_user_ids");
            if (ids == null)
            {
                return HttpReply.ParamError;
            }
            JsonArray battleUsers = new JsonArray();
            foreach (ulong playerId in Json.U64List(ids))
            {
                StoredUser player = store.Find(playerId);
                if (player != null)
                {
                    battleUsers.Add(player.BattleUser());
                }
            }
            return HttpReply.Json(new JsonObject { ["battle_users"] = battleUsers });
        }

        /// <summary>The made-up partners of the user's random matching room.</summary>
        HttpReply BattlePlayersFakeUsersGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            int count = relay == null ? 0 : relay.FakeUserCountOf(user.UserId);
            JsonArray battleUsers = new JsonArray();
            for (int i = 0; i < count; ++i)
            {
                battleUsers.Add(FakeUser(i).BattleUser());
            }
            return HttpReply.Json(new JsonObject { ["battle_users"] = battleUsers });
        }

        HttpReply MultiplayRoomRandomIn(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonObject gameId = Json.Obj(request.Body, "game_id");
            if (gameId == null || relay == null)
            {
                return HttpReply.ParamError;
            }
            int roomKey = relay.IssueRandomRoomKey(user.UserId, GameIdText(gameId));
            return HttpReply.Json(new JsonObject { ["room_key"] = roomKey });
        }

        HttpReply MultiplayRoomChannelIn(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonObject gameId = Json.Obj(request.Body, "game_id");
            int? roomNo = Json.I32(request.Body, "room_no");
            if (gameId == null || !roomNo.HasValue || relay == null)
            {
                return HttpReply.ParamError;
            }
            bool full;
            string roomId = relay.ChannelRoomId(GameIdText(gameId), roomNo.Value, out full);
            if (full)
            {
                return Result("full");
            }
            return HttpReply.Json(new JsonObject { ["result"] = "ok", ["room_id"] = roomId });
        }
    }
}
