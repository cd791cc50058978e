/*
 * Shows the wave results. Run computes the rocket and power bonuses, fills the child texts of the
 * four row objects, reports progress, and starts revealing targets one per 0.25 seconds. A click
 * zeroes the delay so the rest appear one per frame. After the last target, Continue reports
 * completion to PlayScene either five seconds later or on the next click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    public class SucceedComponent : MonoBehaviour
    {
        public GameObject titel;
        public GameObject rockets;
        public GameObject power;
        public GameObject score;
        public List<GameObject> targets;

        private readonly object guard = new object ();
        private UpdateDelegate update;
        private float delay = 0.25f;
        private float delta = 0f;
        private int index = -1;
        /// <summary>
        /// Cleared by the first Continue so a click and the timed Invoke cannot both report.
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

        public void Run (int multiplier, int rocketCount, int currentValue)
        {
            lock (guard)
            {
                int powerCount = GameController.Instance.Power;
                // Bonuses scale with multiplier: 50 per rocket and 100 per power. Example:
                // multiplier 2, 3 rockets, power 4 and current 1000 give 300 + 800 = 1100 and a
                // displayed total of 2100.
                int rocketScore = multiplier * 50 * rocketCount;
                int powerScore = multiplier * 100 * powerCount;
                int waveSum = rocketScore + powerScore;
                // sum is only displayed; nothing here stores it.
                int sum = currentValue + waveSum;
                titel.transform.GetChild (0).GetComponent<Text> ().text = string.Format ("WAVE {0}", GameController.Instance.Wave);
                // Each row object needs Text children at indices 1 and 2, and titel needs one at
                // index 0.
                rockets.transform.GetChild (1).GetComponent<Text> ().text = string.Format ("{0} x {1}", rocketCount, multiplier * 50);
                rockets.transform.GetChild (2).GetComponent<Text> ().text = rocketScore.ToString ();
                power.transform.GetChild (1).GetComponent<Text> ().text = string.Format ("{0} x {1}", powerCount, multiplier * 100);
                power.transform.GetChild (2).GetComponent<Text> ().text = powerScore.ToString ();
                score.transform.GetChild (1).GetComponent<Text> ().text = string.Format ("{0} + {1}", currentValue, waveSum);
                score.transform.GetChild (2).GetComponent<Text> ().text = sum.ToString ();
                GameController.Instance.ReportProgress ();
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
                            update = new UpdateDelegate (OnPostUpdate);
                            // Invoke finds Continue by name; a click in OnPostUpdate can end the
                            // wait earlier.
                            Invoke ("Continue", 5f);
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
                    PlayScene.Instance.OnSucceedCompleted ();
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
