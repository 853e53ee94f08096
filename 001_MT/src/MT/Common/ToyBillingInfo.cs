namespace MT.Common
{
    /// <summary>
    /// 스토어 결제 영수증 (ToyModule.BillingInformation 에서 옮김)
    /// </summary>
    public class ToyBillingInfo
    {
        public string ProductId;
        public string StampToken;
        public string ServicePayload;
    }
}
