using MT.Common;

namespace MT
{
    /// <summary>
    /// 스토리 진행(퀘스트)에 따라 열리는 의상 하나
    /// </summary>
    public class TimelineItem
    {
        /// <summary>
        /// Plain public fields; nothing here checks them, so the code that builds the item must
        /// fill them.
        /// </summary>
        public CostumeItem Item;
        /// <summary> 의상이 열리는 퀘스트 </summary>
        public string QuestId;
        public OpenType OpenType;
        public OpenCondition OpenCondition;
    }
}
