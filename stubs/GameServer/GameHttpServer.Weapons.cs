// Stand-in for the game's servers, written for this project: weapons and soulstones (selling,
// remodeling, sockets, composing).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RouteWeapons()
        {
            Route("/weapons/sell", WeaponsSell);
            Route("/weapons/remodeling_types", WeaponsRemodelingTypes);
            Route("/weapons/remodeling_param", WeaponsRemodelingParam);
            Route("/weapons/soulstone/break", WeaponsSoulstoneBreak);
            Route("/weapons/soulstone/combine", WeaponsSoulstoneCombine);
            Route("/soulstones/compose", SoulstonesCompose);
            Route("/soulstones/sell", SoulstonesSell);
        }

        StoredWeapon MyWeapon(HttpRequestData request, StoredUser user, out HttpReply failure)
        {
            failure = null;
            ulong? weaponId = Json.U64(request.Body, "weapon_id");
            if (!weaponId.HasValue)
            {
                failure = HttpReply.ParamError;
                return null;
            }
            StoredWeapon weapon = user.FindWeapon(weaponId.Value);
            if (weapon == null)
            {
                failure = HttpReply.Error;
            }
            return weapon;
        }

        static bool IsSocketed(StoredUser user, ulong soulstoneId)
        {
            return user.Weapons.Exists(w => w.Sockets[0] == soulstoneId || w.Sockets[1] == soulstoneId);
        }

        HttpReply WeaponsSell(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray ids = Json.Arr(request.Body, "weapons");
            if (ids == null)
            {
                return HttpReply.ParamError;
            }
            List<ulong> selling = Json.U64List(ids);
            if (selling.Count == 0 || selling.Exists(id => user.FindWeapon(id) == null))
            {
                return Result("error");
            }
            user.Weapons.RemoveAll(w => selling.Contains(w.WeaponId));
            foreach (StoredCharacter character in user.Characters)
            {
                if (selling.Contains(character.WeaponId))
                {
                    character.WeaponId = 0;
                }
            }
            user.Items[Settings.GoldItem] = user.GetItem(Settings.GoldItem) + Settings.WeaponSellGold * selling.Count;
            return HttpReply.Json(new JsonObject { ["result"] = "ok", ["selling_result"] = ItemsResult(user) });
        }

        /// <summary>The reply of both remodeling paths: the changed weapon and what was paid.</summary>
        HttpReply RemodeledWeapon(StoredUser user, StoredWeapon weapon)
        {
            return HttpReply.Json(new JsonObject
            {
                ["weapons"] = new JsonArray(user.WeaponRow(weapon)),
                ["pay_result"] = ItemsResult(user),
            });
        }

        /// <summary>Draws new option types for the weapon (an option is added to a weapon that has none).</summary>
        HttpReply WeaponsRemodelingTypes(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredWeapon weapon = MyWeapon(request, user, out failure);
            if (weapon == null)
            {
                return failure;
            }
            if (!store.Pay(user, Settings.RemodelingPriceItem, Settings.RemodelingPrice))
            {
                return HttpReply.Error;
            }
            // New types for as many options as the weapon has (one at least), each with a value in its own range.
            int optionCount = Math.Max(1, weapon.Options.Count);
            weapon.Options.Clear();
            for (int i = 0; i < optionCount; ++i)
            {
                weapon.Options.Add(store.RandomOption("weapons_params", weapon.StarLevel));
            }
            return RemodeledWeapon(user, weapon);
        }

        /// <summary>Draws a new value for one option (weapon_param_index).</summary>
        HttpReply WeaponsRemodelingParam(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredWeapon weapon = MyWeapon(request, user, out failure);
            if (weapon == null)
            {
                return failure;
            }
            int? index = Json.I32(request.Body, "weapon_param_index");
            if (!index.HasValue || index.Value < 0 || index.Value >= weapon.Options.Count)
            {
                return HttpReply.ParamError;
            }
            if (!store.Pay(user, Settings.GoldItem, Settings.RemodelingValuePrice))
            {
                return HttpReply.Error;
            }
            weapon.Options[index.Value].Value = store.RandomOptionValue("weapons_params", weapon.StarLevel, weapon.Options[index.Value].Type);
            return RemodeledWeapon(user, weapon);
        }

        /// <summary>Breaks the soulstone in a socket: the stone is gone and the socket empty.</summary>
        HttpReply WeaponsSoulstoneBreak(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredWeapon weapon = MyWeapon(request, user, out failure);
            if (weapon == null)
            {
                return failure;
            }
            int? socket = Json.I32(request.Body, "weapon_socket_index");
            ulong? soulstoneId = Json.U64(request.Body, "soulstone_id");
            if (!socket.HasValue || !soulstoneId.HasValue || socket.Value < 0 || socket.Value >= weapon.Sockets.Length)
            {
                return HttpReply.ParamError;
            }
            if (weapon.Sockets[socket.Value] != soulstoneId.Value || soulstoneId.Value == 0)
            {
                return HttpReply.Error;
            }
            weapon.Sockets[socket.Value] = 0;
            user.Soulstones.RemoveAll(s => s.SoulstoneId == soulstoneId.Value);
            return HttpReply.Ok;
        }

        HttpReply WeaponsSoulstoneCombine(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredWeapon weapon = MyWeapon(request, user, out failure);
            if (weapon == null)
            {
                return failure;
            }
            int? socket = Json.I32(request.Body, "weapon_socket_index");
            ulong? soulstoneId = Json.U64(request.Body, "soulstone_id");
            if (!socket.HasValue || !soulstoneId.HasValue || socket.Value < 0 || socket.Value >= weapon.Sockets.Length)
            {
                return HttpReply.ParamError;
            }
            if (weapon.Sockets[socket.Value] != 0 || user.FindSoulstone(soulstoneId.Value) == null || IsSocketed(user, soulstoneId.Value))
            {
                return HttpReply.Error;
            }
            weapon.Sockets[socket.Value] = soulstoneId.Value;
            return HttpReply.Ok;
        }

        /// <summary>
        /// The first stone takes in the others: it goes up a star and gains an option ("level_up"); a
        /// single stone is left as it is ("no_changed").
        /// </summary>
        HttpReply SoulstonesCompose(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray ids = Json.Arr(request.Body, "soulstone_ids");
            if (ids == null)
            {
                return HttpReply.ParamError;
            }
            List<ulong> stones = Json.U64List(ids);
            if (stones.Count == 0 || stones.Exists(id => user.FindSoulstone(id) == null || IsSocketed(user, id)))
            {
                return HttpReply.Error;
            }
            StoredSoulstone composed = user.FindSoulstone(stones[0]);
            JsonObject reply = new JsonObject { ["composed_soulstone_id"] = composed.SoulstoneId };
            if (stones.Count == 1)
            {
                reply["composed_result"] = "no_changed";
            }
            else
            {
                if (!store.Pay(user, Settings.GoldItem, Settings.SoulstoneComposePrice))
                {
                    return HttpReply.Error;
                }
                user.Soulstones.RemoveAll(s => s != composed && stones.Contains(s.SoulstoneId));
                composed.StarLevel += 1;
                composed.Options.Add(store.RandomOption("soulstones_params", composed.StarLevel));
                reply["composed_result"] = "level_up";
                reply["composed_soulstones"] = new JsonArray(user.SoulstoneRow(composed));
            }
            reply["pay_result"] = ItemsResult(user);
            return HttpReply.Json(reply);
        }

        HttpReply SoulstonesSell(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray ids = Json.Arr(request.Body, "soulstone_ids");
            if (ids == null)
            {
                return HttpReply.ParamError;
            }
            List<ulong> selling = Json.U64List(ids);
            if (selling.Count == 0 || selling.Exists(id => user.FindSoulstone(id) == null || IsSocketed(user, id)))
            {
                return HttpReply.Json(new JsonObject { ["sold_result"] = "error" });
            }
            user.Soulstones.RemoveAll(s => selling.Contains(s.SoulstoneId));
            user.Items[Settings.GoldItem] = user.GetItem(Settings.GoldItem) + Settings.SoulstoneSellGold * selling.Count;
            return HttpReply.Json(new JsonObject { ["sold_result"] = "ok", ["item_result"] = ItemsResult(user) });
        }
    }
}
