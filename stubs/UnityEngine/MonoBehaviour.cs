// Stand-in for Unity's MonoBehaviour, written for this project: the base of the game's scripts, whose messages (Awake, Start, Update …) the frame loop calls, and their coroutines.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// A game script. The engine finds its message methods by name (public or private, in any base
    /// class) and calls Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy at the
    /// times Unity does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Awake has been called.</summary>
        internal bool awoken;

        /// <summary>Start has been called.</summary>
        internal bool started;

        /// <summary>OnEnable has been called and OnDisable not since.</summary>
        internal bool enableCalled;

        /// <summary>
        /// Runs the routine up to its first yield now, then on from each yield: null (or anything not
        /// known here) waits one frame, a Coroutine waits for that coroutine to finish, an
        /// AsyncOperation (ResourceRequest, LoadLevelAsync) until it is done. The coroutine stops when
        /// this object is destroyed or deactivated.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }
}
