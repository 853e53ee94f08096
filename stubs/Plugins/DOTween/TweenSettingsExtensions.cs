// Stand-in for DOTween (Demigiant): the chained settings the game uses (SetEase, SetLoops, SetRelative); each returns the tween it was called on.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.ease = ease;
			return tween;
		}

		// loops -1: forever
		public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
		{
			tween.loops = loops;
			tween.loopType = loopType;
			return tween;
		}

		// end values count from where the tween starts
		public static T SetRelative<T>(this T tween) where T : Tween
		{
			tween.isRelative = true;
			return tween;
		}
	}
}
