/*
 * A lazily created singleton that carries per-key client storage between the server and a fixed
 * set of storage managers. The first GetServerStorageForClient call creates the GameObject,
 * attaches it to the root singleton, and registers the story, tutorial and ownerless-story
 * managers. Incoming storage is a JSON object of base64 strings keyed by storage name. Each value
 * is decoded, parsed and handed to the manager with the matching key name. Outgoing data goes the
 * other way, one base64 field per manager that has something to report.
 */
using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// ServerStorageForClient
//----------------------------------------------------------------------------
public class ServerStorageForClient : MonoBehaviour
{
	/// <summary>
	/// Holds the single instance, which is null until the first GetServerStorageForClient call.
	/// </summary>
	static ServerStorageForClient ServerStorageForClientComponent;

	List<ServerKeyStorageManager> KeyManagers = new List<ServerKeyStorageManager>();

	//----------------------------------------
	public static ServerStorageForClient GetServerStorageForClient()
	{
		if( ServerStorageForClientComponent == null ) {
			GameObject go = new GameObject( "ServerStorageForClient" );
			ServerStorageForClientComponent = go.AddComponent< ServerStorageForClient >();
			AttackOnRootSingletone.AttachSingletoneObject( go );

			// Registration runs after the static field is set. A manager that called
			// GetServerStorageForClient during registration would therefore get this instance
			// rather than create a second one.
			ServerStorageForClientComponent.RegisterKeyStorages();
		}

		return ServerStorageForClientComponent;
	}

	//----------------------------------------
	void RegisterKeyStorages()
	{
		StoryManager story_storage = StoryManager.GetStoryManager();
		KeyManagers.Add( story_storage );
		
		TutorialManager tutorial_storage = TutorialManager.GetTutorialManager();
		KeyManagers.Add( tutorial_storage );

		OwnerlessStoryManager ownerless_story_storage = OwnerlessStoryManager.GetOwnerlessStoryManager();
		KeyManagers.Add( ownerless_story_storage );
	}

	//----------------------------------------
	public ServerKeyStorageManager FindKeyStorage( string storageKeyName )
	{
		// Returns the first registered manager whose key name matches, or null when none does.
		return KeyManagers.Find( x => x.GetStorageKeyName() == storageKeyName );
	}

	//----------------------------------------
	public void ReceiveServerStorage( JSONObject jsonServerStorage )
	{
		// keys and list are parallel, so index i gives both the storage name and its value.
		for( int i = 0; i < jsonServerStorage.keys.Count; ++i ) {
			string key = jsonServerStorage.keys[ i ];
			// The user_id field is not a storage entry. Non-string values are also passed over.
			if( key == "user_id" )
				continue;

			JSONObject json = jsonServerStorage.list[ i ];
			if( json.IsString == false )
				continue;

			SetServerStorage( key, json.str );
		}
	}

	//----------------------------------------
	void SetServerStorage( string key, string base64ServerStorage )
	{
		// Each value is base64 of JSON text. It is decoded and parsed before the manager lookup,
		// so values for unknown keys are decoded too and then only logged.
		string serverStorage = StringUtil.Base64StringToString( base64ServerStorage );
		JSONObject jsonServerStorage = new JSONObject( serverStorage );

		ServerKeyStorageManager storage = FindKeyStorage( key );
		if( storage == null ) {
			Debug.Log( "Has no key storage:" + key );
			return;
		}

		storage.BuildKeyStorageFromServer( jsonServerStorage );
	}

	//----------------------------------------
	public static JSONObject MakeServerReportingSendData()
	{
		ServerStorageForClient server_storage = GetServerStorageForClient();

		// Stays null until some manager returns data. With nothing to report the method returns
		// null, not an empty object.
		JSONObject json_send_data = null;

		foreach( var key_manager in server_storage.KeyManagers ) {
			JSONObject json_storage = key_manager.MakeServerReportingSendData();
			if( json_storage == null )
				continue;

			if( json_send_data == null )
				json_send_data = new JSONObject();

			// Printed compactly, then base64-encoded, which is the reverse of the decoding done in
			// SetServerStorage.
			string str_storage = json_storage.print( false );
			string b64_storage = StringUtil.StringToBase64String( str_storage );
			json_send_data.AddField( key_manager.GetStorageKeyName(), b64_storage );
		}

		return json_send_data;
	}

	//----------------------------------------
	public void OnReportedToServer()
	{
		ServerStorageForClient server_storage = GetServerStorageForClient();
		
		// Notifies every registered manager, in registration order, including ones that had
		// nothing to report.
		foreach( var key_manager in server_storage.KeyManagers ) {
			key_manager.OnReportedToServer();
		}
	}
}
