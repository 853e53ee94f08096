/*
 * Runs the sequence after a stage is cleared, as a state machine that moves from Prepare through
 * BasicGoldReward, DeployBombs, UseBombs and DisplayResult to Ended. Each state is a set of [FSM]
 * methods keyed by BeginState, Updating or EndState, plus handlers that react to messages from the
 * result canvas, bombs and matches. Gold builds up in goldValue from the scattered base reward,
 * from each burst bomb and from bombs left at the end. The result canvas shows the total through
 * UpdateGold. In DisplayResult the total is reported and added to the piggy bank, and Ended sends
 * Completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using Dest.Math;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using MT.Protocol;
using Random = UnityEngine.Random;

namespace MT
{
	public class StageSuccessScenario : StageFinishScenario, IBombSpawnable, IResettableEntity
	{
		#region Messages

		public class Completed : MessageBase
		{
		}

		#endregion

		public enum State
		{
			Prepare,
			BasicGoldReward,
			DeployBombs,
			UseBombs,
			DisplayResult,
			Ended,
		}

		#region Injection

		[SceneObject("UIRoot/DialogCanvas")] private Canvas dialogCanvas;
		[SceneObject("2DRoot/Camera")] private Camera camera2D;
		[SceneObject("UIRoot/Camera")] private Camera cameraUI;

		[Injection] private SyncReportModule syncModule;
		[Injection] private ToyModule toyModule;
		[Injection] private StarStatus starStatus;
		[Injection] private PiggyBankModule piggyBankModule;
		[Injection] private StageData stageData;
		[Injection] private TurnCounter turnCounter;
		[Injection] private Grid grid;
		[Injection] private Stage stage;
		[Injection] private StageFinishDirect stageFinishDirect;
		[Injection] private TailorClassEventModule tailorClassEventModule;
		[Injection] private EventTicketStatus eventTicketStatus;

		#endregion

		private const string STAGE_CLEAR_SOUND = "LevelComplete_jingle";
		private const string STAGE_CLEAR_APPLAUSE_SOUND = "ClearApplause";
		private const string STAGE_BONUS_BGM = "StageBgm_Bonus";
		private const string BOMB_CREATE_SOUND = "BonusCreate";
		private const string STAGE_CLEAR_END_SOUND = "Match3WinLevel_jingle";

		/// <summary>
		/// Stage-number thresholds indexed by BombType value: a type is used for Main stages once
		/// the stage number reaches its entry, and index 0 is skipped by the loops in
		/// InitRandomDeployBombType.
		/// </summary>
		private static readonly int[] RANDOM_DEPLOY_BOMB_LEVEL = {
			int.MaxValue,
			4,
			2,
			2,
			3
		};

		/// <summary>
		/// Maps a Main stage number to the booster index whose dialog Ended shows while the
		/// tutorial is on.
		/// </summary>
		private static readonly Dictionary<int, int> FREE_BOOSTER_TUTORIAL = new Dictionary<int, int> {
			{ 13, 0 },
			{ 19, 1 },
			{ 22, 2 },
			{ 9, 3 },
		};

		private readonly FSM<State> fsm = new FSM<State>();

		private readonly StageResultCanvas resultCanvas = new StageResultCanvas();
		private readonly List<BombType> bombTypeList = new List<BombType>();
		/// <summary>
		/// Chores that run DeployRandomBomb, one per cell; it is cleaned up before each deploy pass
		/// and in OnCleanup.
		/// </summary>
		private List<Chore> bombDeployChores = new List<Chore>();
		/// <summary>
		/// Bombs announced by Bomb.Spawned and not yet burst; whatever is left here when UseBombs
		/// ends is still turned into gold.
		/// </summary>
		private readonly HashSet<Bomb> spawnedBombs = new HashSet<Bomb>();

		private bool IsSkippable => SyncResources.StageNumber >= StageOptions.ResultSkippableLevel;

		private int goldValue;
		/// <summary>
		/// Actions left when DeployBombs begins; it sets how many bombs are placed and is sent to
		/// FinishStage.
		/// </summary>
		private int remainActionCount;
		/// <summary>
		/// Counts matches that begin with a bomb type while in UseBombs.
		/// </summary>
		private int bombMatchCount;
		/// <summary>
		/// Event ticket count taken when Prepare begins, before the win count is added, so the
		/// tracker and result canvas start from the old value.
		/// </summary>
		private int lastEventTicketCount;

		public void Setup()
		{
			BeginSetup();

			// The machine starts in Prepare; later states are reached only through SwitchTo calls
			// and message handlers.
			fsm.Setup(this, State.Prepare);

			EndSetup();
		}

		protected override void OnCleanup()
		{
			Smart.Cleanup(ref bombDeployChores);

			fsm.Cleanup();

			resultCanvas.Cleanup();

			bombTypeList.Clear();
			spawnedBombs.Clear();
		}

		public override void Update()
		{
			fsm.Update();

			// The canvas is set up only partway through Prepare, so updating it earlier is
			// skipped.
			if (resultCanvas.IsInitialized) {
				resultCanvas.Update();
			}
		}

		[FSM]
		private void Prepare(BeginState e)
		{
			starStatus.SetTrackMode(false, SyncResources.Star);

			lastEventTicketCount = SyncResources.EventTicket;

			// StageFinishDirect 스테이지 종료를 알림.
			new StageFinishDirect.StageTotallyFinished {
				StageGroup = stageData.PlayInfo.Group,
				StageNumber = stageData.PlayInfo.StageNumber,
				FinishType = FinishType.Success,
			}.Dispatch();

			// Funnels and win counting apply only to the Main group; "Repeat" groups only raise
			// the runway flag.
			if (stageData.PlayInfo.Group == "Main") {
				toyModule.SendFunnel($"Stage_0{stageData.PlayInfo.StageNumber}_Complete");
				if (stageData.PlayInfo.LevelTestAb != null) {
					toyModule.SendFunnel($"{stageData.PlayInfo.LevelTestAb.Funnel}_Complete");
				}
			}

			BasicStorage.ContinuousStageFailed = 0;

			if (stageData.PlayInfo.Group == "Main") {
				TownPopupSequenceModule.IsMainStageCleared = true;
				// The event win is counted only when Scouter is inactive and the event is not yet
				// cleared; ticket tracking is turned off first so the change is not animated in
				// the HUD.
				if (!Scouter.IsActive() && tailorClassEventModule.IsEventOn()) {
					tailorClassEventModule.SetEventOn();
					if (!tailorClassEventModule.IsEventCleared()) {
						eventTicketStatus.SetTrackMode(false, lastEventTicketCount);
						tailorClassEventModule.AddWinCount();
					}
				}
			} else if (stageData.PlayInfo.Group.Contains("Repeat")) {
				TownPopupSequenceModule.IsRunwayStageCleared = true;
			}
		}

		[FSM]
		private IEnumerator Prepare(Updating e)
		{
			yield return WaitFor.GameSeconds(0.5f);

			SoundModule.StopBGM();
			SoundModule.PlaySound(STAGE_CLEAR_SOUND);
			SoundModule.PlaySound(STAGE_CLEAR_APPLAUSE_SOUND);

			new UICharacterEffect.Show {
				ShowLeftForce = true,
				LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
				LeftAnimation = CharacterAnimation.AnimType.Success,

				RightCharacterId = null,

				SortingOrder = dialogCanvas.sortingOrder + 1,
			}.Dispatch();

			StageDirectorModule.PlayVoice("LevelClear", 0);

			var dialog = ImagePrefabDialog.Show("UI/LevelClearDialog", options: DialogOptions.CancelWhenTouchOutside);
			var dialogColor = dialog.Tr.GetComponent<UILocalizeSelector>().GetSelectedGameObject();
			var dialogTxtTitle = dialogColor.transform.FindChildByPath<Text>("Num");
			TextExForLocalize.SetText(dialogTxtTitle, stageData.PlayInfo.GetStageTitle());


			yield return WaitFor.Seconds(1.5f);

			// The canvas is built after the clear dialog has been up for 1.5 seconds; its
			// MoneyboxDisplaying message is what moves the machine to BasicGoldReward.
			resultCanvas.Setup(stageData.PlayInfo.Kind == StageKind.Main, lastEventTicketCount);
			resultCanvas.NextStep();

			UpdateGold();
		}

		[FSM]
		private void Prepare(EndState e)
		{
			new StageFinishDirect.StageClearProcessing().Dispatch();
		}

		[FSM]
		[Handler]
		private void Prepare(StageResultCanvas.MoneyboxDisplaying msg)
		{
			fsm.SwitchTo(State.BasicGoldReward);
		}

		[FSM]
		private IEnumerator BasicGoldReward(Updating e)
		{
			// Splits the stage reward over 10 to 19 random occupied cells, fewer on small boards,
			// since int Random.Range excludes its upper bound. Each step may use gold only up to
			// the rounded-up running average, and the last cell takes the rest, so the parts add
			// up to rewardGold. Example: reward 10 over 4 cells gives an average of 2.5. Step 1
			// may give 1 to 3, say 2. Step 2 is capped at 5 - 2 = 3. The final step gets 10 minus
			// whatever was used. With no occupied cells, effCount is 0 and the loop is skipped.
			var rewardGold = stageData.PlayInfo.IsDifficultStage() ? StageOptions.RewardCoinForDifficult : StageOptions.RewardCoinForBasic;

			var currentCells = grid.GetCells(FindOptions.CurrentAreaOnly | FindOptions.Occupied);
			var effCount = Random.Range(Mathf.Min(10, currentCells.Count), Mathf.Min(20, currentCells.Count));

			currentCells.Shuffle();

			var goldUsed = 0;
			var averageGold = (float)rewardGold / effCount;
			for (int i = 0; i < effCount; ++i) {
				var current = (i + 1) * averageGold;
				var possible = Mathf.Min(Mathf.CeilToInt(current), rewardGold) - goldUsed;

				// Reached once earlier steps have used all gold up to this step's cap; the cell
				// gets no effect.
				if (possible == 0) {
					continue;
				}

				// possible + 1 because the int overload of Random.Range excludes its maximum, so
				// each gold is between 1 and possible.
				var gold = (i == effCount - 1) ? possible : Random.Range(1, possible + 1);

				goldUsed += gold;

				AddBonusGoldEffect(currentCells[i], gold);

				yield return WaitFor.Seconds(0.05f);
			}

			yield return Exit.SwitchTo(fsm, State.DeployBombs, false);
		}

		#region Deploy bombs

		[FSM]
		private void DeployBombs(BeginState e)
		{
			InitRandomDeployBombType(stageData.PlayInfo.StageNumber, stageData.PlayInfo.Group);

			// The bonus music plays only if some bomb type is allowed and either a bomb tile
			// already exists or the stage has used some of its actions.
			var skipBonusMode = EntitySystem.IsExist<BombTile>();
			if (bombTypeList.Count > 0 && (skipBonusMode || stage.ActionCount != stage.MaxActionCount)) {
				SoundModule.PlayBGM(STAGE_BONUS_BGM);
			}

			remainActionCount = stage.RemainActionCount;
		}

		[FSM]
		private IEnumerator DeployBombs(Updating e)
		{
			var req = new GiftBox.DespawnRequest();
			// Gift boxes are removed before bombs are placed, and the reply is awaited.
			yield return WaitFor.Reply(req);

			if (bombTypeList.Count == 0 || remainActionCount == 0) {
				yield return Exit.SwitchTo(fsm, State.UseBombs, false);
			}

			if (!EntitySystem.IsExist<ColorTile>()) {
				yield return Exit.SwitchTo(fsm, State.UseBombs, false);
			}

			var targetCells = new List<PointI>();

			// Inactive or locked tiles are left out, so cells that are busy, including ones being
			// turned into bombs, are never picked.
			foreach (var tile in EntitySystem.Enumerable<ColorTile>()) {
				if (!tile.IsActive() || grid.IsLocked(tile.Cell, stage)) {
					continue;
				}

				targetCells.Add(tile.Cell);
			}

			targetCells.Shuffle();

			Smart.Cleanup(ref bombDeployChores);

			// One bomb per remaining action, up to the number of free color tiles; each placement
			// consumes an action, and starts are spaced 0.2 game seconds apart.
			var deployBombCount = Mathf.Min(remainActionCount, targetCells.Count);
			for (int i = 0; i < deployBombCount; ++i) {
				stage.ConsumeActionCount();
				var cell = targetCells[i];
				bombDeployChores.Add(Chore.Execute(DeployRandomBomb(cell)));

				yield return WaitFor.GameSeconds(0.2f);
			}

			// Only the chore started last is awaited before moving on.
			if (bombDeployChores.Count > 0) {
				yield return WaitFor.Chore(bombDeployChores.Last());
			}

			yield return Exit.SwitchTo(fsm, State.UseBombs, false);
		}

		[FSM]
		private void DeployBombs(EndState e)
		{
			new StageFinishDirect.RemainTurnUseStepFinished().Dispatch();

			// The skip button appears only from StageOptions.ResultSkippableLevel onward, and the
			// Skipped handler checks the same condition.
			if (IsSkippable) {
				resultCanvas.ShowSkip();
			}
		}

		#endregion

		#region Use bombs

		[FSM]
		private IEnumerator UseBombs(Updating e)
		{
			var bombList = EntitySystem.GetContainer<BombTile>();
			// Each round fires homing bombs all at once, then round and line bombs one by one,
			// then cubes, waiting for the board to settle after each group. Rounds repeat while
			// any active bomb tile remains, since bursts can make new ones.
			while (bombList != null && bombList.Count(tile => tile.IsActive()) > 0) {
				yield return WaitFor.GameSeconds(0.5f);
				yield return UseBombs(new[] { BombType.Homing }, true);
				yield return WaitForStable();
				yield return UseBombs(new[] { BombType.Round, BombType.Horizontal, BombType.Vertical });
				yield return WaitForStable();
				yield return UseBombs(new[] { BombType.Cube });
				yield return WaitForStable();
			}

			// Waits for bombs still in flight to disappear before the pause and the move to
			// DisplayResult.
			while (EntitySystem.IsExist<Bomb>()) {
				yield return WaitFor.Update();
			}

			yield return WaitFor.GameSeconds(2);

			yield return Exit.SwitchTo(fsm, State.DisplayResult, false);
		}

		[FSM]
		private void UseBombs(EndState e)
		{
			// Runs when bomb use ends normally or through skip: bomb tiles still on the board and
			// bombs spawned but not burst are paid at the same rates as a burst.
			foreach (var tile in EntitySystem.Enumerable<BombTile>()) {
				goldValue += BombTypeToGold(tile.BombType);
			}

			foreach (var bomb in spawnedBombs) {
				goldValue += BombToGold(bomb);
			}

			UpdateGold();
		}

		[FSM]
		[Handler]
		private void UseBombs(StageResultCanvas.Skipped msg)
		{
			if (IsSkippable) {
				fsm.SwitchTo(State.DisplayResult);
			}
		}

		[FSM]
		[Handler]
		private void UseBombs(Bomb.Spawned msg)
		{
			spawnedBombs.Add(msg.Bomb);
		}

		[FSM]
		[Handler]
		private void UseBombs(Bomb.Bursted msg)
		{
			// Removing the bomb here means it is paid once, either at burst or in the EndState
			// tally.
			spawnedBombs.Remove(msg.Bomb);

			var gold = BombToGold(msg.Bomb);

			if (0 < gold) {
				AddBonusGoldEffect(msg.Cell, gold);
			}
		}

		[FSM]
		[Handler]
		private void UseBombs(Match.MatchBegin msg)
		{
			if (msg.Match.BombType != BombType.None) {
				++bombMatchCount;

				// Equality means this fires only on the fifth bomb match, when the usable color
				// count becomes 6.
				if (bombMatchCount == 5) {
					stageData.SetUsableColorCount(6);
				}
			}
		}

		#endregion

		[FSM]
		private void DisplayResult(BeginState e)
		{
			stage.IsPaused = true;

			SoundModule.StopBGM(0.0f);

			resultCanvas.NextStep();

			SoundModule.PlaySound(STAGE_CLEAR_END_SOUND);
		}

		[FSM]
		[Handler]
		private void DisplayResult(StageResultCanvas.ResultSummaryHiding msg)
		{
			// The result is synced and the coins banked only when Scouter is inactive; funnels and
			// tracking below run either way.
			if (!Scouter.IsActive()) {
				syncModule.FinishStage(stageData, true, false, 1.0f, turnCounter.CurrentTurn, remainActionCount, stageFinishDirect.ContinueCount, goldValue, Heart.CurrentState);
				piggyBankModule.AddCoin(goldValue);

				var keyName = $"IsBonusMoveAvailableOn{stageData.PlayInfo.Kind}";
				if (StashStorage.RemoveInt(keyName)) {
					StorageModule.SaveNow<StashStorage>();
				}
			}

			if (stageData.PlayInfo.Group == "Main") {
				if (stageData.PlayInfo.StageNumber == 1) {
					toyModule.SendFunnel("Stage_01_Reward");
				}
			}

			var currentPlayInfo = stageData.PlayInfo;

			if (currentPlayInfo.Group == "Main") {
				switch (currentPlayInfo.StageNumber) {
					case 1:
						MeldeDorModule.TrackingEvent("04_STAGE01 COMPLETE");
						break;
					case 8:
						MeldeDorModule.TrackingEvent("06_STAGE09 COMPLETE");
						break;
					case 22:
						MeldeDorModule.TrackingEvent("07_STAGE23 ACHIEVED");
						break;
					case 71:
						MeldeDorModule.TrackingEvent("08_STAGE72 ACHIEVED");

						break;
					case 209: // 스테이지 210(index 209)
						MeldeDorModule.TrackingEvent("09_STAGE210 ACHIEVED");
						break;
				}
			} else if (currentPlayInfo.Group == BasicStorage.RepeatStageGroup) {
				// Turns the running repeat counter into a stage number from 1 to 100. Example:
				// counter 150 gives 149 % 100 + 1 = 50, and counter 101 gives 1. The counter moves
				// up only when that stage is the one cleared.
				var repeatStageNumber = (BasicStorage.RepeatStageCurrent - 1) % 100 + 1;
				if (currentPlayInfo.StageNumber == repeatStageNumber) {
					++BasicStorage.RepeatStageCurrent;
				}
			} else if (currentPlayInfo.IsNonstopStage()) {
				new NonstopEventDataManager.StageFinished { Success = stage.Success }.Dispatch();
			}
		}

		[FSM]
		[Handler]
		private void DisplayResult(StageResultCanvas.Ended msg)
		{
			fsm.SwitchTo(State.Ended);
		}

		[FSM]
		private IEnumerator Ended(Updating e)
		{
			var playInfo = stageData.PlayInfo;

			// The free booster dialog is awaited, with a further second, before Completed is sent.
			if (TutorialOptions.IsTutorialOn && FREE_BOOSTER_TUTORIAL.ContainsKey(playInfo.StageNumber)
										   && playInfo.Kind == StageKind.Main) {
				var boosterIndex = FREE_BOOSTER_TUTORIAL[playInfo.StageNumber];
				var dialog = NewBoosterDialog.Show(boosterIndex,
				                                   DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

				yield return dialog.WaitForClose();

				yield return WaitFor.Seconds(1);
			}


			if (playInfo.Kind == StageKind.Main) {
				if (playInfo.StageNumber == 12) {
					LimitedCostumeMenu.NeedAutoPopUp = true;
				}
			}

			if (playInfo.Kind == StageKind.Main) {
				if (playInfo.StageNumber == 5) {
					TicketMachineModule.NeedAutoPopUp = true;
				}
			}

			SoundModule.StopSound(STAGE_CLEAR_END_SOUND);
			yield return Exitable.Dispatch(new Completed(), null);
		}

		private IEnumerator DeployRandomBomb(PointI cell)
		{
			// 타일 삭제.
			var tile = grid.GetTile(cell);
			// The cell stays locked from tile removal until the bomb is in place, so the other
			// passes that check IsLocked leave it alone.
			grid.Lock(cell, stage);
			tile.Destroy(stage, DestroyType.Self, Tile.DestroyAnimation.Fade);

			// 삭제 완료.
			while (tile.IsActive()) {
				// Tile.Destroyed messages for other tiles are ignored; the loop ends when this
				// tile's message arrives or the tile is no longer active.
				var wait = WaitFor.Message<Tile.Destroyed>();
				yield return wait;
				if (wait.Message.Tile == tile) {
					break;
				}
			}

			BombType randomBombType = GetRandomBomb();
			var spawnedBomb = BombTile.Spawn(randomBombType);
			SoundModule.PlaySound(BOMB_CREATE_SOUND);
			HapticModule.TriggerHaptic(HapticType.DeployBomb);
			spawnedBomb.Deploy(cell);
			FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Coordinates.CellToWorld(cell), 0.5f, "2DRoot");
			grid.Unlock(cell, stage);
		}

		/// <summary>
		/// Fires each unused, unlocked, active bomb tile of the given types in random order.
		/// Without atOnce, each bomb's Complete is awaited, plus 0.05 game seconds. With atOnce,
		/// all are spawned in the same frame. Returns only after every fired tile above level 1 has
		/// dropped to level 0.
		/// </summary>
		private IEnumerator UseBombs(BombType[] useBombType, bool atOnce = false)
		{
			if (!EntitySystem.IsExist<BombTile>()) {
				yield break;
			}

			// 사용할 폭사관 추림.
			var useBombTiles = new List<BombTile>();
			var useBombTilesLevel2 = new List<BombTile>();

			foreach (var bombTile in EntitySystem.Enumerable<BombTile>()) {
				if (!bombTile.IsActive() || grid.IsLocked(bombTile.Cell)) {
					continue;
				}

                if (useBombType.Contains(bombTile.BombType) == false)
                {
					continue;
				}

				if (bombTile.IsUsed) {
					continue;
				}

				useBombTiles.Add(bombTile);
			}

			// 폭발 순서 섞기.
			useBombTiles.Shuffle();

			// 타일의 개수는 폭발로 줄어들기 때문에 타일을 사용한 순서로 우선 순위를 정한다.
			var beginDeployOrder = stage.DeployedTileCount;

			foreach (var bombTile in useBombTiles) {
				// Checked again because earlier bursts in this pass can remove or use tiles
				// collected above.
				if (!bombTile.IsActive() || bombTile.IsUsed || bombTile.DeployOrder > beginDeployOrder) {
					if (bombTile.DeployOrder > beginDeployOrder) {
						UnityEngine.Debug.LogFormat("Skipped reused tile -> {0}(cell={1}, deployOrder={3}) beginDeployOrder={2}", bombTile.BombType, bombTile.Cell, beginDeployOrder, bombTile.DeployOrder);
					}
					continue;
				}

				if (bombTile.Level > 1) {
					useBombTilesLevel2.Add(bombTile);
				}

				bombTile.Use();

				var bomb = Bomb.Spawn(this, bombTile.BombType, bombTile.Cell);

				while (!atOnce && !bomb.IsCompleted) {
					yield return WaitFor.Message<Bomb.Complete>();
				}

				if (!atOnce) {
					yield return WaitFor.GameSeconds(0.05f);
				}
			}

			foreach (var bombTile in useBombTilesLevel2) {
				while (bombTile.Level > 0) {
					yield return WaitFor.Update();
				}
			}
		}

		private IEnumerator WaitForStable()
		{
			if (!stage.IsStable) {
				yield return WaitFor.Message<Stage.Stabled>();
			}
		}

		[Melvezo.Handler]
		private IEnumerator Handler(AdModule.WatchFinished msg)
		{
			if (!msg.Success) {
				yield break;
			}

			InputBlockModule.Block();

			SoundModule.PlaySound("Match3BonusGoldAppear");
			var from = goldValue;
			var to = goldValue * 2;
			var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);

			while (!tracker.IsIntervalOver) {
				var t = tracker.IntervalRate01;
				goldValue = Mathf.RoundToInt(Mathf.Lerp(from, to, t));
				UpdateGold();
				yield return WaitFor.Update();
			}

			goldValue = to;
			UpdateGold();
			InputBlockModule.Allow();
		}

		private void UpdateGold()
		{
			resultCanvas.Set(goldValue);
		}

		/// <summary>
		/// Fills the types GetRandomBomb picks from. Each index from 1 up is turned into a
		/// BombType. For Main stages, index i is added only when its threshold is at most the stage
		/// number. Example: stage 3 adds indices 2 and 3 but not 1 (needs 4) or 4 (needs 3, also
		/// added, since 3 &lt;= 3). Other groups always get all four.
		/// </summary>
		private void InitRandomDeployBombType(int stageNumber, string stageGroup)
		{
			bombTypeList.Clear();

			if (stageGroup == "Main") {
				for (int i = 1; i < RANDOM_DEPLOY_BOMB_LEVEL.Length; ++i) {
					if (RANDOM_DEPLOY_BOMB_LEVEL[i] <= stageNumber) {
						bombTypeList.Add(i.IntToEnum32<BombType>());
					}
				}
			} else {
				for (int i = 1; i < RANDOM_DEPLOY_BOMB_LEVEL.Length; ++i) {
					bombTypeList.Add(i.IntToEnum32<BombType>());
				}
			}
		}

		private void AddBonusGoldEffect(PointI cell, int gold)
		{
			SoundModule.PlaySound("Match3BonusGoldAppear");

			var tilePos = Coordinates.CellToWorld(cell);
			// The 2D camera maps the tile to a viewport point, and the UI camera maps that back to
			// a world position, so the UI coin effect shows over the tile.
			var viewportPoint = camera2D.WorldToViewportPoint(tilePos);
			var uiPos = cameraUI.ViewportToWorldPoint(viewportPoint);

			var effect1 = FXPlayer.Spawn("FX/Prefab/Fx_result_coin", tilePos, 0.0f, Random.Range(2.0f, 2.5f), "2DRoot");
			if (effect1 != null) {
				var particle = effect1.Fx.GetComponent<ParticleSystem>();
				var emission = particle.emission;
				// The particle burst count equals the gold awarded, so larger amounts show more
				// coins.
				emission.burstCount = gold;

				effect1.RunAndDespawn(2.0f);
			}

			var effect2 = FXPlayer.PlayOneShot("FX/Prefab/Fx_coin_get_01", uiPos, 1, 0.0f, 1.0f, "UIRoot/StageEffectCanvas");
			if (effect2 != null) {
				effect2.Fx.SetLayer("UI");
				effect2.Fx.position = uiPos;
			}

			// Every bonus source adds to the total through this method, both the base reward and
			// bursts.
			goldValue += gold;
			UpdateGold();

			SoundModule.PlaySound("Match3BonusGoldCount");

			HapticModule.TriggerHaptic(HapticType.StageDefault);
		}

		private BombType GetRandomBomb()
		{
			// Picks uniformly, since the int Random.Range excludes Count; the list must not be
			// empty.
			return bombTypeList[Random.Range(0, bombTypeList.Count)];
		}

		/// <summary>
		/// Keyed on the bomb object's class, with the same rates as BombTypeToGold; any other class
		/// gives 0.
		/// </summary>
		private int BombToGold(Bomb bomb)
		{
			if (bomb is HomingBomb) {
				return 1;
			} else if (bomb is VerticalBomb || bomb is HorizontalBomb) {
				return 1;
			} else if (bomb is RoundBomb) {
				return 2;
			} else if (bomb is CubeBomb) {
				return 5;
			}

			return 0;
		}

		/// <summary>
		/// Rates for bomb tiles not yet fired: 1 for homing and line bombs, 2 for round, 5 for
		/// cube, 0 otherwise.
		/// </summary>
		private int BombTypeToGold(BombType type)
		{
			switch (type) {
				case BombType.Homing:
				case BombType.Horizontal:
				case BombType.Vertical:
					return 1;
				case BombType.Round:
					return 2;
				case BombType.Cube:
					return 5;
			}

			return 0;
		}
	}
}
