// Stand-in for the game's servers, written for this project: the command line. It starts the
// game server, the maintenance server, the TCP relay and the chat on 127.0.0.1, prints one line
// per server, and runs until standard input closes or Ctrl+C (when standard input is not a
// terminal it runs until killed).
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        const string Usage = "usage: GameServer [--game-port N] [--maintenance-port N] [--relay-port N] [--chat-port N] [--version-code N] [--admin-id ID] [--admin-password PASSWORD] [--name-new-users 0|1] [--start-char-level N]";

        public static int Main(string[] args)
        {
            ServerSettings settings = new ServerSettings();
            int gamePort = StandInServers.DefaultGamePort;
            int maintenancePort = StandInServers.DefaultMaintenancePort;
            int relayPort = StandInServers.DefaultRelayPort;
            int chatPort = StandInServers.DefaultChatPort;
            for (int i = 0; i < args.Length; ++i)
            {
                string name = args[i];
                if (name == "--help" || name == "-h")
                {
                    Console.WriteLine(Usage);
                    return 0;
                }
                if (i + 1 >= args.Length)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                string value = args[++i];
                int number;
                bool isNumber = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= 0;
                switch (name)
                {
                    case "--game-port": gamePort = number; break;
                    case "--maintenance-port": maintenancePort = number; break;
                    case "--relay-port": relayPort = number; break;
                    case "--chat-port": chatPort = number; break;
                    case "--version-code": settings.VersionCode = number; break;
                    case "--admin-id": settings.AdminUserId = value; isNumber = true; break;
                    case "--admin-password": settings.AdminPassword = value; isNumber = true; break;
                    case "--name-new-users": settings.NameNewUsers = number != 0; break;
                    case "--start-char-level": settings.StartCharLevel = number; break;
                    default: isNumber = false; break;
                }
                if (!isNumber)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            using (StandInServers servers = StandInServers.Start(settings, gamePort, maintenancePort, relayPort, chatPort))
            {
                Console.WriteLine("game server        " + servers.GameUrl + "/");
                Console.WriteLine("maintenance server " + servers.MaintenanceUrl + "/");
                Console.WriteLine("relay server       tcp 127.0.0.1:" + servers.RelayPort);
                Console.WriteLine("chat server        " + servers.ChatUrl);
                Console.Out.Flush();

                ManualResetEventSlim stop = new ManualResetEventSlim(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                if (!Console.IsInputRedirected)
                {
                    // Interactive: the end of input (Ctrl+D) stops the servers.
                    new Thread(() =>
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }
                        stop.Set();
                    }) { IsBackground = true }.Start();
                }
                stop.Wait();
            }
            return 0;
        }
    }
}
