/*
 * Builds JSON records for the configured game events and posts them to the game server, either to
 * set them all or to remove the ones flagged for removal. GameEvent holds one event's settings as
 * serializable fields. It forms its id from the name and date, and can render itself as a full
 * record or as an id-only record. Both commit methods walk GameEvents, id-check every entry,
 * gather the records, wrap them with the credentials in one packet and send it through
 * HttpToGameServer. The reply callbacks only log.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// GameEventManager
//----------------------------------------------------------------------------
public class GameEventManager : MonoBehaviour
{
	[Serializable]
	public class GameEvent
	{
		public string event_name_id;
		public string event_date_id;
		public bool start_now;
		public int duration_hours;
		public string reward_item_id;
		public int reward_item_count;
		public string reward_product_id;
		public int reward_product_count;
		public GameObject messag_prefab;
		public bool remove_event;

		//----------------------------------------
		public string GetEventId()
		{
			// Joins the two parts with a dot, so name "spring" and date "0401" give "spring.0401".
			// When both parts are empty or null the result is just ".", which the commit methods
			// reject.
			return this.event_name_id + "." + this.event_date_id;
		}
		
		//----------------------------------------
		public JSONObject MakeJsonData()
		{
			JSONObject e = new JSONObject();
			e.AddField( "event_full_id", GetEventId() );
			e.AddField( "start_now", this.start_now );
			e.AddField( "duration_hours", this.duration_hours );
			e.AddField( "reward_item_id", this.reward_item_id );
			e.AddField( "reward_item_count", this.reward_item_count );
			e.AddField( "reward_product_id", this.reward_product_id );
			e.AddField( "reward_product_count", this.reward_product_count );

			// The message prefab's MultiMessage supplies the mail text, and it is added as the
			// value returned by ToJsonMessageString.
			MultiMessage message = this.messag_prefab.GetComponent< MultiMessage >();
			e.AddField( "mail_message", message.ToJsonMessageString() );

			return e;
		}

		//----------------------------------------
		public JSONObject MakeJsonDataToRemove()
		{
			JSONObject e = new JSONObject();
			e.AddField( "event_full_id", GetEventId() );
			return e;
		}
	}

	public List<GameEvent> GameEvents = new List<GameEvent>();

	//----------------------------------------
	public void CommitToDbServer( string user_id, string user_password )
	{
		List< JSONObject > json_events = new List<JSONObject>(); 
		foreach( GameEvent e in GameEvents ) {
			string event_id = e.GetEventId();
			// A single unnamed event aborts the whole commit, so no partial list of events ever
			// reaches the server.
			if( event_id == string.Empty || event_id == "." ) {
				Debug.LogError( "there is noname event" );
				return;
			}

			json_events.Add( e.MakeJsonData() );
		}

		JSONObject json_send = new JSONObject();
		json_send.AddField( "db_user_id", user_id );
		json_send.AddField( "db_user_password", user_password );
		json_send.AddField( "events", new JSONObject( json_events.ToArray() ) );
		HttpToGameServer.SendJsonPacketFromRoot( "/events/set", json_send, on_recv_events_set, null, null );
	}

	//----------------------------------------
	public void RemoveEvents( string user_id, string user_password )
	{
		List< JSONObject > json_events = new List<JSONObject>(); 
		foreach( GameEvent e in GameEvents ) {
			string event_id = e.GetEventId();
			if( event_id == string.Empty || event_id == "." ) {
				Debug.LogError( "there is noname event" );
				return;
			}

			// Only flagged events are listed, but every event is id-checked first. An unnamed
			// event blocks removal even if it is not flagged.
			if( e.remove_event )
				json_events.Add( e.MakeJsonDataToRemove() );
		}
		
		JSONObject json_send = new JSONObject();
		json_send.AddField( "db_user_id", user_id );
		json_send.AddField( "db_user_password", user_password );
		// If no event is flagged, the request still goes out with an empty events array.
		json_send.AddField( "events", new JSONObject( json_events.ToArray() ) );
		HttpToGameServer.SendJsonPacketFromRoot( "/events/remove", json_send, on_recv_events_remove, null, null );
	}

	//----------------------------------------
	void on_recv_events_set( HttpPacket httpPacket )
	{
		Debug.Log( "ok" );
	}

	//----------------------------------------
	void on_recv_events_remove( HttpPacket httpPacket )
	{
		Debug.Log( "removed ok" );
	}
	
}
