// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): DOScale and DOKill.
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, new Vector3(endValue, endValue, endValue), duration);
		}

		// Stops the target's tweens where they are, without their OnComplete; returns how many.
		public static int DOKill(this Component target)
		{
			var tweens = Tweener.running.Where(t => t.target == target).ToList();
			foreach (var tween in tweens)
				tween.Kill();
			return tweens.Count;
		}
	}
}
