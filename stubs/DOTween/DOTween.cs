// Stand-in for the DOTween library (DG.Tweening): local-Y moves and sequences, played on the engine's frames
// by an updater object that DOTween makes and keeps across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad
    }

    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool completed;
        private TweenCallback onComplete;

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>Sets the tween to the given time since it began; at its end it completes once.</summary>
        internal void Goto(float time)
        {
            Apply(time);
            if (time >= duration && !completed)
            {
                completed = true;
                onComplete?.Invoke();
            }
        }

        internal abstract void Apply(float time);
    }

    public class Tweener : Tween
    {
        private readonly Transform target;
        private readonly float to;
        private float from;
        private bool begun;
        /// <summary>
        /// Tweens here default to linear easing, while DOTween's default ease is OutQuad; this stub
        /// offers only Linear and OutQuad.
        /// </summary>
        private Ease ease = Ease.Linear;

        internal Tweener(Transform target, float to, float duration)
        {
            this.target = target;
            this.to = to;
            this.duration = duration;
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        internal override void Apply(float time)
        {
            if (target.gameObject.destroyed)
                return;
            Vector3 position = target.localPosition;
            if (!begun)
            {
                begun = true;
                from = position.y;
            }
            float k = duration > 0 ? Math.Min(1f, time / duration) : 1f;
            if (ease == Ease.OutQuad)
                k = k * (2 - k);
            target.localPosition = new Vector3(position.x, from + (to - from) * k, position.z);
        }
    }

    public class Sequence : Tween
    {
        private readonly List<Tuple<float, Tween>> items = new List<Tuple<float, Tween>>();
        private float last;

        /// <summary>Runs the tween after everything already in the sequence.</summary>
        public Sequence Append(Tween tween)
        {
            last = duration;
            return Join(tween);
        }

        /// <summary>Runs the tween beside the last one appended.</summary>
        public Sequence Join(Tween tween)
        {
            DOTween.playing.Remove(tween);
            items.Add(Tuple.Create(last, tween));
            duration = Math.Max(duration, last + tween.duration);
            return this;
        }

        internal override void Apply(float time)
        {
            foreach (var item in items)
                if (time >= item.Item1)
                    item.Item2.Goto(time - item.Item1);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> playing = new List<Tween>();
        private static GameObject updater;

        public static Sequence Sequence()
        {
            return Play(new Sequence());
        }

        internal static T Play<T>(T tween) where T : Tween
        {
            if (updater == null)
            {
                updater = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(updater);
                updater.AddComponent<DOTweenUpdater>();
            }
            playing.Add(tween);
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Play(new Tweener(target, endValue, duration));
        }
    }

    internal class DOTweenUpdater : MonoBehaviour
    {
        private void Update()
        {
            foreach (Tween tween in DOTween.playing.ToArray())
            {
                tween.elapsed += Time.deltaTime;
                tween.Goto(tween.elapsed);
                if (tween.completed)
                    DOTween.playing.Remove(tween);
            }
        }
    }
}
