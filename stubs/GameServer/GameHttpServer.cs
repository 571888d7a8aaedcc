// Stand-in for the game's servers, written for this project: the game server. Every path the
// client posts to is routed here; the handlers live in the GameHttpServer.*.cs files by area. Each
// reply is computed from the request and the one in-memory UserStore.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameHttpServer : HttpServerBase
    {
        readonly UserStore store;
        readonly RelayServer relay;
        readonly ChatServer chat;

        public GameHttpServer(UserStore store, RelayServer relay, ChatServer chat)
        {
            this.store = store;
            this.relay = relay;
            this.chat = chat;
            RouteLogin();
            RoutePolling();
            RouteFriends();
            RouteBattle();
            RouteCharacters();
            RouteWeapons();
            RouteUserAndShop();
            RouteAdmin();
        }

        ServerSettings Settings
        {
            get { return store.Settings; }
        }

        protected override HttpReply Dispatch(HttpRequestData request, Func<HttpRequestData, HttpReply> handler)
        {
            lock (store.Sync)
            {
                return handler(request);
            }
        }

        /// <summary>
        /// The user named by the request's "user_id" (a number or a numeric string). Missing gives
        /// "param error", unknown "error", a flagged user "hack_user".
        /// </summary>
        StoredUser Me(HttpRequestData request, out HttpReply failure)
        {
            return UserByField(request, "user_id", out failure);
        }

        StoredUser UserByField(HttpRequestData request, string field, out HttpReply failure)
        {
            failure = null;
            ulong? userId = Json.U64(request.Body, field);
            if (!userId.HasValue)
            {
                failure = HttpReply.ParamError;
                return null;
            }
            StoredUser user = store.Find(userId.Value);
            if (user == null)
            {
                failure = HttpReply.Error;
                return null;
            }
            if (field == "user_id" && store.HackUserIds.Contains(user.UserId))
            {
                failure = HttpReply.Word("hack_user");
                return null;
            }
            return user;
        }

        /// <summary>{"result":word} as several menus read it.</summary>
        static HttpReply Result(string word)
        {
            return HttpReply.Json(new JsonObject { ["result"] = word });
        }

        /// <summary>{"updated_items":[row]} as the pay_result / item_result / selling_result parts carry it.</summary>
        static JsonObject ItemsResult(StoredUser user)
        {
            return new JsonObject { ["updated_items"] = user.ItemsArray() };
        }
    }
}
