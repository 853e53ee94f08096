/*
 * Handles the Escape key by closing whichever open UI layer comes first in a fixed priority list
 * and stopping there. The click sound always plays, but nothing else happens while a town cutscene
 * is playing, or when the app is neither in town nor in a stage. Each Process method checks one
 * piece of UI state and returns true when it has taken the key, usually after dispatching a close
 * or exit message. The quit check is a coroutine: it shows a yes/no dialog and waits for it before
 * reporting.
 */
namespace MT {
	using System.Collections;
	using System.Collections.Generic;
	using Melvezo;
	using UnityEngine;

	public class BackKeyModule : Module {

		#region // Inner Classes

		public class CloseDialogCall : MessageBase {
			public Dialog Dialog;
		}

		public class CloseCostumDialogCall : MessageBase {
		}

		public class ExitScreenshotModeCall : MessageBase {
		}

		public class CloseWardrobeCall : MessageBase {
		}

		public class HideWorldMapCall : MessageBase {
		}

		public class CloseBGMPlayerCall : MessageBase {
		}

		/// <summary>
		/// Each value is handled by one case of the switch in Handler; the two order lists below
		/// decide which values are checked and in what order.
		/// </summary>
		public enum ProcessType {
			Dialog,
			CostumDialog,
			Wardrobe,
			WorldMap,
			QuitGame,
			StageItem,
			BGMPlayer,
		}

		#endregion // Inner Classes


		#region // Fields

		[Injection]
		AppStateModule appStateModule;
		[SceneObject("2DRoot")]
		Transform rootTr;
		[SceneObject("UIRoot/CustomDialogCanvas")]
		Transform costumeDialogCanvasTr;

		[SceneObject("UIRoot/RunwayCanvas")]
		Transform runwayCanvasTr;

		[SceneObject("UIRoot/BGMPlayerCanvas")]
		Transform bgmPlayerCanvasTr;

		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode")]
		Transform screenshotModeTr;

		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/RightButtons")]
		Transform screenshotModeExitButtonTr;

		#endregion // Fields


		#region // Static Fields

		/// <summary>
		/// Order is priority: with the BGM player and a dialog both open, one Escape closes only
		/// the BGM player. QuitGame is last, so it is reached only when no other layer took the
		/// key.
		/// </summary>
		static readonly List<ProcessType> TOWN_PROCESS_ORDER = new List<ProcessType>() {
			ProcessType.BGMPlayer,
			ProcessType.Dialog,
			ProcessType.CostumDialog,
			ProcessType.Wardrobe,
			ProcessType.WorldMap,
			ProcessType.QuitGame,
		};

		/// <summary>
		/// ProcessStageItem always returns true, so in a stage the key is handled either by an open
		/// dialog or by the stage item cancel.
		/// </summary>
		static readonly List<ProcessType> STAGE_PROCESS_ORDER = new List<ProcessType>() {
			ProcessType.Dialog,
			ProcessType.StageItem,
		};

		#endregion // Static Fields

		#region // Meta

		[Handler(KeyCode.Escape, ChoreScheme.SingleManaged)]
		IEnumerator Handler(InputModule.KeyDowned msg) {
			SoundModule.PlaySound("ButtonClick");
			if (!IsBackKeyEnable()) {
				yield break;
			}

			List<ProcessType> checkProcessList;
			switch (this.appStateModule.CurrentState) {
			case AppStateModule.State.Town:
				checkProcessList = TOWN_PROCESS_ORDER;
				break;
			case AppStateModule.State.Stage:
				checkProcessList = STAGE_PROCESS_ORDER;
				break;
			default:
				yield break;
			}

			foreach (ProcessType processType in checkProcessList) {
				bool result = false;
				switch (processType) {
				case ProcessType.Dialog:
					result = ProcessDialog();
					break;
				case ProcessType.CostumDialog:
					result = ProcessCostumDialog();
					break;
				case ProcessType.Wardrobe:
					result = ProcessWardrobe();
					break;
				case ProcessType.WorldMap:
					result = ProcessWorldMap();
					break;
				case ProcessType.QuitGame:
					// The quit check has to be awaited, so it is wrapped as a chore and its bool
					// is read from chore.Value after the yield.
					var chore = ChoreReturn.Call<bool>(ProcessQuitGame());
					yield return chore;
					result = chore.Value;
					break;
				case ProcessType.StageItem:
					result = this.ProcessStageItem();
					break;
				case ProcessType.BGMPlayer:
					result = this.ProcessBGMPlayer();
					break;
				}
				// The first check that returns true ends the walk, so one key press closes at most
				// one layer.
				if (result) {
					break;
				}
			}
		}

