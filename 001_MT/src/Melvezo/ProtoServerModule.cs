/*
 * A module that logs execution lifecycle messages and its unregistration. It also writes a
 * numbered debug line whenever its tracker reports a period over.
 */
using UnityEngine;

namespace Melvezo
{
	public class ProtoServerModule : Module
	{
		// #. private members
		[SceneObject("UIRoot")] GameObject uiRoot;
		private int seq = 0;
		/// <summary>
		/// Created with 5f and a DateTime clock; Update polls it every frame.
		/// </summary>
		TimeTracker tracker = TimeTracker.Create(5f, ClockType.DateTime);
	
		public override void OnRegistered()
		{
			// Clear debug text in headless mode.
			if(ApplicationEx.IsHeadless)
				uiRoot.transform.ClearChildren();
		}
		
		public override void Update()
		{
			if(tracker.IsPeriodOver) {
				// seq is post-incremented, so the first line shows 0, then 1, 2 and so on.
				Debug.Log("Periodic Text: " + seq++);
			}
		}
		
		public override void OnUnregistering()
		{
			UnityEngine.Debug.Log("ProtoServerModule.OnUnregistering(): ");
		}
		
		// #. inner events
		[Handler] private void Handler(Execution.Awaked msg)
		{
			UnityEngine.Debug.Log("ProtoServerModule.Handler(Awaked): ");
		}

		[Handler] private void Handler(Execution.Started msg)
		{
			UnityEngine.Debug.Log("ProtoServerModule.Handler(Started): ");
		}
		
		[Handler] private void Handler(Execution.Quitting msg)
		{
			UnityEngine.Debug.Log("ProtoServerModule.Handler(Quitting): ");
		}
	}
}
