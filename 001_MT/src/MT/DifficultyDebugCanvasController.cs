/*
 * Shows a debug text overlay with the tutorial flag, the difficulty name and level, and the stored
 * try count. The text is refreshed on stage initialization, stage finish, difficulty changes and
 * tutorial flag changes, and after each dev command. The dev commands toggle the overlay and edit
 * the stored level or try count through an input dialog, then save BasicStorage.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class DifficultyDebugCanvasController : Module
	{
		[SceneObject("UIRoot/DifficultyDebugCanvas")]
		private RectTransform canvasTr;
		[SceneObject("UIRoot/DifficultyDebugCanvas/Text")]
		private Text text;
		
		public override void OnRegistered()
		{
			// Starts hidden but fills the text already, so the first toggle shows current values.
			canvasTr.SetActive(false);

			UpdateText();
		}

		public override void OnUnregistering()
		{
			canvasTr.SetActive(false);
		}

		[Handler]
		private void Handler(StageDomain.Initialized msg)
		{
			UpdateText();
		}

		[Handler(HandlerPriority.Late)]
		private void Handler(Stage.Finished msg)
		{
			UpdateText();
		}

		[Handler]
		private void Handler(DifficultyController.Changed msg)
		{
			UpdateText();
		}

		[Handler("TutorialOptions.IsTutorialOn")]
		private void Handler(Watcher.BoolChanged msg)
		{
			UpdateText();
		}
		
		[DevCommand("MT", "Difficulty 표시 토글")]
		private void Toggle()
		{
			// Flips the canvas between shown and hidden and refreshes the text when toggled.
			bool beNow = canvasTr.GetActiveSelf();
			canvasTr.SetActive(beNow == false);
			
			UpdateText();
		}

		[DevCommand("MT", "Difficulty 레벨 변경하기")]
		private void ChangeLevel()
		{
			Chore.Execute(ChangeDifficultyChore);
		}

		[DevCommand("MT", "Difficulty 실패 횟수 변경")]
		private void ChangeFailOrGiveUp()
		{
			Chore.Execute(ChangeFailOrGiveUpChore);
		}

		private IEnumerator ChangeDifficultyChore()
		{
			var dialog = InputDialog.Show("Difficulty Level", "변경할 레벨 입력", "확인", "취소", DialogOptions.AutoClose);
			// The dialog is prefilled with the stored level so the current value can be edited.
			dialog.Input = BasicStorage.DifficultyLevel.ToString();
			yield return dialog.WaitForClose();
			
			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			BasicStorage.DifficultyLevel = System.Convert.ToInt32(dialog.Input);
			StorageModule.Save<BasicStorage>();
			
			var controller = EntitySystem.Get<DifficultyController>();
			// The stored level is saved first; only an existing, initialized controller is set up
			// again, so a running stage picks up the new level.
			if (controller != null && controller.IsInitialized)
			{
				controller.Setup();
			}
			
			UpdateText();
		}
		
		private IEnumerator ChangeFailOrGiveUpChore()
		{
			var dialog = InputDialog.Show("누적 실패/포기 횟수", "변경할 실패 또는 포기 횟수 입력", "확인", "취소", DialogOptions.AutoClose);
			dialog.Input = BasicStorage.LevelTryCount.ToString();
			yield return dialog.WaitForClose();
			
			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			BasicStorage.LevelTryCount = System.Convert.ToInt32(dialog.Input);
			StorageModule.Save<BasicStorage>();
			
			UpdateText();
		}
		
		private void UpdateText()
		{
			var controller = EntitySystem.Get<DifficultyController>();
			// With no controller, the stored level and its name are used; the text shows the
			// controller's level next to the stored one, as in "(3/4)".
			var difficultyLevel = controller != null ? controller.DifficultyLevel : BasicStorage.DifficultyLevel;
			var difficultyName = controller != null ? controller.DifficultyName : DifficultyController.GetDifficultyName(difficultyLevel);
		
			text.SetText($"튜토리얼={(TutorialOptions.IsTutorialOn ? "ON" : "OFF")}" +
						$" 난이도 {difficultyName} ({difficultyLevel}/{BasicStorage.DifficultyLevel}" +
						$" 유효실패또는포기횟수={BasicStorage.LevelTryCount})");
		}
	}
}
