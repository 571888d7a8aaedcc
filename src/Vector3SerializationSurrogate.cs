using System.Runtime.Serialization;
using UnityEngine;

sealed class Vector3SerializationSurrogate : ISerializationSurrogate
{
    public Vector3SerializationSurrogate()
    {
    }

    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {
        Vector3 vector3 = (Vector3)obj;

        info.AddValue("x", vector3.x);
        info.AddValue("y", vector3.y);
        info.AddValue("z", vector3.z);
    }

    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        // Vector3 is a struct, so this is an unboxed copy. It must be assigned back to obj and
        // returned for the values to take effect.
        Vector3 vector3 = (Vector3)obj;

        // The keys must match those written in GetObjectData.
        vector3.x = (float)info.GetValue("x", typeof(float));
        vector3.y = (float)info.GetValue("y", typeof(float));
        vector3.z = (float)info.GetValue("z", typeof(float));

        obj = vector3;
        return obj;
    }
}
