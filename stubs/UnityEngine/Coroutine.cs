// Stand-in for Unity's yield instructions (YieldInstruction, Coroutine, AsyncOperation, ResourceRequest), written for this project: what a coroutine can wait for.
using System.Collections;

namespace UnityEngine
{
    /// <summary>The base of what a coroutine can yield to wait for.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;

        internal readonly IEnumerator Routine;

        /// <summary>What the routine last yielded and waits for.</summary>
        internal object Waiting;

        internal bool Finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    /// <summary>
    /// Work that finishes in a later frame (a scene or resource load). It is taken up at the start of
    /// the next frame; yielding it waits until isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        /// <summary>0 until the work is taken up, then up to 1 when done.</summary>
        public float progress { get; internal set; }

        /// <summary>Called by the frame loop at the start of the frame after the request.</summary>
        internal virtual void Begin()
        {
        }
    }

    /// <summary>A Resources.LoadAsync request; asset is the loaded object once isDone.</summary>
    public class ResourceRequest : AsyncOperation
    {
        internal string Path;

        internal System.Type Type;

        private Object loaded;

        public Object asset
        {
            get { return loaded; }
        }

        internal override void Begin()
        {
            loaded = Resources.Load(Path, Type);
            progress = 1f;
            isDone = true;
        }
    }
}
