// Stand-in for Unity's Behaviour, written for this project: a component that can be switched off.
namespace UnityEngine
{
    /// <summary>
    /// A component with an on/off switch. A disabled Behaviour gets no Update or LateUpdate (and an
    /// engine part no frame update); switching a script on or off calls its OnEnable or OnDisable
    /// while its object is active.
    /// </summary>
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                MonoBehaviour script = this as MonoBehaviour;
                if (script != null)
                    Engine.EnabledChanged(script);
            }
        }
    }
}
