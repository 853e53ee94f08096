/*
 * Defines two developer commands in the "Built-in" group: one saves a PNG screenshot into a
 * Screenshots folder, and the other logs build metadata read from the game config. Outside the
 * editor, the screenshot path is also handed to a chore. The chore waits for the file to appear
 * and then sends its bytes as a save-file message.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

namespace Melvezo
{
	public class BuiltInDevCommandModule : Module
	{
		public BuiltInDevCommandModule()
		{ }

		[DevCommandAttribute("Built-in")]
		void TakeScreenshot()
		{
			string dirPath = Application.isEditor ? UnityPath.ProjectPathBase : UnityPath.StoragePathBase;
			dirPath = UnityPath.PlatformCombine(dirPath, "Screenshots");
			PathEx.AssureDirectory(dirPath);

			string filepath = PathEx.AssureUniqueFilePath(dirPath, "Scr", ".png");
			ScreenCapture.CaptureScreenshot(filepath);
			Debug.Log("Screenshot taken: " + filepath);

			
			// Unity writes the capture later rather than inside this call, which is why the
			// transfer waits for the file before reading it.
			if (Application.isEditor == false)
				Chore.Execute<string>(TransferChore, filepath);
		}

		[DevCommandAttribute("Built-in")]
		void PrintBuildInfo()
		{
			string host = GameSystem.Config["BuildHost"];
			string hostId = GameSystem.Config["BuildHostId"];
			string timestamp = GameSystem.Config["BuildTimestamp"];
			Debug.Log("BuildEnv: " + host + " / " + hostId + " / " + timestamp);
		}

		/// <summary>
		/// Polls every 0.1 s with no timeout, so it keeps waiting for as long as the file does not
		/// exist.
		/// </summary>
		IEnumerator TransferChore(string path)
		{
			while (!File.Exists(path)) yield return WaitFor.Seconds(0.1f);

			var msg = new DevCommandManager.SaveFileCall();
			msg.Category = "Screenshot";
			msg.Filename = Path.GetFileName(path);
			msg.Data = File.ReadAllBytes(path);
			msg.Dispatch(null);
			Debug.Log("Screenshot transfered: " + msg.Filename);
		}
	}
}
