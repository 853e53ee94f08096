using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// ToggleRecord reads these values each time recording starts. Margins are fractions in
	/// Relative mode and pixels otherwise. An ImageWidth or ImageHeight of 0 means that side is
	/// derived, and both at 0 keep the captured size.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class AniGifOptions {

		/// <summary>
		/// 프레임 속도
		/// </summary>
		public static int FrameRate = 15;

		/// <summary>
		/// 양자화 품질 (낮을수록 품질 상승, 하지만 인코딩 속도가 많이 느려짐)
		/// </summary>
		public static int Quality = 20;

		/// <summary>
		/// 반복 횟수 (0 = 영원히 반복)
		/// </summary>
		public static int Repeat = 0;

		/// <summary>
		/// 캡쳐 모드
		/// </summary>
		[Melvezo.DevVariableSeparator]
		public static Melvezo.GifCaptureMode CaptureMode;

		/// <summary>
		/// 왼쪽 여백 (Relative: 0.0 ~ 1.0, Absolute: Pixel)
		/// </summary>
		public static float MarginLeft = 0f;

		/// <summary>
		/// 위쪽 여백 (Relative: 0.0 ~ 1.0, Absolute: Pixel)
		/// </summary>
		public static float MarginTop = 0f;

		/// <summary>
		/// 오른쪽 여백 (Relative: 0.0 ~ 1.0, Absolute: Pixel)
		/// </summary>
		public static float MarginRight = 0f;

		/// <summary>
		/// 아래쪽 여백 (Relative: 0.0 ~ 1.0, Absolute: Pixel)
		/// </summary>
		public static float MarginBottom = 0f;

		/// <summary>
		/// 가로 크기
		/// </summary>
		[Melvezo.DevVariableSeparator]
		public static int ImageWidth = 320;

		/// <summary>
		/// 세로 크기
		/// </summary>
		public static int ImageHeight = 0;

		/// <summary>
		/// 녹화 완료 후 이미지를 엽니다.
		/// </summary>
		[Melvezo.DevVariableSeparator]
		public static bool OpenWhenCompleted = true;
	}
}
