/*
 * A shareable chore signal that triggers when a DOTween tweener completes; cancelling it detaches
 * the handler and kills the tween.
 */
using DG.Tweening;

namespace Melvezo
{
    public class ChoreSignalTweenCompletion : ChoreSignal
	{
		private Tweener tweener;

		public ChoreSignalTweenCompletion(Tweener tweener_)
		{
			this.IsSharable = true;
			this.tweener = tweener_;
			this.tweener.onComplete += this.Callback;
		}

		private void Callback()
		{
			this.tweener.onComplete -= this.Callback;
			this.Trigger();
		}

		public override void Cancel()
		{
			tweener.onComplete -= this.Callback;
			tweener.Kill();
			base.Cancel();
		}
	}
}
