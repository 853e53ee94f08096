/*
 * Keeps scored entries keyed by Id, both in a dictionary and in a list that holds the sorted
 * order. Add, Update, Remove and MergeFrom change the data and mark it dirty. Recalculate then
 * sorts by score and assigns shared ranks for ties plus a unique order. It dispatches Changed for
 * each entry whose placement moved, and RecalculateFinished when done. ToJson and FromJson store
 * Id, DisplayName, Score and IsFriend only; rank and order are rebuilt on load.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    public class Ranking : ResettableEntity
    {
        public class Changed : MessageBase
        {
            public Ranking Ranking;
            public RankingInfo Info;
        }

        public class RecalculateFinished : MessageBase
        {
            public Ranking Ranking;
        }

        public bool IsDirty
        {
            get;
            private set;
        }

        Dictionary<string, RankingInfo> infoDic = new Dictionary<string, RankingInfo>();
        List<RankingInfo> infos = new List<RankingInfo>();

        Changed changedMsg = new Changed();
        RecalculateFinished recalculateFinishedMsg = new RecalculateFinished();

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public void Add(RankingInfo info, bool recalculate = false)
        {
            // Rank and order are reset so that Recalculate reports this entry as changed. A
            // duplicate Id throws from Dictionary.Add.
            info.ResetRankAndOrder();
            infoDic.Add(info.Id, info);
            infos.AddIfNotExist(info);
            IsDirty = true;

            if (recalculate)
            {
                Recalculate();
            }


        }

        public bool Update(RankingInfo info, bool recalculate = true)
        {
            // Returns false for an unknown Id, which AddOrUpdate uses to fall back to Add. Equal
            // data returns true without marking dirty.
            if (!infoDic.ContainsKey(info.Id)) return false;

            bool isDifferent = !infoDic[info.Id].Equals(info);
            if (isDifferent)
            {
                info.ResetRankAndOrder();
                infoDic[info.Id] = info;
                int index = infos.FindIndex(item => item.Id == info.Id);
                if (index >= 0) infos[index] = info;
                IsDirty = true;

                if (recalculate)
                {
                    this.Recalculate();
                }
            }

            return true;
        }

        public void AddOrUpdate(RankingInfo info, bool recalculate = false)
        {
            // Passes its own recalculate value, false by default, so callers such as MergeFrom
            // must call Recalculate themselves.
            if (!Update(info, recalculate))
            {
                Add(info, recalculate);
            }
        }

        public bool Remove(string id, bool recalculate = false)
        {
            if (infoDic.Remove(id))
            {
                // Removes by Id from the list as well, keeping both collections in step.
                infos.Remove(info => { return info.Id == id; });
                IsDirty = true;

                if (recalculate)
                {
                    Recalculate();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes by list position and marks the data dirty without recalculating.
        /// </summary>
        public void RemoveAt(int index)
        {
            RankingInfo info = infos[index];
            infos.RemoveAt(index);
            infoDic.Remove(info.Id);
            IsDirty = true;
        }

        public bool IsExist(string id)
        {
            return infoDic.ContainsKey(id);
        }

        public RankingInfo Get(string id)
        {
            return infoDic[id];
        }

        public RankingInfo GetAt(int index)
        {
            return infos[index];
        }

        public int GetCount()
        {
            return infos.Count;
        }

        // 마지막 이후 데이터 추가/수정/삭제가 발생했을 때만 동작합니다.
        public void Recalculate()
        {
            if (!IsDirty) return;

            infos.CopyFrom(infoDic.Values);
            // Sorts descending: rhs is compared to lhs, so higher scores come first.
            infos.Sort((lhs, rhs) => { return rhs.Score.CompareTo(lhs.Score); });

            // Competition ranking: ties share a rank, and the next distinct score skips past them.
            // For scores 100, 90, 90 and 80, the ranks are 1, 2, 2 and 4, and the orders are 0
            // through 3.
            int rank = 0;
            int tieCount = 0;
            for (int i = 0; i < infos.Count; ++i)
            {
                RankingInfo info = infos[i];
                if (i > 0 &&
                    info.Score == infos[i - 1].Score)
                {
                    ++tieCount;
                }
                else
                {
                    rank += tieCount + 1;
                    tieCount = 0;
                }

                bool isChanged = !(info.Rank == rank && info.Order == i);

                info.Rank = rank;
                info.Order = i;

                // Writes the entry back into both the list and the dictionary so that they hold
                // the same rank and order.
                infos[i] = info;
                infoDic[info.Id] = info;

                if (isChanged)
                {
                    // The same Changed instance is reused for every dispatch, so its fields
                    // describe only the latest entry.
                    changedMsg.Ranking = this;
                    changedMsg.Info = info;
                    changedMsg.Dispatch();
                }
            }

            IsDirty = false;

            recalculateFinishedMsg.Ranking = this;
            recalculateFinishedMsg.Dispatch();
        }

        public virtual void Clear()
        {
            infoDic.Clear();
            infos.Clear();
            // Clearing leaves nothing to rank, so the dirty flag is dropped and no messages are
            // sent.
            IsDirty = false;
        }

        public string ToJson()
        {
            using (StringWriter sw = new StringWriter())
            using (Newtonsoft.Json.JsonTextWriter w = new Newtonsoft.Json.JsonTextWriter(sw))
            {
                w.StartArray();
                {
                    foreach (RankingInfo info in infos)
                    {
                        w.StartObject();
                        {
                            w.Property("Id", info.Id);
                            w.Property("DisplayName", info.DisplayName);
                            w.Property("Score", info.Score);
                            w.Property("IsFriend", info.IsFriend);
                        }
                        w.End();
                    }
                }
                w.End();
                return sw.ToString();
            }
        }

        public void FromJson(string json)
        {
            // Null or empty input keeps the current data; anything else replaces it.
            if (json.IsNullOrEmpty()) return;
            Clear();

            using (StringReader sr = new StringReader(json))
            using (Newtonsoft.Json.JsonTextReader rdr = new Newtonsoft.Json.JsonTextReader(sr))
            {
                rdr.Read();
                rdr.StartArray();
                {
                    while (!rdr.TryEndArray())
                    {
                        rdr.StartObject();
                        {
                            RankingInfo info;
                            info = new RankingInfo();
                            rdr.Property("Id", out info.Id);
                            rdr.Property("DisplayName", out info.DisplayName);
                            rdr.Property("Score", out info.Score);
                            rdr.Property("IsFriend", out info.IsFriend);
                            infos.Add(info);
                            infoDic.Add(info.Id, info);
                        }
                        rdr.EndObject();
                    }
                }
            }
            // Loaded entries have no rank yet, so the data is forced dirty and recalculated at
            // once.
            IsDirty = true;
            Recalculate();
        }

        public void MergeFrom(Ranking other)
        {
            foreach (RankingInfo otherInfo in other.infos)
            {
                AddOrUpdate(otherInfo);
            }
        }
    }
}
