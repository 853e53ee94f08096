using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// Both bound toggles start off. ShowFps's explicit false matches the default.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class UIOptions {
		
		/// <summary>
		/// 메모리 수치를 컨몰(콘솔&로그)에 출력
		/// </summary>
		[Melvezo.DevVariableBind]
		public static bool ShowMemory;

		/// <summary>
		/// FPS를 컨몰 로그에 출력
		/// </summary>
		[Melvezo.DevVariableBind]
		public static bool ShowFps = false;
	}
}
