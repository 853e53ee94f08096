/*
 * Runs a stage picker screen and opens stages by number on request. Setup spawns the canvas, loads
 * recently played stage ids from PlayerPrefs, groups every valid stage id in GameDB.StageTable by
 * group into a dropdown, and builds the list rows. Setup runs at registration when the
 * StageListPreloading config is on, otherwise on the first OpenCall. Pressing Play with a row
 * selected moves that stage to the front of the recent list and starts it, or passes it to Scouter
 * when auto play is on. OpenStageCall resolves a number and group, preferring an active A/B test
 * row, and can retry with a fallback group.
 */
using System.Collections;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using TOYSDK;
using MT.Model;
using Melvezo;

namespace MT
{
	// --------------------
	// StageSelectionCanvasController
	// --------------------
	public class StageSelectionCanvasController : Melvezo.Module
	{
		/// <summary>
		/// Shows the canvas, running Setup first if it has not completed.
		/// </summary>
		public class OpenCall : Melvezo.MessageBase { }

		/// <summary>
		/// FallbackGroup is tried only when opening StageNumber in Group fails and it is not empty.
		/// </summary>
		public class OpenStageCall : Melvezo.MessageBase
		{
			public int StageNumber;
			public string Group;
			public string FallbackGroup;
		}

		/// <summary>
		/// SaveRecentStageIds drops entries from the end until no more than this many remain.
		/// </summary>
		const int MAX_RECENT_STAGE_COUNT = 3;
		const float MAX_PROCESS_TIME = 1f / 30f; // 30fps 기준 1프레임
		
		/// <summary>
		/// Most recent first; null until LoadRecentStages runs, which OpenStageDev checks before
		/// use.
		/// </summary>
		List<string> recentStageIds;
		/// <summary>
		/// Group name to stage ids in table order; filled by LoadAllStages and read when building
		/// the all-stages list.
		/// </summary>
		Dictionary<string, List<string>> allStageIds = new Dictionary<string, List<string>>();
		/// <summary>
		/// Empty until a row is clicked, in which case Play does nothing.
		/// </summary>
		string selectedStage = string.Empty;
		string selectedGroup = string.Empty;
		bool isAutoPlay;

		/// <summary>
		/// Set only at the end of Setup, after listeners are attached; Close and Cleanup do nothing
		/// until then.
		/// </summary>
		bool isSetuped = false;
		RectTransform canvasTr;
		ListViewStageSelection recentStageList;
		ListViewStageSelection stageList;
		Dropdown groupSelector;
		Transform autoPlayButton;
		Transform autoPlayInputField;
		/// <summary>
		/// When true, the loading loops never yield between frames, even after the time budget is
		/// used up.
		/// </summary>
		bool isStageListPreloading;
		/// <summary>
		/// Each loading loop calls Reset at its start, and IsPeriodOver then triggers a one-frame
		/// yield once the budget is spent.
		/// </summary>
		Melvezo.TimeTracker processTracker = Melvezo.TimeTracker.Create(MAX_PROCESS_TIME);

		public override void OnRegistered()
        {
			isStageListPreloading = Melvezo.GameSystem.IsConfigOn("StageListPreloading");
			if (isStageListPreloading)
				Melvezo.Chore.Execute(Setup);
		}

		public override void OnUnregistering()
		{
			Cleanup();
		}

		[Melvezo.Handler(Melvezo.ChoreScheme.SingleManaged)]
		IEnumerator Handler(OpenCall msg)
		{
			// Setup is yielded so the canvas exists before it is activated; later calls go
			// straight to activation.
			if (isSetuped == false)
				yield return Setup();

			canvasTr.SetActive(true);

			new DebugMenuCanvasController.CloseCall().Dispatch();
		}

		[Melvezo.Handler("StageSelectionCanvas/CloseButton")]
		void Handler_CloseButton(Melvezo.InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			Close();
		}

		[Melvezo.Handler("StageSelectionCanvas/PlayButton")]
		void Handler_PlayButton(Melvezo.InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");

			if (selectedStage.IsNullOrEmpty())
				return;

			OpenStageDev(selectedStage, withClose: true);
		}

		[Melvezo.Handler("StageSelectionCanvas/AutoPlayButton")]
		void Handler_AutoPlayButton(Melvezo.InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");

			// This changes only the flag and the button look; the mode takes effect the next time
			// Play opens a stage.
			isAutoPlay = !isAutoPlay;
			UpdateAutoPlayButton();
		}

