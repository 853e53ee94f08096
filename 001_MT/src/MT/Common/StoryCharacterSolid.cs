/*
 * Snapshot of character unlock info, a list of strings per key, plus a Timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 캐릭터 해금 백업
    /// </summary>
    public class StoryCharacterSolid
    {
        public Dictionary<string, List<string>> CharacterUnlockInfos = new Dictionary<string, List<string>>();
        public DateTime Timestamp;
    }
}
