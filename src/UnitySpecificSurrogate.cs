/*
 * Installs surrogates on a BinaryFormatter so it can handle Vector3 and Quaternion. Call
 * SetSurrogate before Serialize or Deserialize.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class UnitySpecificSurrogate
    {
        public UnitySpecificSurrogate()
        {
        }

        public static void SetSurrogate(BinaryFormatter binaryFormatter)
        {
            SurrogateSelector surrogateSelector = new SurrogateSelector();

            Vector3SerializationSurrogate vector3SerializationSurrogate = new Vector3SerializationSurrogate();
            // StreamingContextStates.All makes the surrogate apply in every streaming context.
            surrogateSelector.AddSurrogate(typeof(Vector3),new StreamingContext(StreamingContextStates.All),vector3SerializationSurrogate);

            QuaternionSerializationSurrogate quaternionSerializationSurrogate = new QuaternionSerializationSurrogate();
            surrogateSelector.AddSurrogate(typeof(Quaternion),new StreamingContext(StreamingContextStates.All),quaternionSerializationSurrogate);

            // This replaces any selector the formatter already had rather than adding to it.
            binaryFormatter.SurrogateSelector = surrogateSelector;
        }
    }