		[Melvezo.Handler]
		void Handler(OpenStageCall msg)
		{
			// Fails when no table row matches, when the stage's level file cannot be loaded, or
			// when the matching A/B test row points to an invalid stage. For example, stage 12 in
			// "Event" with fallback "Main" retries stage 12 in "Main" and logs again if that fails
			// too.
			if (!OpenStage(msg.StageNumber, msg.Group))
			{
				Debug.LogErrorFormat("Failed OpenStage (StageNumber={0}, Group={1})", msg.StageNumber, msg.Group);

				// fallback
				if (!msg.FallbackGroup.IsNullOrEmpty())
				{
					Debug.LogWarningFormat("Try OpenStage Fallback (StageNumber={0}, Group={1})", msg.StageNumber, msg.FallbackGroup);
					if (!OpenStage(msg.StageNumber, msg.FallbackGroup))
						Debug.LogWarningFormat("Failed OpenStage Fallback (StageNumber={0}, Group={1})", msg.StageNumber, msg.FallbackGroup);
				}
			}
		}

		[Melvezo.DevCommand("MT", "스테이지 선택")]
		void SelectStage()
		{
			new OpenCall().Dispatch();
		}

		[Melvezo.DevCommand("MT Progress", "스테이지 진척도 변경하기")]
		void ChangeStageProgress()
		{
			Melvezo.Chore.Execute(ChangeProgressChore);
		}

		/// <summary>
		/// Cancelling or leaving the input empty stops early. Otherwise the number goes to the
		/// server dev module, and only after a successful reply is the play stage menu told that
		/// the current stage changed.
		/// </summary>
		IEnumerator ChangeProgressChore()
		{
			var dialog = InputDialog.Show("Stage Level Progress", "변경할 스테이지 입력", "확인", "취소");
			yield return dialog.WaitForClose();
			if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
				yield break;

			var req = new ServerDevModule.DevSetStageReq();
			req.StageNumber = dialog.Input.ToInt();
			yield return Melvezo.WaitFor.Reply(req);
			if (req.Success == false)
			{
				Debug.LogError("서버와의 연결에 실패하였습니다.");
				yield break;
			}

			new PlayStageMenu.CurrentStageUpdated().Dispatch();
		}

		void OnSelectRecentStage(int index, ListViewItem item)
		{
			// Clearing the other list's selection keeps a single highlighted row across both
			// lists, and selectedStage follows the latest click.
			stageList.SelectedIndex = -1;
			selectedStage = recentStageList.DataSource[index].Stage;
		}

		void OnSelectStage(int index, ListViewItem item)
		{
			recentStageList.SelectedIndex = -1;
			selectedStage = stageList.DataSource[index].Stage;
		}

		void OnSelectGroup(int index)
		{
			// Option 0 is "ALL", which UpdateAllStageList treats as every group.
			selectedGroup = groupSelector.options[index].text;
			Melvezo.Chore.Execute(UpdateAllStageList);
		}

		void Close()
		{
			if (isSetuped == false)
				return;

			canvasTr.SetActive(false);
		}

		/// <summary>
		/// Replaces recentStageIds with a new list first, so it is non-null afterward even when
		/// nothing is stored. Stored ids are joined by '/', so "101/57/3" loads as three ids. Ids
		/// that are no longer valid are dropped before the list UI refreshes.
		/// </summary>
		void LoadRecentStages()
		{
			recentStageIds = new List<string>();
			var recentStageIdsStr = PlayerPrefs.GetString("RecentStageIds", null);
			if (recentStageIdsStr.IsNullOrEmpty())
				return;

			recentStageIds.AddRange(recentStageIdsStr.Split('/'));
			RemoveInvalidRecentStages();
			UpdateRecentStageList();
		}

		void RemoveInvalidRecentStages()
		{
			var count = recentStageIds.Count;
			// Walks backward so RemoveAt does not shift entries that are still to be checked.
			for (int i = count - 1; i >= 0; --i)
			{
				if (IsValidStage(recentStageIds[i]) == false)
					recentStageIds.RemoveAt(i);
			}			
		}

