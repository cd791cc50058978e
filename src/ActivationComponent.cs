/*
 * When enabled with a target, activates it if it is not active and sends it the named message,
 * either at once or after the set delay in seconds.
 */
using UnityEngine;

namespace Telrovel.Echelon
{
    public class ActivationComponent : MonoBehaviour
    {
        public GameObject instance;
        public string method;
        public float delay;

        void OnEnable ()
        {
            if (instance != null)
            {
                if (delay == 0f)
                {
                    Delegate ();
                }
                else
                {
                    // Invoke finds Delegate by name, so renaming that method silently breaks the
                    // delayed path.
                    Invoke ("Delegate", delay);
                }    
            }
        }
        void Delegate ()
        {
            if (!instance.IsActive ())
            {
                instance.Activate ();
            }
            if (!string.IsNullOrEmpty (method))
            {
                instance.SendMessage (method, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
