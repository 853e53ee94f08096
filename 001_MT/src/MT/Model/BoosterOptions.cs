using UnityEngine;
using Melvezo;

namespace MT.Model {
	/// <summary>
	/// 부스터 옵션 세팅 파라미터
	/// </summary>
	[DevVariableGroup]
	public static class BoosterOptions {

		/// <summary>
		/// booster1의 아이템 값
		/// </summary>
		public static int Booster1Price = 1300;

		/// <summary>
		/// booster2의 아이템 값
		/// </summary>
		public static int Booster2Price = 900;

		/// <summary>
		/// booster3의 아이템 값
		/// </summary>
		public static int Booster3Price = 1900;

        /// <summary>
        /// Eraser의 아이템 값
        /// </summary>
        public static int EraserPrice = 1900;

        /// <summary>
        /// Scissor의 아이템 값
        /// </summary>
        public static int ScissorPrice = 3800;

        /// <summary>
        /// Hammer의 아이템 값
        /// </summary>
        public static int HammerPrice = 3800;


        /// <summary>
        /// 큐브 부스터 레벨 등장 횟수 (타일 스폰 간격)
        /// </summary>
        public static int CubeBoosterSpawnInterval = 7;

        /// <summary>
        /// Eraser 해금 레벨
        /// </summary>
        public static int EraserUnlockLevel = 9;

        /// <summary>
        /// Scissors 해금 레벨
        /// </summary>
        public static int ScissorsUnlockLevel = 17;

        /// <summary>
        /// Hammer 해금 레벨
        /// </summary>
        public static int HammerUnlockLevel = 21;
    }
}
