/*
 * Drives the application's top-level scene flow with a finite state machine over Loading, Title,
 * Stage and Town. Each state's [FSM] handlers register that scene's modules into a shared
 * ModuleSet and unregister them all on EndState. Message handlers request transitions through
 * ReserveSwitchTo, which defers the switch and then frees unmarked prefabs, unused assets and
 * garbage. Per-scene sound groups are instantiated from a bundle or from Resources, parked under
 * "Data", and destroyed when the scene ends. Stage parameters travel in playInfo from
 * StartStageCall into the stage domain and are refreshed from it once that domain initializes.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT;
using Model = MT.Model;
using UnityEngine;

/// <summary>
/// Controls the transition of scenes of the application.
/// </summary>
public class AppStateModule : Module
{
	/// <summary>
	/// Each value has [FSM]-attributed methods of the same name below that act as that state's
	/// handlers.
	/// </summary>
	public enum State
	{
		Loading,  // Loading. (Common loading process)
		Title,  // Title.
		Stage,  // Stage. (Battle)
		Town,  // Town. (Hub)
	}

	public class StartStageCall : MessageBase
	{
		/// <summary>
		/// When true, the prepare dialog is not shown, so the booster flags in PlayInfo stay as the
		/// caller set them.
		/// </summary>
		public bool SkipPrepareDialog;
		public bool LoadFromHdd;
		/// <summary>
		/// Must not be null: the handler always calls UpdatePartnerCharacter on it, and Stage later
		/// passes it to StageDomain.Setup.
		/// </summary>
		public StagePlayInfo PlayInfo;
	}

	public class StartTownCall : MessageBase
	{
	}

	public class ExitCall : MessageBase
	{
		/// <summary>
		/// Only matters when leaving Stage, where it picks Title over Town; leaving Town always
		/// goes to Title.
		/// </summary>
		public bool ForceToReturnTitle = false;
	}

	/// <summary>
	/// Dispatched from the Title, Stage and Town Updating handlers after their modules are
	/// registered, never for Loading.
	/// </summary>
	public class StateChanged : MessageBase
	{
		public State PrevState;
		public State State;
	}

	/// <summary>
	/// Answered synchronously: the handler fills State with the current state and returns true.
	/// </summary>
	public class StateQuery : QueryBase
	{
		public State State;
	}

	private FSM<State> fsm = new FSM<State>();

	private StagePlayInfo playInfo;

	/// <summary>
	/// Holds the current state's modules; every EndState handler calls UnregisterAll so they don't
	/// outlive their state.
	/// </summary>
	private ModuleSet moduleSet = new ModuleSet();

	[Injection] private ToyModule toyModule;
	[Injection] private TransitionModule transitionModule;
	[Injection] private InputBlockModule inputBlockModule;

	/// <summary>
	/// One instance reused for every notification, so a listener that keeps the reference sees its
	/// fields overwritten by the next change.
	/// </summary>
	private StateChanged stateChangedMsg = new StateChanged();

	public State CurrentState
	{
		get { return fsm.CurrentState; }
	}
	/// <summary>
	/// Set only inside ReserveSwitchTo's callback, so the direct Loading-to-Title switch does not
	/// update it.
	/// </summary>
	public State LastState { get; protected set; }

	public override void OnRegistered()
	{
		fsm.Setup(this, State.Loading);
	}

	public override void Update()
	{
		fsm.Update();
	}

	public override void OnUnregistering()
	{
		fsm.Cleanup();
	}

	[Handler]
	private void Handler(Execution.Quitting msg)
	{
		GameSystem.UnregisterModule(this);
	}

	[Handler]
	private IEnumerator Handler(StartStageCall msg)
	{
		playInfo = msg.PlayInfo;

		// The dialog appears only if the caller, the stage options and an inactive Scouter all
		// allow it.
		if (!msg.SkipPrepareDialog && !Model.StageOptions.NoPrepareDialog && !Scouter.IsActive())
		{
			var stageFile = StageFile.Load(playInfo.StageFileName, true, playInfo.LoadFromHdd);

			// ステージ調整
			if (playInfo.Kind == MT.Protocol.StageKind.Main)
			{
				var adjustModule = GameSystem.FindModule<StageAdjustModule>();
				adjustModule.AdjustStage(playInfo.StageNumber, stageFile);
			}

			var title = playInfo.GetStageTitle();
			var objective1 = stageFile.Objectives.GetOrDefault(0);
			var objective2 = stageFile.Objectives.GetOrDefault(1);
			var dialog = StagePrepareDialog.Show(title, false, objective1, objective2, false, false, false, playInfo, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
			yield return dialog.WaitForClose();

			// On cancel the handler ends with no transition and no state switch, leaving the
			// current scene as it was.
			if (dialog.IsCanceled)
			{
				if (playInfo.Group.Contains("Repeat"))
				{
					new PlayRepeatStageMenu.RunwayLevelPopupFinished().Dispatch();
				}

				yield break;
			}

			// ブースターの使用有無
			TownMenu.SetVisibleCall call = new TownMenu.SetVisibleCall {Tag = this.ToString(), VisibleStatus = MenuType.None};
			call.Dispatch();

			// Booster choices are copied from the dialog into playInfo so the stage domain sees
			// them.
			playInfo.UseBooster1 = dialog.UseBooster1;
			playInfo.UseBooster2 = dialog.UseBooster2;
			playInfo.UseBooster3 = dialog.UseBooster3;

			playInfo.InfiniteBooster1 = dialog.InfiniteBooster1;
			playInfo.InfiniteBooster2 = dialog.InfiniteBooster2;
			playInfo.InfiniteBooster3 = dialog.InfiniteBooster3;
		}

		// ステージ開始時に確率抽選を行う
		if (!Scouter.IsActive())
		{
			if (Model.BasicStorage.UseStageBonus)
			{
				var dialog = RandomBonusDialog.Show(Model.BasicStorage.StageBonusType);

				yield return dialog.WaitForInput();
				yield return TransitionManager.TransitionOn(TransitionType.PatternSwipe);
				InputBlockModule.Block();

				dialog.Close();
				yield return dialog.WaitForClose();
			}
			else
			{
				yield return TransitionManager.TransitionOn(TransitionType.PatternSwipe);
				InputBlockModule.Block();
			}
		}

		// パートナーキャラを変更
		playInfo.UpdatePartnerCharacter();

		// Only this caller passes recurrentable as true.
		ReserveSwitchTo(State.Stage, true);
	}

	[Handler]
	private void Handler(StartTownCall msg)
	{
		ReserveSwitchTo(State.Town);
	}

	[Handler]
	private IEnumerator Handler(ExitCall msg)
	{
		// Exiting from Title is ignored entirely: no transition and no input change.
		if (fsm.CurrentState == State.Title)
		{
			yield break;
		}

		// The transition style depends on the scene being left; from Loading nothing is shown.
		switch (CurrentState)
		{
			case State.Stage:
				yield return TransitionManager.TransitionOn(TransitionType.PatternSwipe);
				InputBlockModule.Block();
				break;
			case State.Town:
				yield return TransitionManager.TransitionOn(TransitionType.Focus);
				InputBlockModule.Block();
				break;
		}

		// Townから離れる時は本当にTitleとの条件で引数を分けた。
		// そのため、呼ぶ側にTownから出る時は、どこに遷移するか考察する必要あり。
		if (this.fsm.CurrentState == State.Town || msg.ForceToReturnTitle)
		{
			ReserveSwitchTo(State.Title);
		}
		else if (this.fsm.CurrentState == State.Stage)
		{
			ReserveSwitchTo(State.Town);
		}

		// Input is re-allowed one update after the switch is reserved, after being blocked above.
		yield return WaitFor.Update();
		InputBlockModule.Allow();
	}

	[Handler]
	private IEnumerator Handler(LogoutModule.AccountCleared msg)
	{
		// Returns to Title without any transition animation when the account is cleared, unless
		// Title is already current.
		if (CurrentState == State.Title)
		{
			yield break;
		}

		ReserveSwitchTo(State.Title);
	}

	[Handler]
	private bool Handler(StateQuery query)
	{
		query.State = this.CurrentState;
		return true;
	}

	public void UnloadBundleSounds(string name)
	{
		// The path matches where LoadBundleSounds parks the object, so name must be the same
		// string used to load it.
		var soundGroups = GameObjectEx.Find("Data/" + name);
		if (soundGroups != null)
		{
			GameObjectEx.Destroy(soundGroups);
		}
	}

	public IEnumerator LoadBundleSounds(string name)
	{
		// For example, "TownSoundGroups" loads asset "TownSoundGroups.prefab" from bundle
		// "sounds", or else Resources "DLC/TownSoundGroups". Both paths rename the instance to
		// name so MoveTo can find it.
		if (GameSystem.IsConfigOn("DLCDownload"))
		{
			yield return LoadBundlePrefab("sounds", name);
		}
		else
		{
			yield return WaitFor.Update();

			var prefab = ResourcesEx.Instantiate<GameObject>("DLC/" + name);
			prefab.name = name;
		}

		// Runs even when the bundle load failed and no instance was created.
		GameObjectEx.MoveTo(name, "Data");
	}

	private void ReserveSwitchTo(State state, bool recurrentable = false)
	{
		// コルーチンを使用すると、次のフレームになってもしまうため、意図しない挙動をすることがあった。
		DPC.Reserve(0f, () =>
		{
			// Read inside the deferred callback, so LastState is the state actually being left
			// when the switch runs.
			LastState = fsm.CurrentState;
			fsm.SwitchTo(state, recurrentable);

			// 遷移時にマークされていないプレハブと未使用アセットを解放し、GCを呼ぶ。
			PrefabPool.UnloadAllExceptMarked();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		});
	}

	private void NotifyStateChanged()
	{
		// Both fields are overwritten before each dispatch.
		stateChangedMsg.State = fsm.CurrentState;
		stateChangedMsg.PrevState = fsm.PrevState;
		stateChangedMsg.Dispatch();
	}

	private IEnumerator LoadBundlePrefab(string bundle, string prefab)
	{
		var req = new BundleModule.LoadRequest();
		req.BundleName = bundle;
		req.AssetName = prefab + ".prefab";
		req.Type = typeof(GameObject);
		// Loaded asynchronously; WaitFor.Reply suspends until the request is answered.
		req.IsAsync = true;
		yield return WaitFor.Reply(req);

		// On failure it logs and returns without creating anything, and the caller still
		// continues.
		if (!req.Success)
		{
			Debug.LogError("LoadingController.LoadBundlePrefab(): Can't find the Prefab: " + bundle + " / " + prefab);
			yield break;
		}

		var instance = Object.Instantiate(req.Object);
		instance.name = prefab;
	}

	/// <summary>
	/// Runs each time RegistTownAndStageModules registers the town/stage modules.
	/// </summary>
	private void CorrectStorageData()
	{
		TownModule.CorrectLastVisitRegionId();
		CharacterViewModule.CorrectCharacterUnlockInfos();
		CharacterViewModule.CorrectCharacterArrangementHistory();
		WardrobeModule.CorrectSeenCostumes();
	}


	//==================================================================================================================
	// Loading
	//==================================================================================================================

	[FSM]
	private void Loading(BeginState e)
	{
		// スプラッシュ画面の前にログインする。
		if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone && Model.BasicStorage.IsLoadingFinished)
		{
			// Only on device players, and only after an earlier launch has finished loading.
			toyModule.LoginOnLoading();
		}

		toyModule.SendFunnel("AppLaunch");

		// Hidden during loading; Title's EndState makes it visible again.
		inputBlockModule.Visible = false;

		// セーフエリア設定
		GameSystem.RegisterModule(new SafeAreaController(), ModulePriority.Default);

		// While the splash controller is registered, Updating waits for its Completed message.
		if (!GameSystem.IsConfigOn("SkipSplashScreen") && !UnityPlatform.IsStandalone)
		{
			GameSystem.RegisterModule(new SplashScreenController());
		}

		// Registered into moduleSet so Loading's EndState removes them.
		moduleSet.Register(new LoadingController());
		moduleSet.Register(new LoadingCanvasController());
	}

	[FSM]
	private IEnumerator Loading(Updating e)
	{
		// Nothing below starts until the loading canvas reports full progress.
		yield return WaitFor.Message<LoadingCanvasController.ProgressCompleted>();

		// テストプレイ
		var stageFile = EditorLocalPrefsAccess.GetString("StageEditor_TestPlayStage");
		// Keys are deleted right after reading, so a test play runs once per launch.
		EditorLocalPrefsAccess.DeleteKey("StageEditor_TestPlayStage");
		if (!StringExtMethod.IsNullOrEmpty(stageFile))
		{
			// テストプレイ時はTownかStageが無いので登録する
			RegistTownAndStageModules();

			var auto = EditorLocalPrefsAccess.GetBool("StageEditor_TestPlayAuto");
			EditorLocalPrefsAccess.DeleteKey("StageEditor_TestPlayAuto");

			// Auto mode hands the stage to Scouter; otherwise a StartStageCall is dispatched with
			// no delay, skipping the dialog.
			if (auto)
			{
				var scouter = GameSystem.FindModule<Scouter>();
				var nameList = new List<string> { stageFile };
				var tierList = new List<string> { Model.DifficultyOptions.Tier.ToString() };
				scouter.Setup(10, nameList, tierList);
			}
			else
			{
				new StartStageCall
				{
					PlayInfo = new StagePlayInfo {StageFileName = stageFile},
					SkipPrepareDialog = true
				}.DelayedDispatch(0f);
			}
		}
		// コンフィグによる直接プレイ（リリース時はOFFにしておく）
		else if (GameSystem.IsConfigOn("StageStart"))
		{
			RegistTownAndStageModules();

			var stageName = GameSystem.Config.Get("StartStage");
			new StartStageCall {PlayInfo = new StagePlayInfo {StageFileName = stageName}}.DelayedDispatch(0f);
		}

		// Title sounds are loaded here, which is why Title's Updating skips reloading them when
		// coming from Loading.
		yield return LoadBundleSounds("CommonSoundGroups");
		yield return LoadBundleSounds("TitleSoundGroups");

		if (GameSystem.FindModule<SplashScreenController>() != null)
		{
			yield return WaitFor.Message<SplashScreenController.Completed>();
		}

		SoundModule.PlaySound("LoadStart_jingle", 1f);
		SoundModule.PlaySound("Vox_Jamie_RunwayStoryLong", 0.5f);
		SoundModule.PlaySound("Vox_Jerome_RunwayStoryLong", 0.5f);

		// Saved so later launches take the login-before-splash path above.
		Model.BasicStorage.IsLoadingFinished = true;
		StorageModule.Save<Model.BasicStorage>();

		// Switches directly, bypassing ReserveSwitchTo and its asset cleanup.
		yield return Exit.SwitchTo<State>(fsm, State.Title);
	}

	[FSM, Handler]
	private void Loading(SplashScreenController.Completed msg)
	{
		// Handled only while in Loading, unregistering the splash controller once it finishes.
		GameSystem.UnregisterModule<SplashScreenController>();
	}

	[FSM]
	private void Loading(EndState e)
	{
		// Loading modules are removed, then modules that stay registered outside moduleSet are
		// added.
		moduleSet.UnregisterAll();

		GameSystem.RegisterModule(new DebugMenuCanvasController(), ModulePriority.Default);
		GameSystem.RegisterModule(new StageSelectionCanvasController(), ModulePriority.Default);
		GameSystem.RegisterModule(new DifficultyDebugCanvasController(), ModulePriority.Default);
		GameSystem.RegisterModule(new AdModule(), ModulePriority.Default);
		GameSystem.RegisterModule(new SpineModule(), ModulePriority.Default);
	}


	//==================================================================================================================
	// Title
	//==================================================================================================================

	[FSM]
	private void Title(BeginState e)
	{
		// During a Scouter run the title canvas is not registered.
		var scouter = GameSystem.FindModule<Scouter>();
		// スカウトバトル中のタイトル画面非表示
		if (!scouter.CheckPlayScouter())
		{
			moduleSet.Register(new TitleCanvasController());
		}

		// Paired with Title's EndState, which registers these modules again on leaving Title.
		UnregistTownAndStageModules();
	}

	[FSM]
	private IEnumerator Title(Updating e)
	{
		var scouter = GameSystem.FindModule<Scouter>();
		if (!scouter.CheckPlayScouter())
		{
			// fsm.PrevState is Loading only on the first entry, when Loading already loaded these
			// sounds.
			if (fsm.PrevState != State.Loading) // 起動時に読めていれば良い
			{
				// タイトル時だけロードする音
				yield return LoadBundleSounds("TitleSoundGroups");
			}

			NotifyStateChanged();
		}

		// TransitionOnが終了するのが、遷移前の画面がColliderを消した後になってしまったため、遷移前に消すことが出来なかった。それを防ぐためにTitleで再度TransitionOffを走らせて、動作保障をした。
		// シーンの動作と処理順序の依存関係は作らない方針でここで再度、念のためTransitionOffを行う
		if (transitionModule.State == TransitionState.Out) TransitionManager.TransitionOff();
	}

	[FSM]
	private void Title(EndState e)
	{
		// Title sounds are unloaded and the input block made visible before town/stage modules
		// return.
		moduleSet.UnregisterAll();
		UnloadBundleSounds("TitleSoundGroups");
		inputBlockModule.Visible = true;
		RegistTownAndStageModules();
	}

	private void RegistTownAndStageModules()
	{
		Melvezo.GameSystem.RegisterModule(new PiggyBankModule(), Melvezo.ModulePriority.Default);
		Melvezo.GameSystem.RegisterModule(new ButterflyCollectingEventModule(), Melvezo.ModulePriority.Default);
		CorrectStorageData();
	}

	private void UnregistTownAndStageModules()
	{
		// Removes the two modules RegistTownAndStageModules adds.
		Melvezo.GameSystem.UnregisterModule<PiggyBankModule>();
		Melvezo.GameSystem.UnregisterModule<ButterflyCollectingEventModule>();
	}


	//==================================================================================================================
	// Stage
	//==================================================================================================================

	[FSM]
	private IEnumerator Stage(Updating e)
	{
		if (!Scouter.IsActive())
		{
			yield return LoadBundleSounds("StageSoundGroups");
		}

		// The domain is created and set up before the module is registered, as the comment below
		// explains.
		var stageDomainModule = new DomainModule<StageDomain>();

		// Initializedで伝搬するメッセージだが、Domainのデータの初期化に必要(Domainで破棄処理に応答した処理が動かないよう先にデータの設定を行う)
		// そのため、先にデータの設定を行った上でInitializedMessageを送る。
		stageDomainModule.Domain = new StageDomain();
		stageDomainModule.Domain.Setup(playInfo);

		moduleSet.Register(stageDomainModule);
		moduleSet.Register(new ItemModule());
		moduleSet.Register(new StageInputModule());
		moduleSet.Register(new StageCanvasController());
		moduleSet.Register(new StageEffectCanvasController());
		moduleSet.Register(new StageMenuCanvasController());
		moduleSet.Register(new StageDirectorModule());
		moduleSet.Register(new WardrobeModule());
		moduleSet.Register(new UICharacterManager());
		moduleSet.Register(new SummonModule());

		// Sent after all stage modules are registered, so listeners can find them.
		NotifyStateChanged();
	}

	[FSM]
	private void Stage(EndState e)
	{
		moduleSet.UnregisterAll();

		// Matches the load condition in Stage's Updating, so sounds are unloaded only if they were
		// loaded.
		if (!Scouter.IsActive())
		{
			UnloadBundleSounds("StageSoundGroups");
		}
	}

	[FSM]
	private void Stage(StageDomain.Initialized msg)
	{
		// Replaces playInfo with the domain's own copy once the domain reports it is initialized.
		playInfo = msg.Domain.StageData.PlayInfo;
	}


	//==================================================================================================================
	// Town
	//==================================================================================================================

	[FSM]
	private IEnumerator Town(Updating e)
	{
		// Town sounds must finish loading before any town module is registered.
		yield return LoadBundleSounds("TownSoundGroups");
		moduleSet.Register(new TownModule());
		moduleSet.Register(new TownPopupSequenceModule());
		moduleSet.Register(new WorldMapModule());
		moduleSet.Register(new TownCutscene());
		moduleSet.Register(new StoryQuest());
		moduleSet.Register(new TownInteraction());
		moduleSet.Register(new HeartTransfer());
		moduleSet.Register(new CostumeThumbnailModule());
		moduleSet.Register(new UICharacterManager());
		moduleSet.Register(new NonstopEventModule());
		moduleSet.Register(new TicketMachineModule());
		moduleSet.Register(new RunwayCanvasController());
		moduleSet.Register(new TownCameraController());
		moduleSet.Register(new TownCanvasController());
		moduleSet.Register(new TownTutorial());
		moduleSet.Register(new ScreenshotModule());
		moduleSet.Register(new LimitedCostumeModule());
		moduleSet.Register(new ComebackRewardModule());

		NotifyStateChanged();

		// TransitionOnが終了するのが、遷移前の画面がColliderを消した後になってしまったため、遷移前に消すことが出来なかった。それを防ぐためにTownで再度TransitionOffを走らせて、動作保障をした。
		// シーンの動作と処理順序の依存関係は作らない方針でここで再度、念のためTransitionOffを行う
		if (transitionModule.State == TransitionState.Out) TransitionManager.TransitionOff();
	}

	[FSM]
	private void Town(EndState e)
	{
		moduleSet.UnregisterAll();
		// Uses the same name as the load in Town's Updating, so the parked "Data/TownSoundGroups"
		// object is found and destroyed.
		UnloadBundleSounds("TownSoundGroups");
	}
}
