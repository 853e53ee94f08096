using System;

namespace MT.Common
{
    /// <summary>
    /// 특별 할인 상품 일정
    /// </summary>
    public class SpecialOfferRow
    {
        public string Id;
        public DateTime Begin;
        public DateTime End;
        public string ProductId1;
        public string ProductId2;
        public string ProductId3;
        /// <summary>
        /// 클라이언트단에서 사용되는 추가 인수
        /// </summary>
        public string ArgsForClient;
        public bool Active;
    }
}
