/*
 * Drives one character on the town grid map. It wraps a composite Spine character's GameObject and
 * runs a state machine with the Idle, PlayCutscene, Animate, Pause and TownInteraction states,
 * along with grid path movement, animation and speech bubbles. Walking and scripted animations
 * each run as a Chore. Starting one cancels the other, and leaving the cutscene or interaction
 * state cancels both. Every position change re-registers the character in GridMap's character grid
 * info and re-sorts the scene root. Initialize must run before Update or any other member, since
 * it creates the animation, speech and state machine parts that the rest relies on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using MT.Model;
using MT.Common;


namespace MT
{
    public class Character : EntityBase
    {
        /// <summary>
        /// Recomputed from the transform's world position on every read; this is the integer cell
        /// that UpdateCellPosition registers as both min and max cell.
        /// </summary>
        public PointI CellPosition { get { return gridMap.TransWorldToCellBaseCoord(gameObject.transform.position); } }

        /// <summary>
        /// PointI.MinusOne means no animated move is in progress. It is reset in Initialize, on
        /// entering Idle and at the end of MoveTo.
        /// </summary>
        public PointI CellMoveDestination { get; private set; }

        /// <summary>
        /// Fractional cell coordinates of the transform, used for facing math and for comparing
        /// against default positions.
        /// </summary>
        public PointF Position { get { return gridMap.TransWorldToCellCoord(gameObject.transform.position); } }

        /// <summary>
        /// Holds the fractional target only while MoveTo walks a path, then becomes (-1, -1).
        /// </summary>
        public PointF MoveDestination { get; private set; }

        /// <summary>
        /// Only the down variants are ever reported, because facing is stored solely as the
        /// composite's horizontal flip.
        /// </summary>
        public MoveDirection Direction { get { return composite.FlipX ? MoveDirection.LeftDown : MoveDirection.RightDown; } }

        public CharacterSpecialty Specialty { get; private set; }

        public string CharacterId { get; private set; }

        public struct ArrangementInfo
        {
            public bool UseCellCenter;
            public PointF Position;
            public MoveDirection Direction;
        }


        /// <summary>
        /// SetCharacterDirection turns LeftDown and LeftUp into FlipX true, and RightDown and
        /// RightUp into FlipX false.
        /// </summary>
        public enum MoveDirection { LeftDown = 0, RightDown = 1, LeftUp = 2, RightUp = 3 }

        /// <summary>
        /// The [FSM] methods below are named after these states and take BeginState, EndState or
        /// message arguments.
        /// </summary>
        public enum State { Idle = 0, PlayCutscene, Animate, Pause, TownInteraction }

        /// <summary>
        /// Set up in Initialize with Idle as the starting state; Update advances it once per frame.
        /// </summary>
        private FSM<State> fsm = new FSM<State>();
        #region UI components
        [SceneObject("2DRoot")]
        private GameObject root;
        [SceneObject("2DRoot/Camera")]
        private Camera camera2D;
        [SceneObject("2DRoot/GridMap")]
        private GridMap gridMap;
        #endregion
        #region View Context
        [Injection]
        private WardrobeModule wardrobeModule;
        [Injection]
        private TownModule townModule;
        [Injection]
        private CharacterViewModule viewModule;
        #endregion

        /// <summary>
        /// Seconds needed to walk one cell unit distance; walking two units takes 1.3 seconds.
        /// </summary>
        private const float WALK_CELL_DURATION = 0.65f;

        private GameObject gameObject;
        private CompositeSpineCharacter composite;
        private CharacterAnimation animation;
        private CharacterSpeech speech;

        // 트레이스해서 바라볼 캐릭터
        private Character directionTraceTarget;

        /// <summary>
        /// Holds the running MoveTo coroutine. PlayAnimation reads it to skip animations while a
        /// walk is still executing.
        /// </summary>
        [Managed]
        private Chore walkChore;
        /// <summary>
        /// Holds the running PlayAnimationImpl coroutine; PlayMove and cutscene cancellation clean
        /// it up.
        /// </summary>
        [Managed]
        private Chore playAnimChore;

        /// <summary>
        /// The steps run between BeginInitialize and EndInitialize. The composite and GameObject
        /// are assigned first because UpdateCharacterParts and animation.Initialize both operate on
        /// the composite.
        /// </summary>
        public void Initialize(string characterId, CompositeSpineCharacter composite_)
        {
            this.BeginInitialize();

            this.CharacterId = characterId;
            this.composite = composite_;
            this.gameObject = composite_.Tr.gameObject;
            this.animation = new CharacterAnimation();
            this.speech = new CharacterSpeech();
            this.CellMoveDestination = PointI.MinusOne;

            // A null or empty id, or an id missing from the character table, leaves the character
            // with CharacterSpecialty.None instead of throwing.
            if (!characterId.IsNullOrEmpty() && GameDB.CharacterTable.IdMap.ContainsKey(characterId))
            {
                Specialty = GameDB.CharacterTable.IdMap[characterId].Specialty;
            }
            else
            {
                Specialty = CharacterSpecialty.None;
            }

            // Wardrobe parts are applied to the composite before the animation component binds to
            // it.
            this.UpdateCharacterParts();
            this.animation.Initialize(this.composite);
            this.speech.Initialize(this);

            // start finite state machine
            fsm.Setup(this, State.Idle);

            this.EndInitialize();
        }

        /// <summary>
        /// Facing toward a traced target is set before the state machine runs, so an explicit
        /// SetDirection call made during this frame still wins on the next frame.
        /// </summary>
        public override void Update()
        {
            this.TraceTargetDirection();
            this.speech.Update();
            this.fsm.Update();
        }

        /// <summary>
        /// Grid info is removed by CharacterId before the GameObject is destroyed, so the grid no
        /// longer lists a destroyed object.
        /// </summary>
        protected override void OnCleanup()
        {
            GridMap.RemoveCharacterGridInfo(CharacterId);
            fsm.Cleanup(false);
            this.animation.Cleanup();
            this.speech.Cleanup();
            this.composite.Cleanup();
            this.directionTraceTarget = null;
            GameObject.Destroy(gameObject);
        }

        /// <summary>
        /// Entering Idle clears any leftover move target cell and shows the standing idle pose.
        /// </summary>
        [FSM]
        private void Idle(BeginState e)
        {
            this.CellMoveDestination = PointI.MinusOne;
            this.animation.PlayIdle(CharacterAnimation.IdleAnimType.Standing);
        }
        
        /// <summary>
        /// Cutscenes use the talking idle pose, which MoveTo and PlayAnimationImpl also return to
        /// while this state is active.
        /// </summary>
        [FSM]
        private void PlayCutscene(BeginState e)
        {
            this.animation.PlayIdle(CharacterAnimation.IdleAnimType.Talking);
        }

        /// <summary>
        /// Leaving the cutscene stops any walk, animation or speech it started and drops the
        /// look-at target, so none of them carry into the next state.
        /// </summary>
        [FSM]
        private void PlayCutscene(EndState e)
        {
            // clean up all related chores
            Smart.Cleanup(ref walkChore);
            Smart.Cleanup(ref playAnimChore);
            if (this.speech.IsOnSpeech())
                this.speech.StopSpeech();
            this.directionTraceTarget = null;
        }
        /// <summary>
        /// Messages aimed at other characters are ignored. For Move, Animation and Speech actions,
        /// everything in progress is cancelled and the talking idle pose is restored, while other
        /// action types change nothing.
        /// </summary>
        [FSM, Handler]
        private void PlayCutscene(TownCutscene.CharacterActionCanceled msg)
        {
            if (msg.CharacterId != CharacterId)
                return;

            switch (msg.ActionType)
            {
                case TownCutsceneAction.ActionType.Move:
                case TownCutsceneAction.ActionType.Animation:
                case TownCutsceneAction.ActionType.Speech:
                    Smart.Cleanup(ref walkChore);
                    Smart.Cleanup(ref playAnimChore);
                    if (this.speech.IsOnSpeech())
                        this.speech.StopSpeech();
                    animation.PlayIdle(CharacterAnimation.IdleAnimType.Talking);
                    break;
            }
        }

        /// <summary>
        /// Animate(AnimType) switches into this state before playing; the animation's completion
        /// message then returns the character to Idle.
        /// </summary>
        [FSM, Handler]
        private void Animate(CharacterAnimation.AnimationCompleted msg)
        {
            this.fsm.SwitchTo(State.Idle);
        }

        /// <summary>
        /// Stops speech and the current animation. Leaving Pause restarts nothing here; the next
        /// state's BeginState handler plays its own idle pose.
        /// </summary>
        [FSM]
        private void Pause(BeginState e)
        {
            if (this.speech.IsOnSpeech())
                this.speech.StopSpeech();
            this.animation.Stop();
        }
        
        [FSM]
        private void TownInteraction(BeginState e)
        {
            this.animation.PlayIdle(CharacterAnimation.IdleAnimType.Talking);
        }

        /// <summary>
        /// Same teardown as leaving a cutscene: both chores, any speech, and the look-at target.
        /// </summary>
        [FSM]
        private void TownInteraction(EndState e)
        {
            // clean up all related chores
            Smart.Cleanup(ref walkChore);
            Smart.Cleanup(ref playAnimChore);
            if (this.speech.IsOnSpeech())
                this.speech.StopSpeech();
            this.directionTraceTarget = null;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }
        
        /// <summary>
        /// Get translated name of character.
        /// </summary>
        public string GetCharacterName()
        {
            // An id that is not in the character table logs a warning and yields an empty string.
            if (!GameDB.CharacterTable.IdMap.ContainsKey(CharacterId))
            {
                Debug.LogWarning("Character DB에 존재하지 않는 캐릭터입니다. " + CharacterId);
                return string.Empty;
            }

            var row = GameDB.CharacterTable.IdMap[CharacterId];
            string character;
            // Any language code not listed here throws ArgumentOutOfRangeException.
            switch (I18N.Code)
            {
                case LangCode.KO:
                    character = row.Name;
                    break;
                case LangCode.EN:
                    character = row.Name_EN;
                    break;
                case LangCode.ZH_CN:
                    character = row.Name_ZH_CN;
                    break;
                case LangCode.ZH_TW:
                    character = row.Name_ZH_TW;
                    break;
                case LangCode.DE:
                    character = row.Name_DE;
                    break;
                case LangCode.FR:
                    character = row.Name_FR;
                    break;
                case LangCode.ES:
                    character = row.Name_ES;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Fallback order is localized name, then English name, then the raw Id. For example,
            // under FR with empty Name_FR and empty Name_EN, the result is row.Id.
            if (!string.IsNullOrEmpty(character)) return character;
            if (!string.IsNullOrEmpty(row.Name_EN)) return row.Name_EN;
            return row.Id;
        }

        /// <summary>
        /// The costume is applied only when the composite accepted it, and that acceptance is
        /// returned.
        /// </summary>
        public bool SetCostume(CostumeItem costumeItem)
        {
            var result = this.composite.SetCostume(costumeItem);
            if (result)
                this.composite.Apply();
            return result;
        }

        public void UpdateCharacterParts()
        {
            this.wardrobeModule.UpdateCharacterParts(CharacterId, this.composite);
        }

        public void ChangeState(State nextState, bool recurrentable = false)
        {
            this.fsm.SwitchTo(nextState, recurrentable);
        }

        /// <summary>
        /// Converts a cell to its center by using a (0.5, 0.5) offset, so cell (3, 4) is walked to
        /// roughly (3.5, 4.5).
        /// </summary>
        public IEnumerator PlayMove(PointI destination, bool noAnim = false)
        {
            var destinationCenter = PointF.FromBaseOffset(destination, (PointF)(Vector2.one / 2f));

            yield return PlayMove(destinationCenter, noAnim);
        }

        /// <summary>
        /// Both chores are cleaned up before the new walk starts, so at most one movement or
        /// scripted animation runs at a time. The caller resumes when the walk chore finishes.
        /// </summary>
        public IEnumerator PlayMove(PointF destination, bool noAnim = false)
        {
            Smart.Cleanup(ref playAnimChore);
            Smart.Cleanup(ref walkChore);
            walkChore = Chore.Execute(this.MoveTo(destination, noAnim));
            yield return WaitFor.Chore(walkChore);
        }

        /// <summary>
        /// A walk in progress takes precedence, and the call returns at once without animating.
        /// Otherwise any earlier animation chore is replaced.
        /// </summary>
        public IEnumerator PlayAnimation(CharacterAnimation.AnimType animType, bool skipWhenForegroundClicked, int repeat = 1)
        {
            // 보행 중인 상황이면 패스
            if (walkChore != null && walkChore.IsExecuting)
                yield break;

            Smart.Cleanup(ref playAnimChore);
            playAnimChore = Chore.Execute(this.PlayAnimationImpl(animType, skipWhenForegroundClicked, repeat));
            yield return WaitFor.Chore(playAnimChore);
        }

        public IEnumerator PlaySpeech(CharacterSpeech.SpeechType speechType, CharacterSpeech.BubbleType bubbleType, string content)
        {
            yield return speech.PlaySpeech(speechType, bubbleType, content);
        }

        /// <summary>
        /// Places the character at the cell center and re-registers its grid info.
        /// </summary>
        public void SetPosition(PointI position)
        {
            this.gameObject.transform.localPosition = gridMap.TransCellCenterToWorldCoord(position);
            this.UpdateCellPosition();
        }

        /// <summary>
        /// Places the character at the exact fractional coordinate and re-registers its grid info.
        /// </summary>
        public void SetPosition(PointF position)
        {
            this.gameObject.transform.localPosition = gridMap.TransCellToWorldCoord(position);
            this.UpdateCellPosition();
        }

        /// <summary>
        /// If the grid map reports no movable cell, MinusOne is returned and the character is not
        /// moved.
        /// </summary>
        public PointI SetRandomMovablePosition()
        {
            var movablePosition = this.gridMap.GetRandomMovablePosition();
            if (movablePosition == PointI.MinusOne)
            {
                return PointI.MinusOne;
            }

            this.SetPosition(movablePosition);
            return movablePosition;
        }

        /// <summary>
        /// Expects the current town world to list an entry whose Name equals CharacterId, and
        /// converts that entry's world position to cell coordinates.
        /// </summary>
        public PointF GetDefaultPosition()
        {
            var townWorld = townModule.GetCurrentTownWorld();
            var character = townWorld.CharacterList.Find(x => x.Name == CharacterId);
            return gridMap.TransWorldToCellCoord(character.Position);
        }

        /// <summary>
        /// Does nothing if the character already stands on its default spot. A free spot is taken
        /// directly. If a main character occupies it, this character takes the spot and sends the
        /// occupier to its own default position recursively. Any other occupier keeps the spot, and
        /// this character moves to a random movable cell instead.
        /// </summary>
        public void TrySetDefaultPosition()
        {
            var targetCellPosition = GetDefaultPosition();
            // The occupancy lookup works on whole cells, so it uses this integer cell rather than
            // the fractional target.
            var cellPosition = new PointI(targetCellPosition);
            if (Position.Approximately(targetCellPosition))
            {
                return;
            }

            var occupier = viewModule.FindCharacterByCellPosition(cellPosition);
            if (occupier == null)
            {
                SetPosition(targetCellPosition);
                return;
            }

            if (CharacterViewModule.MAIN_CHARACTER_LIST.Contains(occupier.CharacterId))
            {
                SetPosition(targetCellPosition);
                occupier.TrySetDefaultPosition();
            }
            else
            {
                //  원위치가 점유되어있으면 랜덤 위치로 이동.
                var randomPosition = SetRandomMovablePosition();
                if (randomPosition == PointI.MinusOne)
                {
                    Debug.LogWarning("중복된 위치를 피해 이동할 수 있는 랜덤한 좌표가 없습니다.");
                }
            }
        }

        /// <summary>
        /// Setting an explicit direction cancels tracing; otherwise TraceTargetDirection would
        /// overwrite it on the next Update.
        /// </summary>
        public void SetDirection(MoveDirection direction)
        {
            this.directionTraceTarget = null;
            this.SetCharacterDirection(direction);
        }

        /// <summary>
        /// Only stores the target; the facing itself is recomputed every frame in Update.
        /// </summary>
        public void SetDirection(Character targetCharacter)
        {
            this.directionTraceTarget = targetCharacter;
        }

        /// <summary>
        /// Converts the named bone's world position to screen space through the 2D camera.
        /// </summary>
        public Vector2 CalcScreenPoint(string parts)
        {
            return camera2D.WorldToScreenPoint(composite.GetBonePosition(parts));
        }

        public void SetSortingOrder(int order)
        {
            this.composite.SortingOrder = order;
        }

        public int GetSortingOrder()
        {
            return this.composite.SortingOrder;
        }

        /// <summary>
        /// 캐릭터 터치영역을 판정한다.
        /// </summary>
        public bool CheckRectContainsPoint(Vector3 point)
        {
            // Only the point's x and y are tested against the composite bounds; z is ignored.
            return this.GetBounds().Contains(new Vector2(point.x, point.y));
        }

        /// <summary>
        /// 캐릭터 터치영역
        /// </summary>
        public bool CheckBoundsContainsRect(Bounds bounds, bool allowOnePoint = false)
        {
            // Tests the four corners of the character's bounds, each with z = 0, against the given
            // bounds. With allowOnePoint, the first corner inside returns true. Otherwise all four
            // must be inside. If no corner is inside, the result is false either way.
            var rt = this.GetBounds();

            var list = new List<Vector2>()
            {
                new Vector2(rt.min.x, rt.min.y),
                new Vector2(rt.min.x, rt.max.y),
                new Vector2(rt.max.x, rt.min.y),
                new Vector2(rt.max.x, rt.max.y),
            };

            var allTestsPassed = true;
            foreach (var it in list)
            {
                if (bounds.Contains(it))
                {
                    if (allowOnePoint) return true;
                }
                else
                    allTestsPassed = false;
            }

            return allTestsPassed;
        }

        /// <summary>
        /// Ignored during a cutscene. The state switch comes first, so the completion handler of
        /// the Animate state sends the character back to Idle.
        /// </summary>
        public void Animate(CharacterAnimation.AnimType anim)
        {
            if (this.fsm.CurrentState == State.PlayCutscene)
                return;

            this.fsm.SwitchTo(State.Animate);
            this.animation.Play(anim, false);
        }

        public Bounds GetBounds()
        {
            return this.composite.GetBounds();
        }

        /// <summary>
        /// Called after every position change: both SetPosition overloads, noAnim moves, and each
        /// cell boundary crossed inside Move.
        /// </summary>
        public void UpdateCellPosition()
        {
            GridMap.AddOrChangeCharacterGridInfo(new GridMap.TownObjectInfo
            {
                Type = GridMap.TownObjectType.Character,
                // 캐릭터 ID는 변경되지 않는다. 구별할 수 있는 유일한 값에 해당한다.
                Name = CharacterId,
                // 오브젝트는 캐릭터가 생성될 때 만들어지며, 캐릭터가 파괴될 때 파괴된다.
                GameObject = gameObject,
                // Character에 AnimationProperty가 1개 포함되어 있으며, 로직상 pivot으로 관리되기 때문에 min cell과 max cell을 같은 값으로 지정해야 한다.
                MinCell = CellPosition,
                MaxCell = CellPosition,
                // 12차 개편으로 캐릭터가 항상 위를 바라보며, 리깅이 어긋나는 문제가 있어 Sibling Index 값을 보조 값으로 보정한다.
                AncillaryOrder = 10000 + gameObject.transform.GetSiblingIndex(),
            });
            // Sorting is recomputed for the whole scene root after each registration, so draw
            // order follows the new cell.
            GridMap.UpdateSortingOrder(root, true);
        }

        public bool IsHumanType()
        {
            return composite.IsHumanType();
        }

        public BodyType GetBodyType()
        {
            return composite.GetBodyType();
        }

        public SpineCharacter GetSpineCharacter()
        {
            return composite.GetSpineCharacter();
        }

        /// <summary>
        /// With noAnim, the character jumps to the destination. Otherwise it walks each waypoint
        /// returned by CalcMovePath, choosing a facing per step from its current position.
        /// Afterwards it clears both destinations, plays the idle pose matching the state (talking
        /// in cutscene or interaction), and settles on the down-facing variant. An empty path skips
        /// straight to that cleanup.
        /// </summary>
        private IEnumerator MoveTo(PointF destination, bool noAnim = false)
        {
            if (noAnim)
            {
                this.gameObject.transform.localPosition = gridMap.TransCellToWorldCoord(destination);
                this.UpdateCellPosition();
                yield break;
            }

            this.MoveDestination = destination;
            this.CellMoveDestination = new PointI(destination);
            var path = gridMap.CalcMovePath(this, destination);
            foreach (var next in path)
            {
                yield return this.Move(this.DecideCharacterDirection(next), next);
            }

            this.MoveDestination = new PointF(-1, -1);
            this.CellMoveDestination = PointI.MinusOne;
            this.animation.PlayIdle(fsm.CurrentState == State.PlayCutscene || fsm.CurrentState == State.TownInteraction ? CharacterAnimation.IdleAnimType.Talking : CharacterAnimation.IdleAnimType.Standing);
            this.InitializeCharacterDirection();
        }

        /// <summary>
        /// Moves linearly from the current world position to the waypoint. Grid info is updated
        /// only when the integer cell actually changes, not every frame.
        /// </summary>
        private IEnumerator Move(MoveDirection direction, PointF destination)
        {
            var originalCellPosition = CellPosition;
            
            // 캐릭터를 움직인다
            this.SetCharacterDirection(direction);
            this.animation.Play(CharacterAnimation.AnimType.Walk, true);

            Vector3 startPosition = this.gameObject.transform.position;
            Vector3 endPosition = this.gridMap.TransCellToWorldCoord(destination);
            float startTime = Time.time;
            float elapsedTime = 0.0f;
            // The distance is in world units, so the duration scales with the real length of the
            // step, including diagonals.
            float duration = CalcWalkDuration((endPosition - startPosition).magnitude);

            // The interpolation factor is clamped, so the last frame lands exactly on endPosition.
            // A zero duration, when the character is already there, skips the loop entirely.
            while (elapsedTime < duration)
            {
                elapsedTime = Time.time - startTime;
                float t = Easing.Linear(Mathf.Clamp01(elapsedTime / duration));
                this.gameObject.transform.position = Vector3.LerpUnclamped(startPosition, endPosition, t);
                
                if (originalCellPosition != CellPosition)
                {
                    UpdateCellPosition();
                    originalCellPosition = CellPosition;
                }
                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Converts world distance to cell units, then to seconds. With a cell unit distance of 1.0
        /// and a distance of 1.5, the result is 1.5 × 0.65 = 0.975 seconds.
        /// </summary>
        private float CalcWalkDuration(float distance)
        {
            return distance / this.gridMap.CalcCellUnitDistance() * WALK_CELL_DURATION;
        }

        private IEnumerator PlayAnimationImpl(CharacterAnimation.AnimType animType, bool skipWhenForegroundClicked, int repeat)
        {
            // With repeat 0, the animation plays once. The coroutine waits for a foreground click
            // only when skipping is allowed; otherwise it exits immediately, without the final
            // idle call.
            if (repeat == 0) // repeat == 0은 onetime과 동일하는 의미
            {
                this.animation.Play(animType, true);
                if (skipWhenForegroundClicked)
                    yield return WaitFor.Message<TownCutscene.ForegroundClicked>();
                else
                    yield break;
            }
            else
            {
                // Each pass waits for this animation's completion message, or for a foreground
                // click when skipping is allowed, and a click ends the remaining repeats. A
                // negative repeat runs no passes and goes straight to idle.
                for (int i = 0; i < repeat; i++)
                {
                    this.animation.Play(animType, false);
                    var msg = WaitFor.Messages();
                    msg.Kind<CharacterAnimation.AnimationCompleted>(this.animation);
                    if (skipWhenForegroundClicked)
                        msg.Kind<TownCutscene.ForegroundClicked>();
                    yield return msg;

                    if (msg.Message is TownCutscene.ForegroundClicked)
                        break;
                }
            }

            this.animation.PlayIdle(fsm.CurrentState == State.PlayCutscene || fsm.CurrentState == State.TownInteraction ? CharacterAnimation.IdleAnimType.Talking : CharacterAnimation.IdleAnimType.Standing);
        }

        /// <summary>
        /// Only the horizontal flip is set, so Up and Down variants on the same side look
        /// identical.
        /// </summary>
        private void SetCharacterDirection(MoveDirection moveDirection)
        {
            switch (moveDirection)
            {
                case MoveDirection.LeftDown:
                case MoveDirection.LeftUp:
                    this.composite.FlipX = true;
                    break;
                case MoveDirection.RightDown:
                case MoveDirection.RightUp:
                    this.composite.FlipX = false;
                    break;
            }
        }

        /// <summary>
        /// 타일의 중심을 기준으로 바라볼 방향을 결정한다.
        /// </summary>
        private MoveDirection DecideCharacterDirection(PointF destination)
        {
            // The offset runs from the current fractional position to the waypoint. Zero gives
            // LeftDown. Equal components give LeftDown for negative x and LeftUp for positive x.
            // Equal magnitudes with opposite signs give LeftDown or RightDown by the sign of x.
            // Pure axis moves pick by the sign of the non-zero component. Otherwise a slope with
            // magnitude under 1 picks by x and a steeper slope picks by y: (2, -0.5) gives
            // RightUp, while (0.5, -2) gives RightDown.
            var distance = new PointF(destination.x - Position.x, destination.y - Position.y);

            if (distance.Approximately(PointF.Zero))
            {
                return MoveDirection.LeftDown;
            }
            if (Mathf.Approximately(distance.x, distance.y))
            {
                if (distance.x < 0)
                    return MoveDirection.LeftDown;
                return MoveDirection.LeftUp; // x>0 && y>0 인 경우 여기로 빠지게 된다.
            }
            if (Mathf.Approximately(Mathf.Abs(distance.x), Mathf.Abs(distance.y)))
            {
                if (distance.x < 0) // x<0 && y>0
                    return MoveDirection.LeftDown;
                return MoveDirection.RightDown; // x>0 && y<0 인 경우 여기로 빠지게 된다.
            }

            if (Mathf.Approximately(distance.x, 0))
                return distance.y < 0 ? MoveDirection.RightDown : MoveDirection.LeftUp;
            if (Mathf.Approximately(distance.y, 0))
                return distance.x < 0 ? MoveDirection.LeftDown : MoveDirection.RightUp;

            var norm = distance.y / distance.x;
            if (-1 < norm && norm < 1)
                return distance.x < 0 ? MoveDirection.LeftDown : MoveDirection.RightUp;
            return distance.y < 0 ? MoveDirection.RightDown : MoveDirection.LeftUp;
        }

        /// <summary>
        /// 이동이 거의 끝났을 때 바라보기로 한 방향으로 돌린다.
        /// </summary>
        private void InitializeCharacterDirection()
        {
            // FlipX is kept as it is; the down variant for the current side is chosen.
            this.SetCharacterDirection(this.composite.FlipX ? MoveDirection.LeftDown : MoveDirection.RightDown);
        }

        private void TraceTargetDirection()
        {
            // Returns without changing the facing when there is no target or the target's
            // GameObject is gone.
            if (this.directionTraceTarget == null || this.directionTraceTarget.gameObject == null) return;

            var targetPosition = this.directionTraceTarget.Position;
            var delta = targetPosition - this.Position;

            MoveDirection direction;
            // The dominant axis decides the facing, and ties go to the x axis. A delta of (-3, 1)
            // gives LeftDown, so FlipX becomes true.
            if (Mathf.Abs(delta.y) <= Mathf.Abs(delta.x))
            {
                direction = delta.x <= 0 ? MoveDirection.LeftDown : MoveDirection.RightUp;
            }
            else
            {
                direction = delta.y <= 0 ? MoveDirection.RightDown : MoveDirection.LeftUp;
            }

            this.SetCharacterDirection(direction);
        }
    }
}
