/*
 * Runs the stage entry sequence and places the starting bombs on the board. Setup resets the
 * booster result flags and starts one coroutine. In scouter mode that coroutine places boosters at
 * once. Otherwise it shows the summary dialog, scrolls the camera from the last scene back to the
 * first, and then places boosters. When a tutorial is still pending, placement is deferred until a
 * DelayedDeployBoosters message arrives, with isDelayedBoosterDeploy linking the two paths.
 * BoosterUsed, BoosterApplied, IsBoosterDeployed and IsNoBooster hold the outcome for other code
 * to read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using Dest.Math;
using MT.Model;
using UnityEngine;



namespace MT
{

  /// <summary>
  /// 스테이지 진입 연출.
  /// </summary>
  public class StageEnterDirect : ResettableEntity
  {
    #region InjectReferences
    [Injection] private Stage stage;

    [Injection] private Grid grid;

    [Injection] private StageData stageData;

    [Injection] private Adviser adviser;

    [Injection] private StageTutorial stageTutorial;

    [Injection] private StageCameraController cameraController;

    [Injection] private StageDirectorModule stageDirectorModule;

    [Injection] private ToyModule toyModule;

    /// <summary>
    /// Its sortingOrder plus one is used to draw the partner character above dialogs.
    /// </summary>
    [SceneObject("UIRoot/DialogCanvas")] private Canvas dialogCanvas;
    #endregion

    #region Variables

    /// <summary>
    /// 부스터 배치 시 재생하는 사운드.
    /// </summary>
    const string ADD_BOOSTER_SOUND = "Boost2";

    /// <summary>
    /// 목표 시작을 알리는 사운드 id
    /// </summary>
    const string SHOW_STAGE_OBJECTIVE_START_SOUND = "level_task_start";

    /// <summary>
    /// 목표 종료을 알리는 사운드 id
    /// </summary>
    const string SHOW_STAGE_OBJECTIVE_END_SOUND = "level_task_close";

    /// <summary>
    /// 스테이지 요약 정보 표시 시 재생하는 사운드.
    /// </summary>
    const string STAGE_START_SOUND = "Match3Target_jingle";
    #endregion


    /// <summary>
    /// Dispatched once the camera has its starting position: before the summary dialog, or right
    /// after input is enabled in scouter mode.
    /// </summary>
    public class StageEnterBegin : MessageBase
    {
    }


    /// <summary>
    /// Runs the booster placement that was deferred; it has no effect unless StageEnterChore set
    /// isDelayedBoosterDeploy.
    /// </summary>
    public class DelayedDeployBoosters : MessageBase
    {
    }


    /// <summary>
    /// Holds the running entry coroutine started by EnterStage.
    /// </summary>
    [Managed] Chore enterStageChore;

    /// <summary>
    /// Indexed by booster slot 0–2; true when the slot was applied and is not marked infinite,
    /// meaning it was consumed.
    /// </summary>
    public bool[] BoosterUsed { get; protected set; }

    /// <summary>
    /// Indexed by booster slot 0–2; true once that slot's bombs were placed, whether or not the
    /// booster is infinite.
    /// </summary>
    public bool[] BoosterApplied { get; protected set; }

    /// <summary>
    /// Set at the end of DeployBoosters when a preselected booster was in play, or directly when
    /// the stage has BoosterNotAvailable.
    /// </summary>
    public bool IsBoosterDeployed { get; protected set; }

    /// <summary>
    /// Set when no preselected booster was chosen; in that case DeployBoosters returns early and
    /// IsBoosterDeployed stays false.
    /// </summary>
    public bool IsNoBooster { get; protected set; }


    #region Protecteds

    /// <summary>
    /// The arrays must exist before the entry coroutine starts, because DeployBoosters writes into
    /// them; three slots match UseBooster1 to UseBooster3.
    /// </summary>
    protected override bool OnSetup()
    {
      BoosterUsed = new bool[3] { false, false, false };
      BoosterApplied = new bool[3] { false, false, false };

      EnterStage();
      return true;
    }


    protected override void OnCleanup()
    {
      BoosterApplied = null;
      BoosterUsed = null;
      IsBoosterDeployed = false;
      IsNoBooster = false;
    }
    #endregion




    #region Privates
    /// <summary>
    /// Only the summary dialog closing matters here: the close sound plays, then after 0.5 game
    /// seconds the stage BGM starts.
    /// </summary>
    [Handler]
    IEnumerator Handler(Dialog.Closing msg)
    {
      if (msg.Dialog is StageSummaryDialog)
      {
        SoundModule.PlaySound(SHOW_STAGE_OBJECTIVE_END_SOUND, 1f, 0.2f);

        yield return WaitFor.GameSeconds(0.5f);

        SoundModule.PlayBGM(stageData.PlayInfo.GetStageBGMName());
      }
    }

    /// <summary>
    /// Reports how many target cells were collected; it is dispatched only in scouter mode.
    /// </summary>
    public class VerifiedBoosterTargetsCount : MessageBase
    {
      public int Count;
    }

    /// <summary>
    /// Set when placement is postponed for a tutorial; DeployBoosters clears it first, so a
    /// repeated message does nothing.
    /// </summary>
    bool isDelayedBoosterDeploy = false;
    [Handler]
    IEnumerator Handler(DelayedDeployBoosters msg)
    {

      if (!isDelayedBoosterDeploy)
      {
        yield break;
      }

      // Pausing, hiding the adviser and disabling input keep the player from acting while bombs
      // appear; all three are restored afterwards.
      stage.IsPaused = true;

      adviser.SetActive(false);

      StageInputModule.IsEnabled = false;
      yield return DeployBoosters();

      stage.IsPaused = false;

      adviser.SetActive(true);
      StageInputModule.IsEnabled = true;
    }


    /// <summary>
    /// Chooses between the instant scouter entry and the full entry sequence, then starts the
    /// matching coroutine.
    /// </summary>
    void EnterStage()
    {

      if (Scouter.IsActive())
      {
        // 스카우터모드일때는 바로 컨트롤할수 있도록.

        Vector2 cameraOffset = (new Vector2(11f, 9f) - Vector2.one) / 2f;
        cameraController.Set(stageData.Scenes.First().Origin.ToVector2() + cameraOffset);
        StageInputModule.IsEnabled = true;
        new StageEnterBegin().Dispatch();
        grid.SetActiveArea(stageDirectorModule.SceneIndex);
        enterStageChore = Chore.Execute(ScouterEnterChore);
      }
      else
      {
        // Clears the town-side cleared flags before this stage begins.
        TownPopupSequenceModule.IsMainStageCleared = false;
        TownPopupSequenceModule.IsRunwayStageCleared = false;

        if (stageData.PlayInfo.Group == "Main")
        {
          // The stage number is appended after a literal zero, so stage 3 gives "Stage_03_Start"
          // and stage 12 gives "Stage_012_Start".
          toyModule.SendFunnel(string.Format("Stage_0{0}_Start", stageData.PlayInfo.StageNumber));
          if (stageData.PlayInfo.LevelTestAb != null)
          {
            toyModule.SendFunnel(stageData.PlayInfo.LevelTestAb.Funnel + "_Start");
          }
        }

        enterStageChore = Chore.Execute(StageEnterChore);
      }
    }


    /// <summary>
    /// Stage.IsPaused is never set to true on this path; boosters are placed straight away and
    /// StageEntered follows 0.1 s later.
    /// </summary>
    IEnumerator ScouterEnterChore()
    {
      yield return DeployBoosters();
      stage.IsPaused = false;
      new StageDirectorModule.StageEntered().DelayedDispatch(0.1f);
    }


    IEnumerator StageEnterChore()
    {
      stage.IsPaused = true;
      Vector2 size;
      // Multi-scene stages, or stages whose scene is offset from zero, use the full 11×9 view.
      // Otherwise the view is clamped to the stage, e.g. an 8×12 stage gives 8×9 and an offset of
      // (3.5,4).
      if (stageData.Scenes.Count > 1 ||
        stageData.Scenes[0].Origin != PointI.Zero)
      {
        size.x = 11;
        size.y = 9;
      }
      else
      {
        size.x = Mathf.Min(stageData.Size.x, 11);
        size.y = Mathf.Min(stageData.Size.y, 9);
      }
      
      
      Vector2 cameraOffset = (size - Vector2.one) / 2f;
      // The camera starts on the last scene, because the loop below scrolls back toward scene 0.
      Vector2 initialCameraPos = stageData.Scenes.Last().Origin.ToVector2();

      cameraController.Set(initialCameraPos + cameraOffset);


      StageInputModule.IsEnabled = false;


      // Takes at most two objectives; a missing one becomes a default ObjectiveInfo, so the dialog
      // always receives two values.
      ObjectContainer<Objective> objectiveContainer = EntitySystem.GetContainer<Objective>();
      Objective objective1 = objectiveContainer.ElementAtOrDefault(0);
      Objective objective2 = objectiveContainer.ElementAtOrDefault(1);
      ObjectiveInfo objectiveInfo1 = objective1 == null ? new ObjectiveInfo() : objective1.Info;
      ObjectiveInfo objectiveInfo2 = objective2 == null ? new ObjectiveInfo() : objective2.Info;

      new StageEnterBegin().Dispatch();

      // If a screen transition is still showing, wait one frame, allow input blocking, and wait
      // for the transition to finish before the dialog opens.
      if (TransitionManager.OnTransition)
      {
        yield return WaitFor.Update();
        InputBlockModule.Allow(true);
        yield return TransitionManager.TransitionOffWithWaiting();
      }

      StageSummaryDialog summaryDialog
        = StageSummaryDialog.Show(
          objectiveInfo1,
          objectiveInfo2,
          stageData.PlayInfo.IsDifficultStage(),
          DialogOptions.AutoClose | DialogOptions.NoBackground);

      SoundModule.PlaySound(STAGE_START_SOUND);
      SoundModule.PlaySound(SHOW_STAGE_OBJECTIVE_START_SOUND);

      new UICharacterEffect.Show
      {
        ShowLeftForce = true,
        ShowRight = false,
        LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
        LeftAnimation = CharacterAnimation.AnimType.Yes,
        LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
        SortingOrder = dialogCanvas.sortingOrder + 1,
      }.Dispatch();

      // Timing: the summary stays for SummaryDisplayTime, the character hides 0.3 s after the
      // dialog closes, then StageStartDelay passes before scrolling.
      yield return WaitFor.Seconds(StageOptions.SummaryDisplayTime);
      summaryDialog.Close();

      yield return WaitFor.Seconds(0.3f);

      new UICharacterEffect.Hide().Dispatch();

      yield return WaitFor.Seconds(StageOptions.StageStartDelay);

      Vector2 prevDir = Vector2.zero;
      if (stageData.Scenes.Count > 1)
      {
        yield return WaitFor.Seconds(1.5f);
      }

      // Walks from the second-to-last scene down to scene 0. With three scenes the camera starts
      // at scene 2 and moves to 1, then to 0. With a single scene the loop does not run.
      for (int i = stageData.Scenes.Count - 2; 0 <= i; i--)
      {
        Vector2 prevPosition = initialCameraPos;
        initialCameraPos = stageData.Scenes[i].Origin.ToVector2();

        Vector2 newDir = (initialCameraPos - prevPosition).normalized;

        // The turn delay is skipped on the first move and added only when the direction changes,
        // e.g. scrolling right and then down.
        if (i < stageData.Scenes.Count - 2 && !prevDir.Approximately(newDir))
        {
          yield return WaitFor.Seconds(StageOptions.ScrollTurnDelay);
        }

        prevDir = newDir;
        var newPos = initialCameraPos + cameraOffset;
        // Duration is distance divided by ScrollSpeed, so every leg scrolls at the same speed.
        var duration = Vector2.Distance(cameraController.CellPos, newPos) / StageOptions.ScrollSpeed;

        SoundModule.PlaySound("ScreenShiftWind");

        cameraController.Move(stageData.Scenes[i].Origin, cameraOffset, duration);
        // Each leg waits for the camera to report completion before the next one starts.
        yield return WaitFor.Message<StageCameraController.MoveCompleted>();
      }


      // The active area is set after scrolling, so grid.IsActive in DeployBoosters uses the
      // current scene.
      grid.SetActiveArea(stageDirectorModule.SceneIndex);

      // Stages without boosters are marked as deployed without placing anything.
      if (EnumEx.HasFlag(stageData.PlayInfo.Specialty, StageSpecialty.BoosterNotAvailable))
      {
        IsBoosterDeployed = true;
      }
      else
      {
        // 튜토리얼 체크
        if (stageTutorial.HasNextTutorial())
        {
          // A pending tutorial postpones placement until a DelayedDeployBoosters message arrives.
          isDelayedBoosterDeploy = true;
        }
        else
        {
          yield return DeployBoosters();
        }
      }

      // 보드 배치가 끝날때까지 멈춰있음.
      stage.IsPaused = false;
      adviser.SetActive(true);
      
      StageInputModule.IsEnabled = true;

      new StageDirectorModule.StageEntered().Dispatch();
    }

    /// <summary>
    /// Shuffles the source list in place, then appends only active cells. Order within a category
    /// is random, but categories keep the order in which they are appended.
    /// </summary>
    void AppendActiveCells(List<PointI> targetList, List<PointI> fromList)
    {
      Dest.Math.Util.Shuffle(fromList);
      foreach (var cell in fromList)
      {
        if (grid.IsActive(cell))
        {
          targetList.Add(cell);
        }
      }
    }

    /// <summary>
    /// 부스터를 "구멍" 이외의 영역에 배치한다.
    /// </summary>
    /// <returns></returns>
    IEnumerator DeployBoosters()
    {
      isDelayedBoosterDeploy = false;
      // 구멍이나 장애물로 인해 부스터 배치가 어려우면. 부스터가 구멍/장애물 위에 배치될 수도 있도록 한다.
      List<PointI> verifiedboosterTargets = new List<PointI>();
      List<PointI> candidates = new List<PointI>();

      stageData.GetCells(CellType.Filled, candidates, true);
      AppendActiveCells(verifiedboosterTargets, candidates);

      stageData.GetCells(CellType.Empty, candidates, true);
      AppendActiveCells(verifiedboosterTargets, candidates);

      stageData.GetCells(CellType.Color, candidates, true);
      stageData.GetCells(CellType.Group, candidates);
      AppendActiveCells(verifiedboosterTargets, candidates);

      stageData.GetCells(CellType.FilledLock, candidates, true);
      AppendActiveCells(verifiedboosterTargets, candidates);


      // Too few cells is only logged; placement continues, and the loops below skip bombs once the
      // list is empty.
      if (verifiedboosterTargets.Count < 4)
      {
        Debug.LogError("부스터를 배치할 수 있는 위치가 4개 미만입니다. " + stageData.PlayInfo.StageFileName);
      }

      if (Scouter.IsActive())
      {
        new VerifiedBoosterTargetsCount() { Count = verifiedboosterTargets.Count }.Dispatch();
      }


      int stageRocket = stageData.PlayInfo.Rocket;
      int stageButterfly = stageData.PlayInfo.Butterfly;
      int stageBomb = stageData.PlayInfo.Bomb;
      int stageCube = stageData.PlayInfo.Cube;


      // A pending stage bonus either adds 3 or 5 actions (Turn3/Turn5) or adds one extra bomb of
      // its type. It is cleared and saved at once, so it is not applied again.
      if (BasicStorage.UseStageBonus)
      {
        if (BasicStorage.StageBonusType == BonusType.Turn3 || BasicStorage.StageBonusType == BonusType.Turn5)
        {
          yield return WaitFor.Seconds(0.5f);
          yield return stage.AddActionCount(BasicStorage.StageBonusType == BonusType.Turn5 ? 5 : 3);
        }

        if (BasicStorage.StageBonusType == BonusType.Rocket)
          stageRocket++;
        if (BasicStorage.StageBonusType == BonusType.Butterfly)
          stageButterfly++;
        if (BasicStorage.StageBonusType == BonusType.Bomb)
          stageBomb++;
        if (BasicStorage.StageBonusType == BonusType.Cube)
          stageCube++;

        BasicStorage.UseStageBonus = false;
        StorageModule.SaveNow<BasicStorage>();
      }


      // The half-second lead-in happens only when at least one stage-provided bomb will be placed.
      if (0 < stageRocket || 0 < stageButterfly || 0 < stageBomb || 0 < stageCube)
      {
        // 부스터 배치시간.
        yield return WaitFor.GameSeconds(0.5f);
      }


      // 로켓 배치.
      for (int i = 0; i < stageRocket; i++)
      {
        // Each bomb uses one target cell; an iteration with no cells left places nothing and does
        // not wait.
        if (0 < verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          DeployBomb(RandomEx.CoinToss() ? BombType.Rocket_H : BombType.Rocket_V, verifiedboosterTargets);
          Debug.LogFormat("로켓배치");
        }
      }

      // 나비 배치.
      for (int i = 0; i < stageButterfly; i++)
      {
        if (0 < verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          DeployBomb(BombType.Homing, verifiedboosterTargets);
          Debug.LogFormat("나비배치");
        }
      }

      // 폭탄 배치.
      for (int i = 0; i < stageBomb; i++)
      {
        if (0 < verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          DeployBomb(BombType.Round, verifiedboosterTargets);
          Debug.LogFormat("폭탄배치");
        }
      }
      // 큐브 배치.
      for (int i = 0; i < stageCube; i++)
      {
        if (0 < verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          DeployBomb(BombType.Cube, verifiedboosterTargets);
          Debug.LogFormat("큐브배치");
        }
      }

      // Preselected boosters are handled here; if none was chosen, control goes to the else branch
      // and IsNoBooster is set.
      if (stageData.PlayInfo.UseBooster1 || stageData.PlayInfo.UseBooster2 || stageData.PlayInfo.UseBooster3)
      {
        // 부스터 배치시간.
        yield return WaitFor.GameSeconds(0.5f);



        // Booster 1 places both a butterfly and a rocket, so it needs two cells; boosters 2 and 3
        // need one.
        if (stageData.PlayInfo.UseBooster1 && 2 <= verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          // 나비 배치.
          DeployBomb(BombType.Homing, verifiedboosterTargets);
          yield return WaitFor.GameSeconds(0.25f);
          // 로켓 배치.
          DeployBomb(RandomEx.CoinToss() ? BombType.Rocket_H : BombType.Rocket_V, verifiedboosterTargets);

          BoosterApplied[0] = true;
          // Infinite boosters are marked applied but not used.
          BoosterUsed[0] = !stageData.PlayInfo.InfiniteBooster1;
        }
        if (stageData.PlayInfo.UseBooster2 && 1 <= verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          DeployBomb(BombType.Cube, verifiedboosterTargets);

          BoosterApplied[1] = true;
          BoosterUsed[1] = !stageData.PlayInfo.InfiniteBooster2;
        }
        // After placing a Round bomb, the character plays its change animation. Then every Round
        // bomb still at level 1, including stage-provided ones, is raised one level with a pop-in
        // effect.
        if (stageData.PlayInfo.UseBooster3 && 1 <= verifiedboosterTargets.Count)
        {
          yield return WaitFor.GameSeconds(0.25f);
          DeployBomb(BombType.Round, verifiedboosterTargets);
          yield return WaitFor.GameSeconds(0.5f);
          new UICharacterEffect.Show
          {
            ShowLeftForce = true,
            ShowRight = false,
            LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
            LeftAnimation = CharacterAnimation.AnimType.Change5,
            LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
            SortingOrder = dialogCanvas.sortingOrder + 1,
          }.Dispatch();
          yield return WaitFor.GameSeconds(1.52f);

          SoundModule.PlaySound("BonusCreate");
          HapticModule.TriggerHaptic(HapticType.DeployBomb);

          foreach (var bomb in EntitySystem.Enumerable<BombTile>())
          {
            if (bomb.BombType == BombType.Round && bomb.Level == 1)
            {
              bomb.AddLevel(1);
              bomb.UpdateSprite();
              bomb.Animator.PlayPopIn();
              FXPlayer.PlayOneShot("FX/Prefab/Fx_bomb_change", Coordinates.CellToWorld(bomb.Cell), 1.5f);
            }
          }

          yield return WaitFor.GameSeconds(0.3f);

          new UICharacterEffect.Hide().Dispatch();
          
          yield return WaitFor.GameSeconds(1f);

          BoosterApplied[2] = true;
          BoosterUsed[2] = !stageData.PlayInfo.InfiniteBooster3;
        }
      }
      else
      {
        // Leaves before IsBoosterDeployed is set, so the two flags tell the "no booster" case
        // apart.
        IsNoBooster = true;
        yield break;
      }

      // Reached even if a chosen booster was skipped because too few cells remained.
      IsBoosterDeployed = true;
    }


    /// <summary>
    /// Takes and removes the first target cell, so callers must make sure the list is not empty.
    /// The cell stays locked while any existing tile is removed without a break effect and the bomb
    /// is spawned in its place.
    /// </summary>
    void DeployBomb(BombType bombType, List<PointI> verifiedboosterTargets)
    {
      PointI cell = verifiedboosterTargets[0];
      verifiedboosterTargets.RemoveAt(0);

      grid.Lock(cell, stage);

      // 타일의 경우 파괴연출 없이 즉시 파괴시킨다.
      Tile tile = grid.GetTile(cell);
      if (tile != null)
      {
        tile.Exile(stage);
      }

      // 폭탄 배치.
      var bomb = BombTile.Spawn(bombType);
      bomb.Deploy(cell);

      // 배치 이펙트.
      FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Coordinates.CellToWorld(cell), 0.5f);

      // 배치 사운드.
      SoundModule.PlaySound(ADD_BOOSTER_SOUND);

      HapticModule.TriggerHaptic(HapticType.DeployBomb);


      if (!Scouter.IsActive())
        Debug.LogFormat("DEPLOY BOOSTER {0}", bombType);

      grid.Unlock(cell, stage);
    }
    #endregion
  }
}
