/*
 * Converts a Vector2 to and from a JSONObject with keys x and y. A range variant writes the two
 * components under base and end instead.
 */
using UnityEngine;

public class Vector2JSONObject
{
	public Vector2JSONObject()
	{
	}

	static public JSONObject ToJSONObject(Vector2 vector2)
	{
		JSONObject jsonData = new JSONObject();
		
		jsonData.AddField("x",vector2.x);
		jsonData.AddField("y",vector2.y);
		
		return jsonData;
	}

	static public Vector2 ToVector2(JSONObject jsonVector2)
	{
		Vector2 vector2 = Vector2.zero;

		// The keys match those written by ToJSONObject, so a vector written there reads back
		// through here.
		jsonVector2.GetField(ref vector2.x,"x",0.0f);
		jsonVector2.GetField(ref vector2.y,"y",0.0f);

		return vector2;
	}

	// 현재 Vector2.x는 시작값,Vector2.y는 끝값으로 사용.
	static public JSONObject ToRangeJSONObject(Vector2 vector2)
	{
		JSONObject jsonData = new JSONObject();
		
		// ToVector2 reads x and y, so it does not read objects written by this method.
		jsonData.AddField("base",vector2.x);
		jsonData.AddField("end",vector2.y);
		
		return jsonData;
	}
}
