/*
 * Keeps a queue of pending report requests, plus a server name, in a local JSON file and restores
 * them on load. On save, each request becomes one object: its concrete class name, PostReportId
 * and timestamp, then the type-specific fields. The dispatcher routes each request by its runtime
 * type to one of the DynDispatch-marked Serialize overloads. On load, the class name is turned
 * back into an instance by reflection, and the matching Deserialize overload fills it. Each reader
 * asks for properties in the same order its writer emits them. ServerName and Requests are static,
 * so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Melvezo;

namespace MT.Model
{
    public class SyncStorage : Melvezo.LocalJsonStorage
    {
        /// <summary>
        /// Static and shared by all instances; MakeDefault sets it to an empty string, and
        /// Deserialize overwrites it from the file.
        /// </summary>
        public static string ServerName;
        /// <summary>
        /// Static queue that Serialize writes in list order; Deserialize clears it and refills it,
        /// leaving out any entry that could not be read back.
        /// </summary>
        public static List<MT.Protocol.PostReportReq> Requests
            = new List<MT.Protocol.PostReportReq>();
        /// <summary>
        /// Caches the result of each class-name lookup made by CreateRequestByName, so repeated
        /// names skip the assembly search.
        /// </summary>
        private Dictionary<string, Type> nameToReqType = new Dictionary<string, Type>();
        /// <summary>
        /// Set up with this instance in the constructor; Serialize and DeserializeRequest then call
        /// Dispatch by method name to reach the type-specific overloads marked DynDispatch.
        /// </summary>
        private Melvezo.DynDispatcher dynDispatcher = new Melvezo.DynDispatcher();

        public SyncStorage()
        {
            this.UseIndentedFormat = true;
            this.dynDispatcher.Setup(this);
        }

        public override string SavePath { get { return "SyncStorage.json"; } }
        /// <summary>
        /// Deserialize compares LoadedFormatVersion with this value; a file saved under any other
        /// version is not parsed and the queue starts empty.
        /// </summary>
        public override int SaveFormatVersion { get { return 1; } }
        public override bool IOSBackupFlag { get { return false; } }

        //----------------------------------------------------------------
        // Melvezo.LocalJsonStorage members
        //----------------------------------------------------------------

        public override void MakeDefault()
        {
            // Resets only the static state; because it is shared, this also clears what other
            // instances see.
            ServerName = string.Empty;
            Requests.Clear();
        }

        protected override void Serialize(Newtonsoft.Json.JsonWriter w)
        {
            w.StartObject();

            w.Property("ServerName", ServerName);
            w.StartArrayProperty("Requests");
            foreach (MT.Protocol.PostReportReq req in Requests)
                this.Serialize(w, req);
            w.End();

            w.End();
        }

        protected override void Deserialize(Newtonsoft.Json.JsonReader r)
        {
            // On a version mismatch nothing is read from the reader, and the defaults stand in for
            // the whole file.
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            r.StartObject();

            r.Property("ServerName", out ServerName);
            r.PropertyName("Requests");
            // Cleared before refilling so that loading again does not append duplicates of entries
            // already in memory.
            Requests.Clear();
            r.StartArray();
            while (!r.TryEndArray())
            {
                MT.Protocol.PostReportReq req = this.DeserializeRequest(r);
                // DeserializeRequest returns null for an unknown class name or a failed
                // type-specific read, so such entries are dropped rather than queued.
                if (req != null)
                    Requests.Add(req);
            }

            r.EndObject();
        }

        //----------------------------------------------------------------
        // Serialize
        //----------------------------------------------------------------

        private void Serialize(Newtonsoft.Json.JsonWriter w, string propertyName,
            List<MT.Common.ServerItem> items)
        {
            // Writes a named array of item objects; the Deserialize helper with a property name
            // reads exactly this shape back into a new list.
            w.PropertyName(propertyName);
            w.StartArray();
            foreach (MT.Common.ServerItem item in items)
                this.Serialize(w, item);
            w.End();
        }

        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Common.ServerItem item)
        {
            // Each item is written as an object with Type, IntArg and StringArg, in the order its
            // reader expects.
            w.StartObject();
            w.PropertyEnum("Type", item.Type);
            w.Property("IntArg", item.IntArg);
            w.Property("StringArg", item.StringArg);
            w.End();
        }

        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.PostReportReq req)
        {
            w.StartObject();

            // Only the short class name is stored; CreateRequestByName adds the "MT.Protocol."
            // prefix on load, so for example "StarUsedReq" resolves to MT.Protocol.StarUsedReq.
            w.Property("Type", req.GetType().Name);
            w.Property("PostReportId", req.PostReportId);
            // ToBinary packs the ticks together with the DateTimeKind into one long, and
            // DeserializeRequest restores it with DateTime.FromBinary.
            w.Property("TimestampUtc", req.TimestampUtc.ToBinary());

            try
            {
                // Selects the overload whose request parameter matches the runtime type. If none
                // matches, the error is logged and the object still closes with only the three
                // common fields.
                this.dynDispatcher.Dispatch("Serialize", w, req, true);
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogError("SyncStorage.Serialize(): Unknown Type: " +
                    req.GetType().Name);
            }

            w.End();
        }

        /// <summary>
        /// Writer for the original stage-start request; its reader fills in defaults for Partner,
        /// HeartCount and IsInfiniteHeart if those properties are absent.
        /// </summary>
        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StageStartedReq req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.PropertyEnum("Partner", req.Partner);
            this.Serialize(w, "UsedItems", req.UsedItems);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StageStartedReqV2 req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.PropertyEnum("Partner", req.Partner);
            this.Serialize(w, "UsedItems", req.UsedItems);
            this.Serialize(w, "AppliedItems", req.AppliedItems);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StageStartedReqV3 req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.PropertyEnum("Partner", req.Partner);
            this.Serialize(w, "UsedItems", req.UsedItems);
            this.Serialize(w, "AppliedItems", req.AppliedItems);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.ItemUsedReq req)
        {
            this.Serialize(w, "UsedItems", req.UsedItems);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StagePlayResultReq req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.PropertyEnum("Partner", req.Partner);
            w.Property("IsCleared", req.IsCleared);
            w.Property("IsGiveUp", req.IsGiveUp);
            w.Property("TurnUsed", req.TurnUsed);
            w.Property("TurnLeft", req.TurnLeft);
            w.Property("RewardCoin", req.RewardCoin);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StagePlayResultReqV2 req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.Property("IsHardStage", req.IsHardStage);
            w.PropertyEnum("Partner", req.Partner);
            w.Property("IsCleared", req.IsCleared);
            w.Property("IsGiveUp", req.IsGiveUp);
            w.Property("TurnUsed", req.TurnUsed);
            w.Property("TurnLeft", req.TurnLeft);
            w.Property("RewardCoin", req.RewardCoin);
            w.Property("ObjectiveProgress", req.ObjectiveProgress);
            w.Property("ContinueCount", req.ContinueCount);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StoryRewardedReq req)
        {
            w.Property("RewardId", req.RewardId);
            this.Serialize(w, "RewardedItems", req.RewardedItems);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.EventRewardedReq req)
        {
            w.Property("RewardId", req.RewardId);
            w.Property("RewardBundleId", req.RewardBundleId);
            this.Serialize(w, "RewardedItems", req.RewardedItems);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.StarUsedReq req)
        {
            w.Property("UsedStarCount", req.UsedStarCount);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.CostumeBoughtReq req)
        {
            w.Property("CostumeKey", req.CostumeKey);
            // The JSON key is "Price" while the field is CoinCost. The reader uses the same key,
            // so changing one without the other would break loading of saved files.
            w.Property("Price", req.CoinCost);
            w.Property("EventTicketCost", req.EventTicketCost);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.PhotoStudioPlayedReq req)
        {
            w.Property("Group", req.Group);
            w.Property("PrevPhase", req.PrevPhase);
            w.Property("PrevLevel", req.PrevLevel);
            w.Property("Phase", req.Phase);
            w.Property("Level", req.Level);
            w.Property("IsCleared", req.IsCleared);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.AdWatchedReq req)
        {
            w.PropertyEnum("Kind", req.Kind);
        }

        [Melvezo.DynDispatch]
        private void Serialize(Newtonsoft.Json.JsonWriter w, MT.Protocol.EventHappened req)
        {
            w.Property("EventName", req.EventName);
            w.Property("Args", req.Args);
        }

        //----------------------------------------------------------------
        // Deserialize
        //----------------------------------------------------------------

        private void Deserialize(Newtonsoft.Json.JsonReader r, string propertyName,
            out List<MT.Common.ServerItem> items)
        {
            r.PropertyName(propertyName);

            // A fresh list is always created, so the out parameter replaces whatever the caller's
            // field held; an empty array yields an empty list, not null.
            items = new List<MT.Common.ServerItem>();
            r.StartArray();
            while (!r.TryEndArray())
            {
                MT.Common.ServerItem item = new MT.Common.ServerItem();
                this.Deserialize(r, item);
                items.Add(item);
            }
        }

        private void Deserialize(Newtonsoft.Json.JsonReader r, MT.Common.ServerItem item)
        {
            // Reads the three item properties in the order the matching Serialize writes them.
            r.StartObject();

            r.PropertyEnum("Type", out item.Type);
            r.Property("IntArg", out item.IntArg);
            r.Property("StringArg", out item.StringArg);

            r.EndObject();
        }

        private MT.Protocol.PostReportReq DeserializeRequest(Newtonsoft.Json.JsonReader r)
        {
            r.StartObject();

            MT.Protocol.PostReportReq req;
            // The common header is read first, in the order it was written, because the type name
            // is needed to pick the class to instantiate.
            string reqName; r.Property("Type", out reqName);
            long postReportId; r.Property("PostReportId", out postReportId);
            long timestampUtcBinary; r.Property("TimestampUtc", out timestampUtcBinary);
            // CreateRequestByName logs and returns null when the name does not resolve to a
            // request type.
            req = this.CreateRequestByName(reqName);
            try
            {
                // The type-specific reader fills the new instance and returns it. The id and the
                // timestamp are applied afterwards, so those overloads need not handle them.
                req = this.dynDispatcher.Dispatch<MT.Protocol.PostReportReq>(
                    "Deserialize", r, req, false);
                req.PostReportId = postReportId;
                req.TimestampUtc = DateTime.FromBinary(timestampUtcBinary);
            }
            catch (Exception)
            {
                // Any exception from dispatch or field reading ends here; the entry is discarded
                // by returning null, and its class name is logged.
                UnityEngine.Debug.LogError("SyncStorage.DeserializeRequest(): Unknown Type: " +
                    reqName);
                req = null;
            }

            // Closes the request object whether or not the type-specific read succeeded.
            r.EndObject();
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StageStartedReq req)
        {
            // Kind and StageNumber are required here; the Try calls below supply the given
            // defaults when Partner, HeartCount or IsInfiniteHeart are missing.
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            // A missing Partner becomes PartnerCharacter.Jamie.
            r.TryPropertyEnum("Partner", out req.Partner, MT.Common.PartnerCharacter.Jamie);
            this.Deserialize(r, "UsedItems", out req.UsedItems);
            r.TryProperty("HeartCount", out req.HeartCount, 0);
            r.TryProperty("IsInfiniteHeart", out req.IsInfiniteHeart, false);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StageStartedReqV2 req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            // Unlike the original stage-start reader, V2 reads Partner, HeartCount and
            // IsInfiniteHeart with no fallback.
            r.PropertyEnum("Partner", out req.Partner);
            this.Deserialize(r, "UsedItems", out req.UsedItems);
            this.Deserialize(r, "AppliedItems", out req.AppliedItems);
            r.Property("HeartCount", out req.HeartCount);
            r.Property("IsInfiniteHeart", out req.IsInfiniteHeart);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StageStartedReqV3 req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            r.PropertyEnum("Partner", out req.Partner);
            this.Deserialize(r, "UsedItems", out req.UsedItems);
            this.Deserialize(r, "AppliedItems", out req.AppliedItems);
            r.Property("HeartCount", out req.HeartCount);
            r.Property("IsInfiniteHeart", out req.IsInfiniteHeart);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.ItemUsedReq req)
        {
            this.Deserialize(r, "UsedItems", out req.UsedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StagePlayResultReq req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            // The same Jamie fallback as the original stage-start reader, while HeartCount below
            // has no fallback.
            r.TryPropertyEnum("Partner", out req.Partner, MT.Common.PartnerCharacter.Jamie);
            r.Property("IsCleared", out req.IsCleared);
            r.Property("IsGiveUp", out req.IsGiveUp);
            r.Property("TurnUsed", out req.TurnUsed);
            r.Property("TurnLeft", out req.TurnLeft);
            r.Property("RewardCoin", out req.RewardCoin);
            r.Property("HeartCount", out req.HeartCount);
            // When IsInfiniteHeart is absent it is read as false.
            r.TryProperty("IsInfiniteHeart", out req.IsInfiniteHeart, false);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StagePlayResultReqV2 req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            r.Property("IsHardStage", out req.IsHardStage);
            r.PropertyEnum("Partner", out req.Partner);
            r.Property("IsCleared", out req.IsCleared);
            r.Property("IsGiveUp", out req.IsGiveUp);
            r.Property("TurnUsed", out req.TurnUsed);
            r.Property("TurnLeft", out req.TurnLeft);
            r.Property("RewardCoin", out req.RewardCoin);
            r.Property("ObjectiveProgress", out req.ObjectiveProgress);
            r.Property("ContinueCount", out req.ContinueCount);
            r.Property("HeartCount", out req.HeartCount);
            // IsInfiniteHeart is the only optional field in this reader; every other property must
            // be present.
            r.TryProperty("IsInfiniteHeart", out req.IsInfiniteHeart, false);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StoryRewardedReq req)
        {
            r.Property("RewardId", out req.RewardId);
            req.RewardedItems = new List<MT.Common.ServerItem>();
            this.Deserialize(r, "RewardedItems", out req.RewardedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.EventRewardedReq req)
        {
            r.Property("RewardId", out req.RewardId);
            // A missing RewardBundleId becomes an empty string, while RewardId and RewardedItems
            // are required.
            r.TryProperty("RewardBundleId", out req.RewardBundleId, string.Empty);
            req.RewardedItems = new List<MT.Common.ServerItem>();
            this.Deserialize(r, "RewardedItems", out req.RewardedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.StarUsedReq req)
        {
            r.Property("UsedStarCount", out req.UsedStarCount);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.CostumeBoughtReq req)
        {
            r.Property("CostumeKey", out req.CostumeKey);
            // Reads the "Price" key into CoinCost, mirroring the writer.
            r.Property("Price", out req.CoinCost);
            // A missing EventTicketCost is read as 0.
            r.TryProperty("EventTicketCost", out req.EventTicketCost, 0);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.PhotoStudioPlayedReq req)
        {
            // All six properties are required and are read in the writer's order.
            r.Property("Group", out req.Group);
            r.Property("PrevPhase", out req.PrevPhase);
            r.Property("PrevLevel", out req.PrevLevel);
            r.Property("Phase", out req.Phase);
            r.Property("Level", out req.Level);
            r.Property("IsCleared", out req.IsCleared);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.AdWatchedReq req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            return req;
        }

        [Melvezo.DynDispatch]
        private MT.Protocol.PostReportReq Deserialize(Newtonsoft.Json.JsonReader r,
            MT.Protocol.EventHappened req)
        {
            r.Property("EventName", out req.EventName);
            // Args is read with the same Property call pattern the writer uses for it.
            r.Property("Args", out req.Args);
            return req;
        }

        private MT.Protocol.PostReportReq CreateRequestByName(string reqName)
        {
            // First checks the cache, and searches the assembly only when the cache yields null.
            Type reqType = this.nameToReqType.GetOrDefault(reqName);
            if (reqType == null)
            {
                // The search covers only the assembly holding this class and only the MT.Protocol
                // namespace. Passing false makes a missing type return null instead of throwing.
                reqType = this.GetType().Assembly.GetType("MT.Protocol." + reqName, false);
                // The result is stored even when it is null.
                this.nameToReqType[reqName] = reqType;
                if (reqType == null)
                {
                    UnityEngine.Debug.LogError("SyncStorage.CreateRequestByName(): " +
                        "No such type: " + reqName);
                    return null;
                }
            }

            // The type is built through its public parameterless constructor; the as cast yields
            // null for a type found under that name that is not a PostReportReq.
            return Activator.CreateInstance(reqType) as MT.Protocol.PostReportReq;
        }
    }
}
