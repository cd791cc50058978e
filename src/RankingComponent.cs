/*
 * Ranking panel that hides itself and activates caller when Escape is pressed or OnReturn is
 * called, for example from a button. Awake and Start only take the lock.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    public class RankingComponent : MonoBehaviour
    {
        public GameObject caller;
        public Text label;

        private readonly object guard = new object ();

        void Awake ()
        {
            lock (guard)
            {
            }
        }
        void Update ()
        {
            lock (guard)
            {
                // GetKeyDown is true only on the frame the key is pressed, so holding it returns
                // once.
                if (Input.GetKeyDown (KeyCode.Escape))
                {
                    OnReturn ();
                }
            }
        }

        public void OnReturn ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                gameObject.Passivate ();
                caller.Activate ();
            }
        }
        void Start ()
        {
            lock (guard)
            {
            }
        }
    }
}
