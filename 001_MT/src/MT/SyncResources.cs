using Melvezo;
using MT.Common;
using MT.Protocol;
using System;
using System.Collections.Generic;

namespace MT
{
	/// <summary>
	/// NOTE: Modules를 DynRef<T>를 이용해 접근한다.
	/// </summary>
	public class SyncResources
	{

		//--------------------------------------------------------------------------------
		static DynRef<InventoryModule> inventory = null;
		static DynRef<ServerModule> serverModule = null;
		static DynRef<SyncReportModule> syncModule = null;

		/// <summary>
		/// This is the live server module name, not the name stored in SyncStorage for change
		/// detection.
		/// </summary>
		public static string ServerName { get { return serverModule.Ref.ServerName; } }
		public static DateTime ServerTimeUtc { get { return serverModule.Ref.ServerTimeUtc; } }
		public static bool IsUserCreated { get { return serverModule.Ref.IsUserCreated; } }

		/// <summary>
		/// 회원정보 : ID는 유저정보 확인 후 결정. (서버에서 발행)
		/// </summary>
		public static long UserId { get { return serverModule.Ref.UserId; } }
		/// <summary>
		/// 구입 계층구조 정보 
		/// </summary>
		public static List<PayItemRow> PayItems { get { return syncModule.Ref.PayItems ; } }
		
		/// <summary>
		/// 이벤트 정보 
		/// </summary>
		public static List<EventInfoRow> Events { get { return syncModule.Ref.Events; } }

		/// <summary>
		///  NOTE: in-app payment 국가 정보
		/// </summary>
		public static InAppPayInfo InAppPayInfo { get { return syncModule.Ref.InAppPayInfo; } }



		//--------------------------------------------------------------------------------
		/// <summary>
		/// 코인 수
		/// </summary>
		public static int Coin { get { return inventory.Ref.Client.Coin; } }

		/// <summary>
		/// 별 갯수
		/// </summary>
		public static int Star { get { return inventory.Ref.Client.Star; } }

		/// <summary>
		/// 티켓류
		/// </summary>
		public static int EventTicket { get { return inventory.Ref.Client.EventTicket; } }

		/// <summary>
		/// 부스터 - 로켓 + 나비/폭발
		/// </summary>
		public static int BoosterRocketAndButterfly { get { return inventory.Ref.Client.BoosterRocketAndButterfly; } }

		/// <summary>
		/// 부스터 - 폭탄
		/// </summary>
		public static int BoosterBomb { get { return inventory.Ref.Client.BoosterBomb; } }

		/// <summary>
		/// 부스터 - 얼음큐브 
		/// </summary>
		public static int BoosterCube { get { return inventory.Ref.Client.BoosterCube; } }

		/// <summary>
		/// 지우개 수 
		/// </summary>
		public static int Eraser { get { return inventory.Ref.Client.Eraser; } }

		/// <summary>
		/// 가위 수 
		/// </summary>
		public static int Scissors { get { return inventory.Ref.Client.Scissors; } }

		/// <summary>
		/// 망치 수 
		/// </summary>
		public static int Hammer { get { return inventory.Ref.Client.Hammer; } }

		/// <summary>
		/// 현재 스테이지 번호 
		/// </summary>
		public static int StageNumber { get { return inventory.Ref.Client.StageNumber; } }




		//--------------------------------------------------------------------------------
		public enum BoosterIndex
		{
			/// <summary>
			/// The index order is rocket/butterfly, cube, bomb, which differs from the property
			/// order above. All three mapping methods below must keep this same order.
			/// </summary>
			Booster1 = 0,
			Booster2 = 1,
			Booster3 = 2,
		}

		public static ServerItemType BoosterIndexToType(int i)
		{
			switch (i)
			{
				case 0: return ServerItemType.BoosterRocketAndButterfly;
				case 1: return ServerItemType.BoosterCube;
				case 2: return ServerItemType.BoosterBomb;
				// Valid indexes are 0 to 2. Any other value throws.
				default: throw new Exception("argument i should be in [0, 3) range.");
			}
		}

		public static int BoosterIndexToCount(int i)
		{
			switch (i)
			{
				case 0: return BoosterRocketAndButterfly;
				case 1: return BoosterCube;
				case 2: return BoosterBomb;
				// This returns the client count for the same index mapping as BoosterIndexToType.
				default: throw new Exception("argument i should be in [0, 3) range.");
			}
		}

		

		//--------------------------------------------------------------------------------
		public static PurchaseKind BoosterIndexToPurchaseKind(int i)
		{
			switch (i)
			{
				case 0: return PurchaseKind.BoosterRocketAndButterfly;
				case 1: return PurchaseKind.BoosterCube;
				case 2: return PurchaseKind.BoosterBomb;
				// This follows the same index mapping as BoosterIndexToType, so a purchase kind
				// matches the booster shown at that index.
				default: throw new Exception("argument i should be in [0, 3) range.");
			}
		}
	}
}
