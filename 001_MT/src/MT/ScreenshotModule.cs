/*
 * Captures the screen as a centered square image and lets the player save it to the device gallery
 * or share it from a preview dialog. CaptureAndPreview starts CaptureChore. CaptureChore
 * broadcasts CaptureStart and CaptureEnd around the capture, then keeps reopening the preview
 * through ScreenshotPreviewDialogChore until isProcessed is set, and broadcasts Finished after
 * destroying the square texture. isProcessed is the state the chores share. Only a dismissed
 * preview or a successful gallery save sets it, so a share or a failed save brings the preview
 * back.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;

namespace MT
{
	public class ScreenshotModule : Module
	{
		public class CaptureStart : MessageBase { }
		public class CaptureEnd : MessageBase { }
		public class Finished : MessageBase { }
		/// <summary>
		/// Returns false only when no ScreenshotModule can be found. True means the chore was
		/// started, not that it has finished.
		/// </summary>
		public static bool CaptureAndPreview(string shareText = null)
		{
			var module = GameSystem.FindModule<ScreenshotModule>();
			if (module == null)
				return false;
			
			Chore.Execute<string>(module.CaptureChore, shareText);
			return true;
		}
		bool isProcessed = false;
		CaptureStart captureStartMsg = new CaptureStart();
		CaptureEnd captureEndMsg = new CaptureEnd();
		Finished finishedMsg = new Finished();

		/// <summary>
		/// Waits one update and then for the displaying phase before capturing, so whatever
		/// CaptureStart changed on screen is in the image.
		/// </summary>
		IEnumerator CaptureChore(string shareText)
		{
			// 캡쳐 시작 방송.
			captureStartMsg.Dispatch();

			// 한 프레임 대기.
			yield return WaitFor.Update();

			// 화면 캡쳐.
			yield return WaitFor.OnDisplaying();
			var texture = ScreenCapture.CaptureScreenshotAsTexture();

			// 화면을 네모 비율로 변환.
			var centerX = Mathf.FloorToInt(texture.width / 2.0f);
			var centerY = Mathf.FloorToInt(texture.height / 2.0f);
			// The square side is the shorter dimension. For example, a 1080x1920 capture gives
			// centerX 540, centerY 960, sizeHalf 540 and a 1080x1080 square.
			var sizeHalf = Mathf.Min(centerX, centerY);
			var size = sizeHalf * 2;
			var squareTexture = new Texture2D(size, size, texture.format, mipChain: false);
			var pixels = texture.GetPixels();
			var squarePixels = squareTexture.GetPixels();

			// These are the crop offsets inside the capture. For 1080x1920 they are 0 and 420, so
			// 420 rows are dropped at each end.
			var rxStart = centerX - sizeHalf;
			var ryStart = centerY - sizeHalf;
			for (var y = 0; y < size; ++y) {
				var ry = y + ryStart;

				for (var x = 0; x < size; ++x) {
					var rx = x + rxStart;

					// Both pixel arrays are row-major, so the row index times the row width plus
					// the column gives the flat index.
					var ri = ry * texture.width + rx;
					var si = y * size + x;
					squarePixels[si] = pixels[ri];
				}
			}

			squareTexture.SetPixels(squarePixels);
			squareTexture.Apply();

			// The full capture is no longer needed once its pixels are copied into the square.
			UnityEngine.Object.Destroy(texture);

			// 캡쳐 종료 방송.
			captureEndMsg.Dispatch();

			// 이미지 저장.
			isProcessed = false;
			// A share or a failed save leaves isProcessed false, so the preview is shown again
			// with the same texture.
			while (!isProcessed) {
				yield return ScreenshotPreviewDialogChore(squareTexture, shareText);
			}

			UnityEngine.Object.Destroy(squareTexture);

			// 완료 방송.
			finishedMsg.Dispatch();
		}

		IEnumerator ScreenshotPreviewDialogChore(Texture2D texture, string shareText)
		{
			var dialog = PrefabDialog.Show("UI/ScreenshotPreviewDialog", DialogOptions.AutoClose);
			dialog.Tr.FindChildByPath<RectTransform>("TitleFrame").SetActive(false);
			dialog.Tr.FindChildByPath<RectTransform>("DescText").SetActive(false);

			var rawImage = dialog.Tr.FindChildByPath<RawImage>("RawImage");
			rawImage.texture = texture;

			DispatcherNodeComponent.Register(dialog.Tr, this);
			yield return dialog.WaitForClose();
			DispatcherNodeComponent.Unregister(dialog.Tr, this);

			// Input stays blocked during the save or share chore. SaveChore unblocks it only while
			// its own permission dialog is open.
			InputBlockModule.Block();
			if (dialog.IsConfirmed) {
				if (dialog.ConfirmType == DialogConfirmType.Ok) {
					yield return SaveChore(texture);
				} else {
					yield return ShareChore(texture, shareText);
				}
			} else {
				// Closing the dialog without confirming ends the preview loop in CaptureChore.
				isProcessed = true;
			}
			InputBlockModule.Allow();
		}

		IEnumerator SaveChore(Texture2D texture)
		{
			yield return WaitFor.Update();
			
			// Unless permission is already granted, an explanation dialog comes first. For a
			// denied permission its text and button point to the app settings.
			var permission = NativeGallery.CheckPermission();
			if (permission != NativeGallery.Permission.Granted) {
				var dialog = ClosableDialog.Show(I18N.GetText("title_accessLibrary"),
											I18N.GetText(permission == NativeGallery.Permission.Denied ?
												"desc_accessLibraryDenied" : "desc_accessLibrary"),
											I18N.GetText(permission == NativeGallery.Permission.Denied ?
												"btn_openAppSetting" : "btn_ok"),
											DialogOptions.AutoClose);
				InputBlockModule.Allow();
				yield return dialog.WaitForClose();
				InputBlockModule.Block();
				
				// Dismissing the explanation returns without setting isProcessed, so the preview
				// reopens.
				if (!dialog.IsConfirmed) {
					yield break;
				}

				yield return WaitFor.Update();
			}
			
			if (permission == NativeGallery.Permission.ShouldAsk) {
				permission = NativeGallery.RequestPermission();
			} else if (permission == NativeGallery.Permission.Denied) {
				// After the settings are opened, permission still holds Denied, so the save stops
				// at the next check and the preview reopens.
				NativeGallery.OpenSettings();
			}

			if (permission != NativeGallery.Permission.Granted) {
				yield break;
			}

			bool finish = false;
			string message = string.Empty;
			// The callback receives an error string, which is null or empty on success. The chore
			// polls every half second until the callback has run.
			NativeGallery.SaveImageToGallery(texture, "Runway Story", $"runwaystory_{System.DateTime.Now:yyyyMMddHHmmss}.png", (error) => {
				finish = true;
				message = error;
			});
			while (!finish) {
				yield return WaitFor.Seconds(0.5f);
			}
			
			if (message.IsNullOrEmpty()) {
				isProcessed = true;
				NotificationModule.ShowMessage(I18N.GetText("desc_screenshotSaved"), 4f);
			} else {
				NotificationModule.ShowMessage(message, 4f);
			}
		}
		
		IEnumerator ShareChore(Texture2D texture, string shareText)
		{
			yield return WaitFor.Update();
			
			// The file name is fixed, so each share overwrites the previous image in the temporary
			// cache.
			var filePath = PathEx.Combine(Application.temporaryCachePath, $"sharedImage.png");
			File.WriteAllBytes(filePath, texture.EncodeToPNG());
			
			var share = new NativeShare();
			share.AddFile(filePath);
			if (!shareText.IsNullOrEmpty()) {
				share.SetText(shareText);
			}
			share.Share();

			// The share is counted as soon as the share sheet is requested, whatever the player
			// then does in it.
			UserRecord.Increase(UserRecordType.ShareSnapshot, 1);
			new WardrobeCanvasController.RefreshCall().Dispatch();

			yield return WaitFor.Seconds(1f);
		}
	}
}
