using UnityEngine;

namespace MT
{
   /// <summary>
   /// Defines the schema system for checking the Level synchronization process required to pass clear for each progress level on Checker Sheet.
   /// 체커 시트의 스테이지 별 클리어 통과에 필요한 레벨 동기화 과정을 확인할 스키마 시스템을 정의합니다.
   /// </summary>
   public static class Level
   {
      /// <summary>
      /// Returns True if the input level has already been passed.
      /// 입력속 레벨을 이미 지나온 레벨이라면 True를 반환합니다.
      /// </summary>
      public static bool IsCleared(int level)
      {
         // Strictly greater, so the current stage is not cleared yet. With StageNumber 5,
         // IsCleared(5) is false while IsReached(5) is true.
         return SyncResources.StageNumber > level;
      }
      
      /// <summary>
      /// It returns True when the StageNumber is equal to or greater than the input level.
      /// StageNumber가 입력받은 레벨과 같거나 이후 진행에 있을경우 True를 반환합니다.
      /// </summary>
      public static bool IsReached(int level)
      {
         return SyncResources.StageNumber >= level;
      }
   }
}
