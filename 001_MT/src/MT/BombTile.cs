/*
 * A bomb tile with a type and a level. Each hit that is not a complete destroy takes away one
 * level and reports the tile as still alive, and the last level lets the base destroy run. Idle
 * effects and the idle animation run only while the bomb is unused and its cell is inside the
 * active area and not muffled. CheckFx switches them on or off in response to this tile's Deployed
 * message, Stage.Stabled and Grid.ActiveAreaChanged. A used round bomb with levels left can be
 * armed by TriggerTimerBomb, which waits and then dispatches BurstSelf. The aura turns a counted
 * tile colour when a cube bomb sits next to a bomb of another type.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;

using UnityEngine;
using UnityEngine.UI;


namespace MT
{
	public class BombTile : Tile, IResettableEntity<BombType, int>
	{
		/// <summary>
		/// This message carries the bomb whose timer ran out, and TimerBombChore dispatches it.
		/// </summary>
		public class BurstSelf : MessageBase
		{
			public BombTile Tile;
		}

		[Injection]
		private TileCounter tileCounter;

		[Injection]
		private Muffler muffler;

		/// <summary>
		/// {0} receives Level - 1, so a level 3 round bomb uses the Counter2 sprite.
		/// </summary>
		private const string ROUND_BOMB_LEVEL_SPRITE = "Tile/Bomb_RoundCounter{0}";
		/// <summary>
		/// This default aura tint is white at 15% alpha, used when no cube pairing applies.
		/// </summary>
		private static readonly Color BASE_BOMB_AURA_COLOR = new Color(1f, 1f, 1f, 0.15f);
		/// <summary>
		/// Only these six colours can be looked up by UpdateIdleFxColor.
		/// </summary>
		private static readonly Dictionary<TileColor, Color> TILE_TO_COLOR = new Dictionary<TileColor, Color>()
		{
			{ TileColor.Red, Color.red },
			{ TileColor.Green, Color.green },
			{ TileColor.Yellow, new Color(1f, 0.8f, 0f, 1f) },
			{ TileColor.Blue, new Color(0f, 0.1f, 1f, 1f) },
			{ TileColor.Cyan, new Color(0f, 0.8f, 1f, 1f) },
			{ TileColor.Magenta, Color.magenta },
		};

		public BombType BombType { get; private set; }
		public bool IsUsed { get; private set; }
		public int Level { get; private set; }
		private FXPlayer idleFx;
		private FXPlayer idleFxByBombType;      //爆弾のタイプによって追加で使用するFXで管理している、下で再生したエフェクトの再生停止を行う
		private FXPlayer idleFxByBombType2;     //2個以上出てきたら、分かり辛いがまあ良し、単独で使うならBombTypeを追加したほうが良いね
		private bool isFxInitialized;
		private bool isFxPlaying;
		/// <summary>
		/// This holds the level at which the bomb last burst. It starts at level + 1 so a fresh
		/// bomb counts as not yet burst at its current level.
		/// </summary>
		private int lastBursted;
		private bool isExplosionAnimationStarted;		// 爆発アニメーションが始まったか

		/// <summary>
		/// This holds the running timer coroutine, and TriggerTimerBomb keeps it to one at a time.
		/// </summary>
		[Managed]
		private Chore timerBombChore;

		public BombTile() { }

		[PrefabPool("Stage/TileView", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		public void Setup(BombType bombType, int level)
		{
			BeginSetup();
			OnSetup();

			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.B);

			SetMoveType(MoveType.C);

			BombType = bombType;
			Level = level;
			// For example, a spawn at level 2 gives lastBursted 3.
			lastBursted = level + 1;

			UpdateSprite();
			View.SetSortingOrder(StageSortingOrder.Tile);
			Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);
			// Effects stay off until this tile's own Deployed message arrives, and the other
			// handlers do nothing until then.
			isFxInitialized = false;
			isFxPlaying = false;

			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();

			// Animation and effects are stopped before the FSM is cleaned up and the animator is
			// despawned, because StopIdleAnimation uses Animator.
			StopIdleAnimation();
			StopIdleFx();
			Fsm.Cleanup();
			EntityPool<TileAnimator>.Despawn(ref Animator);
			IsUsed = false;
			this.isExplosionAnimationStarted = false;
		}

		[Handler]
		private void Handler(Stage.Stabled msg)
		{
			if (!isFxInitialized)
			{
				return;
			}
			this.CheckFx();
			this.UpdateIdleFxColor();
		}

		[Handler]
		private void Handler(Tile.Deployed msg)
		{
			if (!isFxInitialized)
			{
				if (msg.Tile != this)
				{
					return;
				}
				isFxInitialized = true;
				this.CheckFx();
			}
		}

		[Handler]
		private void Handler(Grid.ActiveAreaChanged msg)
		{
			if (!isFxInitialized)
			{
				return;
			}
			this.CheckFx();
			this.UpdateIdleFxColor();
		}

		/// <summary>
		/// Level is decremented in both branches, and `level` keeps the old value. For example,
		/// Level 2 compares 2, Level becomes 1 and the tile survives; the next hit compares 1,
		/// Level becomes 0 and base.Destroy runs.
		/// </summary>
		public override bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
		{
			if (DestroyingCompeletely)
			{
				return base.Destroy(e, dType, anim, target, to);
			}

			int level;
			if (1 < (level = Level--))
			{
				DestroyOrExileCell = to;										// ラベルドロップエフェクト用
				Animator.PlayTremble();
				PlayBeforeExplosionAnimation();
				// StillAlive tells listeners the tile survived this hit.
				this.Dispatch(
					new Destroyed()
					{
						OrderEntity = e,
						StillAlive = true,
						DestroyCell = DestroyOrExileCell,
						DestroyType = dType,
					}
				);
				// Returning false reports that the tile was not destroyed.
				return false;
			}
			else
			{
				return base.Destroy(e, dType, anim, target, to);
			}
		}

		/// <summary>
		/// Round bombs start at level 2 when StageData exists and its play info has UseBooster3
		/// set; every other case starts at 1.
		/// </summary>
		public static BombTile Spawn(BombType bombType)
		{
			var data = EntitySystem.Get<StageData>();
			int level;
			if (bombType == BombType.Round && data != null && data.PlayInfo.UseBooster3)
			{
				level = 2;
			}
			else
			{
				level = 1;
			}
			return Spawn(bombType, level);
		}

		public static BombTile Spawn(BombType bombType, int level)
		{
			return EntityPool<BombTile>.Spawn(bombType, level);
		}

		public static void Despawn(BombTile bombTile)
		{
			EntityPool<BombTile>.Despawn(bombTile);
		}

		/// <summary>
		/// This returns true only on the first call in each use, since IsUsed is cleared in
		/// OnCleanup.
		/// </summary>
		public bool Use()
		{
			if (IsUsed)
			{
				return false;
			}
			IsUsed = true;
			return true;
		}

		public override bool IsSameKindOfTarget(Tile tile)
		{
			var bombTile = tile as BombTile;
			return bombTile != null && bombTile.BombType == BombType;
		}

		/// <summary>
		/// A fixed bomb can neither drop nor be swapped.
		/// </summary>
		public void SetFixed(bool isFixed)
		{
			isDroppable = !isFixed;
			isSwapable = !isFixed;
		}

		public void SetInvincible(bool isInvincible_)
		{
			isInvincible = isInvincible_;
		}

		public void AdjustsortingOrder(int adjust) 
		{
			View.AdjustsortingOrder(adjust);
		}

		/// <summary>
		/// Each held effect is despawned and its field nulled, so a second call skips them.
		/// RemoveAllChildrenFromSprite then undoes the AddToSprite calls of PlayIdleFx.
		/// </summary>
		public void StopIdleFx()
		{
			if (this.idleFx != null)
			{
				FXPlayer.Despawn(this.idleFx);
				this.idleFx = null;
			}
			if (this.idleFxByBombType != null)
			{
				FXPlayer.Despawn(this.idleFxByBombType);
				this.idleFxByBombType = null;
			}

			if(this.idleFxByBombType2 != null) 
			{
				FXPlayer.Despawn(this.idleFxByBombType2);
				this.idleFxByBombType2 = null;
			}
			View.RemoveAllChildrenFromSprite();
		}

		/// <summary>
		/// This must stop the loop that PlayIdleAnimation starts: Homing flutters, Cube snoops, and
		/// the other types breathe.
		/// </summary>
		public void StopIdleAnimation()
		{
			if (this.BombType == BombType.Homing)
			{
				this.Animator.StopLoop<FlutteringAnimation>();
			}
			else if (this.BombType == BombType.Cube)
			{
				this.Animator.StopLoop<SnoopingAnimation>();
			}
			else
			{
				this.Animator.StopLoop<BreathingAnimation>();
			}
		}

		public void PlayIdleFx()
		{
			// While Scouter is active no effects are spawned, yet CheckFx still records
			// isFxPlaying as true.
			if (!Scouter.IsActive())
			{
				this.idleFx = FXPlayer.Spawn("FX/Prefab/Fx_powerup_item_idle_01", Vector3.zero, "2DRoot");
				this.idleFx.SetScale(1.1f);
				// The effect is attached to the sprite so it follows the tile, and it is coloured
				// before it runs.
				View.AddToSprite(this.idleFx.Fx);

				this.UpdateIdleFxColor();
				this.idleFx.Run();

				if (this.BombType == BombType.Round)
				{
					this.idleFxByBombType = FXPlayer.Spawn("FX/Prefab/Fx_bomb_wick_01", new Vector3(-0.35f, 0.5f, 0), "2DRoot");
					View.AddToSprite(this.idleFxByBombType.Fx);
					this.idleFxByBombType.Run();
				}
				else if (this.BombType == BombType.Vertical)
				{
					// Vertical and horizontal bombs get two wick effects at opposite ends, rotated
					// 90/-90 and 0/180 degrees.
					this.idleFxByBombType = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(0.22f, 0.45f, 0), 90, "2DRoot");
					this.idleFxByBombType2 = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(-0.24f, -0.55f, 0), -90, "2DRoot");
					View.AddToSprite(this.idleFxByBombType.Fx);
					View.AddToSprite(this.idleFxByBombType2.Fx);
					this.idleFxByBombType.Run();
					this.idleFxByBombType2.Run();
				}
				else if (this.BombType == BombType.Horizontal)
				{
					this.idleFxByBombType = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(0.55f, 0.16f, 0), 0, "2DRoot");
					this.idleFxByBombType2 = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(-0.5f, -0.19f, 0), 180f, "2DRoot");
					View.AddToSprite(this.idleFxByBombType.Fx);
					View.AddToSprite(this.idleFxByBombType2.Fx);
					this.idleFxByBombType.Run();
					this.idleFxByBombType2.Run();
				}
			}
		}

		/// <summary>
		/// Level 1 uses the per-type sprite, and round bombs above level 1 use the counter sprite.
		/// Other types above level 1, and any level below 1, keep the current sprite.
		/// </summary>
		public void UpdateSprite()
		{
			if (Level == 1)
			{
				View.SetSprite(BombType);
			}
			else if(BombType == BombType.Round && 1 < Level){
				View.SetSprite(string.Format(ROUND_BOMB_LEVEL_SPRITE,(Level - 1).ToString()));
			}
		}

		/// <summary>
		/// AddLevel and SetLevel change only the number, so UpdateSprite must be called to show it.
		/// </summary>
		public void AddLevel(int level)
		{
			Level += level;
		}

		public void SetLevel(int level)
		{
			Level = level;
		}

		/// <summary>
		/// This marks the current level as burst, so TriggerTimerBomb will not arm again until
		/// Level drops below it.
		/// </summary>
		public void UpdateLastBursted()
		{
			lastBursted = Level;
		}

		public void UpdateBombType(BombType bombType)
		{
			BombType = bombType;
		}
		
		/// <summary>
		/// There are three cases. A used bomb has everything stopped. A playing bomb whose cell is
		/// no longer eligible has everything stopped. A bomb that is not playing and is eligible is
		/// started. isFxPlaying keeps effects from being started twice.
		/// </summary>
		public void CheckFx()
		{
			if (IsUsed)
			{
				this.isFxPlaying = false;
				this.StopIdleAnimation();
				this.StopIdleFx();
				return;
			}
			if (this.isFxPlaying && !this.IsFxAvailable())
			{
				this.StopIdleAnimation();
				this.StopIdleFx();
				this.isFxPlaying = false;
				return;
			}
			if (!this.isFxPlaying && this.IsFxAvailable())
			{
				this.isFxPlaying = true;
				this.PlayIdleFx();
				if (!IsUsed)
				{
					this.PlayIdleAnimation();
				}
			}
		}
		public void TriggerTimerBomb(float time)
		{
			// A timer that is already running is left alone.
			if (this.timerBombChore != null && this.timerBombChore.IsExecuting)
			{
				return;
			}
			// The timer arms only for a used round bomb with levels left that has not burst at its
			// current level. For example, at Level 1 with lastBursted 2 it arms; after the burst
			// lastBursted is 1 and it will not arm again at that level.
			if (IsUsed && BombType == BombType.Round && 0 < Level && lastBursted > Level)
			{
				Smart.Cleanup(ref timerBombChore);
				this.timerBombChore = Chore.Execute<float>(this.TimerBombChore, time);
				// IsUsed is true here, so this stops the idle effects and animation.
				this.CheckFx();
				return;
			}
		}

		private void PlayIdleAnimation()
		{
			if (Scouter.IsActive()) return;

			if (this.BombType == BombType.Homing)
			{
				this.Animator.PlayFluttering(0.4f, 2f);
			}
			else if (this.BombType == BombType.Round)
			{
				this.Animator.PlayBreathing(new Vector3(1.05f, 1.05f, 1f), 2f);
			}
			else if (this.BombType == BombType.Vertical)
			{
				this.Animator.PlayBreathing(new Vector3(0.975f, 1.05f, 1f), 2f);
			}
			else if (this.BombType == BombType.Horizontal)
			{
				this.Animator.PlayBreathing(new Vector3(1.05f, 0.975f, 1f), 2f);
			}
			else if (this.BombType == BombType.Cube)
			{
				this.Animator.PlaySnooping(-5f, 0.6f, 1.8f);
			}
		}

		private void UpdateIdleFxColor()
		{
			// A cube bomb next to a bomb of another type, or a non-cube bomb next to a cube, on
			// any of the four sides, takes its aura colour from tileCounter; otherwise the default
			// tint is used.
			if ((this.BombType == BombType.Cube && (this.IsOtherBomb(this.Cell + PointI.Top) || this.IsOtherBomb(this.Cell + PointI.Bottom) || this.IsOtherBomb(this.Cell + PointI.Right) || this.IsOtherBomb(this.Cell + PointI.Left))) || (this.BombType != BombType.Cube && (this.IsCube(this.Cell + PointI.Top) || this.IsCube(this.Cell + PointI.Bottom) || this.IsCube(this.Cell + PointI.Right) || this.IsCube(this.Cell + PointI.Left))))
			{
				TileColor color = this.tileCounter.PickMostColorByColorOrder(null);
				this.ChangeIdleFxColor(TILE_TO_COLOR[color]);
				return;
			}
			this.ChangeIdleFxColor(BASE_BOMB_AURA_COLOR);
		}

		private bool IsOtherBomb(PointI cell)
		{
			BombTile bombTile = this.Grid.GetTile(cell, false) as BombTile;
			if (bombTile == null)
			{
				return false;
			}
			if (bombTile.BombType != this.BombType)
			{
				return true;
			}
			return false;
		}

		private bool IsCube(PointI cell)
		{
			BombTile bombTile = this.Grid.GetTile(cell, false) as BombTile;
			if (bombTile == null)
			{
				return false;
			}
			if (bombTile.BombType == BombType.Cube)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the start colour of the back_light particle system changes, so particles that were
		/// already emitted keep their old colour.
		/// </summary>
		private void ChangeIdleFxColor(Color color)
		{
			if (this.idleFx != null)
			{
				Transform transform = this.idleFx.Fx.Find("back_light");
				if (transform != null)
				{
					ParticleSystem component = transform.GetComponent<ParticleSystem>();
					ParticleSystem.MainModule main = component.main;
					main.startColor = color;
				}
			}
		}

		/// <summary>
		/// This returns false on a muffler cell or outside the grid's active area.
		/// </summary>
		private bool IsFxAvailable()
		{
			if (this.muffler.IsMufflerCell(this.Cell))
			{
				return false;
			}
			if (!this.Grid.IsInsideActiveArea(this.Cell))
			{
				return false;
			}
			return true;
		}

		private IEnumerator TimerBombChore(float time)
		{
			yield return WaitFor.GameSeconds(time);
			// After the delay, the coroutine waits frame by frame until the tile's state is Idle.
			while (this.CurrentState != State.Idle)
			{
				yield return WaitFor.Update();
			}
			// If the levels ran out while it waited, no burst is sent.
			if (this.Level <= 0)
			{
				yield break;
			}
			// The level is recorded before the dispatch so that a re-trigger at the same level is
			// refused.
			this.lastBursted = this.Level;
			new BurstSelf
			{
				Tile = this
			}.Dispatch(null);
			yield break;
		}
		/// <summary>
		/// The animation plays once per use, because the flag is reset in OnCleanup.
		/// </summary>
		private void PlayBeforeExplosionAnimation()
		{
			if (this.isExplosionAnimationStarted)
			{
				return;
			}
			this.isExplosionAnimationStarted = true;
			this.Animator.PlayBeforeExplosion();
		}
	}
}
