/*
 * A round bomb that reuses RoundBomb's timing and blast pattern and only swaps in a paint-hit
 * effect drawn at a larger size.
 */
using Melvezo;

namespace MT
{
	public class DyeBottleBomb : RoundBomb
	{
		public DyeBottleBomb() : base()
		{
		}

		public override void Setup(PointI cell)
		{
			base.Setup(cell);

			// These assignments must come after base.Setup, because RoundBomb.Setup writes its own
			// default effect and size.
			BombEffect = "FX/Prefab/Fx_paint_hit_01";
			BombEffectSize = 2.7f;
		}

		protected override void Despawn()
		{
			base.Despawn<DyeBottleBomb>(this);
		}
	}
}
