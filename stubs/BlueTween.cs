// Stand-in for the BlueTween tween library, which no registry serves: only the members the game calls.
// A tween's steps run one after another in the order they were added; To sets `from` when its step begins
// and exactly `to` when it ends; Stop drops the steps not yet run; finished and stopped tweens leave the
// manager.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BlueTween
{
    public interface IEase
    {
        float Ease(float progress);
    }

    public class LinearEase : IEase
    {
        public static readonly LinearEase Instance = new LinearEase();

        public float Ease(float progress)
        {
            return progress;
        }
    }

    public class TweenManager
    {
        private List<Tween> tweens = new List<Tween>();

        public Tween CreateTween()
        {
            return new Tween(this);
        }

        internal void Add(Tween tween)
        {
            if (!tweens.Contains(tween))
            {
                tweens.Add(tween);
            }
        }

        public void Update(TimeSpan elapsed)
        {
            // A copy, since steps may start new tweens; those run from the next update.
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.Advance(elapsed))
                {
                    tweens.Remove(tween);
                }
            }
        }
    }

    public class Tween
    {
        private class Step
        {
            public TimeSpan Duration;
            public TimeSpan Elapsed;
            public bool Begun;
            public Action<float> Apply;
        }

        private TweenManager manager;
        private Queue<Step> steps = new Queue<Step>();

        internal Tween(TweenManager manager)
        {
            this.manager = manager;
        }

        public void To(Action<float> setter, float from, float to, TimeSpan duration, IEase ease = null)
        {
            ease = ease ?? LinearEase.Instance;
            Add(duration, progress => setter(progress >= 1 ? to : MathHelper.Lerp(from, to, ease.Ease(progress))));
        }

        public void Wait(TimeSpan duration)
        {
            Add(duration, progress => { });
        }

        public void Call(Action action)
        {
            Add(TimeSpan.Zero, progress =>
            {
                if (progress >= 1)
                {
                    action();
                }
            });
        }

        public void Start()
        {
            manager.Add(this);
        }

        public void Stop()
        {
            steps.Clear();
        }

        private void Add(TimeSpan duration, Action<float> apply)
        {
            steps.Enqueue(new Step() { Duration = duration, Apply = apply });
        }

        /// <summary>
        /// Runs the steps that the elapsed time reaches, handing what one step leaves over to the next.
        /// False once no step is left.
        /// </summary>
        internal bool Advance(TimeSpan elapsed)
        {
            while (steps.Count > 0)
            {
                Step step = steps.Peek();

                if (!step.Begun)
                {
                    step.Begun = true;
                    step.Apply(0);
                }

                step.Elapsed += elapsed;

                if (step.Elapsed < step.Duration)
                {
                    step.Apply((float)(step.Elapsed.Ticks / (double)step.Duration.Ticks));
                    return true;
                }

                elapsed = step.Elapsed - step.Duration;
                steps.Dequeue();
                step.Apply(1);
            }

            return false;
        }
    }
}
