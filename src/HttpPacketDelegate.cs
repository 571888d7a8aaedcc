/// <summary>
/// Called with an HTTP packet when its reply has arrived (or when a delegate packet's turn comes).
/// </summary>
public delegate void HttpPacketDelegate(HttpPacket httpPacket);
