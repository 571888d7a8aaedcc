/*
 * Static entry point for relay-server requests. It lazily builds one shared root HttpPacket whose
 * BaseUrl comes from GameServerUrl, and forwards each Send call to it, so all relay requests queue
 * in a single sequence. RelayPackets groups plain serializable data classes holding character ids,
 * transforms, movement, hit points, pushes, damage and scores.
 */
using UnityEngine;
using System.Collections.Generic;

public class HttpToRelayServer : MonoBehaviour {

	public class DebugPacketLog
	{
		public string PacketName = string.Empty;
		public HttpPacket.HttpSendingData SendingData = null;
	}
	

	public static List<DebugPacketLog> DebugPacketLogList = new List<DebugPacketLog>();

	static public void AddPacketLog(HttpPacket httpPaket)
	{
	//팩킷 로그는 용량이 너무 크다.
	}

	static public void PrintDebugPacketLog()
	{
	}


	/// <summary>
	/// One root is shared by every caller; its GameObject survives scene loads.
	/// </summary>
	public static HttpPacket RootHttpPacket = null;

	public static HttpPacket GetRootHttpPacket()
	{
		// Unity's null check also reports a destroyed root as null, so a new root is built if the
		// old GameObject was destroyed.
		if (RootHttpPacket == null)
		{
			RootHttpPacket = HttpPacket.CreateRootHttpPacket();
            RootHttpPacket.BaseUrl = GameServerUrl.GetHttpRelayServerUrl();
			RootHttpPacket.gameObject.name = "RelayServerRootHttpPacket";
		}
		return RootHttpPacket;
	}

	/// <summary>
	/// Going through the root makes each request wait behind whatever is already active in the
	/// relay tree.
	/// </summary>
	public static HttpPacket SendJsonPacketFromRoot(string url, JSONObject jsonObject, HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
	{
		HttpPacket root = GetRootHttpPacket();
		return root.SendJsonPacket(url, jsonObject, recvDelegate, ownerObject, paramObject);
	}

	public static HttpPacket SendDelegatePacketFromRoot(HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
	{
		HttpPacket root = GetRootHttpPacket();
		return root.SendDelegatePacket(recvDelegate, ownerObject, paramObject);
	}

	public static HttpPacket SendManualPacketFromRoot(GameObject manualHandle, HttpPacketDelegate recvDelegate, GameObject ownerObject, object paramObject)
	{
		HttpPacket root = GetRootHttpPacket();
		return root.SendManualPacket(manualHandle, recvDelegate, ownerObject, paramObject);
	}

	/// <summary>
	/// Destroys every queued packet under the relay root, including nested ones.
	/// </summary>
	public static void ClearPackets()
	{
		HttpPacket root = GetRootHttpPacket();
		root.ClearChildPackets();
	}
}

public class RelayPackets
{
	/// <summary>
	/// CopyFrom and CopyTo use local position, rotation and scale, so the values are relative to
	/// the transform's parent.
	/// </summary>
	[System.Serializable]
	public class TransformData
	{
		public Vector3 t;
		public Quaternion r;
		public Vector3 s;

		//getter, setter
		public void CopyFrom(Transform transform)
		{
			t = transform.localPosition;
			r = transform.localRotation;
			s = transform.localScale;
		}

		public void CopyTo(Transform transform)
		{
			transform.localPosition = t;
			transform.localRotation = r;
			transform.localScale = s;
		}
	}

	[System.Serializable]
	public class CharacterTransform
	{
		public ulong character_id;
		/// <summary>
		/// Created with a fresh TransformData so a new instance can be filled with CopyFrom without
		/// a null check.
		/// </summary>
		public RelayPackets.TransformData transform_data = new RelayPackets.TransformData();
	}

	[System.Serializable]
	public class SpawnUserCharacter
	{
		public DbCharacterInfo client_character_info;
		public TransformData transform_data = new TransformData();
        public string formation_seat_name = string.Empty;
	}

    [System.Serializable]
    public class SpawnClientCharacter
    {
        public ulong character_id;
        public TransformData transform_data = new TransformData();
    }


    [System.Serializable]
    public class ChangeCharacterState
    {
        public ulong character_id;
        public int ai_pattern;
        public byte[] state_params;
        public TransformData transform_data = new TransformData();
    }

    [System.Serializable]
    public class MoveCharacterTowardByUser
    {
        public int ai_pattern;
        public ulong character_id;
        public Vector3 toward;
        public float speed;
        public TransformData transform_data = new TransformData();
    }

    [System.Serializable]
    public class CharacterHp
    {
        public ulong character_id;
        public int current_base_hp;
        public int current_instant_spell_hp;
    }


    [System.Serializable]
    public class SkillPush
    {
        // 마법에 밀린사람
        public ulong target_character_id;
        public Vector3 push_velocity;
        public Vector3 character_position;     
    }

    [System.Serializable]
    public class Damage
    {
        public ulong attacker_id;
        public int damage;
    }

    [System.Serializable]
    public class Score
    {
        public ulong player_id;
        public int score;
    }
}
