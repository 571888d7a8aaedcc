/*
 * Runs maintenance administration by sending each change to two places: a separate maintenance
 * server through this component's own root HttpPacket, and the game server through
 * HttpToGameServer. Start sets the run-in-scene flag and then creates the root packet unless the
 * target is the local server. Every public command checks that flag first and only logs "Run
 * Scene" if Start has not run. The maintenance-server request is skipped whenever the root packet
 * is null. The game-server request, in the commands that have one, is sent regardless. All replies
 * are only logged.
 */
using UnityEngine;

//----------------------------------------------------------------------------
// MaintenanceServerManager
//----------------------------------------------------------------------------
public class MaintenanceServerManager : MonoBehaviour
{
	/// <summary>
	/// Only StartMaintenanceServer assigns this. It stays null for local server targets, which
	/// turns off the maintenance-server half of each command.
	/// </summary>
	private HttpPacket RootHttpPacket;
	/// <summary>
	/// False until Start runs. Every public command returns without sending anything while it is
	/// false.
	/// </summary>
	private bool RunInScene;

	//----------------------------------------
	void Start()
	{
		RunInScene = true;
		StartMaintenanceServer();
	}

	//----------------------------------------
	public void StopMaintenanceBreak( string user_id, string user_password )
	{
		if( RunInScene == false ) {
			Debug.Log( "Run Scene" );
			return;
		}
		
		if( this.RootHttpPacket != null ) {
			JSONObject json_send = new JSONObject();
			json_send.AddField( "user_id", user_id );
			json_send.AddField( "user_password", user_password );
			json_send.AddField( "is_maintenance_break", false );
			json_send.AddField( "game_id", "attackon" );
			this.RootHttpPacket.SendJsonPacket( "/maintenance_break/set", json_send, on_recv_maintenance_break_set, null, null );
		}

		JSONObject json_send_to_game_server = new JSONObject();
		json_send_to_game_server.AddField( "db_user_id", user_id );
		json_send_to_game_server.AddField( "db_user_password", user_password );
		json_send_to_game_server.AddField( "is_maintenance_break", false );
		HttpToGameServer.SendJsonPacketFromRoot( "/maintenance_break/set", json_send_to_game_server, on_recv_maintenance_break_set, null, null );
	}

	//----------------------------------------
	public void StartMaintenanceBreak( string user_id, string user_password, int after_minutes, int duration_minutes )
	{
		if( RunInScene == false ) {
			Debug.Log( "Run Scene" );
			return;
		}

		if( this.RootHttpPacket != null ) {
			JSONObject json_send = new JSONObject();
			json_send.AddField( "user_id", user_id );
			json_send.AddField( "user_password", user_password );
			json_send.AddField( "is_maintenance_break", true );
			// The maintenance server gets one total span: after_minutes 10 and duration_minutes 30
			// give 40. The game server below receives the two values separately.
			json_send.AddField( "maintenance_break_duration_min", after_minutes + duration_minutes );
			json_send.AddField( "game_id", "attackon" );
			this.RootHttpPacket.SendJsonPacket( "/maintenance_break/set", json_send, on_recv_maintenance_break_set, null, null );
		}

		JSONObject json_send_to_game_server = new JSONObject();
		json_send_to_game_server.AddField( "db_user_id", user_id );
		json_send_to_game_server.AddField( "db_user_password", user_password );
		json_send_to_game_server.AddField( "is_maintenance_break", true );
		json_send_to_game_server.AddField( "maintenance_break_after_min", after_minutes );
		json_send_to_game_server.AddField( "maintenance_break_duration_min", duration_minutes );
		HttpToGameServer.SendJsonPacketFromRoot( "/maintenance_break/set", json_send_to_game_server, on_recv_maintenance_break_set, null, null );
	}

	//----------------------------------------
	void on_recv_maintenance_break_set( HttpPacket httpPacket )
	{
		// Both servers' replies share this callback, so the log line does not show which server
		// answered.
		Debug.Log( httpPacket.Www.text );
	}

