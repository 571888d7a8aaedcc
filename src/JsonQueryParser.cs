/*
 * Static helpers for a JSONObject that may or may not be an array. SplitToArray always yields a
 * list, and ArrayToSingleObject picks the first element of an array.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class JsonQueryParser : MonoBehaviour {
	public JsonQueryParser()
	{
	}

	/// <summary>
	/// A null input gives null. An array gives a new list of its elements, and any other type gives
	/// a one-item list holding the object itself.
	/// </summary>
	public static List<JSONObject> SplitToArray(JSONObject  jsonObject)
	{
		if (jsonObject == null)
			return null;
		
		List<JSONObject> jsonArray = new List<JSONObject>();

		if (jsonObject.type == JSONObject.Type.ARRAY)
		{
			foreach(JSONObject element in jsonObject.list)
			{
				jsonArray.Add(element);
			}
		}
		else
		{
			jsonArray.Add(jsonObject);
		}
		
		return jsonArray;
	}

	/// <summary>
	/// Returns the first element only for a non-empty array. An empty array or a non-array object
	/// gives null.
	/// </summary>
	public static JSONObject ArrayToSingleObject(JSONObject  jsonObject)
	{
		if (jsonObject == null)
			return null;

		if (jsonObject.type == JSONObject.Type.ARRAY && 0 < jsonObject.list.Count)
		{
			return jsonObject.list[0];
		}

		return null;
	}
}
