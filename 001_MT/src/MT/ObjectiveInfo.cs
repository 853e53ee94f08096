/*
 * Describes one goal: its type, a colour or group index, and a target value.
 */
namespace MT
{
    /// <summary>
    /// 목표 정보
    /// </summary>
    public struct ObjectiveInfo
    {
        public Common.ObjectiveType ObjectiveType;
        public int ObjectiveColor;
        public int ObjectiveValue;

        /// <summary>
        /// For example, type Color with colour 3 gives "Color3".
        /// </summary>
        public string ObjectiveKey()
        {
            return ObjectiveType.ToString() + ObjectiveColor;
        }
    }
}
