// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass), written for this project: there is no Java VM; calls on the current activity go to a pluggable stand-in activity.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A Java object. The only one that exists here is the activity (UnityPlayer.currentActivity):
    /// its calls go to ActivityHandler (method name, arguments → result). Any other call fails as a
    /// missing Java class or method would.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>The stand-in activity: gets the Java method name and its arguments, returns the result (null for void).</summary>
        public static Func<string, object[], object> ActivityHandler;

        private readonly string className;

        private readonly bool isActivity;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        private AndroidJavaObject(string className, bool isActivity)
        {
            this.className = className;
            this.isActivity = isActivity;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args);
            if (result == null)
                return default(ReturnType);
            if (result is ReturnType)
                return (ReturnType)result;
            return (ReturnType)Convert.ChangeType(result, typeof(ReturnType));
        }

        /// <summary>The static field of this class; only UnityPlayer.currentActivity exists.</summary>
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(FieldType) == typeof(AndroidJavaObject))
                return (FieldType)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity", true);
            throw new Exception("java.lang.NoSuchFieldError: no static field " + fieldName + " in class " + className);
        }

        private object Invoke(string methodName, object[] args)
        {
            if (!isActivity)
                throw new Exception("java.lang.NoSuchMethodError: no method " + methodName + " in class " + className);
            Func<string, object[], object> handler = ActivityHandler;
            if (handler == null)
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            return handler(methodName, args ?? new object[0]);
        }

        /// <summary>Releases the Java reference; there is none to release here.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A Java class, for its static fields.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
