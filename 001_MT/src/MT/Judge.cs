/*
 * Turns player taps, swipes and double taps, and autoplay turns, into grid swaps, matches and bomb
 * triggers. It also reacts to tile, match and bomb lifecycle messages by re-testing cells for
 * matches and returning finished entities to their pools. A swipe is tried by swapping the grid
 * model, match-testing both tiles, and then either committing it (tile swap animations plus
 * ExecuteResult) or swapping back and playing a failed swap. At the Shuffle flow step, the board
 * is reshuffled until the adviser reports a move, and the stage fails if a fourth shuffle would be
 * needed. Scratch lists and message objects are instance fields, so every handler overwrites them
 * in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using Dest.Math;
using UnityEngine;

namespace MT
{
  /// <summary>
  /// Passes itself as the spawner to every Bomb.Spawn call made here.
  /// </summary>
  public class Judge : ResettableEntity, IBombSpawnable
  {
    #region Message
    /// <summary>
    /// IsDevMode is true only for the free-swap path, where the swap is kept without any match
    /// test.
    /// </summary>
    public class Swapped : MessageBase { public PointI From, To; public bool IsDevMode; }
    public class SwapFailed : MessageBase { public PointI From, To; }
    public class MoveFailed : MessageBase { public PointI From, To; }
    public class CombineBomb : MessageBase { public BombTile Tile; public BombTile Other; }
    public class Burst : MessageBase { public PointI Pos; }
    public class Shuffled : MessageBase { }
    #endregion
    #region Query
    /// <summary>
    /// Answered by the MatchTestAllQuery handler, which sets Matched when at least one match was
    /// spawned.
    /// </summary>
    public class MatchTestAllQuery : QueryBase { public bool Matched; }
    #endregion

    const string BOMB_CREATE_SOUND = "BonusCreate";
    const string SHUFFLE_SOUND = "Reshuffle";
    const string MOVE_SOUND = "item_move";

    [Injection] StageData stageData;
    [Injection] Grid grid;
    [Injection] MatchTester tester;
    [Injection] SwapMatchRemover swapMatchRemover;
    [Injection] Adviser adviser;
    /// <summary>
    /// Each message object is reused: its fields are overwritten just before every Dispatch, so a
    /// receiver must not keep a reference to it.
    /// </summary>
    Swapped swappedMsg = new Swapped();
    SwapFailed swapFailedMsg = new SwapFailed();
    MoveFailed moveFailedMsg = new MoveFailed();
    CombineBomb combineBombMsg = new CombineBomb();
    Burst burstMsg = new Burst();
    /// <summary>
    /// Holds a snapshot of color tiles during ShuffleOnce and ShuffleEffect, and is cleared at the
    /// end of each.
    /// </summary>
    List<ColorTile> tileBuffer = new List<ColorTile>();
    /// <summary>
    /// ExecuteResult fills A and B with the tiles of the two swap results, to test whether they are
    /// empty and whether they overlap.
    /// </summary>
    List<PointI> cellsTempA = new List<PointI>();
    List<PointI> cellsTempB = new List<PointI>();

    /// <summary>
    /// Set by the dev command. The shuffle step loop then runs at least once, and the loop clears
    /// the flag.
    /// </summary>
    public static bool ForceShuffle;

    protected override bool OnSetup()
    {
      return true;
    }

    protected override void OnCleanup()
    {

    }

    [Handler]
    void Handler(StageInputModule.Tap msg)
    {
      var tile = grid.GetTile(msg.TargetCell);
      if (tile != null)
      {
        // A tap only plays feedback on the tile and never changes the grid.
        tile.PlayTap();
      }
    }

    [Handler]
    void Handler(StageInputModule.Swipe msg)
    {
      // A swipe is ignored silently only when both cells are active and the target is locked.
      // Other locked or inactive cases reach the IsSwapable checks and get a MoveFail instead.
      if (grid.IsActive(msg.TargetCell) && grid.IsActive(msg.OtherCell) && grid.IsLocked(msg.TargetCell))
      {
        return;
      }

      var targetTile = grid.GetTile(msg.TargetCell);
      // A tile that is not in an idle-like state is mid-action, so the swipe is dropped without
      // feedback.
      if (targetTile != null && !targetTile.IsKindOfIdleState())
      {
        return;
      }

      // An empty active, unblocked and unlocked cell counts as swapable, so a tile may be swiped
      // into an empty cell.
      if (!IsSwapable(msg.TargetCell) || !IsSwapable(msg.OtherCell))
      {
        MoveFail(msg.TargetCell, msg.OtherCell);
        return;
      }

      var otherTile = grid.GetTile(msg.OtherCell);

      // The free-swap path keeps the grid swap with no match test and executes no matches.
      if (Model.StageOptions.FreeSwapMode && msg.IsRightButton)
      {
        grid.Swap(msg.TargetCell, msg.OtherCell);
        Swap(msg.TargetCell, msg.OtherCell, true);
        return;
      }

      // Two unused bombs combine whether or not any match forms. The other tile is passed first,
      // so it becomes CombineBomb.Tile.
      if (targetTile is BombTile && otherTile is BombTile)
      {
        var targetBombTile = targetTile as BombTile;
        var otherBombTile = otherTile as BombTile;

        if (targetBombTile.IsUsed || otherBombTile.IsUsed)
        {
          MoveFail(msg.TargetCell, msg.OtherCell);
          return;
        }

        SpawnBomb(otherBombTile, targetBombTile);
        return;
      }

      if (targetTile is BombTile || otherTile is BombTile)
      {
        var targetBombTile = targetTile as BombTile;
        var otherBombTile = otherTile as BombTile;

        // 사용했으면 취소
        if (targetBombTile != null && targetBombTile.IsUsed || otherBombTile != null && otherBombTile.IsUsed)
        {
          MoveFail(msg.TargetCell, msg.OtherCell);
          return;
        }

        // 큐브랑 일반타일 교환시 큐브 효과 사용하지 않고 스왑 실패
        if (targetBombTile != null && targetBombTile.BombType == BombType.Cube &&
            otherTile is ColorTile == false && otherBombTile == null
            ||
            otherBombTile != null && otherBombTile.BombType == BombType.Cube &&
            targetTile is ColorTile == false && targetBombTile == null
        )
        {
          SwapFail(msg.TargetCell, msg.OtherCell);
          return;
        }
      }

      // The grid model is swapped first, so MatchTest sees both tile references in their new
      // cells. If neither tests as a match, the same call below swaps them back.
      grid.Swap(msg.TargetCell, msg.OtherCell);
      var resultA = tester.MatchTest(targetTile);
      var resultB = tester.MatchTest(otherTile);
      // Both results are marked as player moves before they are executed.
      resultA.IsByPlayerAction = true;
      resultB.IsByPlayerAction = true;

      if (resultA.Success || resultB.Success)
      {
        Swap(msg.TargetCell, msg.OtherCell);
        ExecuteResult(resultA, resultB);
      }
      else
      {
        // The second Swap restores the original layout before the failure feedback is played, so
        // SwapFail finds each tile in its starting cell.
        grid.Swap(msg.TargetCell, msg.OtherCell);
        SwapFail(msg.TargetCell, msg.OtherCell);
      }
    }

    [Handler]
    void Handler(StageInputModule.DoubleTap msg)
    {

      // Only an active, unlocked cell can be burst.
      if (!grid.IsActive(msg.TargetCell) || grid.IsLocked(msg.TargetCell))
      {
        return;
      }

      var bombTile = grid.GetTile(msg.TargetCell) as BombTile;
      // A non-cube bomb fires in place. A cube bomb is skipped here because SpawnMatchOrBomb gives
      // it its color from a partner tile.
      if (bombTile != null && bombTile.BombType != BombType.Cube && !bombTile.IsUsed)
      {
        bombTile.Use();
        Bomb.Spawn(this, bombTile.BombType, bombTile.Cell);
        burstMsg.Pos = msg.TargetCell;
        burstMsg.Dispatch();
      }
    }

    [Handler]
    void Handler(AutoPlay.PlayTurn msg)
    {
      // A zero direction means burst in place, the same as a double tap plus optional logging.
      if (msg.PlayDirection == PointI.Zero)
      {
        var bombTile = grid.GetTile(msg.TargetCell) as BombTile;
        if (bombTile != null && bombTile.BombType != BombType.Cube && !bombTile.IsUsed)
        {
          bombTile.Use();
          Bomb.Spawn(this, bombTile.BombType, bombTile.Cell);

          if (msg.Logging)
          {
            Debug.LogFormat("!!!!! BURST !!!!! {0}", bombTile.Cell);
          }
          
          burstMsg.Pos = msg.TargetCell;
          burstMsg.Dispatch();
        }
      }
      else
      {
        // The partner cell is the target cell plus the direction, for example (3,4) + (1,0) gives
        // (3,5)... rather the cell one column over, (4,4).
        var otherCell = msg.TargetCell + msg.PlayDirection;
        var targetTile = grid.GetTile(msg.TargetCell);
        var otherTile = grid.GetTile(otherCell);

        if (targetTile is BombTile && otherTile is BombTile)
        {
          if (msg.Logging)
          {
            Debug.LogFormat("!!!!! BOMB X BOMB !!!!! {0} {1}", targetTile.Cell, otherTile.Cell);
          }

          SpawnBomb(otherTile as BombTile, targetTile as BombTile);
        }
        else
        {
          grid.Swap(msg.TargetCell, otherCell);
          // These tests read by cell rather than by tile, with inactive cells excluded.
          var resultA = tester.MatchTest(msg.TargetCell, false);
          var resultB = tester.MatchTest(otherCell, false);

          if (resultA.Success || resultB.Success)
          {
            if (msg.Logging)
            {
              Debug.LogFormat("!!!!! SWAP !!!!! {0} {1}", msg.TargetCell, otherCell);
            }

            Swap(msg.TargetCell, otherCell);
            ExecuteResult(resultA, resultB);
          }
        }
      }
    }

    [Handler]
    IEnumerator Handler(Match.MatchBegin msg)
    {
      // The match sound and haptic wait 0.1 game seconds after the match begins.
      yield return WaitFor.GameSeconds(0.1f);
      PlayMatchSound(msg.Match.BombType);
      TriggerMatchHaptic(msg.Match.BombType);
    }

    [Handler]
    void Handler(Match.Complete msg)
    {
      // The bomb tile is spawned before the match goes back to its pool, because SpawnBombTile
      // reads the match's BombType and Origin.
      SpawnBombTile(msg.Match);
      DespawnMatch(msg.Match);
    }

    [Handler]
    void Handler(Match.Canceled msg)
    {
      // The cancel log is skipped while the Scouter is active.
      if (!Scouter.IsActive())
      {
        Debug.LogFormat("Match canceled... {0}", msg.Match.Origin);
      }

      DespawnMatch(msg.Match);
    }

    [Handler]
    void Handler(Tile.Dropped msg)
    {
      var iceTile = msg.Tile as IceTile;

      // An ice tile counts only when it holds a color tile. The cell must be active before it is
      // tested.
      if (msg.Tile is ColorTile || iceTile != null && iceTile.ContainsColorTile())
      {
        if (grid.IsActive(msg.Tile.Cell))
        {
          var result = tester.MatchTest(msg.Tile.Cell);
          if (result.Success)
          {
            result.GetTiles(cellsTempA);
            EntityPool<Match>.Spawn(result);
          }
        }
      }
    }

    [Handler]
    void Handler(Tile.Deployed msg)
    {
      // A deployed tile is re-tested only once it is idle, so it never matches while still moving.
      if (msg.Tile is ColorTile && msg.Tile.IsKindOfIdleState())
      {
        var result = tester.MatchTest(msg.Tile.Cell);
        if (result.Success)
        {
          result.GetTiles(cellsTempA);
          EntityPool<Match>.Spawn(result);
        }
      }
    }

    [Handler]
    void Handler(Muffler.Destroyed msg)
    {
      var tile = grid.GetTile(msg.Cell);
      // Removing a muffler can free a color tile to match, so the tile in that cell is re-tested.
      if (tile is ColorTile && tile.IsKindOfIdleState())
      {
        var result = tester.MatchTest(tile.Cell);
        if (result.Success)
        {
          result.GetTiles(cellsTempA);
          EntityPool<Match>.Spawn(result);
        }
      }
    }

    [Handler]
    void Handler(Tile.Destroyed msg)
    {
      // When StillAlive is set, the tile keeps its cell and is not despawned.
      if (msg.StillAlive)
      {
        return;
      }

      grid.Unoccupy(msg.Tile);
      DespawnTile(msg.Tile);
    }

    [Handler]
    void Handler(Tile.Exiled msg)
    {
      // An exiled tile leaves the grid like a destroyed one, with no StillAlive check.
      grid.Unoccupy(msg.Tile);
      DespawnTile(msg.Tile);
    }

    [Handler]
    void Handler(Tile.FadedOut msg)
    {
      // Grid occupancy is left as it is. The faded tile is only returned to its pool.
      DespawnTile(msg.Tile);
    }

    [Handler]
    void Handler(Bomb.Complete msg)
    {
      Bomb.Despawn(msg.Bomb);
    }

    [Handler]
    void Handler(Grid.Unlocked msg)
    {
      // A partial unlock changes nothing for matching, so only a complete unlock re-tests the
      // cell.
      if (!msg.Completely)
      {
        return;
      }

      var tile = grid.GetTile(msg.Cell);
      if (tile is ColorTile && grid.IsActive(tile.Cell))
      {
        var result = tester.MatchTest(tile.Cell);
        if (result.Success)
        {
          result.GetTiles(cellsTempA);
          EntityPool<Match>.Spawn(result);
        }
      }
    }

    [Handler]
    void Handler(Match.BetterResultFound msg)
    {
      var match = EntityPool<Match>.Spawn(msg.MatchTestResult);
      // FastExecute is set on the new match right after it is spawned from the better result.
      match.FastExecute = true;
    }

    [Handler]
    bool Handler(MatchTestAllQuery qry)
    {
      qry.Matched = MatchTestAll();
      return true;
    }

    [Handler]
    void Handler(BombTile.BurstSelf msg)
    {
      if (msg.Tile != null && msg.Tile.BombType != BombType.Cube)
      {
        msg.Tile.Use();
        Bomb.Spawn(this, msg.Tile.BombType, msg.Tile.Cell);
      }
    }

    [RequestHandler(FlowControl.Step.Shuffle)]
    IEnumerator Handler(FlowControl.FlowControlRequest req)
    {
      // The loop runs while a shuffle is forced or the adviser update returns false. Input stays
      // off while it runs. After shuffles 0, 1 and 2, a fourth entry sees shuffleCount 3 and
      // finishes the stage as stuck.
      var shuffleCount = 0;
      while (ForceShuffle || !adviser.UdpateAdviseInfo())
      {
        ForceShuffle = false;
        // 3번 셔플하는데도 매칭이 안되면 게임 실패
        StageInputModule.IsEnabled = false;
        if (shuffleCount > 2)
        {
          yield return Exitable.Dispatch(new StageFinishDirect.DirectFinishCall { FailedByStuck = true });
          req.Control = FlowControl.Control.Stop;
          yield return Exit.Reply(req);
        }

        // When the stuck call is handled, the shuffle waits for DrawStuckEnd before moving any
        // tiles.
        if (new StageCanvasController.DrawStuckCall().Dispatch())
        {
          yield return WaitFor.Message<StageCanvasController.DrawStuckEnd>();
        }

        Shuffle();
        // The count rises only after the board reports Stabled, so each pass checks the adviser
        // against a settled board.
        yield return WaitFor.Message<Stage.Stabled>();
        shuffleCount++;
      }

      // 만약 셔플을 1번이라도 했으면 입력을 다시 받게 해준다
      if (shuffleCount > 0)
      {
        // Input is re-enabled only if at least one shuffle ran. Any matches left by the shuffle
        // are spawned, and the flow is then reset instead of continued.
        StageInputModule.IsEnabled = true;

        if (MatchTestAll())
        {
          req.Control = FlowControl.Control.Reset;
        }
      }
      yield return Exit.Reply(req);
    }

    #region Static Method

    /// <summary>
    /// Returns true only for a ColorTile destroyed with DestroyType.Match.
    /// </summary>
    public static bool IsColorTileDestroyedByMatch(Tile tile, DestroyType destoryType)
    {
      // 컬러 타일은 매치에 의해 파괴된 경우에는 타일이 파괴된 것으로 본다
      if (tile is ColorTile && destoryType == DestroyType.Match)
        return true;

      return false;
    }

    /// <summary>
    /// Returns true only for a ColorTile destroyed with DestroyType.Bomb.
    /// </summary>
    public static bool IsColorTileDestroyedByBomb(Tile tile, DestroyType destoryType)
    {
      // 컬러 타일은 봄에 의해 파괴된 경우에는 타일이 파괴된 것으로 본다
      if (tile is ColorTile && destoryType == DestroyType.Bomb)
        return true;

      return false;
    }

    /// <summary>
    /// Horizontal and Vertical bomb tiles count as rockets. Any other tile, including null, gives
    /// false.
    /// </summary>
    public static bool IsRocketTile(Tile tile)
    {
      var bombTile = tile as BombTile;
      if (bombTile != null)
      {
        if (bombTile.BombType == BombType.Horizontal || bombTile.BombType == BombType.Vertical)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns true for a color tile or a cube bomb tile, and only when the destroy type is Bomb
    /// and the ordering entity is a CubeBomb.
    /// </summary>
    public static bool IsColorTileDestoryedByCube(Tile tile, EntityBase orderEntity , DestroyType destoryType)
    {
      // 큐브인 경우에만 타일을 파괴
      if (destoryType != DestroyType.Bomb || !(orderEntity is CubeBomb))
        return false;

      if(tile is ColorTile)
        return true;

      var bombTile = tile as BombTile;
      if (bombTile != null)
      {
        if (bombTile.BombType == BombType.Cube)
          return true;
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Returns false as soon as any color tile already forms a match, and true if none does. Each
    /// column is scanned from its highest y downwards: with Size.y 9, cellY 0 gives y 8.
    /// </summary>
    public bool CheckMatch(bool allowNotActive = false)
    {
      for (int cellX = 0; cellX < grid.Size.x; cellX++)
      {
        for (int cellY = 0; cellY < grid.Size.y; cellY++)
        {
          var cell = new PointI(cellX, grid.Size.y - 1 - cellY);
          var tile = grid.GetTile<ColorTile>(cell, allowNotActive);
          if (tile == null)
          {
            continue;
          }

          if (IsMatchable(cell))
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Uses the same scan order as CheckMatch, with any tile kind. It returns true on the first
    /// cell where TestCell finds a move.
    /// </summary>
    public bool AnyPlayable(bool allowNotActive = false)
    {
      for (int cellX = 0; cellX < grid.Size.x; cellX++)
      {
        for (int cellY = 0; cellY < grid.Size.y; cellY++)
        {
          var cell = new PointI(cellX, grid.Size.y - 1 - cellY);
          var tile = grid.GetTile(cell, allowNotActive);
          if (tile == null)
          {
            continue;
          }

          if (TestCell(cell, allowNotActive))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Each check rejects in turn: inactive, blocked in stage data, then locked. Only after these
    /// does the tile's own IsSwapable decide, and an empty cell passes.
    /// </summary>
    public bool IsSwapable(PointI cell)
    {
      if (!grid.IsActive(cell))
      {
        return false;
      }

      if (stageData.IsBlocked(cell))
      {
        return false;
      }

      if (grid.IsLocked(cell))
      {
        return false;
      }

      var tile = grid.GetTile(cell);

      if (tile == null)
      {
        return true;
      }

      return tile.IsSwapable();
    }

    /// <summary>
    /// Every match found in the active area is spawned as a Match entity. The return value tells
    /// whether there was at least one.
    /// </summary>
    public bool MatchTestAll()
    {
      var matchResults = tester.MatchTest(grid.ActiveArea);

      foreach (var matchResult in matchResults)
      {
        matchResult.GetTiles(cellsTempA);
        EntityPool<Match>.Spawn(matchResult);
      }

      return matchResults.Count > 0;
    }

    /// <summary>
    /// Repeats ShuffleOnce up to StageShuffleRetryLimit times and stops on the first arrangement
    /// where AnyPlayable is true. With a limit of 0, no shuffle runs and isShuffleOk stays false.
    /// </summary>
    public void Shuffle()
    {
      int shuffleTryCount = 0;
      bool isShuffleOk = false;

      while (shuffleTryCount < Model.StageOptions.StageShuffleRetryLimit)
      {
        shuffleTryCount++;
        
        ShuffleOnce();
        if (AnyPlayable())
        {
          isShuffleOk = true;
          break;
        }
      }

      if (!Scouter.IsActive())
      {
        Debug.LogFormat("Shuffle try count = {0}", shuffleTryCount);
      }

      // Under the Scouter, a failed shuffle is reported and no effect or message follows.
      // Otherwise the last arrangement is shown even when it has no move.
      if (Scouter.IsActive() && !isShuffleOk)
      {
        var scouter = GameSystem.FindModule<Scouter>();
        scouter.ShuffleFailed();
        return;
      }

      ShuffleEffect();

      new Shuffled().Dispatch();
      SoundModule.PlaySound(SHUFFLE_SOUND);
    }

    /// <summary>
    /// Called after grid.Swap, so the `to` cell already holds the tile that started in `from`.
    /// </summary>
    void Swap(PointI from, PointI to, bool isDevMode = false)
    {
      var toTile = grid.GetTile(to);
      var fromTile = grid.GetTile(from);

      if (toTile != null)
      {
        toTile.Swap();
      }

      if (fromTile != null)
      {
        fromTile.Swap(false);
      }

      SoundModule.PlaySound(MOVE_SOUND);

      swappedMsg.To = to;
      swappedMsg.From = from;
      swappedMsg.IsDevMode = isDevMode;
      swappedMsg.Dispatch();
    }

    /// <summary>
    /// Called when the grid is in its original layout, so each tile is still in its starting cell.
    /// </summary>
    void SwapFail(PointI from, PointI to)
    {
      var fromTile = grid.GetTile(from);
      var toTile = grid.GetTile(to);

      if (fromTile != null)
      {
        fromTile.SwapFail(to);
      }

      if (toTile != null)
      {
        toTile.SwapFail(from, false);
      }

      SoundModule.PlaySound(MOVE_SOUND);

      swapFailedMsg.From = from;
      swapFailedMsg.To = to;
      swapFailedMsg.Dispatch();
    }

    /// <summary>
    /// Only the source tile plays feedback, and no sound is played.
    /// </summary>
    void MoveFail(PointI from, PointI to)
    {
      var tile = grid.GetTile(from);
      if (tile != null)
      {
        tile.MoveFail(to);
      }

      moveFailedMsg.From = from;
      moveFailedMsg.To = to;
      moveFailedMsg.Dispatch();
    }

    /// <summary>
    /// Color and bomb tiles go back to their own pools. Any other tile kind is only cleaned up.
    /// </summary>
    void DespawnTile(Tile tile)
    {
      var color = tile as ColorTile;
      if (color != null)
      {
        ColorTile.Despawn(color);
        return;
      }

      var bomb = tile as BombTile;
      if (bomb != null)
      {
        BombTile.Despawn(bomb);
        return;
      }

      tile.Cleanup();
    }

    /// <summary>
    /// A cube result wins outright and is executed first. Overlapping results execute only the one
    /// Compare ranks higher: B wins when Compare returns 0 or less. Otherwise both run, with the
    /// non-bomb result first when only A is a bomb.
    /// </summary>
    void ExecuteResult(MatchTestResult resultA, MatchTestResult resultB)
    {
      resultA.GetTiles(cellsTempA);
      resultB.GetTiles(cellsTempB);

      if (resultA.IsBombTile && resultA.BombType == BombType.Cube)
      {
        SpawnMatchOrBomb(resultA, resultB);
      }
      else if (resultB.IsBombTile && resultB.BombType == BombType.Cube)
      {
        SpawnMatchOrBomb(resultB, resultA);
      }
      else if (cellsTempA.Count > 0 && cellsTempB.Count > 0 && cellsTempA.Intersect(cellsTempB).Any())
      {
        if (resultA.Compare(resultB) > 0)
        {
          SpawnMatchOrBomb(resultA, resultB);
        }
        else
        {
          SpawnMatchOrBomb(resultB, resultA);
        }
      }
      else
      {
        if (resultA.IsBombTile && !resultB.IsBombTile)
        {
          if (cellsTempB.Count > 0)
          {
            SpawnMatchOrBomb(resultB, resultA);
          }
          
          if (cellsTempA.Count > 0)
          {
            SpawnMatchOrBomb(resultA, resultB);
          }
        }
        else
        {
          if (cellsTempA.Count > 0)
          {
            SpawnMatchOrBomb(resultA, resultB);
          }

          if (cellsTempB.Count > 0)
          {
            SpawnMatchOrBomb(resultB, resultA);
          }
        }
      }
    }

    /// <summary>
    /// The bomb tile is fetched even if inactive. IsUsed stops a second trigger when both results
    /// point at the same bomb.
    /// </summary>
    void SpawnMatchOrBomb(MatchTestResult result, MatchTestResult otherResult)
    {
      if (result.IsBombTile)
      {
        var tile = grid.GetTile<BombTile>(result.Origin, false); // 매칭이 일어나기 전에 폭탄타일은 지우지 않으니까 허용해준다 
        if (tile.IsUsed)
        {
          return;
        }

        tile.Use();

        var colorTile = grid.GetTile<ColorTile>(otherResult.Origin, false);

        // A cube takes its color from the tile at the other result's origin. Without a color tile
        // there, it fires as a plain cube-type bomb.
        if (tile.BombType == BombType.Cube && colorTile != null)
        {
          Bomb<CubeBomb>.Spawn(this, tile.Cell, colorTile.TileColor, otherResult);
        }
        else
        {
          Bomb.Spawn(this, tile.BombType, tile.Cell);
        }

      }
      else
      {
        EntityPool<Match>.Spawn(result);
      }
    }

    void SpawnBombTile(Match match)
    {
      // A match with BombType None leaves no tile. Any other type deploys a new bomb tile at the
      // match origin.
      var bombType = match.BombType;
      if (bombType != BombType.None)
      {
        var tile = BombTile.Spawn(bombType);
        tile.Deploy(match.Origin);
      }
    }

    void DespawnMatch(Match match)
    {
      EntityPool<Match>.Despawn(match);
    }

    void SpawnBomb(BombTile bombTile, BombTile otherBombTile)
    {
      // The combine message is dispatched and both tiles are marked used before any bomb spawns.
      // The voice plays only when neither tile is a cube.
      SoundModule.PlaySound(MOVE_SOUND);

      combineBombMsg.Tile = bombTile;
      combineBombMsg.Other = otherBombTile;
      combineBombMsg.Dispatch();

      bombTile.Use();
      otherBombTile.Use();

      if (bombTile.BombType != BombType.Cube && otherBombTile.BombType != BombType.Cube)
      {
        StageDirectorModule.PlayVoice("Wow");
      }

      // 복합
      if (bombTile.BombType == BombType.Cube && otherBombTile.BombType == BombType.Cube)
      {
        Bomb<NewClearBomb>.Spawn(this, bombTile.Cell, otherBombTile.Cell);
        return;
      }

      if (bombTile.BombType == BombType.Cube || otherBombTile.BombType == BombType.Cube)
      {
        Bomb<CombinedCubeBomb>.Spawn
        (
          this, 
          bombTile.Cell, 
          otherBombTile.Cell, 
          bombTile.BombType == BombType.Cube ? otherBombTile.BombType : bombTile.BombType
        );
        return;
      }

      if (bombTile.BombType == BombType.Homing && otherBombTile.BombType == BombType.Homing)
      {
        Bomb<MultiHomingBomb>.Spawn(this, bombTile.Cell, otherBombTile.Cell);
        return;
      }

      if (bombTile.BombType == BombType.Homing || otherBombTile.BombType == BombType.Homing)
      {
        Bomb<CombinedHomingBomb>.Spawn
        (
          this, 
          bombTile.Cell, 
          otherBombTile.Cell, 
          bombTile.BombType == BombType.Homing ? otherBombTile.BombType : bombTile.BombType
        );
        return;
      }

      if (bombTile.BombType == BombType.Round && otherBombTile.BombType == BombType.Round)
      {
        Bomb<DoubleRoundBomb>.Spawn(this, bombTile.Cell, otherBombTile.Cell);
        return;
      }

      // Round with any non-round partner that reaches this point gives a LargeCrossBomb.
      if (bombTile.BombType == BombType.Round || otherBombTile.BombType == BombType.Round)
      {
        Bomb<LargeCrossBomb>.Spawn(this, bombTile.Cell, otherBombTile.Cell);
        return;
      }

      // Any pair of Horizontal and Vertical tiles, in either order, gives a CrossBomb.
      if (bombTile.BombType == BombType.Horizontal && otherBombTile.BombType == BombType.Horizontal ||
          bombTile.BombType == BombType.Vertical && otherBombTile.BombType == BombType.Vertical ||
          bombTile.BombType == BombType.Horizontal && otherBombTile.BombType == BombType.Vertical ||
          bombTile.BombType == BombType.Vertical && otherBombTile.BombType == BombType.Horizontal)
      {
        Bomb<CrossBomb>.Spawn(this, bombTile.Cell, otherBombTile.Cell);
      }

    }

    #region Shuffle

    void ShuffleOnce()
    {
      // 셔플
      EntitySystem.GetSnapshotList(tileBuffer);

      // 조각이 없다 = 컬러 타일이 없다는 뜻
      if (tileBuffer.IsEmpty())
      {
        Debug.LogWarning("컬러 타일 없음");
        return;
      }

      // Inactive tiles are removed, so they neither move nor give up their cells.
      tileBuffer.RemoveAll(tile => !tile.IsActive());

      // try move tiles
      if (tileBuffer.Count == 0)
      {
        Debug.LogWarning("옮길 수 있는 타일이 없음");
        return;
      }

      var cells = new List<PointI>();
      // Every cell is locked and emptied before any tile is placed, so no placement lands on a
      // cell still held by another shuffled tile.
      foreach (var piece in tileBuffer)
      {
        cells.Add(piece.Cell);
        grid.Lock(piece.Cell, this, false);
        grid.Unoccupy(piece);
      }

      // The tiles are reassigned to a random permutation of their own cells, so the set of
      // occupied cells stays the same and only the grid model changes.
      cells.Shuffle();

      for (int i = 0; i < tileBuffer.Count; i++)
      {
        grid.Occupy(tileBuffer[i], cells[i]);
        grid.Unlock(cells[i], this, false);
      }

      tileBuffer.Clear();
    }

    void ShuffleEffect()
    {
      // 셔플
      EntitySystem.GetSnapshotList(tileBuffer);

      // 조각이 없다 = 컬러 타일이 없다는 뜻
      if (tileBuffer.IsEmpty())
      {
        Debug.LogWarning("컬러 타일 없음");
        return;
      }

      tileBuffer.RemoveAll(tile => !tile.IsActive());

      if (tileBuffer.Count == 0)
      {
        Debug.LogWarning("옮길 수 있는 타일이 없음");
        return;
      }

      // Pending swap matches are cleared before the tiles are relocated to their new cells.
      swapMatchRemover.RemoveAll();

      for (int i = 0; i < tileBuffer.Count; i++)
      {
        tileBuffer[i].Relocate();
      }

      tileBuffer.Clear();
    }
    #endregion

    /// <summary>
    /// True when the tile in this cell matches in place, without any swap.
    /// </summary>
    bool IsMatchable(PointI cell)
    {
      return tester.MatchTest(cell).Success;
    }

    /// <summary>
    /// Non-cube bombs always count as playable. A cube needs a swapable color or bomb neighbor. A
    /// color tile tries swaps in all four directions plus Test(cell, cell), which swaps the cell
    /// with itself and so tests the current layout.
    /// </summary>
    bool TestCell(PointI cell, bool allowNotActive)
    {
      var tile = grid.GetTile(cell, allowNotActive);

      if (tile == null || !tile.IsSwapable())
      {
        return false;
      }

      var bombTile = tile as BombTile;

      if (bombTile != null)
      {
        if (bombTile.BombType == BombType.Cube)
        {
         
          if (CubeTest(cell.NextTop, allowNotActive) ||
              CubeTest(cell.NextRight, allowNotActive) ||
              CubeTest(cell.NextBottom, allowNotActive) ||
              CubeTest(cell.NextLeft, allowNotActive) )
          {
            return true;
          }
        }
        else
        {
          // 폭탄타일은 단독으로도 터지기 때문에 항상 true
          return true;
        }
      }
      else if (tile is ColorTile)
      {
        if (Test(cell, cell.NextTop, allowNotActive) ||
            Test(cell, cell.NextRight, allowNotActive) ||
            Test(cell, cell.NextBottom, allowNotActive) ||
            Test(cell, cell.NextLeft, allowNotActive) ||
            Test(cell, cell, allowNotActive))
        {
          return true;
        }
      }

      return false;
    }

    bool Test(PointI cell, PointI to, bool allowNotActive)
    {
      // 셔플일때는 비활성 타일도 받는다
      if (!allowNotActive && !grid.IsActive(to) || (allowNotActive && stageData.IsMufflerCell(to)) || stageData.IsBlocked(to))
      {
        return false;
      }

      var tile = grid.GetTile(to, allowNotActive);
      if (tile != null)
      {
        if (!tile.IsSwapable())
        {
          return false;
        }
      }

      // The trial swap is undone before returning, so the grid model is unchanged. An empty target
      // still counts, so moving into an empty cell can be a move.
      grid.Swap(cell, to);
      var result = tester.MatchTest(to, allowNotActive);
      grid.Swap(cell, to);

      return result.Success;
    }

    /// <summary>
    /// Unlike Test, an empty neighbor gives false, because the cube needs a tile to combine with.
    /// </summary>
    bool CubeTest(PointI to, bool allowNotActive)
    {
      if (!allowNotActive && !grid.IsActive(to) || (allowNotActive && stageData.IsMufflerCell(to)) || stageData.IsBlocked(to))
      {
        return false;
      }

      var tile = grid.GetTile(to, allowNotActive);
     
      if (tile != null)
      {
        if (!tile.IsSwapable())
        {
          return false;
        }

        if (tile is ColorTile || tile is BombTile)
        {
          return true;
        }
      }

      return false;
    }

    void PlayMatchSound(BombType bombType)
    {
      // The match sound always plays. The bomb-create sound is added only when the match makes a
      // bomb.
      SoundModule.PlaySound("ElementMatch_comp");
      if (bombType != BombType.None)
      {
        SoundModule.PlaySound(BOMB_CREATE_SOUND);
      }
    }

    void TriggerMatchHaptic(BombType bombType)
    {
      // Selection haptic for a plain match, DeployBomb when the match makes a bomb.
      HapticModule.TriggerHaptic(bombType == BombType.None ? HapticType.Selection : HapticType.DeployBomb);
    }

    #region DEV
    [DevCommand("MT STAGE", "스테이지 다시 섞기")]
    void ShuffleNow()
    {
      Debug.Log("스테이지 다시 섞기");
      new DebugMenuCanvasController.CloseCall().Dispatch();
      // Sets the force flag before requesting flow control, so the shuffle step loop runs even if
      // a move exists.
      ForceShuffle = true;
      new FlowControl.DoFlowControlCall().Dispatch();
    }

    #endregion
  }
}
