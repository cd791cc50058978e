/*
 * Represents the base the player defends. The first OnHit plays the sound, tells PlayScene the
 * foundation is destroyed, and starts a blast at the hit point that OnTweening widens until
 * PlayScene is stopped. Later hits return false and change nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Telrovel.Echelon
{
    public class FoundationShape : ShapeBase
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

        public bool OnHit(Vector2 point)
        {
            lock (guard)
            {
                bool hit = false;
                if (!tweening)
                {
                    sound.Play();
                    // FoundationDestroyed clears PlayScene's reference to this shape. That null
                    // reference is what later routes Stop to the failure screen and makes the
                    // defender ignore OnSucceed.
                    PlayScene.Instance.FoundationDestroyed();
                    tweening = true;
                    shape2.SetPosition(point);
                    shape2.Activate();
                    updateDelegate = OnTweening;
                    hit = true;
                }
                return hit;
            }
        }

        void OnTweening()
        {
            // The blast uses the same pace as the defender's effect: 2400 units per second,
            // ignoring scene speed, taking two seconds to grow from zero to 4800.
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
