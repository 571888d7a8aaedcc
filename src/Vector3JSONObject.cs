/*
 * Converts a Vector3 to and from a JSONObject using keys x, y and z. ToVector3 starts from
 * Vector3.zero and reads each key back.
 */
using UnityEngine;

public class Vector3JSONObject
{
    public Vector3JSONObject()
    {
    }

    static public JSONObject ToJSONObject(Vector3 vector3)
    {
        JSONObject jsonData = new JSONObject();

        jsonData.AddField("x",vector3.x);
        jsonData.AddField("y",vector3.y);
        jsonData.AddField("z",vector3.z);

        return jsonData;
    }

    static public Vector3 ToVector3(JSONObject jsonVector3)
    {
        Vector3 vector3 = Vector3.zero;

        // These keys must match those in ToJSONObject for a write followed by a read to give back
        // the same vector.
        jsonVector3.GetField(ref vector3.x,"x",0.0f);
        jsonVector3.GetField(ref vector3.y,"y",0.0f);
        jsonVector3.GetField(ref vector3.z,"z",0.0f);

        return vector3;
    }
}
