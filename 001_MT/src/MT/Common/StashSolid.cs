/*
 * Snapshot of a key-value store, split into three dictionaries by value type (int, long, string)
 * and stamped with a Timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 키-값 보관함 백업
    /// </summary>
    public class StashSolid
    {
        public Dictionary<string, int> IntKeys = new Dictionary<string, int>();
        public Dictionary<string, long> LongKeys = new Dictionary<string, long>();
        public Dictionary<string, string> StringKeys = new Dictionary<string, string>();
        public DateTime Timestamp;
    }
}
