using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// These are dev-editable debug values. Int01 to Int05 share one description and differ only by
	/// name. EditorAdSuccess starts true.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class DebugOptions {

		/// <summary>
		/// 파라메터 전송 이름
		/// </summary>
		public static Melvezo.ReportVariable<int> Int01;

		/// <summary>
		/// 파라메터 전송 이름
		/// </summary>
		public static Melvezo.ReportVariable<int> Int02;

		/// <summary>
		/// 파라메터 전송 이름
		/// </summary>
		public static Melvezo.ReportVariable<int> Int03;

		/// <summary>
		/// 파라메터 전송 이름
		/// </summary>
		public static Melvezo.ReportVariable<int> Int04;


		/// <summary>
		/// 파라메터 전송 이름
		/// </summary>
		public static Melvezo.ReportVariable<int> Int05;

		/// <summary>
		/// 테스트
		/// </summary>
		public static bool EditorAdSuccess = true;
	}
}
