/*
 * Names the known clipping attachment types and checks whether a string is one of them.
 */
namespace MT
{
    public static class ClippingType
    {
        #region Field and Property

        public const string UPPER_PELVIS_CLIPPING = "upper-pelvis-clipping";

        #endregion Field and Property

        #region Public

        /// <summary>
        /// Exact, case-sensitive match; null or any other string returns false.
        /// </summary>
        public static bool IsValidType(string type)
        {
            switch (type)
            {
                case UPPER_PELVIS_CLIPPING:
                    return true;
                default:
                    return false;
            }
        }

        #endregion Public
    }
}
