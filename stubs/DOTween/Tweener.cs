// Stand-in for DOTween's Tweener, Ease, LoopType and TweenCallback (DG.Tweening): a localScale tween run on Engine.frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only two of DOTween's eases are declared here; the library offers many more.
	/// </summary>
	public enum Ease
	{
		Linear,
		Flash
	}

	/// <summary>
	/// DOTween also has an Incremental loop type, which is absent here.
	/// </summary>
	public enum LoopType
	{
		Restart,
		Yoyo
	}

	// Every ease plays as linear.
	public class Tweener
	{
		internal static readonly List<Tweener> running = new List<Tweener>();

		internal readonly Transform target;
		readonly Vector3 endValue;
		readonly float duration;
		Vector3 startValue;
		bool started;
		float delay;
		float elapsed;
		int loops = 1;
		LoopType loopType;
		TweenCallback onComplete;
		readonly Action tick;

		internal Tweener(Transform target, Vector3 endValue, float duration)
		{
			this.target = target;
			this.endValue = endValue;
			this.duration = duration;
			tick = Step;
			running.RemoveAll(t => t.target == null);
			running.Add(this);
			Engine.frame += tick;
		}

		public Tweener SetDelay(float delay)
		{
			this.delay = delay;
			return this;
		}

		public Tweener SetEase(Ease ease)
		{
			return this;
		}

		// loops: cycles to play, -1 for endless; a Yoyo cycle runs backwards after each forward one.
		public Tweener SetLoops(int loops, LoopType loopType)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public Tweener OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}

		internal void Kill()
		{
			running.Remove(this);
			Engine.frame -= tick;
		}

		void Step()
		{
			if (target == null) {
				Kill();
				return;
			}
			elapsed += Time.deltaTime;
			if (elapsed < delay)
				return;
			if (!started) {
				startValue = target.localScale;
				started = true;
			}
			float t = elapsed - delay;
			int cycle = duration > 0 ? (int)(t / duration) : int.MaxValue;
			bool finished = loops >= 0 && cycle >= Math.Max(loops, 1);
			if (finished)
				cycle = Math.Max(loops, 1) - 1;
			float position = finished || duration <= 0 ? 1 : (t - cycle * duration) / duration;
			if (loopType == LoopType.Yoyo && cycle % 2 == 1)
				position = 1 - position;
			target.localScale = new Vector3(
				startValue.x + (endValue.x - startValue.x) * position,
				startValue.y + (endValue.y - startValue.y) * position,
				startValue.z + (endValue.z - startValue.z) * position);
			if (!finished)
				return;
			Kill();
			if (onComplete != null)
				onComplete();
		}
	}
}