		/// <summary>
		/// If no TownCutscene module is found, the key counts as enabled.
		/// </summary>
		bool IsBackKeyEnable() {
			TownCutscene townCutscene = GameSystem.FindModule<TownCutscene>();
			if (townCutscene != null) {
				return !townCutscene.IsOnPlaying();
			}
			return true;
		}

		bool ProcessBGMPlayer() {
			if (this.bgmPlayerCanvasTr.GetActiveSelf()) {
				new CloseBGMPlayerCall().Dispatch();
				return true;
			}
			return false;
		}

		bool ProcessDialog() {
			if (DialogModule.CurrentDialog != null) {
				new CloseDialogCall() {
					Dialog = DialogModule.CurrentDialog
				}.Dispatch();
				return true;
			}
			return false;
		}

		bool ProcessCostumDialog() {
			if (this.costumeDialogCanvasTr.GetActiveSelf()) {
				new CloseCostumDialogCall().Dispatch();
				return true;
			}
			return false;
		}

		/// <summary>
		/// An active runway canvas always counts as handled. In screenshot mode with the exit
		/// buttons hidden, it returns true without dispatching anything, which keeps the world map
		/// and quit checks from running.
		/// </summary>
		bool ProcessWardrobe() {
			if (runwayCanvasTr.GetActiveSelf()) {
				if (this.screenshotModeTr.GetActiveSelf()) {
					if (this.screenshotModeExitButtonTr.GetActiveSelf()) {
						new ExitScreenshotModeCall().Dispatch();
					}
				} else {
					new CloseWardrobeCall().Dispatch();
				}
				return true;
			}
			return false;
		}

		bool ProcessWorldMap() {
			// The world map is looked up by name under the 2D root on every press; if that child
			// is missing, the check is not handled.
			Transform tr = this.rootTr.FindChildByName<Transform>("WorldMap");
			if (tr != null && tr.GetActiveSelf()) {
				new HideWorldMapCall().Dispatch();
				return true;
			}
			return false;
		}

		IEnumerator<ChoreReturn<bool>> ProcessQuitGame() {
			var dialog = BasicDialog.Show(string.Empty, Model.I18N.GetText("desc_gameEndDesc"), Model.I18N.GetText("btn_yes"), Model.I18N.GetText("btn_no"), DialogOptions.AutoClose);
			var confirmed = WaitFor.Message<Dialog.Confirmed>(dialog);
			var canceled = WaitFor.Message<Dialog.Canceled>(dialog);
			var keyDowned = WaitFor.Message<InputModule.KeyDowned>(KeyCode.Escape);

			//	bool 값을 반환하지 않으면 자동 입력 시스템 때문에 게임 종료가 안됨.
			yield return WaitFor.Any(confirmed, canceled, keyDowned);

			// A second Escape also ends the wait, and in that case the open dialog is closed
			// through the same message that ProcessDialog uses.
			if (keyDowned.IsTriggered) {
				new CloseDialogCall() {
					Dialog = DialogModule.CurrentDialog
				}.Dispatch();
			}
			if (dialog.IsConfirmed) {
				Application.Quit();
			}

			// Always reports handled, whether the player confirmed, cancelled or pressed Escape
			// again.
			yield return true;
		}

		bool ProcessStageItem() {
			new StageInputModule.Canceled().Dispatch();
			return true;
		}

		#endregion // Meta

	}
} // namespace MT
