/*
 * Frames TCP messages for sending and cuts them back out of a receive stream. MakePacketData
 * writes the header fields with BitConverter, in the platform's native byte order, and the Get
 * helpers read them back the same way. GetRecvPacket combines those helpers to take one whole
 * frame from the front of a buffer. The size field counts the header as well as the body.
 */
using System;
using System.Text;

// 1. Packet Header
//
// 2 Bytes	: 패킷 길이 (WORD)
// 2 Bytes	: 패킷 ID (WORD)
// 2 Bytes : 시리얼라이즈 타입 (Game::Network::TcpPacket::SERIALIZE_TYPE)
// header는 6 Bytes 입니다
//
//
// 2. Value-Only Serialize Type의 경우 데이터는 int, short, char, byte, bool, string 으로만 된 데이터입니다.
// 이 값들을 _formatType 순서에 맞게 배치해주면 됩니다.
//
// 3. CShap Serialize Type 의 경우
// C#의 BinaryFormatter + UnitySurrogate 가 적용된 Serializer를 이요합니다.
// 그러므로 특정 object를 Serializer 하려면 Serializable 어트리뷰트가 반드시 제공되어 있어야합니다.
// http://msdn.microsoft.com/ko-kr/library/system.serializableattribute(v=vs.110).aspx
public class TcpPacket
{
	public enum SERIALIZE_TYPE
	{
		VALUE_ONLY = 0,			// header의 _serializeType
		CSHAP = 1,				// header의 _serializeType
	}

	// 실제 패킷 데이터로만 이루어진 객체
	// 이 객체의 Byte[] 는 운용되지 않는다 (운용시에는 Packet::Header 와 Data 로 되어있다)
	public class RecvPacket
	{
		public ushort PacketSize;
		public ushort PacketId;
		public ushort PacketSerializeType;
		public byte[] PacketBody;
	}

	/// <summary>
	/// Must match the three 2-byte fields that MakePacketData writes at offsets 0, 2 and 4.
	/// </summary>
	public static int GetHeaderSize()
	{
		return 6;
	}

	/// <summary>
	/// 읽을수 없는 상태나 패킷 사이즈 정보가 없다면 65535를 리턴한다
	/// </summary>
	public static ushort GetPacketSize(byte[] recvData)
	{
		if (recvData == null)
			return 0xFFFF;
		if (recvData.Length < 2)
			return 0xFFFF;

		ushort packetSize = BitConverter.ToUInt16(recvData, 0);
		return packetSize;
	}

	public static ushort GetPacketId(byte[] recvData)
	{
		if (recvData == null)
			return 0xFFFF;
		if (recvData.Length < 4)
			return 0xFFFF;

		ushort packetId = BitConverter.ToUInt16(recvData, 2);
		return packetId;
	}

	public static ushort GetPacketSerializeType(byte[] recvData)
	{
		if (recvData == null)
			return 0xFFFF;
		if (recvData.Length < 6)
			return 0xFFFF;
		
		ushort packetType = BitConverter.ToUInt16(recvData, 4);
		return packetType;
	}

	public static byte[] MakePacketData(ushort packetId, byte[] data, SERIALIZE_TYPE serializeType)
	{
		// The size includes the header, so data must be at most 65529 bytes for the total to fit
		// the 16-bit field. A 10-byte body gives a size of 16.
		ushort packetSize = (ushort)(data.Length + GetHeaderSize());
		ushort packetSerializeType = (ushort)serializeType;
		
		byte[] sizeBytes = BitConverter.GetBytes(packetSize);
		byte[] idBytes = BitConverter.GetBytes(packetId);
		byte[] serializeTypeBytes = BitConverter.GetBytes(packetSerializeType);
		byte[] packetData = new Byte[packetSize];
		
		// Bytes 0-1 hold the size, bytes 2-3 the id and bytes 4-5 the serialize type. The body
		// starts at offset 6.
		Array.Copy(sizeBytes, 0,packetData, 0, 2);
		Array.Copy(idBytes, 0,packetData, 2, 2);
		Array.Copy(serializeTypeBytes, 0,packetData, 4, 2);
		Array.Copy(data, 0, packetData, GetHeaderSize(), data.Length);
		
		return packetData;
	}

	/// <summary>
	/// Returns null until the buffer holds the whole frame its size field announces. Bytes past
	/// that frame are left for the caller: for a 20-byte buffer whose size reads 16, the body is
	/// bytes 6 to 15 and the last 4 bytes are ignored. TcpToServer then removes PacketSize bytes
	/// and parses again.
	/// </summary>
	public static RecvPacket GetRecvPacket(byte[] recvData)
	{
		if (recvData.Length < GetHeaderSize())
			return null;

		ushort packetSize = GetPacketSize(recvData);
		if (recvData.Length < packetSize)
			return null;

		RecvPacket recvPacket = new RecvPacket();
		
		recvPacket.PacketSize = packetSize;
		recvPacket.PacketId = GetPacketId(recvData);
		recvPacket.PacketSerializeType = GetPacketSerializeType(recvData);

		int bodyLength = packetSize - GetHeaderSize();
		recvPacket.PacketBody = new byte[bodyLength];
		
		Array.Copy(recvData, GetHeaderSize(), recvPacket.PacketBody, 0, bodyLength);

		return recvPacket;
	}
}
