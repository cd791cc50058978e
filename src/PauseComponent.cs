/*
 * Pause panel. On enable it shows the sound or mute icon matching GameController.Mute. Escape or
 * the continue button hides the panel and activates sceneObject, and OnSound toggles Mute and
 * swaps the icons.
 */
using UnityEngine;

namespace Telrovel.Echelon
{
    public class PauseComponent : MonoBehaviour
    {
        public GameObject sceneObject;
        public GameObject sound;
        public GameObject mute;

        private readonly object guard = new object ();

        void OnEnable ()
        {
            lock (guard)
            {
                // Runs on every enable, so the icons reflect a Mute change made elsewhere while
                // the panel was hidden.
                if (GameController.Instance.Mute)
                {
                    sound.Passivate ();
                    mute.Activate ();
                }
                else
                {
                    mute.Passivate ();
                    sound.Activate ();
                }
            }
        }
        void Update ()
        {
            lock (guard)
            {
                if (Input.GetKeyDown (KeyCode.Escape))
                {
                    OnContinue ();
                }
            }
        }

        public void OnContinue ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                gameObject.Passivate ();
                sceneObject.Activate ();
            }
        }
        public void OnSound ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                // Flips the flag first, then chooses the icon from the new value.
                GameController.Instance.Mute = !GameController.Instance.Mute;
                if (GameController.Instance.Mute)
                {
                    sound.Passivate ();
                    mute.Activate ();
                }
                else
                {
                    mute.Passivate ();
                    sound.Activate ();
                }
            }
        }
    }
}
