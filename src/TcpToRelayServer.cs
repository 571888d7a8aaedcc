/*
 * Relay-server TCP client that connects to its configured Url and Port and builds and reads relay
 * packets. Control packets carry UTF-8 text, often printed JSON, under id 0, and alive packets
 * carry an empty body under id 1; both are framed by TcpPacket.MakePacketData with VALUE_ONLY
 * serialization.
 */
using UnityEngine;
using System.Net.Sockets;

public class TcpToRelayServer : TcpToServer
{
    const ushort CONTROL_PACKET_ID = 0;
    const ushort ALIVE_PACKET_ID = 1;

    public int Port;
    public string Url = string.Empty;


    public void ConnectToServer()
    {
        ConnectToServer(Url, Port);
    }

    public static byte[] MakeControlPacket(string bodyText)
    {
        byte[] currentPacketBody = System.Text.Encoding.UTF8.GetBytes(bodyText);

        byte[] currentPacketData = TcpPacket.MakePacketData(CONTROL_PACKET_ID, currentPacketBody, TcpPacket.SERIALIZE_TYPE.VALUE_ONLY);
        return currentPacketData;
    }

    public static byte[] MakeAlivePacket()
    {
        byte[] currentPacketBody = new byte[0];

        byte[] currentPacketData = TcpPacket.MakePacketData(ALIVE_PACKET_ID, currentPacketBody, TcpPacket.SERIALIZE_TYPE.VALUE_ONLY);
        return currentPacketData;
    }

    public static byte[] MakeControlPacket(JSONObject jsonBodyData)
    {
        string bodyText = jsonBodyData.print(false);
        return MakeControlPacket(bodyText);
    }



    public static string ParseControlPacketBodyToText(TcpPacket.RecvPacket recvPacket)
    {
        string JsonString = System.Text.Encoding.UTF8.GetString(recvPacket.PacketBody);
        return JsonString;
    }

    /// <summary>
    /// An empty body returns null rather than a JSONObject, so callers must check before use.
    /// </summary>
    public static JSONObject ParseControlPacket(TcpPacket.RecvPacket recvPacket)
    {
        string bodyText =ParseControlPacketBodyToText(recvPacket);
        if (bodyText != string.Empty)
        {
            JSONObject jsonObject = new JSONObject(bodyText);
            return jsonObject;
        }

        return null;
    }
}
