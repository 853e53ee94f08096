/*
 * Defines an invincible iron tile that points in one of four directions and switches on when the
 * wire network connects one of its paths. On deploy it asks Wire for the paths from its cell. When
 * a WireTurnedOn message names a cell on a path that Wire reports as connected, the tile marks
 * itself on, runs TurnOnChore and dispatches TurnedOn with its cell. The chore fades in the on
 * sprite, fires an IronBomb in the tile's direction, then frees the tile and places it again on
 * the same cell.
 */
using System;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 일반 타일 : 다리미
    /// 
    /// - 타입 : 5
    /// - 이동타입 : 0
    /// - 타겟타입 : 0
    /// - 파괴타입 : 5
    /// </summary>
    public class IronTile : Tile, IResettableEntity<PointI>, IBombSpawnable
    {
        /// <summary>
        /// Dispatched once per turn-on; a single instance is reused and only its Cell is rewritten.
        /// </summary>
        public class TurnedOn : MessageBase
        {
            public PointI Cell;
        }

        #region property

        /// <summary>
        /// The On and Off children are each bound twice: as a Transform for toggling and as a
        /// SpriteRenderer for colour and sorting.
        /// </summary>
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/On")]
        private Transform onSprite;
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/On")]
        private SpriteRenderer onRenderer;
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/Off")]        
        private Transform offSprite;
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/Off")]        
        private SpriteRenderer offRenderer;
        /// <summary>
        /// Direction arrows; UpdateSprite shows at most one of them.
        /// </summary>
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/up")]     
        private Transform upSprite;
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/down")]      
        private Transform downSprite;
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/right")]    
        private Transform rightSprite;
        [PrefabPool("Stage/IronTile", ChildPath = "Sprite/left")]       
        private Transform leftSprite;

        [Injection]
        private Wire wire;

        /// <summary>
        /// Unit vector that picks the arrow sprite and is passed to the IronBomb.
        /// </summary>
        private PointI ironDirection;
        /// <summary>
        /// Latches true on turn-on so later wire messages are ignored; only Setup resets it.
        /// </summary>
        private bool panelOn;

        TurnedOn turnedOn = new TurnedOn();
      
        /// <summary>
        /// Filled by Wire.FindPath on deploy; each inner list holds the cells of one path.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<PointI>> wirePaths = new System.Collections.Generic.List<System.Collections.Generic.List<PointI>>();
        /// <summary>
        /// Reused result set for GetAllTurnedOffWirePathCell.
        /// </summary>
        private System.Collections.Generic.HashSet<PointI> turnedOffPathcells = new System.Collections.Generic.HashSet<PointI>();

        [PrefabPool("Stage/IronTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }
        #endregion


        #region method - public

        /// <summary>
        /// 설정한다.
        /// </summary>
        public void Setup(PointI direction)
        {
            this.BeginSetup();
            this.OnSetup();

            this.Cell = Coordinates.INVALID_CELL;

            this.SetHitCase(HitType.A);
            this.SetMoveType(MoveType.A);

            this.isInvincible = true;

            this.SetTapSound("IronTap");

            MultiSpriteTileView multiSpriteTileView = this.View as MultiSpriteTileView;
            if (multiSpriteTileView != null)
            {
                multiSpriteTileView.ApplyNormal();
            }

            this.ironDirection = direction;
            this.panelOn = false;

            this.UpdateSprite();

            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);

            this.EndSetup();
        }
        
        /// <summary>
        /// 정리될 때 호출된다.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();

            this.Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref this.Animator);
            // Setup does not set the view's sorting order, so it is restored here for the next
            // use.
            this.View.SetSortingOrder(StageSortingOrder.Tile);
            
            foreach (var list in this.wirePaths)
            {
                list.Clear();
            }
            this.wirePaths.Clear();
            this.turnedOffPathcells.Clear();
        }

        #endregion


        #region method - handler
        
        [Handler]
        private void Handler(Wire.WireTurnedOn msg)
        {
            if (this.panelOn)
                return;

            foreach (var path in wirePaths)
            {
                // The cell must lie on the path and the path must be connected; only the first
                // such path triggers, and the loop then stops.
                if (path.Contains(msg.Cell) && this.wire.CheckWireSetConnected(path))
                {
                    this.panelOn = true;

                    Chore.Execute(TurnOnChore);

                    this.turnedOn.Cell = this.Cell;

                    this.turnedOn.Dispatch();
                    break;
                }
            }
        }
        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static IronTile Spawn(PointI direction)
        {
            return EntityPool<IronTile>.Spawn(direction);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(IronTile tile)
        {
            EntityPool<IronTile>.Despawn(tile);
        }

        #endregion


        #region method - handler

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is IronTile;
        }

        /// <summary>
        /// 배치한다.
        /// </summary>
        public override bool Deploy(PointI cell)
        {
            // UpdatePaths needs the final Cell, so it runs only after base.Deploy succeeds.
            if (base.Deploy(cell) == false)
            {
                return false;
            }

            UpdatePaths();
            return true;
        }

        public System.Collections.Generic.HashSet<PointI> GetAllTurnedOffWirePathCell()
        {
            // The returned set is shared and its contents are replaced on every call. A cell that
            // lies on several paths appears once.
            turnedOffPathcells.Clear();

            foreach (var path in wirePaths)
            {
                foreach (var cell in path)
                {
                    if (this.wire.IsTurnedOffWire(cell))
                    {
                        turnedOffPathcells.Add(cell);
                    }
                }
            }

            return turnedOffPathcells;
        }
        #endregion

        private void UpdateSprite()
        {
            this.upSprite.SetActive(false);
            this.downSprite.SetActive(false);
            this.rightSprite.SetActive(false);
            this.leftSprite.SetActive(false);

            // (0,-1) shows the up arrow and (0,1) the down arrow. Any other vector, such as (1,1),
            // leaves all four hidden.
            if (this.ironDirection.x == 0 && this.ironDirection.y == -1)
            {
                this.upSprite.SetActive(true);
            }
            else if (this.ironDirection.x == 0 && this.ironDirection.y == 1)
            {
                this.downSprite.SetActive(true);
            }
            else if (this.ironDirection.x == 1 && this.ironDirection.y == 0)
            {
                this.rightSprite.SetActive(true);
            }
            else if (this.ironDirection.x == -1 && this.ironDirection.y == 0)
            {
                this.leftSprite.SetActive(true);
            }

            this.onSprite.SetActive(false);
            // A new or reset tile starts with the off body shown and the on body hidden.
            this.offSprite.SetActive(true);
        }
        private System.Collections.IEnumerator TurnOnChore()
        {
            SoundModule.PlaySound("IronActive");

            this.onSprite.SetActive(true);
            this.onRenderer.sortingOrder = 12;
            // The on sprite starts fully transparent before the fade.
            this.onRenderer.color = UnityEngine.Color.white.OverrideAlpha(0f);

            Color tempColor = new Color(1f, 1f, 1f);
            TimeTracker tracker = TimeTracker.Create(0.3f);

            while (!tracker.IsIntervalOver)
            {
                float t = tracker.IntervalRate01;
                // Alpha follows elapsed time over 0.3 s; for example, halfway through gives alpha
                // 0.5. After the loop it is set to plain white, since the last frame may end below
                // 1.
                tempColor.a = Mathf.Lerp(0, 1f, t);
                this.onRenderer.color = tempColor;
                yield return WaitFor.Update();
            }
            
            this.onRenderer.color = Color.white;

            this.upSprite.SetActive(false);
            this.downSprite.SetActive(false);
            this.rightSprite.SetActive(false);
            this.leftSprite.SetActive(false);

            // The bomb is spawned with the tile's direction before the 0.5 s game-time wait.
            Bomb<IronBomb>.Spawn(this, this.Cell, this.ironDirection);
            yield return WaitFor.GameSeconds(0.5f);

            this.offSprite.SetActive(false);
            this.onRenderer.sortingOrder = 10;

            // The tile leaves the grid and is then placed back at its same Cell.
            this.Grid.Unoccupy(this);
            
            this.Place(Cell);
        }

        private void UpdatePaths()
        {
            this.wire.FindPath(this.Cell, ref wirePaths);
            if (wirePaths.Count == 0)
            {
                // With no paths, no WireTurnedOn message can turn this tile on.
                Debug.LogError("배터리로 이어지는 경로가 하나도 없습니다!");
            }
        }
    }
}
