/*
 * Runs a butterfly bomb: it asks the control tower's target query for a cell, locks that cell and
 * flies an effect there along a sideways arc over FLIGHT_TIME seconds. FlightStart is sent on
 * take-off and TestSpread just before landing. FlightEnd is sent when the bomb lands, or during
 * cleanup if it is cleared mid-flight. On landing the bomb's cell becomes the target and the
 * target's tile is destroyed. If a bomb kind is set, the cell is unlocked first and that bomb is
 * spawned there.
 */
using System.Collections;
using UnityEngine;
using Melvezo;

namespace MT
{
	/// <summary>
	/// 나비: <see cref="ButterflyControlTower"/>가 고른 목표 셀로 날아가 그 타일을 파괴한다.<br/>
	/// 폭탄 종류가 있으면 목표 셀에서 그 폭탄이 터진다.
	/// </summary>
	public class ButterflyBomb : Bomb,
		IResettableEntity<PointI>, IResettableEntity<PointI, BombType>, IResettableEntity<PointI, float>
	{
		const float FLIGHT_TIME = 0.6f;
		const float FLIGHT_HEIGHT = 1.5f;

		public class FlightStart : MessageBase
		{
			public ButterflyBomb Bomb;
		}

		public class FlightEnd : MessageBase
		{
			public ButterflyBomb Bomb;
		}

		public class TestSpread : MessageBase
		{
			public ButterflyBomb Bomb;
			public PointI Target;
		}

		/// <summary>
		/// The query and message objects are reused across runs, so each dispatch overwrites their
		/// fields.
		/// </summary>
		ButterflyControlTower.TargetQuery targetQry = new ButterflyControlTower.TargetQuery();
		FlightStart flightStartMsg = new FlightStart();
		FlightEnd flightEndMsg = new FlightEnd();
		TestSpread testSpreadMsg = new TestSpread();

		BombType bombType;
		float angle;
		bool isFlying;
		FXPlayer fx;

		public PointI Target { get; private set; }

		/// <summary>
		/// Without an angle, the arc's side direction is random in 0 to 2π radians.
		/// </summary>
		public void Setup(PointI cell) => Setup(cell, BombType.None, Random.Range(0f, Mathf.PI * 2f));

		public void Setup(PointI cell, BombType bombType_) => Setup(cell, bombType_, Random.Range(0f, Mathf.PI * 2f));

		public void Setup(PointI cell, float angle_) => Setup(cell, BombType.None, angle_);

		void Setup(PointI cell, BombType bombType_, float angle_)
		{
			BeginSetup();
			Cell = cell;
			bombType = bombType_;
			angle = angle_;
			Target = Coordinates.INVALID_CELL;
			SetBoomSound("ButterflyFly");
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnCleanup()
		{
			// Ending the flight here keeps FlightEnd paired with FlightStart when the bomb is
			// cleaned up mid-flight.
			if (isFlying)
			{
				EndFlight();
			}
			if (fx != null)
			{
				FXPlayer.Despawn(fx);
				fx = null;
			}
			base.OnCleanup();
		}

		protected override void OnBeforeExecute()
		{
		}

		protected override IEnumerator OnExecuting()
		{
			targetQry.Bomb = this;
			// With no target found the run ends without flying or destroying anything.
			if (targetQry.Query() == false)
			{
				yield break;
			}

			Target = targetQry.TargetCell;
			Lock(Target);
			isFlying = true;
			flightStartMsg.Bomb = this;
			flightStartMsg.Dispatch();

			var from = Coordinates.CellToWorld(Cell, 0f);
			var to = Coordinates.CellToWorld(Target, 0f);
			// This is a unit vector at the given angle scaled by FLIGHT_HEIGHT. Multiplied by
			// sin(tπ), the offset is 0 at both ends and 1.5 at the midpoint.
			var side = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * FLIGHT_HEIGHT;
			fx = FXPlayer.Spawn("FX/Prefab/Fx_butterfly_butterfly_01", from);
			fx.Run();
			PlayBoomSound();

			var tracker = TimeTracker.Create(FLIGHT_TIME);
			while (!tracker.IsIntervalOver)
			{
				var t = tracker.IntervalRate01;
				fx.SetPosition(Vector3.Lerp(from, to, t) + side * Mathf.Sin(t * Mathf.PI));
				yield return WaitFor.Update();
			}

			testSpreadMsg.Bomb = this;
			testSpreadMsg.Target = Target;
			testSpreadMsg.Dispatch();

			Cell = Target;
			EndFlight();
			if (fx != null)
			{
				FXPlayer.Despawn(fx);
				fx = null;
			}

			TriggerBoomHaptic();
			NotifyBursted();
			if (bombType != BombType.None)
			{
				Unlock(Target);
				DestroyTile(Target, Tile.DestroyAnimation.Fade, false);
				Bomb.Spawn(this, bombType, Target);
			}
			else
			{
				DestroyTile(Target, Tile.DestroyAnimation.Fade, true);
			}
		}

		void EndFlight()
		{
			isFlying = false;
			flightEndMsg.Bomb = this;
			flightEndMsg.Dispatch();
		}

		protected override void Despawn()
		{
			Despawn(this);
		}
	}
}
