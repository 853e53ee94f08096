/*
 * Turns pointer events on the stage's screen panel into cell-level Tap, DoubleTap and Swipe
 * messages for the static Receiver, and broadcasts Clicked and Canceled messages. PointerDown
 * records a press. Dragged turns a drag past StageOptions.SwipeDistance into a swipe from the
 * pressed cell. PointerUp either taps the cell or pairs it with the previously released cell to
 * make a two-tap swap. Only the pointer that started the press is followed. Reset clears the press
 * state and also runs when a match, a bomb spawn, an item button change or disabling makes the
 * press invalid; tutorial messages limit which cells and gestures get through.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using Dest.Math;
using System.Collections;
using System.Collections.Generic;
using MT.Model;

namespace MT
{
  public class StageInputModule : Module
  {
    #region Message
    public class Swipe : MessageBase
    {
      public PointI TargetCell;
      public PointI OtherCell;
      public bool IsRightButton;
    }

    public class Tap : MessageBase
    {
      public PointI TargetCell;
    }

    public class DoubleTap : MessageBase
    {
      public PointI TargetCell;
    }

    public class Canceled : MessageBase
    {
      public PointI TargetCell;
    }

    public class Clicked : MessageBase
    {
    }

    public class StateChanged : MessageBase
    {
    }
    #endregion

    #region SceneObject
    [SceneObject("UIRoot/ScreenCanvas")]
    RectTransform canvasTr;

    [SceneObject("2DRoot/Camera")]
    Camera camera;

    [PrefabPool("Stage/Focus", "2DRoot")]
    Transform focusTr;
    #endregion

    [Injection]
    protected Grid Grid;

    /// <summary>
    /// Static, so it is shared by every instance. The setter broadcasts StateChanged only when the
    /// value actually changes, and the StateChanged handler resets any pending press when input is
    /// turned off.
    /// </summary>
    public static bool IsEnabled
    {
      get { return isEnabled; }
      set
      {
        if (isEnabled == value) { return; }

        isEnabled = value;
        stateChangedMsg.Dispatch();
      }
    }
    private static bool isEnabled = false;

    /// <summary>
    /// Tap, DoubleTap and Swipe go only to this object through DispatchTo, while Canceled and
    /// Clicked are broadcast.
    /// </summary>
    public static object Receiver { get; set; }

    /// <summary>
    /// Cell-space position of the press; Dragged measures swipe distance from here.
    /// </summary>
    Vector2 downCellPos;
    PointI downCell;
    /// <summary>
    /// Cell released on the previous press. While isLastDownCellUsed is false, the next press on
    /// this cell or on a neighbour completes a tap or a two-tap swap.
    /// </summary>
    PointI lastDownCell;
    PointI tappedCell;
    bool isLastDownCellUsed;
    bool isDragged;
    bool isRightButton;

    /// <summary>
    /// isDowned marks a press in progress for lastPointerId; isTapped marks a press on a cell that
    /// can only be tapped, which is held in tappedCell.
    /// </summary>
    bool isDowned;
    bool isTapped;
    int lastPointerId;

    [Managed]
    Chore longPressChore;

    static StateChanged stateChangedMsg = new StateChanged();

    public override void OnRegistered()
    {
      canvasTr.SetActive(true);

      longPressChore = Chore.Create(LongPressChore);
      Reset();
    }

    public override void OnUnregistering()
    {
      isRestrictControl = false;
      notRestrictedCells.Clear();

      isSwapProhibited = false;
      isBurstProhibited = false;

      canvasTr.SetActive(false);
    }

    [Handler("ScreenCanvas/ScreenPanel")]
    void Handler_ScreenPanel(InputAssistant.PointerDown msg)
    {
      // Clicked is sent before the enabled check, so it fires for any press on the panel.
      clickedMsg.Dispatch();

      if (!isEnabled) { return; }

      Vector2 pos = Coordinates.ScreenToCellPos(msg.Data.position, camera);
      PointI tappedCell = Coordinates.RoundToCell(pos);

      if (isRestrictControl && !notRestrictedCells.Contains(tappedCell)) { return; }
      if (isTutorialWaitForStable || isTutorialDelay) { return; }

      // A press from a second pointer while another is held stops pairing with the previous cell.
      if (isDowned)
      {
        if (lastPointerId != msg.Data.pointerId)
        {
          isLastDownCellUsed = true;
        }
      }

      if (!isDowned || lastPointerId != msg.Data.pointerId)
      {
        isDowned = true;
        isDragged = false;
        lastPointerId = msg.Data.pointerId;
      }

      if (!Grid.ActiveCells.Contains(tappedCell))
      {
        Reset();
        canceledMsg.TargetCell = tappedCell;
        canceledMsg.Dispatch();
        return;
      }

      // Taxi distance to the previous press. For example, (2,3) to (3,3) is 1, an adjacent cell
      // that can complete a two-tap swap.
      int distance = downCell.TaxiDistance(tappedCell);
      Tile tile = Grid.GetTile(tappedCell, false);

      // The conditions group as (empty cell, not adjacent, previous cell still pairable) or (tile
      // that cannot be swapped). Either case only waits to be tapped, and downCell keeps its
      // previous value.
      if (tile == null && distance > 1 && !isLastDownCellUsed ||
          tile != null && !tile.IsSwapable())
      {
        this.tappedCell = tappedCell;
        isTapped = true;
        return;
      }

      downCellPos = pos;
      downCell = tappedCell;

      // A tile that starts a new selection shows the focus marker. A tile adjacent to a pairable
      // previous cell starts the long-press timer instead.
      if(tile != null)
      {
        if(isLastDownCellUsed || distance > 1)
        {
          focusTr.SetActive(true);
          focusTr.SetLocalPositionXY(Coordinates.CellToWorld(tappedCell));
        }
        else
        {
          longPressChore.Execute();
        }
      }
    }

    [Handler("ScreenCanvas/ScreenPanel")]
    void Handler_ScreenPanel(DragAssistant.Dragged msg)
    {
      if (!isEnabled) { return; }
      if (!isDowned) { return; }

      if (lastPointerId != msg.Data.pointerId) { return; }

      Vector2 pos = Coordinates.ScreenToCellPos(msg.Data.position, camera);

      Vector2 posDiff = pos - downCellPos;

      // A tap-only press becomes a tap once the pointer moves beyond the swipe distance.
      if (isTapped)
      {
        if (StageOptions.SwipeDistance < posDiff.Length())
        {
          DispatchTap(tappedCell);
          Reset();
        }
        return;
      }

      isRightButton = msg.Data.button == PointerEventData.InputButton.Right;

      // The x axis is checked before y, so a drag of (-0.6, 0.8) with a swipe distance of 0.5
      // becomes a Left swipe. Each DispatchSwipe resets the press, so later drag and release
      // events of the same gesture return at the isDowned check.
      if (posDiff.x < -StageOptions.SwipeDistance)
      {
        DispatchSwipe(downCell, PointI.Left);
        return;
      }
      
      if (StageOptions.SwipeDistance < posDiff.x)
      {
        DispatchSwipe(downCell, PointI.Right);
        return;
      }

      // Negative y is dispatched as Top and positive y as Bottom.
      if (posDiff.y < -StageOptions.SwipeDistance)
      {
        DispatchSwipe(downCell, PointI.Top);
        return;
      }

      if (StageOptions.SwipeDistance < posDiff.y)
      {
        DispatchSwipe(downCell, PointI.Bottom);
        return;
      }
    }

    [Handler("ScreenCanvas/ScreenPanel")]
    void Handler_ScreenPanel(InputAssistant.PointerUp msg)
    {
      if (!isEnabled) { return; }
      if (!isDowned) { return; }

      if (lastPointerId != msg.Data.pointerId) { return; }

      if (isTapped)
      {
        Vector2 pos = Coordinates.ScreenToCellPos(msg.Data.position, camera);
        PointI tappedCell = Coordinates.RoundToCell(pos);

        // The tap fires only when the release lands on the pressed cell.
        if(this.tappedCell == tappedCell)
        {
          DispatchTap(tappedCell);
        }

        Reset();
        return;
      }

      // Pairs this press with the previously released cell. Pressing the same cell again bursts a
      // bomb through DoubleTap; on any other tile it is a tap.
      if (!isLastDownCellUsed)
      {
        if (lastDownCell == downCell)
        {
          Tile tile = Grid.GetTile(downCell, false);
          if (tile is BombTile)
          {
            DispatchDoubleTap(downCell);
            Reset();
          }
          else
          {
            DispatchTap(downCell);
          }
          return;
        }

        // Here the previous cell is the left neighbour, so the swap runs from it to the Right; the
        // other three cases mirror this.
        if (lastDownCell == downCell.NextLeft)
        {
          DispatchSwipe(lastDownCell, PointI.Right);
          return;
        }

        if (lastDownCell == downCell.NextRight)
        {
          DispatchSwipe(lastDownCell, PointI.Left);
          return;
        }

        if (lastDownCell == downCell.NextTop)
        {
          DispatchSwipe(lastDownCell, PointI.Bottom);
          return;
        }

        if (lastDownCell == downCell.NextBottom)
        {
          DispatchSwipe(lastDownCell, PointI.Top);
          return;
        }
      }

      // A press released without a swipe is a tap on its cell.
      if (!isDragged)
      {
        DispatchTap(downCell);
      }

      // Stores this cell so the next press can pair with it. An empty cell is stored as already
      // used, so it cannot start a swap.
      if(isDowned)
      {
        lastDownCell = downCell;
        Tile tile = Grid.GetTile(downCell, false);
        isLastDownCellUsed = tile == null;
        isDowned = false;
      }

      longPressChore.Reset();
    }

    #region System
    /// <summary>
    /// A press on a cell that a match or bomb spawn has just changed is dropped.
    /// </summary>
    [Handler]
    void Handler(Match.Setuped msg)
    {
      if (msg.Match.Cells.Contains(downCell))
      {
        Reset();
      }
    }

    [Handler]
    void Handler(Bomb.Spawned msg)
    {
      if (msg.Bomb.Cell == downCell)
      {
        Reset();
      }
    }

    [Handler]
    void Handler(ItemButton.Activated msg)
    {
      Reset();
    }

    [Handler]
    void Handler(ItemButton.Deactivaed msg)
    {
      Reset();
    }
    #endregion

    #region　チュートリアル
    /// <summary>
    /// Cells are appended, so several Begin messages without an End accumulate. The list is emptied
    /// only by End or by unregistering.
    /// </summary>
    [Handler]
    void Handler(StageTutorial.RestrictControlBegin msg)
    {
      isRestrictControl = true;
      notRestrictedCells.AddRange(msg.ControlCells);

      isSwapProhibited = msg.ProhibitSwap;
      isBurstProhibited = msg.ProhibitBurst;
    }

    [Handler]
    void Handler(StageTutorial.RestrictControlEnd msg)
    {
      isRestrictControl = false;
      notRestrictedCells.Clear();

      isSwapProhibited = false;
      isBurstProhibited = false;
    }

    [Handler]
    void Handler(StageTutorial.TutorialWaitForStableBegin msg)
    {
      isTutorialWaitForStable = true;
    }

    [Handler]
    void Handler(StageTutorial.TutorialWaitForStableEnd msg)
    {
      isTutorialWaitForStable = false;
    }

    [Handler]
    void Handler(StageTutorial.TutorialDelayBegin msg)
    {
      isTutorialDelay = true;
    }

    [Handler]
    void Handler(StageTutorial.TutorialDelayEnd msg)
    {
      isTutorialDelay = false;
    }
    #endregion
    #region StateChanged
    /// <summary>
    /// Disabling input through IsEnabled arrives here and cancels any press in progress.
    /// </summary>
    [Handler]
    void Handler(StateChanged msg)
    {
      if (!IsEnabled)
      {
        Reset();
      }
    }
    #endregion
    #region Stage
    [Handler]
    void Handler(Stage.ClearReserved msg)
    {
      // Going through the setter broadcasts StateChanged, which resets the press.
      IsEnabled = false;
    }

    #endregion

    /// <summary>
    /// After LongPressInterval, the held cell stops pairing with the previous one and the focus
    /// marker moves to it. Reset and pointer-up cancel the wait.
    /// </summary>
    IEnumerator LongPressChore()
    {
      yield return WaitFor.Seconds(StageOptions.LongPressInterval);

      isLastDownCellUsed = true;
      focusTr.SetLocalPositionXY(Coordinates.CellToWorld(downCell));
    }

    /// <summary>
    /// Setting isLastDownCellUsed means the next press never pairs with an earlier cell.
    /// </summary>
    public void Reset()
    {
      isDowned = false;
      isLastDownCellUsed = true;
      isTapped = false;

      focusTr.SetActive(false);

      longPressChore.Reset();
    }

    /// <summary>
    /// Under restriction only listed cells pass. Unlike DispatchSwipe, this does not reset the
    /// press.
    /// </summary>
    void DispatchTap(PointI targetCell)
    {
      if(!IsControlRestricted() || notRestrictedCells.Contains(targetCell))
      {
        tapMsg.TargetCell = targetCell;
        tapMsg.DispatchTo(Receiver);
      }
    }

    /// <summary>
    /// The message objects are reused, so their fields are overwritten on every dispatch. Under
    /// restriction both cells of the swap must be listed. The press is reset whether or not the
    /// swipe is sent.
    /// </summary>
    void DispatchSwipe(PointI from, PointI dir)
    {
      isDragged = true;

      PointI targetCell = from;
      PointI otherCell = from + dir;

      bool isProhibited = false;
      if(isSwapProhibited)
      {
        isProhibited = true;
      }
      else if(IsControlRestricted())
      {
        if (!notRestrictedCells.Contains(targetCell) ||
            !notRestrictedCells.Contains(otherCell))
        {
          isProhibited = true;
        }
      }

      if (!isProhibited)
      {
        swipeMsg.TargetCell = targetCell;
        swipeMsg.OtherCell = otherCell;
        swipeMsg.IsRightButton = isRightButton;
        swipeMsg.DispatchTo(Receiver);
      }
      

      Reset();
    }

    /// <summary>
    /// Blocked by a burst prohibition, or under restriction by an unlisted cell.
    /// </summary>
    void DispatchDoubleTap(PointI targetCell)
    {
      bool isProhibited = false;
      if (isBurstProhibited)
      {
        isProhibited = true;
      }
      else if (IsControlRestricted() && !notRestrictedCells.Contains(targetCell))
      {
        isProhibited = true;
      }

      if (!isProhibited)
      {
        doubleTapMsg.TargetCell = targetCell;
        doubleTapMsg.DispatchTo(Receiver);
      }
    }

    /// <summary>
    /// The tutorial delay and wait flags count as restriction here because Dragged and PointerUp
    /// can still reach the dispatch methods while PointerDown ignores new presses.
    /// </summary>
    bool IsControlRestricted()
    {
      if (isRestrictControl || isTutorialDelay || isTutorialWaitForStable) { return true; }

      return false;
    }

    /// <summary>
    /// One message instance of each kind is reused for every dispatch.
    /// </summary>
    Swipe swipeMsg = new Swipe();
    Tap tapMsg = new Tap();
    DoubleTap doubleTapMsg = new DoubleTap();
    Canceled canceledMsg = new Canceled();

    Clicked clickedMsg = new Clicked();

    bool isRestrictControl;

    /// <summary>
    /// Cells still open to input while a tutorial restriction is active; it may hold duplicates.
    /// </summary>
    List<PointI> notRestrictedCells = new List<PointI>();

    bool isTutorialWaitForStable;
    bool isTutorialDelay;

    bool isSwapProhibited;
    bool isBurstProhibited;
  }
}
