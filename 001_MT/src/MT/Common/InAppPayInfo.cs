using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 인앱 결제 구매 이력
    /// </summary>
    public class InAppPayInfo
    {
        public bool IsCoin1Bought;
        public bool IsCoin2Bought;
        public bool IsCoin3Bought;
        /// <summary>
        /// 구매한 상품 ID들
        /// </summary>
        public HashSet<string> BoughtIds = new HashSet<string>();
    }
}
