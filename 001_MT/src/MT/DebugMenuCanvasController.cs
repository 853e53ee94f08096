/*
 * Drives the debug overlay: an FPS readout, menu buttons that depend on the app state and the
 * "DebugMenu" config, and a tabbed panel that slides in and out. Opening the panel builds the
 * variable widgets (a toggle, slider or input field per dev variable) once and rebuilds one
 * command tab per command group. Widget edits go to GameSystem.Watcher.EditVariable, and Watcher
 * change messages come back through variableInfoes to SetCurrentValue, so each widget mirrors its
 * variable. Whether the panel is open is read from its x position, not from a flag. The class also
 * hosts dev commands that reset storage, toggle a stored flag and edit user records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Melvezo;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class DebugMenuCanvasController : Module
	{
		/// <summary>
		/// IsMenuOpened compares the panel's local x exactly with this value, so the panel counts
		/// as open only once a slide-in tween has landed on 0.
		/// </summary>
		private const float MENU_ACTIVE_X = 0F;
		private const float MENU_INACTIVE_X = 2000F;
		private const float MENU_TWEEN_TIME = 0.5F;

		[SceneObject("UIRoot/DebugMenuCanvas")]
		private RectTransform canvasTr;
		[SceneObject("UIRoot/DebugMenuCanvas/FpsText")]
		private Text fpsText;
		[SceneObject("UIRoot/DebugMenuCanvas/TitleMenuButton")]
		private RectTransform titleMenuButtonTr;
		[SceneObject("UIRoot/DebugMenuCanvas/StageMenuButton")]
		private RectTransform stageMenuButtonTr;
		[SceneObject("UIRoot/DebugMenuCanvas/TownMenuButton")]
		private RectTransform townMenuButtonTr;
		[SceneObject("UIRoot/DebugMenuCanvas/SelectStageButton")]
		private RectTransform selectStageButtonTr;
		[SceneObject("UIRoot/DebugMenuCanvas/SelectStageButtonInStage")]
		private RectTransform selectStageButtonInStageTr;

		/// <summary>
		/// Both fields bind the same object: tabs supplies the tab list and selection, and tabsTr
		/// is what the tweens move and activate.
		/// </summary>
		[SceneObject("UIRoot/DebugMenuCanvas/Tabs")]
		private UIWidgets.Tabs tabs;
		[SceneObject("UIRoot/DebugMenuCanvas/Tabs")]
		private RectTransform tabsTr;
		/// <summary>
		/// Template that DeployCommands clones once per command group; the template itself is never
		/// filled.
		/// </summary>
		[SceneObject("UIRoot/DebugMenuCanvas/CommandTab")]
		private GameObject commandTabOriginal;
		[SceneObject("UIRoot/DebugMenuCanvas/VariableTab/Content")]
		private RectTransform variableContainerTr;

		[Injection]
		private FpsModule fpsModule;
		[Injection]
		private ServerModule serverModule;

		/// <summary>
		/// Keyed by DevVariable.FullName, which is also the event name given to each widget, so
		/// Watcher change messages carrying that name find their widget. Only DeployVariables fills
		/// it, and Add throws if two variables share a FullName.
		/// </summary>
		private Dictionary<string, VariableInfo> variableInfoes
			= new Dictionary<string, VariableInfo>();

		/// <summary>
		/// Set only after a full build, so the variable widgets are built once; if the DebugMenu
		/// config is off it stays false and a later open tries again.
		/// </summary>
		private bool isDeployedVariables;

		public override void OnRegistered()
		{
			// The canvas stays hidden until an AppStateModule.StateChanged message runs
			// UpdateMenuButtons.
			canvasTr.SetActive(false);
			fpsText.SetActive(Model.UIOptions.ShowFps);

			// Parks the panel at the hidden x and deactivates it, so the first ToggleWindow takes
			// the opening branch.
			tabsTr.SetLocalPositionX(MENU_INACTIVE_X);
			tabsTr.SetActive(false);
		}

		public override void Update()
		{
			if (fpsModule.FpsChanged)
			{
				// Rewritten only when FpsModule reports a change, with one decimal: 59.94 shows as
				// "59.9".
				fpsText.SetText(fpsModule.Fps.ToString("F1"));
			}
		}

		public override void OnUnregistering()
		{
			canvasTr.SetActive(false);
		}

		[DevCommand("MT", "진동 테스트")]
		private void TestVibrate()
		{
			Handheld.Vibrate();
		}

		[Handler("DebugMenuCanvas/TitleMenuButton", ChoreScheme.Single)]
		private IEnumerator Handler_TitleMenuButton(InputAssistant.Clicked msg)
		{
			// The three state-specific menu buttons and the close button all share ToggleWindow,
			// so any of them flips the panel.
			yield return ToggleWindow();
		}

		[Handler("DebugMenuCanvas/StageMenuButton", ChoreScheme.Single)]
		private IEnumerator Handler_StageMenuButton(InputAssistant.Clicked msg)
		{
			yield return ToggleWindow();
		}

		[Handler("DebugMenuCanvas/TownMenuButton", ChoreScheme.Single)]
		private IEnumerator Handler_TownMenuButton(InputAssistant.Clicked msg)
		{
			yield return ToggleWindow();
		}

		[Handler("DebugMenuCanvas/CloseButton", ChoreScheme.Single)]
		private IEnumerator Handler_CloseButton(InputAssistant.Clicked msg)
		{
			yield return ToggleWindow();
		}

		[Handler("DebugMenuCanvas/SelectStageButton")]
		private void Handler_SelectStageButton(InputAssistant.Clicked msg)
		{
			// Both stage-selection buttons act the same; UpdateMenuButtons shows this one in Town
			// and the other in Stage.
			SoundModule.PlaySound("ButtonClick", 1f, 0f);

			new StageSelectionCanvasController.OpenCall().Dispatch();
		}

		[Handler("DebugMenuCanvas/SelectStageButtonInStage")]
		private void Handler_SelectStageButtonInStage(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);

			new StageSelectionCanvasController.OpenCall().Dispatch();
		}

		[Handler]
		private void Handler(Dialog.Opening msg)
		{
			// Slides the panel out when a dialog opens but leaves it active, unlike ToggleWindow;
			// the next toggle then sees x != 0 and slides it back in.
			if (!IsMenuOpened())
			{
				return;
			}

			tabsTr.DOLocalMoveX(MENU_INACTIVE_X, MENU_TWEEN_TIME)
				.SetEase(Ease.InCubic);
		}

		[Handler]
		private void Handler(CloseCall call)
		{
			// Same slide-out as for dialogs; InitializeGame dispatches CloseCall after a
			// successful reset.
			if (!IsMenuOpened())
			{
				return;
			}

			tabsTr.DOLocalMoveX(MENU_INACTIVE_X, MENU_TWEEN_TIME)
				.SetEase(Ease.InCubic);
		}

		[Handler("UIOptions.ShowFps")]
		private void Handler_Fps(Watcher.BoolChanged msg)
		{
			fpsText.SetActive(msg.Value);
		}

		[Handler]
		private void Handler(InputAssistant.Clicked msg)
		{
			// Plays the click sound for every click; only clicks whose filter carries the
			// CommandTab prefix yield a name and run a command.
			SoundModule.PlaySound("ButtonClick", 1f, 0f);

			var name = FilterHelper.ExtractPrefixed(msg.Filter, "DebugMenuCanvas/CommandTab/");
			if (!name.IsNullOrEmpty())
			{
				// The name is the event name DeployCommands gave the button, which is the
				// command's name.
				GameSystem.CommandManager.Execute(name);
			}
		}

		[Handler]
		private void Handler(InputAssistant.BoolValueChanged msg)
		{
			var name = FilterHelper.ExtractPrefixed(msg.Filter, "DebugMenuCanvas/VariableTab/");
			if (name.IsNullOrEmpty())
			{
				return;
			}

			// Toggles write straight to the Watcher; the resulting BoolChanged message then
			// refreshes the widget through the handler below.
			GameSystem.Watcher.EditVariable(name, msg.Value);
		}

		[Handler]
		private void Handler(Watcher.BoolChanged msg)
		{
			// The Watcher puts the variable's full name in the filter; variables that have no
			// widget are ignored.
			var name = msg.Filter as string;
			if (name.IsNullOrEmpty())
			{
				return;
			}

			var info = variableInfoes.GetOrDefault(name);
			if (info == null)
			{
				return;
			}

			SetCurrentValue(info.GameObj, info.Variable);
		}

		[Handler]
		private void Handler(InputAssistant.FloatValueChanged msg)
		{
			var name = FilterHelper.ExtractPrefixed(msg.Filter, "DebugMenuCanvas/VariableTab/");
			if (name.IsNullOrEmpty())
			{
				return;
			}

			var info = variableInfoes.GetOrDefault(name);
			// Sliders on int variables report floats, so the value is cast with truncation: 3.7
			// becomes 3.
			if (info.Variable.Reference.IsInt)
			{
				GameSystem.Watcher.EditVariable(name, (int)msg.Value);
			}
			else
			{
				GameSystem.Watcher.EditVariable(name, msg.Value);
			}
		}

		[Handler]
		private void Handler(Watcher.IntChanged msg)
		{
			var name = msg.Filter as string;
			if (name.IsNullOrEmpty())
			{
				return;
			}

			var info = variableInfoes.GetOrDefault(name);
			if (info == null)
			{
				return;
			}

			SetCurrentValue(info.GameObj, info.Variable);
		}

		[Handler]
		private void Handler(Watcher.FloatChanged msg)
		{
			var name = msg.Filter as string;
			if (name.IsNullOrEmpty())
			{
				return;
			}

			var info = variableInfoes.GetOrDefault(name);
			if (info == null)
			{
				return;
			}

			SetCurrentValue(info.GameObj, info.Variable);
		}

		[Handler]
		private void Handler_Slider(InputAssistant.EditEnded msg)
		{
			var name = FilterHelper.ExtractPrefixed(msg.Filter, "DebugMenuCanvas/VariableTab/");
			if (name.IsNullOrEmpty())
			{
				return;
			}

			var info = variableInfoes.GetOrDefault(name);
			if (info.Variable.Reference.IsInt)
			{
				// Input fields report text, parsed with ToInt/ToFloat and 0 passed as the second
				// argument.
				GameSystem.Watcher.EditVariable(name, msg.Value.ToInt(0));
			}
			else
			{
				GameSystem.Watcher.EditVariable(name, msg.Value.ToFloat(0f));
			}
		}

		[Handler]
		private void Handler(AppStateModule.StateChanged msg)
		{
			UpdateMenuButtons(msg.State);
		}

		/// <summary>
		/// Returns the Name of the currently selected UIWidgets tab, such as "Variable" or a
		/// command group name.
		/// </summary>
		public string GetSelectedTabName()
		{
			return tabs.SelectedTab.Name;
		}

		private bool IsMenuOpened()
		{
			// Exact float comparison: during the slide-in tween x is not yet 0, so the panel
			// counts as closed.
			return tabsTr.transform.localPosition.x == MENU_ACTIVE_X;
		}

		private void DeployCommands()
		{
			// Every tab except "Variable" is destroyed, so each open rebuilds the command tabs
			// from the current command list.
			var tabList = new List<Tab>();
			for (int i = 0; i < tabs.TabObjects.Length; ++i)
			{
				var tab = tabs.TabObjects[i];
				if (tab.Name != "Variable")
				{
					GameObjectEx.Destroy(tab.TabObject);
					continue;
				}
				tabList.Add(tab);
			}

			if (!GameSystem.IsConfigOn("DebugMenu"))
			{
				return;
			}

			// One tab per distinct command group, minus the two excluded groups.
			var groups = GameSystem.CommandManager.Commands
				.Select(command => command.Info.Group).Distinct()
				.ToList();
			groups.Remove("AniGif");
			groups.Remove("Built-in");
			foreach (var group in groups)
			{
				tabList.Add(DeployCommands(group));
			}

			tabs.TabObjects = tabList.ToArray();
			// The "MT" group is selected after each rebuild, so the panel opens on it.
			tabs.SelectTab("MT");
		}

		private Tab DeployCommands(string group)
		{
			var butPrefab = Resources.Load<GameObject>("UI/DevCommandButtonPrefab");

			// The clone sits under the template's parent and keeps its name, matching the
			// CommandTab prefix the click handler strips.
			var copyTab = UnityEngine.Object.Instantiate(commandTabOriginal,
				commandTabOriginal.transform.parent);
			copyTab.name = commandTabOriginal.name;

			var containerTr = copyTab.FindChildByName<RectTransform>("Container");
			containerTr.ClearChildren();

			foreach (var command in GameSystem.CommandManager.Commands)
			{
				if (command.Info.Group != group)
				{
					continue;
				}

				// Commands that take arguments get no button, since a click cannot supply them.
				if (command.Info.ArgumentNames.Count != 0)
				{
					continue;
				}

				var button = UnityEngine.Object.Instantiate(butPrefab);
				// The button's event name is the command name, which the generic click handler
				// passes to CommandManager.Execute.
				UnityAssistant.SetEventName(button, command.Info.Name);

				var text = button.FindChild<Text>("Text");
				text.SetText(command.Info.FriendlyName);

				containerTr.AttachChild(button.transform, false);
			}

			return new Tab {
				Name = group,
				TabObject = copyTab
			};
		}

		private void DeployVariables()
		{
			if (isDeployedVariables)
			{
				return;
			}

			if (!GameSystem.IsConfigOn("DebugMenu"))
			{
				return;
			}

			variableContainerTr.ClearChildren();

			var togglePrefab = Resources.Load<GameObject>("UI/DevVariableTogglePrefab");
			var sliderPrefab = Resources.Load<GameObject>("UI/DevVariableSliderPrefab");
			var inputPrefab = Resources.Load<GameObject>("UI/DevVariableInputPrefab");

			foreach (var v in GameSystem.Watcher.DevVariables)
			{
				// Only variables marked for screen binding or with a slider range get a widget.
				if (!v.ShouldScreenBinded && !v.SliderInfo.IsRanged)
				{
					continue;
				}

				GameObject prefab;

				// Bool is checked first, so a ranged bool still gets a toggle; SetCurrentValue
				// keeps this same order so it looks up the child names that the chosen prefab has.
				if (v.Reference.IsBool)
				{
					prefab = UnityEngine.Object.Instantiate(togglePrefab);

					var toggle = prefab.FindChild<Toggle>("Toggle");
					UnityAssistant.SetEventName(toggle, v.FullName);

					var nameLabel = prefab.FindChild<Text>("NameLabel");
					nameLabel.SetText(v.FullName);

					SetCurrentValue(prefab, v);

				}
				else if (v.SliderInfo.IsRanged)
				{
					prefab = UnityEngine.Object.Instantiate(sliderPrefab);

					var slider = prefab.FindChild<Slider>("Slider");
					if (v.Reference.IsInt)
					{
						// Int sliders snap to whole numbers between IntMin and IntMax; float
						// sliders use FloatMin and FloatMax.
						slider.wholeNumbers = true;
						slider.minValue = v.SliderInfo.IntMin;
						slider.maxValue = v.SliderInfo.IntMax;
					}
					else
					{
						slider.minValue = v.SliderInfo.FloatMin;
						slider.maxValue = v.SliderInfo.FloatMax;
					}
					UnityAssistant.SetEventName(slider, v.FullName);

					var nameLabel = prefab.FindChild<Text>("NameLabel");
					nameLabel.SetText(v.FullName);

					SetCurrentValue(prefab, v);

				}
				else // input
				{
					prefab = UnityEngine.Object.Instantiate(inputPrefab);

					var inputField = prefab.FindChild<InputField>("InputField");
					// Limits typing to integer or decimal text, matching the variable's type,
					// before EditEnded parses it.
					inputField.contentType = v.Reference.IsInt
						? InputField.ContentType.IntegerNumber
						: InputField.ContentType.DecimalNumber;
					UnityAssistant.SetEventName(inputField, v.FullName);

					var nameLabel = prefab.FindChild<Text>("NameLabel");
					nameLabel.SetText(v.FullName);

					SetCurrentValue(prefab, v);

				}

				variableContainerTr.AttachChild(prefab.transform, false);

				var info = new VariableInfo();
				info.Variable = v;
				info.GameObj = prefab;
				// Registers the widget so Watcher change messages can find it by full name.
				variableInfoes.Add(v.FullName, info);
			}

			isDeployedVariables = true;
		}

		private void SetCurrentValue(GameObject prefab, DevVariable v)
		{
			if (v.Reference.IsBool)
			{
				var toggle = prefab.FindChild<Toggle>("Toggle");
				toggle.isOn = v.Reference.BoolValue;

			}
			else if (v.SliderInfo.IsRanged)
			{
				var valueLabel = prefab.FindChild<Text>("ValueLabel");
				var slider = prefab.FindChild<Slider>("Slider");

				if (v.Reference.IsInt)
				{
					slider.value = v.Reference.IntValue;
					valueLabel.SetText(v.Reference.IntValue.ToString());
				}
				else
				{
					slider.value = v.Reference.FloatValue;
					// FormatString sets the label's precision, e.g. "F2" shows 0.5 as "0.50"; int
					// values use plain ToString.
					valueLabel.SetText(v.Reference.FloatValue.ToString(v.SliderInfo.FormatString));
				}

			}
			else // input
			{
				var inputField = prefab.FindChild<InputField>("InputField");
				if (v.Reference.IsInt)
				{
					inputField.text = v.Reference.IntValue.ToString();
				}
				else
				{
					inputField.text = v.Reference.FloatValue.ToString();
				}
			}
		}

		private IEnumerator ToggleWindow()
		{
			// The direction is chosen from IsMenuOpened: closing eases in and deactivates after
			// the tween, and opening activates first so the tween is visible.
			SoundModule.PlaySound("ButtonClick", 1f, 0f);

			Tweener tw;
			bool isHide;

			if (IsMenuOpened())
			{
				tw = tabsTr.DOLocalMoveX(MENU_INACTIVE_X, MENU_TWEEN_TIME)
					.SetEase(Ease.InCubic);
				isHide = true;
			}
			else
			{
				tabsTr.SetActive(true);
				tw = tabsTr.DOLocalMoveX(MENU_ACTIVE_X, MENU_TWEEN_TIME)
					.SetEase(Ease.OutCubic);
				// Content is built while the slide-in runs; DeployVariables returns at once after
				// the first build, and DeployCommands rebuilds every time.
				DeployVariables();
				DeployCommands();
				isHide = false;
			}

			yield return WaitFor.TweenCompletion(tw);

			// The panel is deactivated only after the slide-out completes, so it stays visible
			// while moving.
			if (isHide)
			{
				tabsTr.SetActive(false);
			}
		}

		private void UpdateMenuButtons(AppStateModule.State e)
		{
			// The canvas and every button need the DebugMenu config; in the Town state, for
			// example, only the town menu button and SelectStageButton show.
			var canBeInvoked = GameSystem.IsConfigOn("DebugMenu");
			canvasTr.SetActive(canBeInvoked);

			titleMenuButtonTr.SetActive(e == AppStateModule.State.Title && canBeInvoked);
			stageMenuButtonTr.SetActive(e == AppStateModule.State.Stage && canBeInvoked);
			townMenuButtonTr.SetActive(e == AppStateModule.State.Town && canBeInvoked);

			selectStageButtonInStageTr.SetActive(e == AppStateModule.State.Stage && canBeInvoked);
			selectStageButtonTr.SetActive(e == AppStateModule.State.Town && canBeInvoked);
		}

		[DevCommand("MT Progress", "튜토리얼 리셋")]
		private void ResetTutorialClear()
		{
			Tutorial.ResetTutorialCleared();
		}

		[DevCommand("MT Progress", "UserRecord 초기화")]
		private void ClearStoredUserRecord()
		{
			UserRecord.Dev_ClearStorageData();
		}

		[DevCommand("MT Progress", "초기화")]
		private IEnumerator InitializeGame()
		{
			// Input stays blocked for the whole reset and is allowed again on both the failure
			// path and the success path.
			InputBlockModule.Block("초기화하고 있습니다!",
				InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

			// The four storages are reset to defaults and saved before the server request, so
			// local data is cleared even if the request fails.
			StorageModule.MakeDefault<Model.BasicStorage>();
			StorageModule.MakeDefault<Model.CostumeStorage>();
			StorageModule.MakeDefault<Model.StoryStorage>();
			StorageModule.MakeDefault<Model.StashStorage>();

			StorageModule.SaveAll();

			Heart.Charge(5, 0, allowOverCharge: false);

			var req = new ServerDevModule.DevResetPlayRecordReq();
			yield return WaitFor.Reply(req);
			if (!req.Success)
			{
				Debug.LogError("초기화에 실패하였습니다.");
				InputBlockModule.Allow(false);
				yield break;
			}

			// After the server confirms, the panel closes, the app state exits, and the server
			// connection is closed if it is still open, then reopened; the one-frame waits let
			// each step be processed first.
			new CloseCall().Dispatch();

			new AppStateModule.ExitCall().Dispatch();
			yield return WaitFor.Update();
			if (!serverModule.IsClosed)
			{
				serverModule.Close();
				yield return WaitFor.Update();
			}

			serverModule.Open();
			InputBlockModule.Allow(false);
		}

		[DevCommand("MT", "스테이지 보너스 광고 토글")]
		private void SplashScreenTest()
		{
			var key1 = "IsBonusMoveAvailableOnMain";
			var key2 = "LastBonusAvailableCheckTimeOnMain";
			var data = Model.StashStorage.IntKeys;

			int v;
			// Flips the stored int between 0 and 1; a missing key is set to 1.
			if (data.TryGetValue(key1, out v))
			{
				Model.StashStorage.SetInt(key1, v == 1 ? 0 : 1);
			}
			else
			{
				Model.StashStorage.SetInt(key1, 1);
			}

			var timeModule = GameSystem.FindModule<TimeModule>();
			// Stamps the check time with the TimeModule's universal time, or DateTime.UtcNow when
			// that module is absent.
			Model.StashStorage.SetDateTime(key2, (timeModule == null) ? DateTime.UtcNow : timeModule.UniversalTime);

			NotificationModule.ShowMessage("스테이지 보너스 광고를 " + (v == 0 ? "" : "안") + "보도록 설정되었습니다.", 4f, false);

			// Saved immediately so the flip persists without waiting for a later save.
			StorageModule.SaveNow<Model.StashStorage>();
		}

		[DevCommand("MT", "MeldeDor(Adjust) 이벤트 발송 (Ad_Heart)")]
		private void TestEvent()
		{
			new MeldeDorModule.TrackingEventCall()
			{
				EventName = "AD_HEART"
			}.Dispatch();
		}

		[DevCommand("INAPP & TOY", "페이스북 언링크")]
		private void FacebookUnlink()
		{
			// Does nothing outside player builds or when no ToyModule is registered.
			if (!UnityPlatform.IsPlayer)
			{
				return;
			}
			var toyModule = GameSystem.FindModule<ToyModule>();
			if (toyModule != null)
			{
				toyModule.SnsDisconnect(WELVIVIK.NPSnsType.NPSnsFacebook);
			}
		}

		[DevCommand("UserRecord", "보낸 하트 개수 변경")]
		private void ChangeSendHeart()
		{
			// Each of these UserRecord commands runs ChangeUserRecord as a chore for one record
			// type.
			Chore.Execute(ChangeUserRecord(UserRecordType.SendHeart));
		}

		[DevCommand("UserRecord", "광고 시청 횟수 변경")]
		private void ChangeWatchAdvertisement()
		{
			Chore.Execute(ChangeUserRecord(UserRecordType.WatchAdvertisement));
		}

		[DevCommand("UserRecord", "접속 보상 횟수 변경")]
		private void ChangeGetAttendanceRecord()
		{
			Chore.Execute(ChangeUserRecord(UserRecordType.GetAttendanceReward));
		}

		[DevCommand("UserRecord", "코인 사용 개수 변경")]
		private void ChangeUseCoin()
		{
			Chore.Execute(ChangeUserRecord(UserRecordType.UseCoin));
		}

		[DevCommand("UserRecord", "나비 사용 횟수 변경")]
		private void ChangeUseButterfly()
		{
			Chore.Execute(ChangeUserRecord(UserRecordType.UseButterfly));
		}

		private IEnumerator ChangeUserRecord(UserRecordType type)
		{
			var dialog = InputDialog.Show($"UserRecord: {type}", "변경할 값 입력", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();

			// A cancelled dialog or empty input leaves the record untouched; otherwise the text is
			// parsed with StringConv.ToInt and stored.
			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			UserRecord.Dev_Set(type, StringConv.ToInt(dialog.Input));
		}

		/// <summary>
		/// Message this class handles to slide the panel out.
		/// </summary>
		public class CloseCall : MessageBase
		{
		}
		
		/// <summary>
		/// Pairs a dev variable with the widget instance built for it, so change messages can
		/// refresh that widget.
		/// </summary>
		private class VariableInfo
		{
			public DevVariable Variable;
			public GameObject GameObj;
		}
	}
}
