/*
 * Abstract base for blocks on the stage board. Each block owns a grid footprint, a view and an
 * animator, and runs a state machine from Unplaced through deploy, idle, swap, drop, destroy,
 * exile or shuffle fade-out. Public calls such as Deploy, Swap, Destroy and Exile check grid
 * occupancy and locks, start an animation and switch state; the matching TileAnimator.Completed
 * message then moves the state on. Update steps the machine each frame, where idle or landing
 * tiles ask Gravity for the next cell, so a fall goes one cell per leg and keeps its velocity
 * between legs. Lifecycle changes go out as reused message objects, and each tile also listens to
 * other tiles' destroy messages to decide from its hit-condition bits whether that neighbour's
 * destruction breaks it too.
 */
using Melvezo;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
    //스테이지에 배치되어있는 블럭의 기본 클래스
    public abstract class Tile : EntityBase
    {

        /// <summary>
        /// Plays every tile animation; its completion messages reach the FSM-and-Handler methods
        /// below, which filter by animation type before changing state.
        /// </summary>
        public TileAnimator Animator;

        /// <summary>
        /// The methods marked FSM share their names with State members and receive BeginState,
        /// Updating, EndState or animator messages for that state.
        /// </summary>
        protected FSM<State> Fsm = new FSM<State>();

        /// <summary>
        /// Footprint in cells, counted from Cell toward +x and +y; GetViewAdjustVector,
        /// IsIncluedeCell, Destroy and GetDestroyableBySideTile all read it, so multi-cell tiles
        /// depend on it being set before use.
        /// </summary>
        protected PointI Size = PointI.One;

        /// <summary>
        /// Reset to true by OnSetup and changed together by SetMoveType; TryToDrop, Deploy,
        /// IsDroppable and IsSwapable read them.
        /// </summary>
        protected bool isDroppable = true;
        protected bool isSwapable = true;


        /// <summary>
        /// '히트 조건의 모든 조건' 플래그. true이면 ["타일이 합쳐짐, 타일을 젬이 치고 지나감, 블럭이 터짐, 색상타일밖은 영향 안받음", "타일이 합쳐짐, 타일을 젬이 치고 지나감, 블럭이 색상타일에 인접한 3x3까지 터짐", "모든"]
        /// </summary>
        public enum HitCondition
        {
            /// <summary>
            /// Bit flags combined into HitCase; the first three describe direct hits and the last
            /// three hits that land next to the tile.
            /// </summary>
            MatchWithIncludedTile = 1 << 0,
            CubeHitIncludedTile = 1 << 1,
            HitByBomb = 1 << 2,
            /// <summary>
            /// Value 7, the three direct-hit bits together, so HasCondition on it needs all three
            /// set.
            /// </summary>
            HitConditionA = 1 << 2 | 1 << 1 | 1 << 0,

            MatchOccuredNearTile = 1 << 3,
            CubeHitNearColorTile = 1 << 4,
            BombHitNearColorTile = 1 << 5,
        }

        /// <summary>
        /// 히트타입(조각타일 - 해당 플래그에 등록된 조건들에 대해 파괴)
        /// </summary>
        public enum HitType
        {
            /// <summary>
            /// Each type adds bits to the previous one: A is 0, B is 7, C is 15 (adds bit 8), D is
            /// 31 (adds 16) and E is 63 (adds 32, all six flags).
            /// </summary>
            A = 0,
            B = (int)HitCondition.HitConditionA,
            C = B | (int)HitCondition.MatchOccuredNearTile,
            D = C | (int)HitCondition.CubeHitNearColorTile,
            E = (int)(HitCondition.HitConditionA | HitCondition.MatchOccuredNearTile | HitCondition.CubeHitNearColorTile | HitCondition.BombHitNearColorTile),
        }

        /// <summary>
        /// Bit mask written only through SetHitCase and tested by HasCondition; at 0 no hit
        /// condition is ever met.
        /// </summary>
        protected int HitCase;

        public enum DestroyAnimation
        {
            None,               //전혀 연출된느게 없음
            Manual,
            Fade,   //Fade_out
            Focus,  //focus_out
            Bounce, //bounce_out
            Bomb,   //bomb_out
            Breakout,   //Breakout_out
            Crack,  //crack_out
            FlyAway,
        }

        /// <summary>
        /// When not None it replaces whatever animation a caller passes to Destroy, and
        /// DestroyedBySideTile passes it too; OnCleanup resets it.
        /// </summary>
        protected DestroyAnimation FixedDestoryAnimation = DestroyAnimation.None;

        //이동가능 조건
        public enum MoveType
        {
            A,//호버 드랍 이동 모두 불가능
            B,//드랍 가능
            C,//호버 드랍 모두 이동 가능
        }

        /// <summary>
        /// Dispatch fills Tile and Cell just before sending, so subclasses only set their own
        /// fields.
        /// </summary>
        public class TileMessageBase : MessageBase
        {
            public Tile Tile;
            public PointI Cell;
        }

        public class Deployed : TileMessageBase
        {
        }

        /// <summary>
        /// 스왑 연출이 끝낫을때
        /// </summary>
        public class Swapped : TileMessageBase
        {
        }

        public class BeginDrop : TileMessageBase
        {
            public PointI FromCell;
        }

        public class Dropped : TileMessageBase
        {
        }

        public class DropContinue : TileMessageBase
        {
        }

        /// <summary>
        /// Sent when destruction starts; Destroyed follows when it ends, after the animation in the
        /// animated path or at once in the instant path.
        /// </summary>
        public class DestroyBegined : TileMessageBase
        {
            public EntityBase OrderEntity;
            public bool StillAlive;
            public PointI DestroyCell;
            public DestroyType DestroyType;
            public bool DestroyedCompeletely;
        }

        public class Destroyed : TileMessageBase
        {
            public EntityBase OrderEntity;
            public bool StillAlive;         //폭탄타일같이 터지지 않고 살아있는 타일의 경우 이값이 true임
            public PointI DestroyCell;
            public DestroyType DestroyType;
            public bool DestroyedCompeletely;
        }

        public class Exiled : TileMessageBase
        {
            public PointI ExiledCell;
        }

        public class FadedOut : TileMessageBase
        { }

        public class Isolated : TileMessageBase
        {
        }

        /// <summary>
        /// One instance per message type per tile, reused on every dispatch; each send overwrites
        /// the previous field values, so a receiver that keeps a reference sees later changes.
        /// </summary>
        private Deployed deployedMsg = new Deployed();
        private Swapped swappedMsg = new Swapped();
        private BeginDrop beginDropMsg = new BeginDrop();
        private Dropped droppedMsg = new Dropped();
        private DropContinue dropContinueMsg = new DropContinue();
        private DestroyBegined destroyBeginedMsg = new DestroyBegined();
        private Destroyed destroyedMsg = new Destroyed();
        private Exiled exiledMsg = new Exiled();
        private FadedOut fadedOutMsg = new FadedOut();
        private Isolated isolatedMsg = new Isolated();

        /// <summary>
        /// The injected Stage, Grid and Gravity must be present before any deploy, drop or destroy
        /// call, since those paths use them without checks.
        /// </summary>
        [Injection]
        protected Stage Stage;

        [Injection]
        protected Grid Grid;

        [Injection]
        protected Gravity Gravity;

        public abstract TileView View { get; protected set; }
        public PointI Cell { get; protected set; }
        public State CurrentState { get { return Fsm.CurrentState; } }
        public int DeployOrder { get; protected set; }
        /// <summary>
        /// These three are set by Destroy (Exile sets only DestroyOrExileCell) and copied into the
        /// destroy messages, so they describe the latest request.
        /// </summary>
        public EntityBase OrderEntity { get; protected set; }
        public PointI DestroyOrExileCell { get; protected set; }
        public DestroyType DestroyType { get; protected set; }

        public Vector3 ViewPositionRaw { get { return View.PositionRaw; } set { View.PositionRaw = value; } }

        /// <summary>
        /// When true, Destroy and DestroyedBySideTile return early; OnSetup clears it.
        /// </summary>
        protected bool isInvincible;    //無敵 - 파괴되지 않은다
        /// <summary>
        /// Set by DestroyCompletely before it calls Destroy and copied into both destroy messages;
        /// it stays true until OnSetup clears it, even if Destroy refused.
        /// </summary>
        protected bool DestroyingCompeletely;

        private readonly string moveFailedSound = "MoveLock";

        #region FSM

        /// <summary>
        /// Unplaced, Placed and Isolated count as not deployed (IsDeployed); Idle, DropEnd and
        /// Recommending count as idle (IsKindOfIdleState).
        /// </summary>
        public enum State
        {
            Unplaced,
            Placed,
            Isolated,

            Idle,
            Swap,
            SwapFail,
            MoveFail,

            DropWait,
            Drop,
            DropEnd,

            Destroying,
            Relocating,
            FadeOut,

            Recommending,

            Exiling,
        }

        /// <summary>
        /// Clears the flag on each entry so the warning below can fire once per stay in Unplaced.
        /// </summary>
        [FSM]
        void Unplaced(BeginState e)
        {
            isUnplaced = false;
        }

        [FSM]
        void Unplaced(Updating e)
        {
            // After the first update in Unplaced this returns at once, so the warning is logged
            // once per stay, not every frame.
            if(isUnplaced)
            {
                return;
            }

            isUnplaced = true;
            Debug.LogWarning("Exist unplaced tile...!!");
        }

        [FSM]
        void Idle(Initializing e)
        {
            View.SetActive(true);
        }

        /// <summary>
        /// Snaps the view to its cell, shifted to the centre of the footprint. Coming from Swap it
        /// reports the finished swap here, so OnSwapped and Swapped always run after the tile is
        /// back in Idle.
        /// </summary>
        [FSM]
        void Idle(BeginState e)
        {
            View.Position = Cell.ToVector2() + GetViewAdjustVector();
            if(Fsm.PrevState == State.Swap)
            {
                OnSwapped();
                Dispatch(swappedMsg);
            }
        }

        [FSM]
        void Idle(Updating e)
        {
            // Checking gravity every idle frame makes the tile start to fall as soon as a cell
            // below opens.
            TryToDrop();
            OnIdleUpdating();
        }

        /// <summary>
        /// Besides the per-frame check, an idle tile whose own cell gets unlocked tries to drop at
        /// once.
        /// </summary>
        [Handler]
        protected virtual void Handler(Grid.Unlocked msg)
        {
            if (Fsm.CurrentState == State.Idle && msg.Cell == Cell)
            {
                TryToDrop();
            }
        }

        [FSM, Handler]
        void Swap(TileAnimator.Completed e)
        {
            // Other animations' completions also reach this state, so only the swap animation's
            // end restores the normal sorting order and returns to Idle.
            if (e.Animation is SwapAnimation)
            {
                View.SetSortingOrder(StageSortingOrder.Tile);
                Fsm.SwitchTo(State.Idle);
            }
        }

        [FSM, Handler]
        void SwapFail(TileAnimator.Completed e)
        {
            if (e.Animation is SwapFailAnimation)
            {
                View.SetSortingOrder(StageSortingOrder.Tile);
                Fsm.SwitchTo(State.Idle);
            }
        }

        [FSM, Handler]
        void MoveFail(TileAnimator.Completed e)
        {
            if (e.Animation is MoveFailAnimation)
            {
                Fsm.SwitchTo(State.Idle);
            }
        }

        /// <summary>
        /// The delay counts from entering DropWait: ReDropDelay right after a landing, DropDelay
        /// otherwise, minus time already spent here. For example a 0.1 s delay with 0.03 s elapsed
        /// waits 0.07 s.
        /// </summary>
        [FSM]
        IEnumerator DropWait(Updating e)
        {
            float wait = (Fsm.PrevState == State.DropEnd ? StageOptions.ReDropDelay : StageOptions.DropDelay);
            wait -= Fsm.StateElapsedTime;
            if (wait > 0)
            {
                yield return WaitFor.GameSeconds(wait);
            }

            // Because the state is DropWait, a successful TryToDrop has already moved occupancy to
            // the next cell and switched to Drop. The fall starts from rest with the initial
            // velocity and zero carried trip.
            if (TryToDrop())
            {
                Animator.PlayDrop(Coordinates.CellToWorld(destCell), StageOptions.InitialVeloecity, 0f, DropAnimation.Option.None);
            }
            else
            {
                Fsm.SwitchTo(State.Idle);
            }
        }

        /// <summary>
        /// Runs at the end of each one-cell leg. If gravity allows another step, the next leg
        /// starts with the previous leg's velocity and excess trip, so a multi-cell fall keeps its
        /// speed; otherwise the tile lands.
        /// </summary>
        [FSM, Handler]
        void Drop(TileAnimator.Completed msg)
        {
            DropAnimation dAnim = msg.Animation as DropAnimation;
            if (dAnim == null)
            {
                return;
            }

            if (TryToDrop())
            {
                Dispatch(dropContinueMsg);
                Animator.PlayDrop(Coordinates.CellToWorld(destCell), dAnim.Velocity, dAnim.ExcessTrip, DropAnimation.Option.None);
            }
            else
            {
                Fsm.SwitchTo(State.DropEnd);
            }
        }

        [FSM]
        void DropEnd(BeginState e)
        {
            // Uses the world positions of the last leg, so the landing animation leans along the
            // final fall direction, including diagonal slides.
            Vector3 dir = (toPos - fromPos).normalized;
            Animator.PlayLanding(dir);
            Dispatch(droppedMsg);
            OnDropEnd();
        }

        [FSM]
        void DropEnd(Updating e)
        {
            // A tile can start falling again during its landing animation; TryToDrop from this
            // state goes to DropWait, where ReDropDelay applies.
            TryToDrop();
        }

        [FSM, Handler]
        void DropEnd(TileAnimator.Completed msg)
        {
            // Only the landing animation's end makes the tile idle; until then IsKindOfIdleState
            // already counts it as idle.
            if (msg.Animation is LandingAnimation)
            {
                Fsm.SwitchTo(State.Idle);
            }
        }

        /// <summary>
        /// Animated path only: entering Destroying announces the start, and leaving it (EndState
        /// below) sends Destroyed.
        /// </summary>
        [FSM]
        void Destroying(BeginState e)
        {
            destroyBeginedMsg.OrderEntity = OrderEntity;
            destroyBeginedMsg.StillAlive = false;
            destroyBeginedMsg.DestroyCell = DestroyOrExileCell;
            destroyBeginedMsg.DestroyType = DestroyType;
            destroyBeginedMsg.DestroyedCompeletely = DestroyingCompeletely;
            Dispatch(destroyBeginedMsg);
            PlayDestroySound();
        }

        [FSM, Handler]
        void Destroying(TileAnimator.Completed msg)
        {
            // Switching to Unplaced triggers Destroying's EndState, which runs the destroyed hooks
            // and message.
            if (msg.Animation is TileDestroyAnimation)
            {
                Fsm.SwitchTo(State.Unplaced);
            }
        }

        /// <summary>
        /// Runs on any exit from Destroying. It mirrors the tail of Destroy's instant path:
        /// OnDestroyedBegin, the Destroyed message, then OnDestroyedEnd.
        /// </summary>
        [FSM]
        void Destroying(EndState e)
        {
            OnDestroyedBegin();
            destroyedMsg.OrderEntity = OrderEntity;
            destroyedMsg.StillAlive = false;
            destroyedMsg.DestroyCell = DestroyOrExileCell;
            destroyedMsg.DestroyType = DestroyType;
            destroyedMsg.DestroyedCompeletely = DestroyingCompeletely;
            Dispatch(destroyedMsg);
            OnDestroyedEnd();
        }

        [FSM, Handler]
        void Relocating(TileAnimator.Completed msg)
        {
            if (msg.Animation is RelocatingAnimation)
            {
                View.SetSortingOrder(StageSortingOrder.Tile);
                Fsm.SwitchTo(State.Idle);
            }
        }

        [FSM, Handler]
        void FadeOut(TileAnimator.Completed msg)
        {
            // The tile goes to Unplaced before FadedOut is sent, so receivers already see it as
            // not deployed.
            if (msg.Animation is ShuffleFadeOutAnimation)
            {
                Fsm.SwitchTo(State.Unplaced);
                Dispatch(fadedOutMsg);
            }
        }

        [FSM, Handler]
        void Exiling(TileAnimator.Completed msg)
        {
            if (msg.Animation is TileDestroyAnimation)
            {
                Fsm.SwitchTo(State.Unplaced);
            }
        }

        /// <summary>
        /// The exile target cell is reported when the tile leaves Exiling after its animation.
        /// </summary>
        [FSM]
        void Exiling(EndState e)
        {
            exiledMsg.ExiledCell = DestroyOrExileCell;
            Dispatch(exiledMsg);
        }

        #endregion

        #region Virtual


        /// <summary>
        /// Gives false before initialization or when the move type forbids swapping; subclasses can
        /// add conditions.
        /// </summary>
        public virtual bool IsSwapable()
        {
            if (!IsInitialized)
            {
                return false;
            }

            if (!isSwapable)
            {
                return false;
            }

            return true;
        }

        public virtual bool IsDroppable()
        {
            if (!IsInitialized)
            {
                return false;
            }

            if (!isDroppable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DropEnd and Recommending also count as idle, so a landing tile is already treated as
        /// settled.
        /// </summary>
        public virtual bool IsKindOfIdleState()
        {
            switch (Fsm.CurrentState)
            {
                case State.Idle:
                case State.DropEnd:
                case State.Recommending:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Restores per-use defaults so a reused tile does not keep flags or fragments from an
        /// earlier life. An override that skips the base call leaves them as they were.
        /// </summary>
        protected virtual void OnSetup()
        {
            isDroppable = true;
            isSwapable = true;
            isInvincible = false;
            isTapTremble = false;
            DestroyingCompeletely = false;
            FragmentName.Clear();
        }

        /// <summary>
        /// Releases the lock on destCell held by this tile and clears sounds, fade delay and the
        /// fixed destroy animation.
        /// </summary>
        protected override void OnCleanup()
        {
            Grid.Unlock(destCell, this, false);
            tapSound = null;
            destroySound = null;
            FadeDelay = 0;
            FixedDestoryAnimation = DestroyAnimation.None;
        }

        /// <summary>
        /// 스테이지에 배치하여 화면에 그린다
        /// </summary>
        /// <param name="cell">배치할 위치</param>
        public virtual void Place(PointI cell)
        {
            View.SetActive(true);
            View.Position = cell.ToVector2() + GetViewAdjustVector();
            Grid.Unoccupy(this);
            Fsm.SwitchTo(State.Placed);
        }

        /// <summary>
        /// Frees the grid cell and parks the tile in Isolated; Deploy accepts it again from there.
        /// </summary>
        public virtual void Isolate()
        {
            Grid.Unoccupy(this);
            Fsm.SwitchTo(State.Isolated);
            Dispatch(isolatedMsg);
        }

        /// <summary>
        /// 타일이 판위로 내려옴
        /// </summary>
        /// <param name="cell">도착할 위치</param>
        /// <param name="initialVelocity">속도</param>
        public virtual bool Deploy(PointI cell, PointI from, float initialVelocity, float initialTrip, DropAnimation.Option options = DropAnimation.Option.FadeIn)
        {
            if (!isDroppable)
            {
                return false;
            }

            // Any other state returns false with a warning; the grid is not touched in that case.
            if ((Fsm.CurrentState != State.Unplaced) && (Fsm.CurrentState != State.Isolated))
            {
                Debug.LogWarning("Already deployed..");
                return false;
            }

            if (!Grid.Occupy(this, cell))
            {
                Debug.LogErrorFormat("{0} 위치에 이미 다른 타일이 있습니다.", cell);
                return false;
            }

            DeployOrder = Stage.GetDeployOrder();
            // Clears any receiver override left from an earlier life so animator messages reach
            // this tile again.
            Animator.OverrideReceiver = null;

            UpdateFromTo(from, cell);
            View.PositionRaw = fromPos;

            View.SetActive(true);
            Fsm.SwitchTo(State.Drop);
            Dispatch(deployedMsg);
            Animator.PlayDrop(Coordinates.CellToWorld(Cell), initialVelocity, initialTrip, options);
            return true;
        }

        /// <summary>
        /// Deploys in place with no fall. From Unplaced or Isolated it shows the view with a
        /// pop-in; from Placed it is already visible, so it only occupies the cell and goes
        /// straight to Idle.
        /// </summary>
        public virtual bool Deploy(PointI cell)
        {
            if ((Fsm.CurrentState != State.Unplaced) && (Fsm.CurrentState != State.Placed) && (Fsm.CurrentState != State.Isolated))
            {
                Debug.LogWarning("Already deployed..");
                return false;
            }

            if (!Grid.Occupy(this, cell))
            {
                Debug.LogErrorFormat("{0} 위치에 이미 다른 타일이 있습니다.", cell);
                return false;
            }

            DeployOrder = Stage.GetDeployOrder();
            Animator.OverrideReceiver = null;

            if (Fsm.CurrentState != State.Placed)
            {
                View.SetActive(true);
                Animator.PlayPopIn();
            }
            Fsm.SwitchTo(State.Idle);
            Dispatch(deployedMsg);

            return true;
        }

        /// <summary>
        /// 타일의 상태를 Destory로 변경, 이펙트를 재생하고 파괴한다
        /// </summary>
        public bool Destroy(EntityBase orderEntity, DestroyType dType, DestroyAnimation anim = DestroyAnimation.None)
        {
            return Destroy(orderEntity, dType, anim, Cell, Cell);
        }


        /// <summary>
        /// 타일의 상태를 Destory로 변경, 이펙트를 재생하고 파괴한다
        /// </summary>
        /// <param name="target">파괴할 타일의 Cell</param>
        /// <param name="to">파괴시켜 날아가는 타일의 Cell</param>
        public virtual bool Destroy(EntityBase orderEntity, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            if (isInvincible)
            {
                return false;
            }

            if (!IsActive())
            {
                return false;
            }

            if(CurrentState == State.Destroying)
            {
                return false;
            }

            if (orderEntity == null)
            {
                Debug.LogError("orderEntity가 설정되지 않았습니다.");
                return false;
            }

            // A 1x1 tile is always hit at its own Cell; a larger tile uses the caller's target,
            // the part that was hit, for the lock check and the reported cell.
            PointI orderCell = Size == PointI.One ? Cell : target;
            if(Grid.IsLocked(orderCell, orderEntity))
            {
                LogLockError(orderEntity, "Destroy");
                return false;
            }

            OrderEntity = orderEntity;
            DestroyOrExileCell = orderCell;
            DestroyType = dType;


            DestroyAnimation realAnim = (FixedDestoryAnimation != DestroyAnimation.None) ? FixedDestoryAnimation : anim;
            // Instant path: tiles with fragments, Manual or None animations, and collecting tiles
            // unless the animation is Focus. Both destroy messages and both hooks run here in
            // sequence, and the tile ends in Unplaced without passing through Destroying.
            if ((FragmentName.Count > 0) || (realAnim == DestroyAnimation.Manual) || (realAnim == DestroyAnimation.None) || (IsCollectingTile() && realAnim != DestroyAnimation.Focus))
            {
                Fsm.SwitchTo(State.Unplaced);

                destroyBeginedMsg.OrderEntity = OrderEntity;
                destroyBeginedMsg.StillAlive = false;
                destroyBeginedMsg.DestroyCell = DestroyOrExileCell;
                destroyBeginedMsg.DestroyType = dType;
                destroyBeginedMsg.DestroyedCompeletely = DestroyingCompeletely;
                Dispatch(destroyBeginedMsg);
                OnDestroyedBegin();

                if (FragmentName != null)
                {
                    LaunchFragment(0);
                }

                PlayDestroySound();

                destroyedMsg.OrderEntity = OrderEntity;
                destroyedMsg.StillAlive = false;
                destroyedMsg.DestroyCell = DestroyOrExileCell;
                destroyedMsg.DestroyType = dType;
                destroyedMsg.DestroyedCompeletely = DestroyingCompeletely;
                Dispatch(destroyedMsg);
                OnDestroyedEnd();

                return true;
            }

            switch (realAnim)
            {
                case DestroyAnimation.Fade:
                    // FadeDelay lets a subclass stagger the fade; only match destruction adds the
                    // hit effect at the hit cell.
                    Animator.PlayFadeOut(true, FadeDelay);
                    if(dType == DestroyType.Match)
                    {
                        FXPlayer.PlayOneShot("FX/Prefab/Fx_puzzle_hit_01", Coordinates.CellToWorld(orderCell), 0.5f, "2DRoot");
                    }
                    break;

                case DestroyAnimation.Focus:
                    // The first argument is the world offset toward the destination cell. The flag
                    // is true only when a match destroys the tile in place (to equals the hit
                    // cell).
                    Animator.PlayFocusOut(Coordinates.CellToWorld(to - orderCell),
                        Coordinates.CellToWorld(orderCell), (to == orderCell) && dType == DestroyType.Match);
                    break;

                case DestroyAnimation.Bounce:
                    Animator.PlayBounceOut(Coordinates.CellToWorld(to - orderCell));
                    break;

                case DestroyAnimation.Bomb:
                    Animator.PlayBombOut();
                    break;

                case DestroyAnimation.Breakout:
                    Animator.PlayBreakout();
                    break;

                case DestroyAnimation.Crack:
                    Animator.PlayCrack();
                    break;

                case DestroyAnimation.FlyAway:
                    // Raises the sorting order so the flying tile draws above the board during its
                    // flight.
                    View.SetSortingOrder(StageSortingOrder.HitByNewClear);
                    Animator.PlayFlyAway(Coordinates.CellToWorld(to - orderCell));
                    break;
            }

            // Entering Destroying sends DestroyBegined; the tile stays there until its
            // TileDestroyAnimation completes.
            Fsm.SwitchTo(State.Destroying);

            return true;
        }

        public virtual bool DestroyCompletely(EntityBase orderEntity, DestroyType dType, DestroyAnimation anim = DestroyAnimation.None)
        {
            return DestroyCompletely(orderEntity, dType, anim, Cell, Cell);
        }

        /// <summary>
        /// Same as Destroy but marks the destruction as complete for the messages.
        /// </summary>
        public virtual bool DestroyCompletely(EntityBase orderEntity, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            DestroyingCompeletely = true;
            return Destroy(orderEntity, dType, anim, target, to);
        }

        public bool Exile(EntityBase orderEntity, DestroyAnimation anim = DestroyAnimation.None)
        {
            return Exile(orderEntity, anim, Cell);
        }

        /// <summary>
        /// 타일의 상태를 Exile로 변경, 이펙트를 재생하고 제거한다. 효과가 종료된 후 Unplaced 상태로 만들고 이탈 메시지를 전송한다.
        /// </summary>
        /// <param name="anim">이펙트</param>
        /// <param name="to">이탈방향</param>
        public virtual bool Exile(EntityBase orderEntity, DestroyAnimation anim, PointI to)
        {
            if (orderEntity == null)
            {
                Debug.LogError("orderEntity가 설정되지 않았습니다.");
                return false;
            }

            if (Grid.IsLocked(Cell, orderEntity))
            {
                LogLockError(orderEntity, "Exile");
                return false;
            }

            DestroyOrExileCell = to;

            if (anim == DestroyAnimation.None)
            {
                Fsm.SwitchTo(State.Unplaced);
                exiledMsg.ExiledCell = to;
                Dispatch(exiledMsg);
                return true;
            }
            switch (anim)
            {
                case DestroyAnimation.Fade:
                    Animator.PlayFadeOut(true, 0);
                    break;

                case DestroyAnimation.Focus:
                    // Focus here gets the world origin as its second argument and never the match
                    // flag, unlike in Destroy.
                    Animator.PlayFocusOut(Coordinates.CellToWorld(to - Cell), Vector3.zero, false);
                    break;

                case DestroyAnimation.Bounce:
                    Animator.PlayBounceOut(Coordinates.CellToWorld(to - Cell));
                    break;

                case DestroyAnimation.Bomb:
                    Animator.PlayBombOut();
                    break;
            }

            Fsm.SwitchTo(State.Exiling);

            return true;
        }

        /// <summary>
        /// Animates the view to the current Cell, so the grid must already hold the new cell; the
        /// raised sorting order is restored when the relocation completes.
        /// </summary>
        public virtual void Relocate()
        {
            View.SetSortingOrder(StageSortingOrder.SwapTile);
            Animator.PlayRelocating(Coordinates.CellToWorld(Cell));
            Fsm.SwitchTo(State.Relocating);
        }

        public void FadeOut()
        {
            Animator.PlayShuffleFadeOut();
            Fsm.SwitchTo(State.FadeOut);
        }

        public void FadeIn(PointI cell)
        {
            // Place leaves the tile in Placed, so the following Deploy skips the pop-in and goes
            // to Idle before the shuffle fade-in plays.
            Place(cell);
            Deploy(cell);
            Animator.PlayShuffleFadeIn();
        }

        /// <summary>
        /// Base tiles never match or count as the same target; subclasses override these.
        /// </summary>
        public virtual bool IsMatchable(Tile tile)
        {
            return false;
        }

        public virtual bool IsSameKindOfTarget(Tile tile)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// 타일 deploy전 까지의 state는 false, 그 이상부터는 true
        /// </summary>
        public bool IsDeployed()
        {
            if (!IsInitialized)
            {
                return false;
            }

            if ((Fsm.CurrentState == State.Unplaced) || (Fsm.CurrentState == State.Placed) || (Fsm.CurrentState == State.Isolated))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Active means deployed and standing on a cell that the grid reports as active; swaps,
        /// moves and destroys require it.
        /// </summary>
        public bool IsActive()
        {
            return IsDeployed() && Grid.IsActive(Cell);
        }

        /// <summary>
        /// 타일의 스테이지 배치 여부
        /// </summary>
        public bool IsPlaced()
        {
            if (!IsInitialized)
            {
                return false;
            }

            return Fsm.CurrentState == State.Placed;
        }

        public bool IsInvincibleTile()
        {
            return isInvincible;
        }

        /// <summary>
        /// Animates to the current Cell, so the grid must already have swapped the cells; the
        /// Swapped message follows once the tile is back in Idle.
        /// </summary>
        public void Swap(bool isUpper = true)
        {
            if (!IsActive())
            {
                return;
            }

            Animator.PlaySwap(Coordinates.CellToWorld(Cell), isUpper);
            Fsm.SwitchTo(State.Swap);
        }

        public void SwapFail(PointI to, bool isUpper = true)
        {
            if (!IsActive())
            {
                return;
            }

            // The tile moves toward the other cell by the world offset of to minus Cell and comes
            // back; the SwapFail state returns to Idle when that animation completes.
            Animator.PlaySwapFail(Coordinates.CellToWorld(to - Cell), Coordinates.CellToWorld(Cell), isUpper);
            Fsm.SwitchTo(State.SwapFail);

        }

        public void MoveFail(PointI to)
        {
            // Tiles that cannot swap neither animate nor play the sound.
            if (!IsActive() || !IsSwapable())
            {
                return;
            }

            Animator.PlayMoveFail(Coordinates.CellToWorld(to - Cell));

            SoundModule.PlaySound(moveFailedSound);
            Fsm.SwitchTo(State.MoveFail);
        }

        public State GetCurrentState()
        {
            return Fsm.CurrentState;
        }

        public PointI GetSize()
        {
            return Size;
        }

        /// <summary>
        /// Offset from the origin cell to the footprint centre: 1x1 gives (0,0), 2x2 gives
        /// (0.5,0.5), 3x1 gives (1,0).
        /// </summary>
        public Vector2 GetViewAdjustVector()
        {
            Vector2 sizeV2 = Size.ToVector2();
            return new Vector2((sizeV2.x - 1f) * 0.5f, (sizeV2.y - 1f) * 0.5f);
        }


        /// <summary>
        /// 각각 하드코딩 되어있는 애들을 메트릭스 형태로 표현함.
        /// '한 타겟을 확인했을때, 해당 타겟이 파괴조건에서 만족 하였는가', 를 확인하는 함수.
        /// </summary>
        public bool HasCondition(HitCondition condition)
        {
            // Every bit of the condition must be present. With HitType C (15), HitConditionA (7)
            // gives 15 & 7 = 7, so true; CubeHitNearColorTile (16) gives 15 & 16 = 0, so false.
            int condition_ = (int)condition;
            return ((HitCase & condition_) == condition_);
        }

        /// <summary>
        /// 인접되어있는 타일을 돌며 타겟이 되는 타일을 찾아냄.(그 타일이 파괴되었을때 해당 타일이 사라지는지를 불린으로 확인)
        /// </summary>
        /// <param name="tile">타겟타일</param>
        public PointI GetDestroyableBySideTile(Tile tile, PointI dCell, DestroyType dType, EntityBase e)
        {
            bool c1 = HasCondition(HitCondition.MatchOccuredNearTile);
            bool c2 = HasCondition(HitCondition.CubeHitNearColorTile);
            bool c3 = HasCondition(HitCondition.BombHitNearColorTile);

            if (!c1 && !c2 && !c3)
            {
                return Coordinates.INVALID_CELL;
            }

            if (c1)
            {
                c1 = Judge.IsColorTileDestroyedByMatch(tile, dType);
            }

            if(c2)
            {
                c2 = Judge.IsColorTileDestoryedByCube(tile, e, dType);
            }

            if (c3)
            {
                c3 = Judge.IsColorTileDestroyedByBomb(tile, dType);
                if (!c3)
                {
                    c3 = Judge.IsRocketTile(tile);
                }
            }

            if (c1 || c2 || c3)
            {
                for (int i = 0; i < Size.y; ++i)
                {
                    for (int j = 0; j < Size.x; ++j)
                    {
                        PointI curCell = new PointI(Cell.x + j, Cell.y + i);
                        if((dCell == curCell.NextTop) || (dCell == curCell.NextRight) || (dCell == curCell.NextBottom) || (dCell == curCell.NextLeft))
                        {
                            return curCell;
                        }
                    }
                }
            }

            return Coordinates.INVALID_CELL;
        }

        public bool IsDestroyableBySideTile(Tile tile, PointI dCell, DestroyType dType, EntityBase e)
        {
            return GetDestroyableBySideTile(tile, dCell, dType, e) != Coordinates.INVALID_CELL;
        }

        protected virtual void OnDestroyedBegin()
        {
        }

        protected virtual void OnDestroyedEnd()
        {
        }

        /// <summary>
        /// Stamps the sender and its cell at send time, so the cell is wherever the tile stands
        /// when the message goes out.
        /// </summary>
        protected void Dispatch(TileMessageBase msg)
        {
            msg.Tile = this;
            msg.Cell = Cell;
            msg.Dispatch(null);
        }

        /// <summary>
        /// Returns true when gravity offers a different cell. Only from Drop or DropWait does it
        /// actually move occupancy and switch to Drop; from any other state it just enters
        /// DropWait, whose delay then repeats this call.
        /// </summary>
        protected virtual bool TryToDrop()
        {
            if (!isDroppable)
            {
                return false;
            }

            // A lock on its own cell stops the fall and clears isDropping.
            if (Grid.IsLocked(Cell, this))
            {
                isDropping = false;
                return false;
            }

            destCell = Gravity.GetNextCell(Cell);
            isDropping = Cell != destCell;
            if (isDropping)
            {
                var bomb = this as BombTile;
                // A used bomb tile does not fall into a cell the grid reports as inactive.
                if(bomb != null && bomb.IsUsed)
                {
                    if(!Grid.IsActive(destCell))
                    {
                        return false;
                    }
                }


                UpdateFromTo(Cell, destCell);
                // A diagonal step tilts the view against the direction of travel: -10 when moving
                // to higher x, 10 when moving to lower x.
                if (destCell.x > Cell.x)
                {
                    Animator.PlayTilt(-10f);
                }
                else if (destCell.x < Cell.x)
                {
                    Animator.PlayTilt(10f);
                }

                if (Fsm.CurrentState == State.Drop || Fsm.CurrentState == State.DropWait)
                {
                    beginDropMsg.FromCell = Cell;
                    Grid.Unoccupy(this);
                    Grid.Occupy(this, destCell);
                    Fsm.SwitchTo(State.Drop);
                    Dispatch(beginDropMsg);
                }
                else
                {
                    Fsm.SwitchTo(State.DropWait);
                }

                return true;
            }

            return false;
        }

        protected void SetHitCase(HitType hitType)
        {
            // Stores the HitType's integer value as the mask that HasCondition tests.
            HitCase = Convert.ToInt32(hitType);
        }

        protected virtual void OnDropEnd()
        {
        }

        protected virtual void OnSwapped()
        {
        }

        protected void SetMoveType(MoveType moveType)
        {
            // A allows neither dropping nor swapping, B only dropping, and C both.
            switch (moveType)
            {
                case MoveType.A:
                    isDroppable = false;
                    isSwapable = false;
                    break;

                case MoveType.B:
                    isDroppable = true;
                    isSwapable = false;
                    break;

                case MoveType.C:
                    isDroppable = true;
                    isSwapable = true;
                    break;
            }
        }

        protected void SetTapTremble(bool isTapTremble_)
        {
            isTapTremble = isTapTremble_;
        }

        protected void SetTapSound(string name)
        {
            tapSound = name;
        }

        protected void SetDestroySound(string name)
        {
            destroySound = name;
        }

        protected void PlayDestroySound()
        {
            // Tiles without a destroy sound stay silent; SetDestroySound assigns one and OnCleanup
            // clears it.
            if (destroySound == null)
            {
                return;
            }

            SoundModule.PlaySound(destroySound);
        }

        protected void LaunchFragment(int index)
        {
            // An index past the list or an empty name launches nothing; Destroy only ever asks for
            // index 0.
            if (FragmentName.Count <= index || FragmentName[index].IsNullOrEmpty())
            {
                return;
            }

            Fragment.Launch(FragmentName[index], Coordinates.CellToWorld(Cell));
        }

        protected virtual bool IsCollectingTile()
        {
            return false;
        }

        #region HandLogic
        protected void PlayTapSound()
        {
            if (tapSound == null)
            {
                return;
            }

            SoundModule.PlaySound(tapSound);
        }

        /// <summary>
        /// Plays the tap sound, trembles only if enabled, then lets the subclass react.
        /// </summary>
        public void PlayTap()
        {
            PlayTapSound();
            if (isTapTremble)
            {
                Animator.PlayTapTremble(false);
            }
            OnPlayTap();
        }

        protected virtual void OnPlayTap()
        {
        }
        #endregion

        /// <summary>
        /// Destination of the latest gravity step; the drop animations aim at it, and OnCleanup
        /// unlocks it.
        /// </summary>
        private PointI destCell;

        private bool isDropping;

        protected float FadeDelay;

        /// <summary>
        /// World positions of the latest leg's start and end, set by UpdateFromTo; DropEnd derives
        /// the landing direction from them.
        /// </summary>
        private Vector3 fromPos;

        private Vector3 toPos;

        protected virtual void OnIdleUpdating()
        {
        }

        private bool isUnplaced;

        private bool isTapTremble;
        
        /// <summary>
        /// Any entry forces Destroy's instant path; OnSetup clears it.
        /// </summary>
        protected List<string> FragmentName = new List<string>();

        public bool IsIncluedeCell(PointI cell)
        {
            if (Size == PointI.One)
            {
                return cell == Cell;
            }

            // Half-open ranges: origin (2,3) with size (2,2) covers x 2 to 3 and y 3 to 4, so
            // (4,3) is outside.
            return (Cell.x <= cell.x) && (cell.x < (Cell.x + Size.x)) && (Cell.y <= cell.y) && (cell.y < (Cell.y + Size.y));
        }

        private string tapSound;

        private string destroySound;

        private void UpdateFromTo(PointI fromCell, PointI toCell)
        {
            fromPos = Coordinates.CellToWorld(fromCell);
            toPos = Coordinates.CellToWorld(toCell);
        }

        public void PlayWave(PointI dir)
        {
            Animator.PlayWave(dir);
        }

        /// <summary>
        /// Takes the cell the grid records for this tile, with the current Cell passed along.
        /// </summary>
        public void UpdateCellFromGrid()
        {
            Cell = Grid.GetCell(this, Cell);
        }

        public override void Update()
        {
            // Steps the state machine each frame, which raises the Updating events that drive
            // dropping.
            Fsm.Update();
        }

        private void LogLockError(EntityBase e, string methodName)
        {
            // Lists the entities locking the tile's own Cell, joined with commas, for the error
            // log.
            List<EntityBase> locked = Grid.GetLockedEntities(Cell).ToList();
            string locks = string.Empty;
            for(int i = 0; i < locked.Count; ++i)
            {
                locks += locked[i];
                if (i < (locked.Count- 1))
                {
                    locks += ", ";
                }
            }
            Debug.LogError("다른 Entity에 의해 잠겨있는 타일에 대한 "+methodName+" 요청 pos=" + Cell + ", this=" + this + ", e=" + e + ", lockedEntities=" + locks);
        }

        /// <summary>
        /// Runs when a neighbour is destroyed. The guards mirror Destroy, and any lock on the cell
        /// skips it. If a hit part is found, the tile destroys itself as its own order entity with
        /// DestroyType.Self and its fixed animation, at that part.
        /// </summary>
        private void DestroyedBySideTile(Tile dTile, PointI dCell, DestroyType destroyType, EntityBase destroyedBy)
        {
            if (isInvincible)
            {
                return;
            }

            if (!IsActive())
            {
                return;
            }

            if (CurrentState == State.Destroying)
            {
                return;
            }

            if (Grid.IsLocked(Cell))
            {
                return;
            }

            PointI hitCell = GetDestroyableBySideTile(dTile, dCell, destroyType, destroyedBy);
            if (hitCell != Coordinates.INVALID_CELL)
            {
                Destroy(this, DestroyType.Self, FixedDestoryAnimation, hitCell, hitCell);
            }
        }

        #region HandleMessage

        [Handler]
        private void Handler(MT.Tile.DestroyBegined msg)
        {
            // A tile ignores its own messages and those that keep the destroyed tile alive.
            if ((msg.Tile == this) || msg.StillAlive)
            {
                return;
            }

            // Bomb neighbours are handled on Destroyed instead, so tiles react to a bomb only when
            // its destruction ends.
            if (msg.Tile is BombTile)
            {
                return;
            }

            DestroyedBySideTile(msg.Tile, msg.Cell, msg.DestroyType, msg.OrderEntity);
        }

        [Handler]
        private void Handler(Destroyed msg)
        {
            if ((msg.Tile == this) || msg.StillAlive)
            {
                return;
            }

            // Only bombs trigger here; all other neighbours were already handled when their
            // destruction began.
            if (msg.Tile is BombTile)
            {
                DestroyedBySideTile(msg.Tile, msg.Cell, msg.DestroyType, msg.OrderEntity);
            }
        }
        #endregion
    }

}
