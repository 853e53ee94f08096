using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// The DevVariableRange attributes declare 1 to 1.5 for FocusOuterRate and 0.1 to 1 for
	/// FocusInnerRate. Keep the defaults inside these bounds.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class TransitionOptions {

		/// <summary>
		/// 일반 전환 커튼 시간
		/// </summary>
		public static float FocusCurtainTime = 0.6f;

		/// <summary>
		/// 랭크 패턴, 보물상자열기 쓸기 시간
		/// </summary>
		public static float PatternSwipeTime = 0.6f;

		/// <summary>
		/// 랭크패턴 시 그려져 있는 부분(선 이전)이 확대되는 비율
		/// </summary>
		[Melvezo.DevVariableRange(1, 1.5f, 0, "F")]
		public static float FocusOuterRate = 1.05f;

		/// <summary>
		/// 랭크패턴 시 비어지는 부분(선 이전)이 확대되는 비율
		/// </summary>
		[Melvezo.DevVariableRange(0.1f, 1, 0, "F")]
		public static float FocusInnerRate = 0.9f;
		
	}
}
