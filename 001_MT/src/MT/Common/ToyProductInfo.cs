namespace MT.Common
{
    /// <summary>
    /// 스토어 상품 정보 (ToyModule.ProductInfo 에서 옮김)
    /// </summary>
    public class ToyProductInfo
    {
        public string ProductId;
        public long PriceAmountMicros;
        public string LocalizedDescription;
        public string LocalizedPrice;
        public string LocalizedTitle;
        public string PriceCurrencyCode;
    }
}
