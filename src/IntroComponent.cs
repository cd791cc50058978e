/*
 * Plays the wave intro. Run writes the wave number and point multiplier into the first two
 * children, then Update reveals the targets one per delay. A click zeroes the delay, so the
 * remaining targets appear one per frame. After the last target, Continue runs either 1.5 seconds
 * later or on the next click and tells the scene the intro is done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    public class IntroComponent : MonoBehaviour
    {
        public List<GameObject> targets;

        private readonly object guard = new object ();
        private UpdateDelegate update;
        private float delay = 0.2f;
        private float delta = 0f;
        private int index = -1;
        /// <summary>
        /// Cleared by Continue so the timed Invoke and a click cannot both report completion.
        /// </summary>
        private bool running = true;

        void Awake ()
        {
            lock (guard)
            {
                update = new UpdateDelegate (NoUpdate);
            }
        }
        void Update ()
        {
            lock (guard)
            {
                update.Invoke ();
            }
        }

        public void Run (int wave, int multiplier)
        {
            lock (guard)
            {
                transform.GetChild (0).GetComponent<Text> ().text = string.Format ("WAVE {0}", wave);
                transform.GetChild (1).GetComponent<Text> ().text = string.Format ("{0}x POINTS", multiplier);
                update = new UpdateDelegate (OnUpdate);
            }
        }
        void NoUpdate ()
        {
        }
        /// <summary>
        /// Runs inside Update's lock, so it takes none of its own.
        /// </summary>
        void OnPostUpdate ()
        {
            if (running && Input.GetMouseButtonDown (0))
            {
                Continue ();
            }
        }
        void OnUpdate ()
        {
            lock (guard)
            {
                // With a zero delay, delta exceeds it on any frame with a positive deltaTime.
                if (Input.GetMouseButtonDown (0) && delay > 0f)
                {
                    delay = 0f;
                }
                if (running)
                {
                    delta += Time.deltaTime;
                    if (delta > delay)
                    {
                        delta = 0f;
                        index += 1;
                        if (index < targets.Count)
                        {
                            GameController.Instance.PlayButton ();
                            targets [index].Activate ();
                        }
                        else
                        {
                            // Whichever comes first ends the intro: the scheduled Continue or a
                            // click in OnPostUpdate.
                            update = new UpdateDelegate (OnPostUpdate);
                            Invoke ("Continue", 1.5f);
                        }
                    }
                }
            }
        }
        void Continue ()
        {
            lock (guard)
            {
                if (running)
                {
                    running = false;
                    update = new UpdateDelegate (NoUpdate);
                    PlayScene.Instance.OnIntroCompleted ();
                }
            }
        }
        public void End ()
        {
            lock (guard)
            {
                foreach (GameObject target in targets)
                {
                    target.Passivate ();
                }
            }
        }
    }
}
