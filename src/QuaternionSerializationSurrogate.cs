/*
 * Lets BinaryFormatter store a Quaternion as four named floats: x, y, z and w. GetObjectData
 * writes them and SetObjectData reads the same names back, so the two key lists must stay in step.
 * UnitySpecificSurrogate registers this class.
 */
using System.Runtime.Serialization;
using UnityEngine;

sealed class QuaternionSerializationSurrogate : ISerializationSurrogate
{
    public QuaternionSerializationSurrogate()
    {
    }

    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {
        Quaternion quaternion = (Quaternion)obj;

        info.AddValue("x", quaternion.x);
        info.AddValue("y", quaternion.y);
        info.AddValue("z", quaternion.z);
        info.AddValue("w", quaternion.w);
    }

    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        // Quaternion is a struct, so this cast unboxes a copy. The copy is filled in and returned,
        // and the returned value carries the result, not the original box.
        Quaternion quaternion = (Quaternion)obj;

        quaternion.x = (float)info.GetValue("x", typeof(float));
        quaternion.y = (float)info.GetValue("y", typeof(float));
        quaternion.z = (float)info.GetValue("z", typeof(float));
        quaternion.w = (float)info.GetValue("w", typeof(float));

        obj = quaternion;
        return obj;
    }
}
