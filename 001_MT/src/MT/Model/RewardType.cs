namespace MT.Model {
    /// <summary> 
    /// 보상 타입 
    /// </summary>
    public enum RewardType {
        /// <summary>
        /// Cloth is 0 and the default; Cosmetic is 1.
        /// </summary>
        Cloth,    // 의상
        Cosmetic, // 장식품(머리, 악세서리)
    }
}
