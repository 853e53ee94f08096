using UnityEngine;

namespace MT.Model {
	[Melvezo.DevVariableGroup]
	public static class NormalMapOptions {

		/// <summary>
		/// 빛이 고정 원운동 하는가
		/// </summary>
		public static bool MoveLightCircular = false;

		/// <summary>
		/// 빛의 시작 위치
		/// </summary>
		public static float LightX = 1;
		/// <summary>
		/// X, Y and Z together give the light's start position, which is (1, 1, 1) by default.
		/// </summary>
		public static float LightY = 1;
		public static float LightZ = 1;

		/// <summary>
		/// 정반사된 빛의 색상
		/// </summary>
		public static float SpecularColorR = 1;
		/// <summary>
		/// R, G and B are components of one specular colour. 1, 1, 1 is white.
		/// </summary>
		public static float SpecularColorG = 1;
		public static float SpecularColorB = 1;

		/// <summary>
		/// 정반사된 빛의 강도
		/// </summary>
		public static float SpecularIntensity = 0.9f;

		/// <summary>
		/// 빛의 번짐 정도
		/// </summary>
		public static float SpecularShiness = 1.5f;
	}
}
