using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 마을 소품 변경 이력 백업
    /// </summary>
    public class StoryPropSolid
    {
        public Dictionary<string, List<PropChangeData>> PropChangeHistory = new Dictionary<string, List<PropChangeData>>();
        public DateTime Timestamp;
    }
}
