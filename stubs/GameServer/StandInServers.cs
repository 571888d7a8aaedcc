// Stand-in for the game's servers, written for this project: starts the four servers (game HTTP,
// maintenance HTTP, TCP relay, WebSocket chat) on 127.0.0.1 around one user store, for the
// command line (Program) or in-process for tests.
using System;

namespace GameServer
{
    public sealed class StandInServers : IDisposable
    {
        public const int DefaultGamePort = 18080;
        public const int DefaultMaintenancePort = 18081;
        public const int DefaultRelayPort = 18082;
        public const int DefaultChatPort = 18083;

        public ServerSettings Settings { get; private set; }
        public UserStore Store { get; private set; }
        public GameHttpServer Game { get; private set; }
        public MaintenanceHttpServer Maintenance { get; private set; }
        public RelayServer Relay { get; private set; }
        public ChatServer Chat { get; private set; }

        public int GamePort { get { return Game.Port; } }
        public int MaintenancePort { get { return Maintenance.Port; } }
        public int RelayPort { get { return Relay.Port; } }
        public int ChatPort { get { return Chat.Port; } }

        public string GameUrl { get { return "http://127.0.0.1:" + GamePort; } }
        public string MaintenanceUrl { get { return "http://127.0.0.1:" + MaintenancePort; } }
        public string ChatUrl { get { return "ws://127.0.0.1:" + ChatPort + "/"; } }

        StandInServers()
        {
        }

        /// <summary>
        /// Starts all four servers; a port of 0 picks a free one. versionCode is the client version
        /// the servers expect (the client's NewVersionCode).
        /// </summary>
        public static StandInServers Start(int gamePort = 0, int maintenancePort = 0, int relayPort = 0, int chatPort = 0, int versionCode = 1)
        {
            ServerSettings settings = new ServerSettings { VersionCode = versionCode };
            return Start(settings, gamePort, maintenancePort, relayPort, chatPort);
        }

        public static StandInServers Start(ServerSettings settings, int gamePort, int maintenancePort, int relayPort, int chatPort)
        {
            StandInServers servers = new StandInServers();
            servers.Settings = settings;
            servers.Store = new UserStore(settings);
            try
            {
                servers.Relay = new RelayServer(settings);
                servers.Relay.Start(relayPort);
                servers.Chat = new ChatServer(settings);
                servers.Chat.Start(chatPort);
                servers.Maintenance = new MaintenanceHttpServer(servers.Store);
                servers.Maintenance.Start(maintenancePort);
                servers.Game = new GameHttpServer(servers.Store, servers.Relay, servers.Chat);
                servers.Game.Start(gamePort);
            }
            catch (Exception)
            {
                servers.Dispose();
                throw;
            }
            return servers;
        }

        public void Dispose()
        {
            if (Game != null) Game.Dispose();
            if (Maintenance != null) Maintenance.Dispose();
            if (Relay != null) Relay.Dispose();
            if (Chat != null) Chat.Dispose();
        }
    }
}
