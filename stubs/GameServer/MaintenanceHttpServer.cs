// Stand-in for the game's servers, written for this project: the maintenance server. It answers
// /maintenance_break/get from the stand-in's settings and lets the admin tool change them
// (/maintenance_break/set, /new_version_code/set, /test_ip/add, /test_ip/remove).
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class MaintenanceHttpServer : HttpServerBase
    {
        readonly UserStore store;

        public MaintenanceHttpServer(UserStore store)
        {
            this.store = store;
            Route("/maintenance_break/get", MaintenanceBreakGet);
            Route("/maintenance_break/set", MaintenanceBreakSet);
            Route("/new_version_code/set", NewVersionCodeSet);
            Route("/test_ip/add", TestIpAdd);
            Route("/test_ip/remove", TestIpRemove);
        }

        protected override HttpReply Dispatch(HttpRequestData request, Func<HttpRequestData, HttpReply> handler)
        {
            lock (store.Sync)
            {
                return handler(request);
            }
        }

        ServerSettings Settings
        {
            get { return store.Settings; }
        }

        HttpReply MaintenanceBreakGet(HttpRequestData request)
        {
            long remainedMs = Settings.MaintenanceEndMs - UserStore.NowMs();
            bool underMaintenance = Settings.MaintenanceBreak && (Settings.MaintenanceEndMs == 0 || remainedMs > 0);
            return HttpReply.Json(new JsonObject
            {
                ["is_maintenance_break"] = underMaintenance,
                ["maintenance_remained_sec"] = underMaintenance && Settings.MaintenanceEndMs != 0 ? remainedMs / 1000.0 : 0.0,
                ["new_version_code"] = Settings.VersionCode,
                ["is_allowed_ip"] = Settings.AllowedIps.Contains(request.RemoteIp),
            });
        }

        bool IsAdmin(HttpRequestData request)
        {
            return Json.Str(request.Body, "user_id") == Settings.AdminUserId &&
                   Json.Str(request.Body, "user_password") == Settings.AdminPassword;
        }

        HttpReply MaintenanceBreakSet(HttpRequestData request)
        {
            bool? isBreak = Json.Bool(request.Body, "is_maintenance_break");
            if (!isBreak.HasValue)
            {
                return HttpReply.ParamError;
            }
            if (!IsAdmin(request))
            {
                return HttpReply.Error;
            }
            int durationMin = Json.I32(request.Body, "maintenance_break_duration_min") ?? 0;
            Settings.MaintenanceBreak = isBreak.Value;
            // No duration means no end time (the client then waits without a countdown).
            Settings.MaintenanceEndMs = isBreak.Value && durationMin > 0 ? UserStore.NowMs() + durationMin * 60000L : 0;
            return HttpReply.Ok;
        }

        HttpReply NewVersionCodeSet(HttpRequestData request)
        {
            int? versionCode = Json.I32(request.Body, "new_version_code");
            if (!versionCode.HasValue)
            {
                return HttpReply.ParamError;
            }
            if (!IsAdmin(request))
            {
                return HttpReply.Error;
            }
            Settings.VersionCode = versionCode.Value;
            return HttpReply.Ok;
        }

        HttpReply TestIpAdd(HttpRequestData request)
        {
            string ip = Json.Str(request.Body, "test_ip");
            if (string.IsNullOrEmpty(ip))
            {
                return HttpReply.ParamError;
            }
            if (!IsAdmin(request))
            {
                return HttpReply.Error;
            }
            if (!Settings.AllowedIps.Contains(ip))
            {
                Settings.AllowedIps.Add(ip);
            }
            return HttpReply.Ok;
        }

        HttpReply TestIpRemove(HttpRequestData request)
        {
            string ip = Json.Str(request.Body, "test_ip");
            if (string.IsNullOrEmpty(ip))
            {
                return HttpReply.ParamError;
            }
            if (!IsAdmin(request))
            {
                return HttpReply.Error;
            }
            Settings.AllowedIps.Remove(ip);
            return HttpReply.Ok;
        }
    }
}
