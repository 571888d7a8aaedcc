// Stand-in for the game's servers, written for this project: the login paths. The userdb logins
// check the account (id and password for custom accounts) and the client version code, then hand
// out a front login id; /users/user/login checks that id and answers the whole account snapshot
// GameLogIn.HandlerGameUser reads.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        void RouteLogin()
        {
            Route("/userdb/login/android/auto", LoginAndroidAuto);
            Route("/userdb/login/ios/auto", LoginIosAuto);
            Route("/userdb/login/custom", LoginCustom);
            Route("/userdb/login/custom_new", LoginCustomNew);
            Route("/users/user/login", UsersUserLogin);
        }

        /// <summary>
        /// Null when the request's new_version_code is the server's; else the failure reply.
        /// </summary>
        HttpReply CheckVersion(HttpRequestData request)
        {
            int? versionCode = Json.I32(request.Body, "new_version_code");
            if (!versionCode.HasValue)
            {
                return HttpReply.ParamError;
            }
            return versionCode.Value == Settings.VersionCode ? null : HttpReply.Error;
        }

        /// <summary>The userdb login reply: a one-row array; a new front login id each time.</summary>
        HttpReply LoginUserInfo(StoredUser user)
        {
            user.FrontLoginId = store.NewLoginId();
            return HttpReply.Json(new JsonArray(user.LoginUserInfoRow()));
        }

        HttpReply LoginAndroidAuto(HttpRequestData request)
        {
            string emailId = Json.Str(request.Body, "email_id");
            string idToken = Json.Str(request.Body, "id_token");
            if (string.IsNullOrEmpty(emailId) || string.IsNullOrEmpty(idToken))
            {
                return HttpReply.ParamError;
            }
            HttpReply failure = CheckVersion(request);
            if (failure != null)
            {
                return failure;
            }
            StoredUser user = store.FindAccount("android", emailId) ??
                              store.CreateUser("android", emailId, string.Empty, Json.Str(request.Body, "user_name"));
            return LoginUserInfo(user);
        }

        HttpReply LoginIosAuto(HttpRequestData request)
        {
            JsonObject token = Json.Obj(request.Body, "game_center_token");
            if (token == null)
            {
                return HttpReply.ParamError;
            }
            HttpReply failure = CheckVersion(request);
            if (failure != null)
            {
                return failure;
            }
            // The player is known by the id inside the Game Center payload, else by the whole payload.
            string key = Json.Str(token, "playerID") ?? Json.Str(token, "playerId") ?? Json.Str(token, "player_id") ?? Json.Print(token);
            StoredUser user = store.FindAccount("ios", key) ??
                              store.CreateUser("ios", key, string.Empty, Json.Str(request.Body, "user_name"));
            return LoginUserInfo(user);
        }

        HttpReply LoginCustom(HttpRequestData request)
        {
            string emailId = Json.Str(request.Body, "email_id");
            string password = Json.Str(request.Body, "custom_password");
            if (string.IsNullOrEmpty(emailId) || password == null)
            {
                return HttpReply.ParamError;
            }
            HttpReply failure = CheckVersion(request);
            if (failure != null)
            {
                return failure;
            }
            StoredUser user = store.FindAccount("custom", emailId);
            // No account, or another password: an empty result (the client's "unmatched user").
            if (user == null || user.Password != password)
            {
                return HttpReply.Json(new JsonArray());
            }
            return LoginUserInfo(user);
        }

        HttpReply LoginCustomNew(HttpRequestData request)
        {
            string emailId = Json.Str(request.Body, "email_id");
            string password = Json.Str(request.Body, "custom_password");
            if (string.IsNullOrEmpty(emailId) || password == null)
            {
                return HttpReply.ParamError;
            }
            HttpReply failure = CheckVersion(request);
            if (failure != null)
            {
                return failure;
            }
            StoredUser user = store.FindAccount("custom", emailId);
            if (user == null)
            {
                user = store.CreateUser("custom", emailId, password, Json.Str(request.Body, "user_name"));
            }
            else if (user.Password != password)
            {
                return HttpReply.Json(new JsonArray());
            }
            return LoginUserInfo(user);
        }

        HttpReply UsersUserLogin(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            int? frontLoginId = Json.I32(request.Body, "front_login_id");
            if (!frontLoginId.HasValue)
            {
                return HttpReply.ParamError;
            }
            if (user.AccountKind == "fake" || frontLoginId.Value != user.FrontLoginId || user.FrontLoginId == 0)
            {
                return HttpReply.Error;
            }

            long now = UserStore.NowMs();
            user.LoginId = store.NewLoginId();
            user.LoginCount += 1;
            user.LoginTimeMs = now;
            store.RefreshRegenItems(user);
            bool attendanceRewarded = MarkMonthlyAttendance(user);
            GiveEventRewards(user, now);

            JsonObject serverTimes = UserStore.ServerTimes();
            JsonObject reply = new JsonObject
            {
                ["protection"] = new JsonObject
                {
                    ["login_id"] = user.LoginId,
                    ["packet_id"] = store.Random.Next(1, 10000),
                },
                ["server_times"] = serverTimes,
                ["event_timers"] = serverTimes["event_timers"].DeepClone(),
                ["users"] = new JsonArray(user.UsersRow()),
                ["revisions"] = new JsonArray(new JsonObject { ["user_id"] = user.UserId, ["last_mail_id"] = LastMailId(user) }),
                ["characters"] = user.CharactersArray(),
                ["battle_characters"] = user.BattleCharactersArray(),
                ["items"] = user.ItemsArray(),
                ["regen_items"] = user.RegenItemsArray(),
                ["equipments"] = user.EquipmentsArray(),
                ["facebook"] = user.FacebookArray(),
                ["quests"] = user.QuestsSection(UserStore.DailyVersion()),
                ["settings"] = user.SettingsArray(),
                ["weapons"] = user.WeaponsArray(),
                ["soulstones"] = user.SoulstonesArray(),
                ["troop_battles"] = new JsonArray(user.TroopBattleRow()),
                ["socket_skills"] = user.SocketSkillsArray(),
                ["lifetime_items"] = user.LifetimeItemsArray(),
                ["storages_for_client"] = user.StoragesArray(),
                ["requested_friends_count"] = store.RequestedFriendsCount(user.UserId),
                ["top_rankers_recorded"] = TopRankersRecorded(),
                ["monthly_attendance_rewarded_login"] = attendanceRewarded,
            };
            if (store.Notices != null)
            {
                reply["notices"] = store.Notices.DeepClone();
            }
            return HttpReply.Json(reply);
        }

        static ulong LastMailId(StoredUser user)
        {
            ulong last = 0;
            foreach (StoredMail mail in user.Mails)
            {
                last = Math.Max(last, mail.MailId);
            }
            return last;
        }

        /// <summary>
        /// First login of a day counts one more attendance day this month (the count starts again each
        /// month); that day's reward, if the settings name one, comes by mail (a product's as its product mail).
        /// </summary>
        bool MarkMonthlyAttendance(StoredUser user)
        {
            DateTime today = DateTime.UtcNow;
            string month = UserStore.MonthRevision(today);
            if (user.MonthlyRevision != month)
            {
                user.MonthlyRevision = month;
                user.MonthlyDay = 0;
                user.MonthlyDate = 0;
            }
            if (user.MonthlyDate == today.Day)
            {
                return false;
            }
            user.MonthlyDate = today.Day;
            user.MonthlyDay += 1;
            if (user.MonthlyDay <= Settings.MonthlyAttendanceRewards.Count)
            {
                Grant reward = Settings.MonthlyAttendanceRewards[user.MonthlyDay - 1];
                if (reward.TableType == "products")
                {
                    for (int i = 0; i < Math.Max(1, reward.ItemCount); ++i)
                    {
                        store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, reward.ItemNameId, null, string.Empty);
                    }
                }
                else
                {
                    store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, "ServerProduct", new List<Grant> { reward }, string.Empty);
                }
            }
            return true;
        }

        /// <summary>Each running login event gives its reward to the user once, by mail.</summary>
        void GiveEventRewards(StoredUser user, long now)
        {
            foreach (LoginEvent gameEvent in store.Events)
            {
                if (now < gameEvent.StartMs || gameEvent.EndMs <= now || user.ReceivedEvents.Contains(gameEvent.EventFullId))
                {
                    continue;
                }
                user.ReceivedEvents.Add(gameEvent.EventFullId);
                if (!string.IsNullOrEmpty(gameEvent.RewardItemId) && gameEvent.RewardItemCount > 0)
                {
                    store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, "ServerProduct",
                        new List<Grant> { Grant.Item(gameEvent.RewardItemId, gameEvent.RewardItemCount) }, gameEvent.MailMessage);
                }
                if (!string.IsNullOrEmpty(gameEvent.RewardProductId))
                {
                    for (int i = 0; i < Math.Max(1, gameEvent.RewardProductCount); ++i)
                    {
                        store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, gameEvent.RewardProductId, null, gameEvent.MailMessage);
                    }
                }
            }
        }

        /// <summary>
        /// The troop battle leaders of this week (best points first, at most three), as AttackOnLoginData reads them.
        /// </summary>
        JsonArray TopRankersRecorded()
        {
            List<StoredUser> rankers = new List<StoredUser>();
            foreach (StoredUser user in store.Users.Values)
            {
                if (user.TroopBattleWin + user.TroopBattleLose > 0)
                {
                    rankers.Add(user);
                }
            }
            rankers.Sort((a, b) => b.TroopBattlePoint != a.TroopBattlePoint ? b.TroopBattlePoint.CompareTo(a.TroopBattlePoint) : a.UserId.CompareTo(b.UserId));
            JsonArray array = new JsonArray();
            string week = UserStore.WeekRevision();
            for (int i = 0; i < rankers.Count && i < 3; ++i)
            {
                StoredUser user = rankers[i];
                StoredCharacter character = user.RepresentCharacter();
                StoredWeapon weapon = character == null ? null : user.FindWeapon(character.WeaponId);
                array.Add(new JsonObject
                {
                    ["user_id"] = user.UserId,
                    ["user_name"] = user.UserName,
                    ["ranked_no"] = i + 1,
                    ["ranked_tier_index"] = user.TroopBattleTierIndex,
                    ["ranked_battle_point"] = user.TroopBattlePoint,
                    ["ranked_win"] = user.TroopBattleWin,
                    ["ranked_lose"] = user.TroopBattleLose,
                    ["character_id"] = character == null ? 0UL : character.CharacterId,
                    ["character_info_id"] = character == null ? 0 : character.CharacterInfoId,
                    ["star_level"] = character == null ? 0 : character.StarLevel,
                    ["weapon_name_id"] = weapon == null ? string.Empty : weapon.ItemNameId,
                    ["week_revision"] = week,
                });
            }
            return array;
        }
    }
}
