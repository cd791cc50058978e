/*
 * Plays the defender's victory effect: once the wave is cleared, OnSucceed swaps shape1 for
 * shape2, plays the sound and routes Update to OnTweening. OnTweening widens shape2 each frame
 * until it reaches 4800 and then asks PlayScene to stop. The tweening flag and the delegate swap
 * are guarded by one lock, and because C# locks are reentrant, Update can call into locked members
 * without blocking.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Telrovel.Echelon
{
    public class DefenderShape : ShapeBase
    {
        public GameObject shape1;
        public GameObject shape2;
        public AudioSource sound;
        private UpdateDelegate updateDelegate;
        private bool tweening;
        private readonly object guard = new object();
        public bool IsTweening
        {
            get
            {
                lock (guard)
                {
                    return tweening;
                }
            }
            set
            {
                lock (guard)
                {
                    tweening = value;
                }
            }
        }

        private void Awake()
        {
            lock (guard)
            {
                updateDelegate = NoUpdate;
            }
        }

        void OnEnable()
        {
            lock (guard)
            {
                sound.mute = GameController.Instance.Mute;
            }
        }

        private void Update()
        {
            lock (guard)
            {
                updateDelegate();
            }

        }

        public void SetAngle(float angle)
        {
            lock (guard)
            {
                shape1.SetAngle(angle);
            }
        }

        public float GetAngle()
        {
            lock (guard)
            {
                return shape1.GetAngle();
            }
        }

        public void OnSucceed()
        {
            lock (guard)
            {
                // The call is ignored when the effect is already running or the foundation is
                // gone, so a lost wave never plays the victory effect.
                if (!tweening && !PlayScene.Instance.IsFoundationDestroyed)
                {
                    sound.Play();
                    tweening = true;
                    shape1.Passivate();
                    shape2.Activate();
                    updateDelegate = OnTweening;
                }
            }
        }

        void OnTweening()
        {
            // The effect grows 2400 units per second and does not depend on PlayScene.Speed, so
            // from zero width it reaches 4800 in two seconds. Stop then reports success because
            // the foundation still exists.
            float velocity = Time.deltaTime * 2400;
            float width = shape2.GetWidth() + velocity;
            shape2.SetScale(width);
            if (width >= 4800)
            {
                updateDelegate = NoUpdate;
                PlayScene.Instance.Stop();
            }
        }
    }
}