		IEnumerator LoadAllStages()
		{
			// This block is released at the end of UpdateAllStageList, which runs with "ALL"
			// selected once the loop is done.
			InputBlockModule.Block("스테이지 정보를 읽고 있습니다...", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

			allStageIds.Clear();
			groupSelector.ClearOptions();

			processTracker.Reset();

			var groupOptionData = new List<Dropdown.OptionData>();
			groupOptionData.Add(new Dropdown.OptionData("ALL"));
			// Invalid stages are skipped. A group gets its dictionary entry and dropdown option
			// the first time its name appears, so dropdown order follows each group's first
			// appearance in the table.
			foreach (var row in GameDB.StageTable.Rows)
			{
				if (IsValidStage(row.Id) == false)
					continue;

				if (allStageIds.ContainsKey(row.Group) == false)
				{
					allStageIds.Add(row.Group, new List<string>());
					groupOptionData.Add(new Dropdown.OptionData(row.Group));					
				}
				allStageIds[row.Group].Add(row.Id);

				if (!isStageListPreloading && processTracker.IsPeriodOver)
					yield return Melvezo.WaitFor.Update();
			}
			groupSelector.AddOptions(groupOptionData);
			// Setup attaches the dropdown listener only after this method finishes, so setting the
			// value here does not call OnSelectGroup.
			groupSelector.value = 0;
			groupSelector.RefreshShownValue();
			selectedGroup = groupSelector.options[0].text;

			yield return UpdateAllStageList();
		}

		void UpdateRecentStageList()
		{
			// No-op until Setup has found the recent list.
			if (recentStageList == null)
				return;

			recentStageList.DataSource.Clear();
			foreach (var stageId in recentStageIds)
				recentStageList.DataSource.Add(MakeListViewDescription(stageId));
		}

		IEnumerator UpdateAllStageList()
		{
			if (selectedGroup.IsNullOrEmpty())
				yield break;

			InputBlockModule.Block("스테이지 리스트를 만들고 있습니다...", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

			processTracker.Reset();

			stageList.DataSource.Clear();
			// "ALL" walks every group in dictionary order. Any other option comes from an
			// allStageIds key, so the lookup below finds the group.
			if (selectedGroup == "ALL")
			{
				foreach (var stageIds in allStageIds)
				{
					foreach (var stageId in stageIds.Value)
					{
						stageList.DataSource.Add(MakeListViewDescription(stageId));
						if (!isStageListPreloading && processTracker.IsPeriodOver)
							yield return Melvezo.WaitFor.Update();
					}
				}
			}
			else
			{
				foreach (var stageId in allStageIds[selectedGroup])
				{
					stageList.DataSource.Add(MakeListViewDescription(stageId));
					if (!isStageListPreloading && processTracker.IsPeriodOver)
						yield return Melvezo.WaitFor.Update();
				}
			}

			// Releases the input block set at the top of this method or in LoadAllStages.
			InputBlockModule.Allow();
		}

		/// <summary>
		/// Loads the stage file for the id and turns it into row strings: max action count as
		/// turns, up to two objectives, usable color count, scene count, and size as "WxH" (a 9 by
		/// 11 stage gives "9X11"). When only one objective exists, the second slot gets "--" and no
		/// icon.
		/// </summary>
		ListViewStageSelectionDescription MakeListViewDescription(string stageId)
		{
			var playInfo = new StagePlayInfo() { StageId = stageId };
			StageFile file = StageFile.Load(playInfo.StageFileName, false);

			var desc = new ListViewStageSelectionDescription();
			desc.Stage = stageId;
			desc.Turn = file.MaxActionCount.ToString();
			desc.ObjectiveIcon1 = Objective.GetSprite(file.Objectives[0]);
			desc.ObjectiveTitle1 = GetObjectiveTitle(file.Objectives[0]);
			desc.ObjectiveValue1 = file.Objectives[0].ObjectiveValue.ToString();
			desc.ObjectiveIcon2 = 1 < file.Objectives.Count ? Objective.GetSprite(file.Objectives[1]) : null;
			desc.ObjectiveTitle2 = 1 < file.Objectives.Count ? GetObjectiveTitle(file.Objectives[1]) : "--";
			desc.ObjectiveValue2 = 1 < file.Objectives.Count ? file.Objectives[1].ObjectiveValue.ToString() : "--";
			desc.ColorCount = file.UsableColorCount.ToString();
			desc.Screen = file.Scenes.Count.ToString();
			desc.ScreenSize = string.Format("{0}X{1}", file.Size.x, file.Size.y);

			return desc;
		}

		string GetObjectiveTitle(ObjectiveInfo info)
		{
			string title;
			// Color objectives show the tile color enum name. Group objectives map the value
			// through the current StageData, or show "--" when no StageData entity exists. Other
			// objective types show the type name.
			if (info.ObjectiveType == Common.ObjectiveType.Color)
			{
				title = ((TileColor) info.ObjectiveColor).ToString();
			}
			else if (info.ObjectiveType == Common.ObjectiveType.Group)
			{
				StageData stageData = Melvezo.EntitySystem.Get<StageData>();
				if (stageData != null)
				{
					title = stageData.GetGroupColor(info.ObjectiveColor).ToString();
				}
				else
				{
					title = "--";
				}
			}
			else
			{
				title = info.ObjectiveType.ToString();
			}

			return title;
		}

		void SaveRecentStageIds()
		{
			// Trims from the end, so with a cap of 3 a list of four ids keeps the three most
			// recent.
			while (MAX_RECENT_STAGE_COUNT < recentStageIds.Count)
				recentStageIds.RemoveLast();

			var recentStageIdsStr = string.Empty;
			// Joins with '/' and no trailing separator, the format that LoadRecentStages splits.
			for (int i=0; i < recentStageIds.Count; ++i)
			{
				recentStageIdsStr += recentStageIds[i];

				if (i < recentStageIds.Count - 1)
					recentStageIdsStr += "/";
			}

			PlayerPrefs.SetString("RecentStageIds", recentStageIdsStr);
			PlayerPrefs.Save();

			UpdateRecentStageList();
		}

		/// <summary>
		/// A stage is valid only if the table has its id and its level TextAsset loads from
		/// Resources under "Level/"; each call performs that load.
		/// </summary>
		bool IsValidStage(string stageId)
		{
			if (GameDB.StageTable.IdMap.ContainsKey(stageId) == false)
				return false;

			var stageAssetFile = Resources.Load<TextAsset>("Level/" + GameDB.StageTable.IdMap[stageId].File);
			return stageAssetFile != null;
		}

		void OpenStageDev(string stageId, bool withClose)
		{
			if (IsValidStage(stageId) == false)
			{
				Debug.LogWarning("Cannot find stage, stageId: " + stageId);
				return;
			}

			// 최근 스테이지에 등록
			if (recentStageIds == null)
				LoadRecentStages();
			// Remove followed by Insert(0) moves an id already listed to the front without
			// duplicating it: opening 2 turns [5, 8, 2] into [2, 5, 8].
			recentStageIds.Remove(stageId);
			recentStageIds.Insert(0, stageId);
			SaveRecentStageIds();

			if (isAutoPlay)
			{
				// In auto play, the number typed in the input field (ToInt given 100 as its
				// default), the stage's level file and the current difficulty tier go to Scouter,
				// and the stage is not started directly.
				var input = autoPlayInputField.FindChildByName<Text>("Text");
				var scouter = Melvezo.GameSystem.FindModule<Scouter>();
				scouter.Setup(input.text.ToInt(100), new List<string> { GameDB.StageTable.IdMap[stageId].File }, new List<string> { DifficultyOptions.Tier.ToString() }, null, null, null, null, null);
			}
			else
			{
				new AppStateModule.StartStageCall() { PlayInfo = new StagePlayInfo() { StageId = stageId } }.Dispatch();
			}

			if (withClose)
				Close();
		}

		/// <summary>
		/// Only the "Main" group takes part. Returns the first row whose UTC window contains now
		/// (start inclusive, end exclusive), whose stage number matches, and whose Odd flag matches
		/// the user id parity; user id 7 matches rows with Odd true.
		/// </summary>
		LevelTestABRow FindLevelTestAB(int stageNumber, string group)
		{
			if (group != "Main")
				return null;

			var currentDate = TimeModule.UtcNow();
			foreach (var levelTestAB in GameDB.LevelTestABTable.Rows)
			{
				if (levelTestAB.StartDate <= currentDate && currentDate < levelTestAB.EndDate && levelTestAB.StageNumber == stageNumber)
				{
					if (levelTestAB.Odd == ((SyncResources.UserId % 2) == 1))
						return levelTestAB;
				}
			}

			return null;
		}

		/// <summary>
		/// A matching A/B test row takes precedence over the regular table stage. Returns true only
		/// after StartStageCall is dispatched.
		/// </summary>
		bool OpenStage(int stageNumber, string group)
		{
			var levelTestAB = FindLevelTestAB(stageNumber, group);
			if (levelTestAB != null)
			{
				if (IsValidStage(levelTestAB.StageId) == false)
				{
					Debug.LogWarning("Cannot find stage, stageId: " + levelTestAB.StageId);
					return false;
				}	
				new AppStateModule.StartStageCall() { PlayInfo = new StagePlayInfo() { LevelTestAb = levelTestAB } }.Dispatch();
				return true;
			}
			
			var stageRow = GameDB.FindStage(stageNumber, group);
			if (stageRow != null)
			{
				if (IsValidStage(stageRow.Id) == false)
				{
					Debug.LogWarning("Cannot find stage, stageId: " + stageRow.Id);

					// For groups whose name contains "Repeat", RunwayLevelPopupFinished is
					// dispatched before returning false.
					if (group.Contains("Repeat"))
						new PlayRepeatStageMenu.RunwayLevelPopupFinished().Dispatch();

					return false;
				}
				new AppStateModule.StartStageCall() { PlayInfo = new StagePlayInfo() { StageId = stageRow.Id } }.Dispatch();
				return true;
			}
			return false;
		}

		void AutoPlayPanelSetup()
		{
			UpdateAutoPlayButton();
		}

		void UpdateAutoPlayButton()
		{
			var image = autoPlayButton.GetComponent<Image>();
			var text = autoPlayButton.GetComponentInChildren<Text>();
			if (isAutoPlay)
			{
				image.color = Color.red;
				text.SetText("자동 사냥 ON");
			}
			else
			{
				image.color = Color.white;
				text.SetText("자동 사냥 OFF");
			}
		}

		/// <summary>
		/// Order matters here. The canvas and child references must exist before loading fills the
		/// lists, and listeners are attached only after loading so that filling the dropdown does
		/// not fire OnSelectGroup. isSetuped is set last. The anchors stretch the canvas over its
		/// parent, and it starts hidden.
		/// </summary>
		IEnumerator Setup()
		{
			var go = Melvezo.PrefabPool.Spawn("UI/StageSelectionCanvas", "UIRoot", "StageSelectionCanvas");
			canvasTr = go.transform as RectTransform;

			recentStageList = canvasTr.FindChildByPath<ListViewStageSelection>("RecentStageList");
			stageList = canvasTr.FindChildByPath<ListViewStageSelection>("AllStageList");
			groupSelector = canvasTr.FindChildByPath<Dropdown>("AllStageList/GroupSelector");
			autoPlayButton = canvasTr.FindChildByPath("AutoPlayButton");
			autoPlayInputField = canvasTr.FindChildByPath("AutoPlayInputField");

			canvasTr.anchorMin = Vector2.zero;
			canvasTr.anchorMax = Vector2.one;
			canvasTr.offsetMin = Vector2.zero;
			canvasTr.offsetMax = Vector2.zero;
			canvasTr.SetActive(false);

			LoadRecentStages();
			yield return LoadAllStages();
			AutoPlayPanelSetup();

			recentStageList.OnSelect.AddListener(OnSelectRecentStage);
			stageList.OnSelect.AddListener(OnSelectStage);
			groupSelector.onValueChanged.AddListener(OnSelectGroup);

			isSetuped = true;
		}

		/// <summary>
		/// Does nothing unless Setup completed; otherwise it removes the listeners, returns the
		/// canvas to the pool and drops the cached references.
		/// </summary>
		void Cleanup()
		{
			if (isSetuped)
			{
				recentStageList.OnSelect.RemoveListener(OnSelectRecentStage);
				stageList.OnSelect.RemoveListener(OnSelectStage);
				groupSelector.onValueChanged.RemoveListener(OnSelectGroup);

				Melvezo.PrefabPool.Despawn(canvasTr);
				recentStageList = null;
				stageList = null;
				groupSelector = null;
				autoPlayButton = null;
				autoPlayInputField = null;
				canvasTr = null;
			}
		}
	}
}
