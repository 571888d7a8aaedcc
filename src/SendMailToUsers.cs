/*
 * Sends per-user mail, each entry carrying an item or product reward and a message, to the game
 * server in one request. MailEvent turns an entry into JSON and returns null when its prefab or
 * the prefab's MultiMessage is missing. CommitToDbServer drops those null entries, sends the rest
 * with the credentials, and logs both the events array and the server's reply.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// SendMailToUsers
//----------------------------------------------------------------------------
public class SendMailToUsers : MonoBehaviour
{
	[Serializable]
	public class MailEvent
	{
		public int UserId;
		public bool IsProduct;
		public string ItemId;
		public int ItemCount;

		public GameObject MessagePrefab;

		//----------------------------------------
		public JSONObject MakeJsonData()
		{
			// A missing prefab or message component yields null rather than a partial record, so
			// the entry is left out of the send.
			if( this.MessagePrefab == null ) {
				return null;
			}

			JSONObject e = new JSONObject();
			e.AddField( "UserId", this.UserId );
			e.AddField( "IsProduct", this.IsProduct );
			e.AddField( "ItemId", this.ItemId );
			e.AddField( "ItemCount", this.ItemCount );
			
			MultiMessage message = this.MessagePrefab.GetComponent< MultiMessage >();
			if( message == null ) {
				return null;
			}
			
			e.AddField( "mail_message", message.ToJsonMessageString() );
			return e;
		}
	}
	
	public List<MailEvent> MailEvents = new List<MailEvent>();
	
	//----------------------------------------
	public void CommitToDbServer( string user_id, string user_password )
	{
		List< JSONObject > json_events = new List<JSONObject>(); 
		foreach( MailEvent e in MailEvents ) {
			// A null result from MakeJsonData is skipped, not added to the list.
			JSONObject json_event = e.MakeJsonData();
			if( json_event != null ) {
				json_events.Add( json_event );
			}
		}
		
		JSONObject json_send = new JSONObject();
		json_send.AddField( "db_user_id", user_id );
		json_send.AddField( "db_user_password", user_password );
		// If every entry was dropped, the request still goes out with an empty events array.
		json_send.AddField( "events", new JSONObject( json_events.ToArray() ) );
		HttpToGameServer.SendJsonPacketFromRoot( "/user_mail/send", json_send, on_recv_user_mail_send, null, null );
		// Builds a second array from the same list, used only for the log.
		Debug.Log( new JSONObject( json_events.ToArray() ).print( true ) );
	}

	//----------------------------------------
	void on_recv_user_mail_send( HttpPacket httpPacket )
	{
		Debug.Log( httpPacket.Www.text );
	}
	
}
