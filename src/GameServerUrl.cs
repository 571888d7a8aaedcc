/*
 * Resolves network endpoints for the selected environment. The component is found once through the
 * factory prefab GameServerUrl and cached in a static field. The static getters return fields of
 * the first TargetServers entry whose type matches the component's ServerTargetType, and they
 * return null when either the component or a matching entry is missing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameServerUrl : MonoBehaviour
{
    public enum SERVER_TARGET_TYPE
    {
        LOCAL_SERVER = 0,
        TEST_SERVER,
        REAL_SERVER,
    }

    public SERVER_TARGET_TYPE ServerTargetType = SERVER_TARGET_TYPE.TEST_SERVER;
    public bool SkipMaintenanceServer = false;

    [Serializable]
    public class TargetServerData
    {
        public SERVER_TARGET_TYPE ServerTargetType;
        public string GameServer;
        public string MaintenanceServer;
        public string RelayServer;

        public string RelayServerTcp;
        public int RelayServerTcpPort;

        public string ChatServer;
        public string ChatServerWebSocket;
    }
    /// <summary>
    /// If two entries share a type, the first one wins.
    /// </summary>
    public List<TargetServerData> TargetServers = new List<TargetServerData>();

    static public TargetServerData GetTargetServerData()
    {
        GameServerUrl gameServerUrl = GetGameServerUrlObject();
        if (gameServerUrl == null)
        {
            return null;
        }
        return gameServerUrl.TargetServers.Find(x => x.ServerTargetType == gameServerUrl.ServerTargetType);
    }

    static public string GetGameServerUrl()
    {
        TargetServerData targetServerData = GetTargetServerData();
        if (targetServerData == null)
        {
            return null;
        }
        return targetServerData.GameServer;
    }

    static public string GetMaintenanceServerUrl()
    {
        TargetServerData targetServerData = GetTargetServerData();
        if (targetServerData == null)
        {
            return null;
        }
        return targetServerData.MaintenanceServer;
    }

    static public string GetHttpRelayServerUrl()
    {
        TargetServerData targetServerData = GetTargetServerData();
        if (targetServerData == null)
        {
            return null;
        }
        return targetServerData.RelayServer;
    }

    /// <summary>
    /// The port stays 0 when no matching entry exists.
    /// </summary>
    static public string GetTcpRelayServerUrl(out int port)
    {
        port = 0;
        TargetServerData targetServerData = GetTargetServerData();
        if (targetServerData == null)
        {
            return null;
        }
        port = targetServerData.RelayServerTcpPort;
        return targetServerData.RelayServerTcp;
    }

    static public string GetChattingWebSocketServerUrl()
    {
        TargetServerData targetServerData = GetTargetServerData();
        if (targetServerData == null)
        {
            return null;
        }
        return targetServerData.ChatServerWebSocket;
    }

    static public GameServerUrl GetGameServerUrlObject()
    {
        // A failed lookup leaves the cache null, so the factory is searched again on the next
        // call.
        if (GameServerUrlComponent != null)
        {
            return GameServerUrlComponent;
        }

        ManualFactory factory = ManualFactory.GetFactory();
        GameObject obj = factory.FindPrefab("GameServerUrl");
        if (obj == null)
        {
            CDebug.Log("GameServerUrl game object does not exist!!!!!!");
            return null;
        }

        GameServerUrlComponent = obj.GetComponent<GameServerUrl>();
        if (GameServerUrlComponent == null)
        {
            CDebug.Log("GameServerUrl component does not exist!!!!!!");
        }
        return GameServerUrlComponent;
    }

    void Awake()
    {
        // The component only holds data read statically, so it switches itself off.
        this.enabled = false;
    }

    /// <summary>
    /// Shared by all the static getters.
    /// </summary>
    static GameServerUrl GameServerUrlComponent = null;

    static public SERVER_TARGET_TYPE GetServerTargetType()
    {
        GameServerUrl gameServerUrl = GetGameServerUrlObject();
        if (gameServerUrl != null)
        {
            return gameServerUrl.ServerTargetType;
        }

        // Falls back to the test target when no component can be found.
        return SERVER_TARGET_TYPE.TEST_SERVER;
    }
}
