// Stand-in for DOTween (Demigiant): the DO... shortcuts the game calls on Transform, each a Tweener on one of its values.
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Unlike DOTween, the move shortcuts here take no snapping argument and DORotate takes no
	/// RotateMode. DOTween defaults these to no snapping and RotateMode.Fast.
	/// </summary>
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Add(new Tweener(() => target.position, v => target.position = v, endValue, duration, 7));
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration)
		{
			return DOTween.Add(new Tweener(() => target.position, v => target.position = v, new Vector3(endValue, 0f, 0f), duration, 1));
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration)
		{
			return DOTween.Add(new Tweener(() => target.position, v => target.position = v, new Vector3(0f, endValue, 0f), duration, 2));
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return DOTween.Add(new Tweener(() => target.localPosition, v => target.localPosition = v, new Vector3(endValue, 0f, 0f), duration, 1));
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Add(new Tweener(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, 7));
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return DOTween.Add(new Tweener(() => target.localScale, v => target.localScale = v, new Vector3(0f, endValue, 0f), duration, 2));
		}
	}
}
