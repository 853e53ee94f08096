/*
 * Runs callbacks after a delay by wrapping each one in a Dpc_Internal message sent through
 * GameSystem.DelayedDispatch, and DPCModule's handler invokes the callback when the message
 * arrives. DPC is a static entry point that forwards to the same two methods.
 */
using System;
using UnityEngine;

namespace Melvezo {
	public class DPC {
		public static void Reserve(float delay, Action procedure) {
			DPCModule.Reserve(delay, procedure);
		}

		public static void PeriodicReserve(float period, Action procedure) {
			DPCModule.PeriodicReserve(period, procedure);
		}
	}

	public class DPCModule : Module, ISystemModule {
		public class Dpc_Internal : MessageBase {
			public float Delay;
			public Action Procedure;
		}

		public DPCModule() {}

		public override void Update() {}

		[Handler] void Handler_Dpc_Internal(Dpc_Internal msg) {
			msg.Procedure();
		}

		public static void Reserve(float delay, Action procedure) {
			var msg = new Dpc_Internal();
			msg.Delay = delay;
			msg.Procedure = procedure;
			GameSystem.DelayedDispatch(msg.Delay, msg);
		}

		/// <summary>
		/// The wrapper re-sends the same message after each run, so the callback recurs every
		/// period; if the callback throws, the re-send is skipped.
		/// </summary>
		public static void PeriodicReserve(float period, Action procedure) {
			var dpc = new Dpc_Internal();
			dpc.Delay = period;
			dpc.Procedure = () => {
				procedure();
				GameSystem.DelayedDispatch(dpc.Delay, dpc);
			};
			GameSystem.DelayedDispatch(dpc.Delay, dpc);
		}
	}
}
