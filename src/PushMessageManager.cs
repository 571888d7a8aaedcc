/*
 * Sends a push message built from the MultiMessage on MessageObject to the game server. It goes
 * either to all users or only to the ids in UserIds. GetMultiMessage checks both the object and
 * its component, logs the problem and returns null, and either send method then stops without
 * making a request. Each send wraps the messages with the credentials, logs them pretty-printed,
 * and posts with no reply callback, so the response is never examined.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// PushMessageManager
//----------------------------------------------------------------------------
public class PushMessageManager : MonoBehaviour
{
	public GameObject MessageObject = null;
	public List< string > UserIds = new List< string >();

	MultiMessage GetMultiMessage()
	{
		// A missing object and a missing component are logged with different text, so the log
		// shows which one is absent.
		if( this.MessageObject == null ) {
			Debug.Log( "MessageObject is null" );
			return null;
		}

		MultiMessage message = this.MessageObject.GetComponent< MultiMessage >();
		if( message == null ) {
			Debug.Log( "MessageObject is not a MultiMessage component" );
			return null;
		}

		return message;
	}

	//----------------------------------------
	public void SendToAll( string dbUserId, string dbUserPassword )
	{
		MultiMessage message = GetMultiMessage();
		if( message == null )
			return;

		JSONObject jsonMsgs = message.ToJsonMessage();

		JSONObject jsonPush = new JSONObject();
		jsonPush.AddField( "db_user_id", dbUserId );
		jsonPush.AddField( "db_user_password", dbUserPassword );
		jsonPush.AddField( "msgs", jsonMsgs );

		CDebug.Log( "--- json push ---" );
		string str = jsonMsgs.print( true );
		CDebug.Log( str );

		HttpToGameServer.SendJsonPacketFromRoot( "/gcm/all/send", jsonPush, null, null, null );
	}

	//----------------------------------------
	public void SendToUsers( string dbUserId, string dbUserPassword )
	{
		MultiMessage message = GetMultiMessage();
		if( message == null )
			return;

		// Each id goes in as a JSON string element. An empty UserIds list produces an empty array
		// rather than skipping the field.
		JSONObject jsonUserIds = new JSONObject( JSONObject.Type.ARRAY );
		for( int i = 0; i < this.UserIds.Count; ++i ) {
			jsonUserIds.list.Add( JSONObject.StringObject( this.UserIds[ i ] ) );
		}

		JSONObject jsonMsgs = message.ToJsonMessage();

		JSONObject jsonPush = new JSONObject();
		jsonPush.AddField( "db_user_id", dbUserId );
		jsonPush.AddField( "db_user_password", dbUserPassword );
		jsonPush.AddField( "msgs", jsonMsgs );
		jsonPush.AddField( "user_ids", jsonUserIds );

		CDebug.Log( "--- json push ---" );
		string str = jsonMsgs.print( true );
		CDebug.Log( str );

		// Posts to the users endpoint. This request differs from SendToAll only by the added
		// user_ids array.
		HttpToGameServer.SendJsonPacketFromRoot( "/gcm/users/send", jsonPush, null, null, null );
	}
}
