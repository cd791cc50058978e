/*
 * Controls the start menu scene. Awake publishes the static instance, which OnDestroy clears;
 * Start runs the menu, and OnStartCompleted enables the buttons. OnStart resets the run's progress
 * and loads the play scene. The remaining handlers play the button sound and open external pages
 * or the rating flow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Telrovel.Echelon
{
    public class StartScene : SceneBase
    {
        private static StartScene instance;
        public MenuComponent menu;
        public List<Button> buttons;
        private UpdateDelegate updateDelegate;
        private static readonly object guard = new object();

        public static StartScene Instance
        {
            get
            {
                lock (guard)
                {
                    return instance;
                }
            }
        }

        private void Awake()
        {
            lock (guard)
            {
                instance = this;
                updateDelegate = NoUpdate;
            }
        }

        private void Start()
        {
            lock (guard)
            {
                menu.Run();
            }
        }

        void OnEnable()
        {
        }

        private void Update()
        {
            updateDelegate();
        }

        void OnDisable()
        {
        }

        void OnDestroy()
        {
            lock (guard)
            {
                // Clearing the instance on destroy leaves Instance null while no start scene is
                // loaded.
                instance = null;
            }
        }
        public void OnStartCompleted()
        {
            lock (guard)
            {
                foreach (var button in buttons)
                {
                    button.interactable = true;
                }
            }
        }

        private void OnUpdate()
        {
        }

        public void OnStart()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton();
                foreach (var button in buttons)
                {
                    // The buttons are disabled before the scene load so that a second tap cannot
                    // start another load.
                    button.interactable = false;
                }
                // Wave 0 becomes wave 1 when PlayScene's Start increments it; power 6 matches the
                // value a continue restores.
                GameController.Instance.Wave = 0;
                GameController.Instance.Power = 6;
                GameController.Instance.Score = 0;
                GameController.Instance.Trials = 0;
                GameController.Instance.LoadPlay();
            }
        }

        public void OnFacebook()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton();
                // Opens an app-specific URL, which Application.OpenURL hands to the platform.
                Application.OpenURL("fb://page/000000000000000");
            }
        }

        public void OnTwitter()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton();
                Application.OpenURL("twitter://user?user_id=0000000000");
            }
        }

        public void OnRate()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton();
                GameController.Instance.RateUs();
            }
        }
    }
}
