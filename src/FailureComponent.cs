/*
 * Drives the failure screen. Run fills the score texts, matches the sound icons to Mute and
 * chooses between the game-over and continue panels, then hands Update a handler that reveals the
 * targets one by one. After the last target, the flow either finishes the run (three or more
 * trials) or starts a countdown during which OnContinue may resume play. At these exits a rate
 * prompt may be offered, gated by the Retries count and a one-time flag, and its button callbacks
 * adjust Retries before moving on. The update delegate holds the current phase, and Update only
 * calls it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Telrovel.Echelon
{
    public class FailureComponent : MonoBehaviour
    {
        public List<GameObject> targets;
        public GameObject sound;
        public GameObject mute;
        public GameObject ranking;
        public GameObject proceed;
        public GameObject gameover;
        public Text counter;
        public Text info;

        /// <summary>
        /// Every entry point locks this object. C# locks are reentrant, so nested calls on one
        /// thread, such as Update into OnUpdate into OnRestart, do not block.
        /// </summary>
        private readonly object guard = new object ();
        /// <summary>
        /// Phase handler: NoUpdate until Run, then OnUpdate, then OnCounter or NoUpdate.
        /// </summary>
        private UpdateDelegate update;
        /// <summary>
        /// Seconds between revealing successive targets.
        /// </summary>
        private float delay = 0.25f;
        private float delta = 0f;
        /// <summary>
        /// Starts at -1 so the first step after the delay reveals targets[0].
        /// </summary>
        private int index = -1;
        /// <summary>
        /// Countdown in seconds. RoundToInt(10.49) shows 10 on the first frame, and the text
        /// reaches 0 once timer falls under 0.5.
        /// </summary>
        private float timer = 10.49f;
        /// <summary>
        /// True while continuing is offered. Run sets it and the countdown's expiry clears it.
        /// </summary>
        private bool ads;
        /// <summary>
        /// Set after the first rate check that completes without throwing, so later exits from this
        /// instance skip the prompt.
        /// </summary>
        private bool rateUsChecked;

        void Awake ()
        {
            lock (guard)
            {
                update = new UpdateDelegate (NoUpdate);
            }
        }
        void Start ()
        {
            lock (guard)
            {
            }
        }
        void Update ()
        {
            lock (guard)
            {
                update.Invoke ();
            }
        }

        public void Run ()
        {
            lock (guard)
            {
                // The comparison runs before ReportScore. A new best is stored first, so
                // targets[1] shows the new value. targets needs at least three entries carrying
                // Text.
                if (GameController.Instance.Score > GameController.Instance.Best)
                {
                    GameController.Instance.Best = GameController.Instance.Score;
                    targets [0].GetComponent<Text> ().text = "NEW HIGH SCORE";
                    targets [1].GetComponent<Text> ().text = GameController.Instance.Best.ToString ();
                    targets [2].GetComponent<Text> ().text = string.Format ("WAVE {0}", GameController.Instance.Wave);
                }
                else
                {
                    targets [0].GetComponent<Text> ().text = "YOUR SCORE";
                    targets [1].GetComponent<Text> ().text = GameController.Instance.Score.ToString ();
                    targets [2].GetComponent<Text> ().text = string.Format ("BEST {0}", GameController.Instance.Best);
                }
                GameController.Instance.ReportScore ();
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
                // Example: Trials 0 shows "1 OF 3", while Trials 3 goes straight to game over with
                // continuing disabled.
                if (GameController.Instance.Trials >= 3)
                {
                    gameover.Activate ();
                    ads = false;
                }
                else
                {
                    info.text = string.Format ("{0} OF 3", GameController.Instance.Trials + 1);
                    proceed.Activate ();
                    ads = true;
                }
                // Only from here on does Update step through the reveal.
                update = new UpdateDelegate (OnUpdate);
            }
        }
        void NoUpdate ()
        {
        }
        void OnUpdate ()
        {
            lock (guard)
            {
                // Escape skips the rest of the reveal and restarts.
                if (Input.GetKeyDown (KeyCode.Escape))
                {
                    OnRestart ();
                }
                else
                {
                    delta += Time.deltaTime;
                    // One target per delay. delta is reset rather than reduced, so time left over
                    // from a frame is dropped.
                    if (delta > delay)
                    {
                        delta = 0f;
                        index += 1;
                        if (index < targets.Count)
                        {
                            GameController.Instance.PlayButton ();
                            targets [index].Activate ();
                        }
                        else if (GameController.Instance.Trials >= 3)
                        {
                            update = new UpdateDelegate (NoUpdate);
                            if (!ShowRateUs (OnRateUsCompleted))
                            {
                                PlayScene.Instance.OnFailureCompleted ();
                            }
                        }
                        else
                        {
                            // Trials remain: the countdown begins, and the scene is told at once
                            // that the failure sequence is done.
                            update = new UpdateDelegate (OnCounter);
                            PlayScene.Instance.OnFailureCompleted ();
                        }
                    }
                }
            }
        }
        void OnRateUsCompleted (string result)
        {
            lock (guard)
            {
                // Rate It Now and any other answer set Retries to -1, which ShowRateUs treats as
                // never asking again. Remind Me Later restarts the count from 0.
                if (result.Equals ("Rate It Now", StringComparison.OrdinalIgnoreCase))
                {
                    GameController.Instance.Retries = -1;
                    GameController.Instance.RateUs ();
                }
                else if (result.Equals ("Remind Me Later", StringComparison.OrdinalIgnoreCase))
                {
                    GameController.Instance.Retries = 0;
                }
                else
                {
                    GameController.Instance.Retries = -1;
                }
                PlayScene.Instance.OnFailureCompleted ();
            }
        }
        public void OnContinue ()
        {
            lock (guard)
            {
                // ads stops continuing once the countdown has expired.
                if (GameController.Instance.Trials < 3 && ads)
                {
                    GameController.Instance.PlayButton ();
                    PlayScene.Instance.Continue ();
                }
            }
        }
        /// <summary>
        /// Returns true only when the dialog is shown; the caller's completion callback must then
        /// finish the flow.
        /// </summary>
        bool ShowRateUs (UI.AlertDialogCompletion onCompleted)
        {
            lock (guard)
            {
                bool result = false;
                if (!rateUsChecked)
                {
                    try
                    {
                        // A negative Retries turns the prompt off. Otherwise each check adds one,
                        // and the dialog appears when the count reaches 6; for example, 5 becomes
                        // 6 and prompts.
                        if (GameController.Instance.Retries >= 0)
                        {
                            GameController.Instance.Retries += 1;
                            if (GameController.Instance.Retries >= 6)
                            {
                                NPBinding.UI.ShowAlertDialogWithMultipleButtons ("Rate ECHELON", "If you enjoy our game would you mind taking a moment to rate it? Thanks for your support", new string[] {
                                    "Rate It Now",
                                    "Remind Me Later",
                                    "No, Thanks"
                                }, onCompleted);
                                result = true;
                            }
                        }
                        // If anything above throws, result stays false so the caller proceeds
                        // directly, and the flag stays unset so the next exit checks again.
                        rateUsChecked = true;
                    }
                    catch
                    {
                    }
                }
                return result;
            }
        }
        void OnCounter ()
        {
            lock (guard)
            {
                timer -= Time.deltaTime;
                counter.text = Mathf.RoundToInt (timer).ToString ();
                // On expiry, continuing is disabled, the counter is blanked and the continue panel
                // removed. Game over then shows either now or after the rate dialog closes.
                if (timer <= 0f)
                {
                    ads = false;
                    update = new UpdateDelegate (NoUpdate);
                    counter.text = string.Empty;
                    proceed.Passivate ();
                    if (!ShowRateUs (OnCounterCompleted))
                    {
                        gameover.Activate ();
                    }
                }
            }
        }
        /// <summary>
        /// Same Retries rules as OnRateUsCompleted, but this callback ends on the game-over panel.
        /// </summary>
        void OnCounterCompleted (string result)
        {
            lock (guard)
            {
                if (result.Equals ("Rate It Now", StringComparison.OrdinalIgnoreCase))
                {
                    GameController.Instance.Retries = -1;
                    GameController.Instance.RateUs ();
                }
                else if (result.Equals ("Remind Me Later", StringComparison.OrdinalIgnoreCase))
                {
                    GameController.Instance.Retries = 0;
                }
                else
                {
                    GameController.Instance.Retries = -1;
                }
                gameover.Activate ();
            }
        }
        public void OnRestart ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                // The restart waits for the rate dialog when one is shown.
                if (!ShowRateUs (OnRestartCompleted))
                {
                    PlayScene.Instance.OnRestart ();
                }
            }
        }
        void OnRestartCompleted (string result)
        {
            lock (guard)
            {
                if (result.Equals ("Rate It Now", StringComparison.OrdinalIgnoreCase))
                {
                    GameController.Instance.Retries = -1;
                    GameController.Instance.RateUs ();
                }
                else if (result.Equals ("Remind Me Later", StringComparison.OrdinalIgnoreCase))
                {
                    GameController.Instance.Retries = 0;
                }
                else
                {
                    GameController.Instance.Retries = -1;
                }
                PlayScene.Instance.OnRestart ();
            }
        }
        public void OnSound ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                // Flips the stored flag first, then picks the visible icon from the new value.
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
        public void OnRanking ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                GameController.Instance.ShowRanking ();
            }
        }
        public void OnShare ()
        {
            lock (guard)
            {
                GameController.Instance.OnShare ();
            }
        }
        public void OnRate ()
        {
            lock (guard)
            {
                GameController.Instance.RateUs ();
            }
        }
    }
}
