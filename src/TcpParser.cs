/*
 * Turns objects into framed packets and back again. Serialize writes an object with one shared
 * BinaryFormatter and passes the bytes and packet id to TcpPacket.MakePacketData. The Deserialize
 * overloads read a received packet's body with that same formatter. The formatter is built on
 * first use, with Unity surrogates and a binder that limits which types a read may create.
 */
using System;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class TcpParser
{
	[Serializable]
	public class TestClass
	{
		public int a;
		public int b;
	}

	public static byte[] Serialize(ushort packetId, object dataObj)
	{
		MemoryStream memoryStream = SerializeToStream(dataObj);
		byte[] packetData = TcpPacket.MakePacketData(packetId, memoryStream.ToArray(), TcpPacket.SERIALIZE_TYPE.CSHAP);
		memoryStream.Close();
		return packetData;
	}

	public static T Deserialize<T>(byte[] receivedData)
	{
		TcpPacket.RecvPacket recvPacket = TcpPacket.GetRecvPacket(receivedData);
		// A packet that TcpPacket cannot parse gives default(T) without trying to deserialize
		// anything.
		if (recvPacket == null)
			return default(T);

		MemoryStream memoryStream = new MemoryStream(recvPacket.PacketBody);
		T t = (T)DeserializeFromStream(memoryStream);

		return t;
	}

	public static T Deserialize<T>(TcpPacket.RecvPacket recvPacket)
	{
		MemoryStream memoryStream = new MemoryStream(recvPacket.PacketBody);
		T t = (T)DeserializeFromStream(memoryStream);
		
		return t;
	}


	private static BinaryFormatter TcpParserBinaryFormatter = null;

	/// <summary>
	/// The first call builds the formatter and caches it; later calls reuse that one instance.
	/// </summary>
	private static BinaryFormatter GetBinaryFormatter()
	{
		if (TcpParserBinaryFormatter == null)
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			UnitySpecificSurrogate.SetSurrogate(binaryFormatter);
			// The binder is set before caching, so every read uses the type limits below.
			binaryFormatter.Binder = new RelayPacketBinder();
			TcpParserBinaryFormatter = binaryFormatter;
			return TcpParserBinaryFormatter;
		}
		else
		{
			return TcpParserBinaryFormatter;
		}
	}

	/// <summary>
	/// Packets come from the network, so only the game's own classes and the engine's vectors
	/// (the relay packets and what they hold) are made from them; any other type fails the read.
	/// </summary>
	private class RelayPacketBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			string name = new System.Reflection.AssemblyName(assemblyName).Name;
			Type type = null;
			if (name == typeof(TcpParser).Assembly.GetName().Name)
				type = typeof(TcpParser).Assembly.GetType(typeName);
			else if (name == typeof(Vector3).Assembly.GetName().Name && (typeName == typeof(Vector3).FullName || typeName == typeof(Quaternion).FullName))
				type = typeof(Vector3).Assembly.GetType(typeName);

			if (type == null)
				throw new SerializationException("not a relay packet type: " + typeName);
			return type;
		}
	}

	private static MemoryStream SerializeToStream(object o)
	{
		MemoryStream stream = new MemoryStream();
		IFormatter formatter = GetBinaryFormatter();
		formatter.Serialize(stream, o);
		return stream;
	}
	
	private static object DeserializeFromStream(MemoryStream stream)
	{
		IFormatter formatter = GetBinaryFormatter();
		// Reading starts from the beginning of the stream, whatever its current position.
		stream.Seek(0, SeekOrigin.Begin);

		object o = null;
		
		// Any failure, including the binder's SerializationException, is swallowed, so the method
		// returns null.
		try
		{
			o = formatter.Deserialize(stream);
		}
		catch (Exception)
		{
		}

		return o;
	}
}