	//----------------------------------------	
	public void UpdateNewVersionCode( string user_id, string user_password )
	{
		if( RunInScene == false ) {
			Debug.Log( "Run Scene" );
			return;
		}

		// The new code is read once, so both servers and the log line get the same value.
		int newVersionCode = VersionCode.GetNewVersionCode();

		if( this.RootHttpPacket != null ) {
			JSONObject json_send = new JSONObject();
			json_send.AddField( "user_id", user_id );
			json_send.AddField( "user_password", user_password );
			json_send.AddField( "game_id", "attackon" );
			json_send.AddField( "new_version_code", newVersionCode );
			this.RootHttpPacket.SendJsonPacket( "/new_version_code/set", json_send, on_recv_new_version_code_set, null, null );
		}

		Debug.Log( "new_version_code=" + newVersionCode );

		// The game server receives the code wrapped as {"version": n} under new_version_code. The
		// maintenance server instead receives the plain integer.
		JSONObject json_version = new JSONObject();
		json_version.AddField( "version", newVersionCode );

		JSONObject json_send_to_game_server = new JSONObject();
		json_send_to_game_server.AddField( "db_user_id", user_id );
		json_send_to_game_server.AddField( "db_user_password", user_password );
		json_send_to_game_server.AddField( "new_version_code", json_version );
		HttpToGameServer.SendJsonPacketFromRoot( "/rules/new_version_code/set", json_send_to_game_server, on_recv_new_version_code_set_from_game_server, null, null );
	}

	//----------------------------------------
	void on_recv_new_version_code_set( HttpPacket httpPacket )
	{
		Debug.Log( httpPacket.Www.text );
	}
	/// <summary>
	/// The game server's reply to the version update comes here. It is logged the same way as the
	/// maintenance server's reply.
	/// </summary>
	void on_recv_new_version_code_set_from_game_server( HttpPacket httpPacket )
	{
		Debug.Log( httpPacket.Www.text );
	}

	//----------------------------------------
	public void StartMaintenanceServer()
	{
		// For the local server no root packet is made, so the maintenance-server requests in the
		// other commands are skipped.
		if( GameServerUrl.GetServerTargetType() == GameServerUrl.SERVER_TARGET_TYPE.LOCAL_SERVER ) {
			return;
		}

		this.RootHttpPacket = HttpPacket.CreateRootHttpPacket();
		this.RootHttpPacket.BaseUrl = GameServerUrl.GetMaintenanceServerUrl();
		// Names the packet's GameObject so it can be identified in the scene hierarchy.
		this.RootHttpPacket.gameObject.name = "MaintenanceServerRootHttpPacket";
	}

	//----------------------------------------
	public void AddTestIp( string user_id, string user_password, string test_ip )
	{
		if( RunInScene == false ) {
			Debug.Log( "Run Scene" );
			return;
		}
		
		// Test IP changes go only to the maintenance server. With no root packet nothing is sent
		// and nothing is logged.
		if( this.RootHttpPacket != null ) {
			JSONObject json_send = new JSONObject();
			json_send.AddField( "user_id", user_id );
			json_send.AddField( "user_password", user_password );
			json_send.AddField( "game_id", "attackon" );
			json_send.AddField( "test_ip", test_ip );
			this.RootHttpPacket.SendJsonPacket( "/test_ip/add", json_send, on_recv_tet_ip_add, null, null );

			Debug.Log( "test_ip:" + test_ip );
		}
	}

	//----------------------------------------
	void on_recv_tet_ip_add( HttpPacket httpPacket )
	{
		Debug.Log( httpPacket.Www.text );
	}

	//----------------------------------------
	public void RemoveTestIp( string user_id, string user_password, string test_ip )
	{
		if( RunInScene == false ) {
			Debug.Log( "Run Scene" );
			return;
		}

		// Mirrors AddTestIp but posts to the remove endpoint, with the same null-packet skip.
		if( this.RootHttpPacket != null ) {
			JSONObject json_send = new JSONObject();
			json_send.AddField( "user_id", user_id );
			json_send.AddField( "user_password", user_password );
			json_send.AddField( "game_id", "attackon" );
			json_send.AddField( "test_ip", test_ip );
			this.RootHttpPacket.SendJsonPacket( "/test_ip/remove", json_send, on_recv_tet_ip_remove, null, null );

			Debug.Log( "test_ip:" + test_ip );
		}
	}

	//----------------------------------------
	void on_recv_tet_ip_remove( HttpPacket httpPacket )
	{
		Debug.Log( httpPacket.Www.text );
	}
}
