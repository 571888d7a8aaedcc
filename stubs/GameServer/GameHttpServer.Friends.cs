// Stand-in for the game's servers, written for this project: friends, friendship requests,
// honor gifts, visits and the Facebook link.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer
    {
        const int RecommendedFriendCount = 10;

        void RouteFriends()
        {
            Route("/friends/represent/get", FriendsRepresentGet);
            Route("/friendship_requests/represent/get", FriendshipRequestsRepresentGet);
            Route("/recommended_friends/get", RecommendedFriendsGet);
            Route("/facebook/friends/represent/get", FacebookFriendsRepresentGet);
            Route("/friends/register/by/facebook_id", FriendsRegisterByFacebookId);
            Route("/users/user/visit", UsersUserVisit);
            Route("/friends/friend/represent/get/by/user_name", FriendRepresentByUserName);
            Route("/friendship_requests/add", FriendshipRequestsAdd);
            Route("/friendship_requests/cancel", FriendshipRequestsCancel);
            Route("/friendship_requests/one/accept", FriendshipRequestsAccept);
            Route("/friendship_requests/one/reject", FriendshipRequestsReject);
            Route("/friends/couple/remove", FriendsCoupleRemove);
            Route("/friends/regen_honor/send", RegenHonorSend);
            Route("/friends/regen_honor/receive", RegenHonorReceive);
            Route("/facebook/register", FacebookRegister);
            Route("/facebook/newsfeed/set", FacebookNewsfeedSet);
        }

        List<StoredUser> FriendsOf(StoredUser user)
        {
            List<StoredUser> friends = new List<StoredUser>();
            foreach (ulong friendId in user.Friends.Keys)
            {
                StoredUser friend = store.Find(friendId);
                if (friend != null)
                {
                    friends.Add(friend);
                }
            }
            return friends;
        }

        HttpReply FriendsRepresentGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            return HttpReply.Json(store.FriendsRepresent(user, FriendsOf(user)));
        }

        HttpReply FriendshipRequestsRepresentGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray requests = new JsonArray();
            List<StoredUser> others = new List<StoredUser>();
            foreach (FriendshipRequest friendship in store.FriendshipRequests)
            {
                if (friendship.FromId != user.UserId && friendship.ToId != user.UserId)
                {
                    continue;
                }
                StoredUser other = store.Find(friendship.FromId == user.UserId ? friendship.ToId : friendship.FromId);
                if (other == null)
                {
                    continue;
                }
                requests.Add(new JsonObject
                {
                    ["friendship_id"] = friendship.FriendshipId,
                    ["from_id"] = friendship.FromId,
                    ["to_id"] = friendship.ToId,
                });
                if (!others.Contains(other))
                {
                    others.Add(other);
                }
            }
            return HttpReply.Json(new JsonObject
            {
                ["friendship_requests"] = requests,
                ["friends_data"] = store.FriendsRepresent(user, others),
            });
        }

        bool HasRequestBetween(ulong a, ulong b)
        {
            return store.FriendshipRequests.Exists(x => (x.FromId == a && x.ToId == b) || (x.FromId == b && x.ToId == a));
        }

        /// <summary>Players who are not yet friends nor asked, nearest in level first.</summary>
        HttpReply RecommendedFriendsGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            int level = Json.I32(request.Body, "user_level") ?? user.UserLevel;
            List<StoredUser> candidates = new List<StoredUser>();
            foreach (StoredUser other in store.Users.Values)
            {
                if (other.UserId == user.UserId || other.AccountKind == "fake" || user.Friends.ContainsKey(other.UserId) ||
                    HasRequestBetween(user.UserId, other.UserId))
                {
                    continue;
                }
                candidates.Add(other);
            }
            candidates.Sort((a, b) =>
            {
                int byLevel = Math.Abs(a.UserLevel - level).CompareTo(Math.Abs(b.UserLevel - level));
                return byLevel != 0 ? byLevel : a.UserId.CompareTo(b.UserId);
            });
            if (candidates.Count > RecommendedFriendCount)
            {
                candidates.RemoveRange(RecommendedFriendCount, candidates.Count - RecommendedFriendCount);
            }
            return HttpReply.Json(store.FriendsRepresent(user, candidates));
        }

        HttpReply FacebookFriendsRepresentGet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray facebookIds = Json.Arr(request.Body, "facebook_ids");
            if (facebookIds == null)
            {
                return HttpReply.ParamError;
            }
            HashSet<string> wanted = new HashSet<string>();
            foreach (JsonNode id in facebookIds)
            {
                if (id is JsonValue value && value.TryGetValue(out string text) && text != string.Empty)
                {
                    wanted.Add(text);
                }
            }
            List<StoredUser> found = new List<StoredUser>();
            foreach (StoredUser other in store.Users.Values)
            {
                if (other.UserId != user.UserId && wanted.Contains(other.FacebookId))
                {
                    found.Add(other);
                }
            }
            return HttpReply.Json(store.FriendsRepresent(user, found));
        }

        /// <summary>Makes friends of the players whose Facebook ids are listed, while both have room.</summary>
        HttpReply FriendsRegisterByFacebookId(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            JsonArray friends = Json.Arr(request.Body, "friends");
            if (friends == null)
            {
                return HttpReply.ParamError;
            }
            foreach (JsonNode friend in friends)
            {
                string facebookId = Json.Str(friend, "facebook_id");
                if (string.IsNullOrEmpty(facebookId))
                {
                    continue;
                }
                foreach (StoredUser other in store.Users.Values)
                {
                    if (other.UserId != user.UserId && other.FacebookId == facebookId && !user.Friends.ContainsKey(other.UserId) &&
                        user.Friends.Count < Settings.MaxFriends && other.Friends.Count < Settings.MaxFriends)
                    {
                        store.MakeFriends(user, other);
                    }
                }
            }
            return HttpReply.Ok;
        }

        /// <summary>The visited player's profile (user_id is the visited player, visitor_id the one asking).</summary>
        HttpReply UsersUserVisit(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser visitor = UserByField(request, "visitor_id", out failure);
            if (visitor == null)
            {
                return failure;
            }
            StoredUser user = UserByField(request, "user_id", out failure);
            if (user == null)
            {
                return failure;
            }
            return HttpReply.Json(new JsonObject
            {
                ["users"] = new JsonArray(user.UsersRow()),
                ["characters"] = user.CharactersArray(),
                ["login_user_info"] = user.LoginUserInfoRow(),
                ["weapons"] = user.WeaponsArray(),
                ["soulstones"] = user.SoulstonesArray(),
            });
        }

        HttpReply FriendRepresentByUserName(HttpRequestData request)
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
            foreach (StoredUser other in store.Users.Values)
            {
                if (other.UserId != user.UserId && other.AccountKind != "fake" && other.UserName == userName)
                {
                    return HttpReply.Json(store.FriendsRepresent(user, new List<StoredUser> { other }));
                }
            }
            return HttpReply.Word("none");
        }

        HttpReply FriendshipRequestsAdd(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            StoredUser to = UserByField(request, "to_id", out failure);
            if (to == null)
            {
                return failure;
            }
            if (to.UserId == user.UserId || user.Friends.ContainsKey(to.UserId))
            {
                return HttpReply.Error;
            }
            FriendshipRequest existing = store.FriendshipRequests.Find(x => x.FromId == user.UserId && x.ToId == to.UserId);
            if (existing == null)
            {
                existing = store.AddFriendshipRequest(user.UserId, to.UserId);
            }
            return HttpReply.Json(new JsonObject { ["new_friendship_id"] = existing.FriendshipId });
        }

        HttpReply FriendshipRequestsCancel(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? friendshipId = Json.U64(request.Body, "friendship_id");
            if (!friendshipId.HasValue)
            {
                return HttpReply.ParamError;
            }
            // Only the sender can take a request back; 0 means nothing was removed.
            int removed = store.FriendshipRequests.RemoveAll(x => x.FriendshipId == friendshipId.Value && x.FromId == user.UserId);
            return HttpReply.Json(new JsonObject { ["removed_friendship_id"] = removed > 0 ? friendshipId.Value : 0UL });
        }

        HttpReply FriendshipRequestsAccept(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? friendshipId = Json.U64(request.Body, "friendship_id");
            if (!friendshipId.HasValue)
            {
                return HttpReply.ParamError;
            }
            FriendshipRequest friendship = store.FriendshipRequests.Find(x => x.FriendshipId == friendshipId.Value && x.ToId == user.UserId);
            StoredUser from = friendship == null ? null : store.Find(friendship.FromId);
            // A request the sender took back (or whose sender is gone) is answered "cancel".
            if (from == null)
            {
                if (friendship != null)
                {
                    store.FriendshipRequests.Remove(friendship);
                }
                return Result("cancel");
            }
            if (user.Friends.Count >= Settings.MaxFriends)
            {
                return Result("user_friends_full");
            }
            if (from.Friends.Count >= Settings.MaxFriends)
            {
                return Result("friend_friends_full");
            }
            store.MakeFriends(user, from);
            store.FriendshipRequests.RemoveAll(x => (x.FromId == from.UserId && x.ToId == user.UserId) || (x.FromId == user.UserId && x.ToId == from.UserId));
            return Result("ok");
        }

        HttpReply FriendshipRequestsReject(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? friendshipId = Json.U64(request.Body, "friendship_id");
            if (!friendshipId.HasValue)
            {
                return HttpReply.ParamError;
            }
            int removed = store.FriendshipRequests.RemoveAll(x => x.FriendshipId == friendshipId.Value && x.ToId == user.UserId);
            return Result(removed > 0 ? "ok" : "cancel");
        }

        HttpReply FriendsCoupleRemove(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? friendId = Json.U64(request.Body, "friend_id");
            if (!friendId.HasValue)
            {
                return HttpReply.ParamError;
            }
            StoredFriend link;
            if (!user.Friends.TryGetValue(friendId.Value, out link))
            {
                return Result("error");
            }
            if (UserStore.NowMs() - link.SinceMs < Settings.FriendRemoveAfterMs)
            {
                return Result("not_a_time");
            }
            user.Friends.Remove(friendId.Value);
            StoredUser friend = store.Find(friendId.Value);
            if (friend != null)
            {
                friend.Friends.Remove(user.UserId);
            }
            return Result("ok");
        }

        /// <summary>Sends honor to a friend, once per HonorResendMs; the friend collects it.</summary>
        HttpReply RegenHonorSend(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? friendId = Json.U64(request.Body, "friend_id");
            if (!friendId.HasValue)
            {
                return HttpReply.ParamError;
            }
            long now = UserStore.NowMs();
            StoredFriend link;
            StoredUser friend = store.Find(friendId.Value);
            bool sent = false;
            if (user.Friends.TryGetValue(friendId.Value, out link) && friend != null &&
                (link.HonorSentMs == 0 || now - link.HonorSentMs >= Settings.HonorResendMs))
            {
                link.HonorSentMs = now;
                StoredFriend back;
                if (friend.Friends.TryGetValue(user.UserId, out back))
                {
                    back.HonorReceived = true;
                }
                sent = true;
            }
            return HttpReply.Json(new JsonObject
            {
                ["friend_id"] = friendId.Value,
                ["is_sent"] = sent,
                ["now"] = now,
            });
        }

        HttpReply RegenHonorReceive(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            ulong? friendId = Json.U64(request.Body, "friend_id");
            if (!friendId.HasValue)
            {
                return HttpReply.ParamError;
            }
            StoredFriend link;
            if (!user.Friends.TryGetValue(friendId.Value, out link) || !link.HonorReceived)
            {
                return HttpReply.Json(new JsonObject { ["result_flag"] = "none" });
            }
            link.HonorReceived = false;
            OpenedResult result = new OpenedResult();
            store.Give(user, Grant.Item(Settings.HonorItem, Settings.HonorPerFriend), result);
            JsonObject reply = new JsonObject { ["result_flag"] = "ok" };
            return HttpReply.Json(result.WriteTo(reply, user));
        }

        HttpReply FacebookRegister(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            string facebookId = Json.Str(request.Body, "facebook_id");
            if (string.IsNullOrEmpty(facebookId))
            {
                return HttpReply.ParamError;
            }
            user.FacebookId = facebookId;
            return HttpReply.Ok;
        }

        /// <summary>
        /// A shared news feed earns the share reward (by mail) once per FacebookShareIntervalMs;
        /// past_time is the time since the last rewarded share.
        /// </summary>
        HttpReply FacebookNewsfeedSet(HttpRequestData request)
        {
            HttpReply failure;
            StoredUser user = Me(request, out failure);
            if (user == null)
            {
                return failure;
            }
            long now = UserStore.NowMs();
            long past = user.FacebookShareMs == 0 ? long.MaxValue : now - user.FacebookShareMs;
            if (past >= Settings.FacebookShareIntervalMs)
            {
                user.FacebookShareMs = now;
                store.SendMail(user, Settings.GameMailFromId, Settings.GameMailFromName, "ServerProduct", Settings.FacebookShareReward, string.Empty);
                return HttpReply.Json(new JsonObject { ["is_generated"] = true, ["past_time"] = 0 });
            }
            return HttpReply.Json(new JsonObject { ["is_generated"] = false, ["past_time"] = past });
        }
    }
}
