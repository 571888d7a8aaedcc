// Stand-in for the game's servers, written for this project: character growth, skills, selling
// and weapon equipping.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RouteCharacters()
        {
            Route("/characters/reinforcement/roll", CharactersReinforcementRoll);
            Route("/characters/character/star_level/upgrade", CharactersStarLevelUpgrade);
            Route("/characters/sell", CharactersSell);
            Route("/characters/main_skill_level_up/set", CharactersMainSkillLevelUp);
            Route("/characters/socket_skill/set", CharactersSocketSkillSet);
            Route("/socket_skills/level_up/set", SocketSkillsLevelUp);
            Route("/characters/weapon/equip", CharactersWeaponEquip);
            Route("/characters/weapon/detach", CharactersWeaponDetach);
        }

        /// <summary>The user's character named by "character_id"; null with the failure reply otherwise.</summary>
        StoredCharacter MyCharacter(HttpRequestData request, StoredUser user, string field, out HttpReply failure)
        {
            failure = null;
            ulong? characterId = Json.U64(request.Body, field);
            if (!characterId.HasValue)
            {
                failure = HttpReply.ParamError;
                return null;
            }
            StoredCharacter character = user.FindCharacter(characterId.Value);
            if (character == null)
            {
                failure = HttpReply.Error;
            }
            return character;
        }

        /// <summary>
        /// Pays for one try on a part (part_type names the power or the health part): it goes up a
        /// level with the Probability that the reinforcements rule gives the next level, else does the
        /// rule's FailedResultActionType for that level (stays, or goes a level down).
        /// </summary>
        HttpReply CharactersReinforcementRoll(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredCharacter character = MyCharacter(request, user, "character_id", out failure);
            if (character == null)
            {
                return failure;
            }
            string partType = Json.Str(request.Body, "part_type") ?? string.Empty;
            bool power = partType.Contains("power");
            if (!power && !partType.Contains("health"))
            {
                return HttpReply.ParamError;
            }
            if (!store.Pay(user, Settings.GoldItem, Settings.ReinforcementPrice))
            {
                return HttpReply.Error;
            }
            int level = power ? character.PartPower : character.PartHealth;
            JsonObject next = Json.Obj(Json.Obj(Json.Obj(store.Rules, "characters_reinforcements"), "ReinforcementLevels"), (level + 1).ToString(CultureInfo.InvariantCulture));
            bool up = store.Random.NextDouble() < (Json.F64(next, "Probability") ?? 0);
            string result = up ? "RESULT_LEVEL_UP" : Json.Str(next, "FailedResultActionType") ?? "RESULT_LEVEL_OFF";
            if (result != "RESULT_LEVEL_OFF")
            {
                level = System.Math.Max(0, level + (up ? 1 : -1));
                if (power)
                {
                    character.PartPower = level;
                }
                else
                {
                    character.PartHealth = level;
                }
            }
            return HttpReply.Json(new JsonObject
            {
                ["rolling_result_type"] = result,
                ["rolling_result_level"] = level,
                ["updated_items"] = user.ItemsArray(),
            });
        }

        HttpReply CharactersStarLevelUpgrade(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredCharacter character = MyCharacter(request, user, "character_id", out failure);
            if (character == null)
            {
                return failure;
            }
            if (!store.Pay(user, Settings.HonorItem, Settings.StarUpgradePrice))
            {
                return HttpReply.Error;
            }
            character.StarLevel += 1;
            return HttpReply.Json(new JsonObject
            {
                ["updated_characters"] = new JsonArray(user.CharacterRow(character)),
                ["updated_items"] = user.ItemsArray(),
            });
        }

        /// <summary>
        /// Sells characters for CharacterSellPrice each; they leave every lineup, and the user keeps at least one.
        /// </summary>
        HttpReply CharactersSell(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray ids = Json.Arr(request.Body, "characters");
            if (ids == null)
            {
                return HttpReply.ParamError;
            }
            List<ulong> selling = Json.U64List(ids);
            foreach (ulong characterId in selling)
            {
                if (user.FindCharacter(characterId) == null)
                {
                    return HttpReply.Error;
                }
            }
            if (selling.Count == 0 || user.Characters.Count - selling.Count < 1)
            {
                return HttpReply.Error;
            }
            user.Characters.RemoveAll(x => selling.Contains(x.CharacterId));
            foreach (BattleLineup lineup in user.Lineups.Values)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (selling.Contains(lineup.Characters[i]))
                    {
                        lineup.Characters[i] = 0;
                    }
                }
                if (selling.Contains(lineup.Creature))
                {
                    lineup.Creature = 0;
                }
            }
            if (selling.Contains(user.UserCharacterId))
            {
                user.UserCharacterId = user.Characters[0].CharacterId;
            }
            OpenedResult result = new OpenedResult();
            store.Give(user, Grant.Item(Settings.CharacterSellItem, Settings.CharacterSellPrice * selling.Count), result);
            JsonObject reply = result.WriteTo(new JsonObject(), user);
            reply["battle_characters"] = user.BattleCharactersArray();
            return HttpReply.Json(reply);
        }

        HttpReply CharactersMainSkillLevelUp(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredCharacter character = MyCharacter(request, user, "character_id", out failure);
            if (character == null)
            {
                return failure;
            }
            if (!store.Pay(user, Settings.GoldItem, Settings.MainSkillLevelUpPrice))
            {
                return Result("not_enough");
            }
            character.MainSkillLevel += 1;
            return HttpReply.Json(new JsonObject { ["result"] = "ok", ["pay_result"] = ItemsResult(user) });
        }

        int SocketLevel(StoredUser user, string socketSkillId)
        {
            int level;
            return user.SocketSkills.TryGetValue(socketSkillId, out level) ? level : 1;
        }

        HttpReply CharactersSocketSkillSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredCharacter character = MyCharacter(request, user, "character_id", out failure);
            if (character == null)
            {
                return failure;
            }
            string socketSkillId = Json.Str(request.Body, "socket_skill_id");
            if (string.IsNullOrEmpty(socketSkillId))
            {
                return HttpReply.ParamError;
            }
            if (!store.Pay(user, Settings.GoldItem, Settings.SocketSkillSetPrice))
            {
                return Result("not_enough");
            }
            user.SocketSkills[socketSkillId] = SocketLevel(user, socketSkillId);
            character.SocketSkillId = socketSkillId;
            character.SocketSkillLevel = user.SocketSkills[socketSkillId];
            return HttpReply.Json(new JsonObject { ["result"] = "ok", ["pay_result"] = ItemsResult(user) });
        }

        HttpReply SocketSkillsLevelUp(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string socketSkillId = Json.Str(request.Body, "socket_skill_id");
            if (string.IsNullOrEmpty(socketSkillId))
            {
                return HttpReply.ParamError;
            }
            // The level rises on account of a character the user owns (reason_character_id).
            if (MyCharacter(request, user, "reason_character_id", out failure) == null)
            {
                return failure;
            }
            int level = SocketLevel(user, socketSkillId) + 1;
            user.SocketSkills[socketSkillId] = level;
            foreach (StoredCharacter character in user.Characters)
            {
                if (character.SocketSkillId == socketSkillId)
                {
                    character.SocketSkillLevel = level;
                }
            }
            return HttpReply.Ok;
        }

        HttpReply CharactersWeaponEquip(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredCharacter character = MyCharacter(request, user, "character_id", out failure);
            if (character == null)
            {
                return failure;
            }
            ulong? weaponId = Json.U64(request.Body, "weapon_id");
            if (!weaponId.HasValue)
            {
                return HttpReply.ParamError;
            }
            if (user.FindWeapon(weaponId.Value) == null)
            {
                return HttpReply.Error;
            }
            // A weapon has one holder: whoever held it before lets go.
            foreach (StoredCharacter holder in user.Characters)
            {
                if (holder.WeaponId == weaponId.Value)
                {
                    holder.WeaponId = 0;
                }
            }
            character.WeaponId = weaponId.Value;
            return HttpReply.Ok;
        }

        HttpReply CharactersWeaponDetach(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? weaponId = Json.U64(request.Body, "weapon_id");
            if (!weaponId.HasValue)
            {
                return HttpReply.ParamError;
            }
            StoredCharacter holder = user.Characters.Find(x => x.WeaponId == weaponId.Value);
            if (holder == null)
            {
                return HttpReply.Error;
            }
            holder.WeaponId = 0;
            return HttpReply.Ok;
        }
    }
}
