/*
 * Converts sync messages and the records nested in them to a binary stream and back, using a
 * BinaryWriter and BinaryReader plus helper calls for length-checked strings, DateTime values and
 * 7-bit counts. Each type has a Serialize overload that writes its fields in a fixed order and a
 * Deserialize overload that reads them back in the same order, so the two must always change
 * together. Optional members are preceded by a presence boolean, and lists and sets by a 7-bit
 * count. The message types also have Req and Rep forms that write only the request or reply part.
 * MergeRequestReply copies a decoded reply's members onto the request object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;

namespace MT.Protocol
{
    public partial class MTSerializeRoutine : Melvezo.ITagSerializeRoutine
    {
        /// <summary>
        /// Builds a new Mail and ignores the incoming target, whose static type only selects this
        /// overload. The fields are read in a fixed order: two 64-bit ids, the sender name, the
        /// type as a 32-bit int, title, content, two timestamps, and then a presence flag for the
        /// attachments. Whatever writes a Mail must emit exactly this sequence. An int that matches
        /// no MailType member is still cast without error.
        /// </summary>
        public static MT.Common.Mail Deserialize(System.IO.BinaryReader reader, MT.Common.Mail target)
        {
            target = new MT.Common.Mail();
            target.Id = reader.ReadInt64();
            target.SenderId = reader.ReadInt64();
            target.SenderDisplayName = reader.ReadLengthCheckedString();
            target.Type = (MT.Common.MailType)reader.ReadInt32();
            target.Title = reader.ReadLengthCheckedString();
            target.Content = reader.ReadLengthCheckedString();
            target.TimeToSendUtc = reader.ReadDateTime();
            target.ExpiredAtUtc = reader.ReadDateTime();
            bool attachmentsExists = reader.ReadBoolean();
            // The overload is chosen by the declared type of Attachments. When the flag is false,
            // Attachments keeps whatever value a new Mail gives it.
            if (attachmentsExists) { target.Attachments = Deserialize(reader, target.Attachments); }
            return target;
        }
        /// <summary>
        /// Writes a 7-bit count, then one presence byte per element, followed by the Mail body when
        /// that element is non-null. Example: [mailA, null] writes 2, true, mailA's fields, false.
        /// A null list writes count 0, so it reads back as an empty list, not null. The message
        /// serializers keep that difference by writing their own presence flag first.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, System.Collections.Generic.List<MT.Common.Mail> target)
        {
            int count = target == null ? 0 : target.Count;
            writer.Write7BitEncodedInt(count);
            for (int i = 0; i < count; i++)
            {
                MT.Common.Mail item = target[i];
                // The per-item flag lets null entries survive the round trip at their original
                // positions.
                bool itemNotNull = item != null;
                writer.Write(itemNotNull);
                if (itemNotNull) { Serialize(writer, item); }
            }
        }
        /// <summary>
        /// Always returns a new list, so a count of 0 yields an empty list, never null.
        /// </summary>
        public static System.Collections.Generic.List<MT.Common.Mail> Deserialize(System.IO.BinaryReader reader, System.Collections.Generic.List<MT.Common.Mail> target)
        {
            int count = reader.Read7BitEncodedInt();
            // Minimum stream size assumed for this many mails. Example: 3 items need 96 bytes; if
            // only 80 remain, ThrowEndOfStream runs before any item is read.
            int minRequiredBytes = count * 32;
            if (reader.GetLengthLeft() < minRequiredBytes) { reader.ThrowEndOfStream(); }
            // Created with the announced count as capacity only after that count has passed the
            // length check above.
            target = new System.Collections.Generic.List<MT.Common.Mail>(count);
            for (int i = 0; i < count; i++)
            {
                MT.Common.Mail item = null;
                bool itemNotNull = reader.ReadBoolean();
                // A false flag adds null, which keeps the indexes in line with the writer's list.
                if (itemNotNull) { item = Deserialize(reader, item); }
                target.Add(item);
            }
            return target;
        }
        /// <summary>
        /// Writes the count, then each string through the length-checked helper. The order follows
        /// the set's enumeration, which the reader does not depend on because it adds each string
        /// into a new set.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, System.Collections.Generic.HashSet<string> target)
        {
            int count = target == null ? 0 : target.Count;
            writer.Write7BitEncodedInt(count);
            foreach (string item in target)
            {
                // A null member is written as an empty string, so a set that held null reads back
                // holding the empty string instead.
                writer.WriteLengthCheckedString(item == null ? string.Empty : item);
            }
        }
        /// <summary>
        /// Reads a 7-bit count of strings into a new set, ignoring the passed target.
        /// </summary>
        public static System.Collections.Generic.HashSet<string> Deserialize(System.IO.BinaryReader reader, System.Collections.Generic.HashSet<string> target)
        {
            int count = reader.Read7BitEncodedInt();
            // Allows at least one remaining byte per announced string. Example: a count of 5 with
            // 4 bytes left ends the read before the set is built.
            if (reader.GetLengthLeft() < count) { reader.ThrowEndOfStream(); }
            target = new System.Collections.Generic.HashSet<string>();
            for (int i = 0; i < count; i++)
            {
                string item = null;
                item = reader.ReadLengthCheckedString();
                // Strings are added to a set, so two equal strings in the stream become one
                // member; the result can hold fewer items than the count.
                target.Add(item);
            }
            return target;
        }
        /// <summary>
        /// Writes three purchase flags as single bytes, then a presence flag. If it is set, the
        /// BoughtIds set follows through the HashSet overload. The reader below takes the same four
        /// booleans in the same positions.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, MT.Common.InAppPayInfo target)
        {
            writer.Write(target.IsCoin1Bought);
            writer.Write(target.IsCoin2Bought);
            writer.Write(target.IsCoin3Bought);
            // The flag keeps a null BoughtIds apart from an empty one. The HashSet writer would
            // otherwise record both as count 0.
            bool boughtIdsExists = target.BoughtIds != null;
            writer.Write(boughtIdsExists);
            if (boughtIdsExists) { Serialize(writer, target.BoughtIds); }
        }
        public static MT.Common.InAppPayInfo Deserialize(System.IO.BinaryReader reader, MT.Common.InAppPayInfo target)
        {
            target = new MT.Common.InAppPayInfo();
            target.IsCoin1Bought = reader.ReadBoolean();
            target.IsCoin2Bought = reader.ReadBoolean();
            target.IsCoin3Bought = reader.ReadBoolean();
            bool boughtIdsExists = reader.ReadBoolean();
            // When the flag is false, BoughtIds stays as a new InAppPayInfo leaves it.
            if (boughtIdsExists) { target.BoughtIds = Deserialize(reader, target.BoughtIds); }
            return target;
        }
        /// <summary>
        /// Writes seven values in a fixed order. The day numbers are 32-bit ints and the reward
        /// table enum is written as its int value. The three timestamps use a DateTime Write
        /// overload paired with ReadDateTime on the reading side.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, MT.Common.DailyRewardSolid target)
        {
            writer.Write(target.MaxFirstRewardDayNumberInPast);
            writer.Write(target.LastFirstRewardDayNumber);
            writer.Write(target.LastFirstRewardTimestamp);
            writer.Write((int)target.BasicRewardTable);
            writer.Write(target.LastBasicRewardDayNumber);
            writer.Write(target.LastBasicRewardTimestamp);
            writer.Write(target.Timestamp);
        }
        public static MT.Common.DailyRewardSolid Deserialize(System.IO.BinaryReader reader, MT.Common.DailyRewardSolid target)
        {
            // Object-initializer assignments run in the order they are written, so these reads
            // happen top to bottom and match the Serialize order. Reordering the members here
            // reorders the reads.
            return new MT.Common.DailyRewardSolid
            {
                MaxFirstRewardDayNumberInPast = reader.ReadInt32(),
                LastFirstRewardDayNumber = reader.ReadInt32(),
                LastFirstRewardTimestamp = reader.ReadDateTime(),
                BasicRewardTable = (MT.Common.BasicDailyRewardTable)reader.ReadInt32(),
                LastBasicRewardDayNumber = reader.ReadInt32(),
                LastBasicRewardTimestamp = reader.ReadDateTime(),
                Timestamp = reader.ReadDateTime()
            };
        }
        /// <summary>
        /// Full form of the message. It writes the flag word and optional filter, then the report
        /// id, then each optional list or record behind a presence flag. Plain ints and strings sit
        /// at fixed positions between them. The bytes are the same as SerializeRep's, so both
        /// Deserialize and DeserializeRep read either output.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, SyncReq target)
        {
            // The flag enum is written as a raw int and cast back on read, so any int value
            // round-trips even if it has no named member.
            writer.Write((int)target.FlagValue);
            // The test is true only when Filter holds a string; `is string` is false for null, so
            // a null filter costs one false byte. The filter uses BinaryWriter's own
            // length-prefixed string format, which ReadString expects, not the length-checked
            // helper used for the other strings.
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            writer.Write(target.LastPostReportId);
            bool payItemsExists = target.PayItems != null;
            writer.Write(payItemsExists);
            if (payItemsExists) { Serialize(writer, target.PayItems); }
            bool stageAdjustsExists = target.StageAdjusts != null;
            writer.Write(stageAdjustsExists);
            if (stageAdjustsExists) { Serialize(writer, target.StageAdjusts); }
            bool eventInfosExists = target.EventInfos != null;
            writer.Write(eventInfosExists);
            if (eventInfosExists) { Serialize(writer, target.EventInfos); }
            bool specialOffersExists = target.SpecialOffers != null;
            writer.Write(specialOffersExists);
            if (specialOffersExists) { Serialize(writer, target.SpecialOffers); }
            writer.Write(target.MainStageNumber);
            writer.Write(target.MainStageLimit);
            // Written with no presence flag: null becomes empty. Unlike the flagged members, a
            // null RepeatStageGroup therefore reads back as an empty string.
            writer.WriteLengthCheckedString(target.RepeatStageGroup == null ? string.Empty : target.RepeatStageGroup);
            bool totalItemsExists = target.TotalItems != null;
            writer.Write(totalItemsExists);
            if (totalItemsExists) { Serialize(writer, target.TotalItems); }
            writer.WriteLengthCheckedString(target.SnsId == null ? string.Empty : target.SnsId);
            bool friendsExists = target.Friends != null;
            writer.Write(friendsExists);
            if (friendsExists) { Serialize(writer, target.Friends); }
            bool mailsExists = target.Mails != null;
            writer.Write(mailsExists);
            if (mailsExists) { Serialize(writer, target.Mails); }
            bool inAppPayInfoExists = target.InAppPayInfo != null;
            writer.Write(inAppPayInfoExists);
            if (inAppPayInfoExists) { Serialize(writer, target.InAppPayInfo); }
            bool dailyRewardSolidExists = target.DailyRewardSolid != null;
            writer.Write(dailyRewardSolidExists);
            if (dailyRewardSolidExists) { Serialize(writer, target.DailyRewardSolid); }
        }
        /// <summary>
        /// Reads the full form into a new SyncReq and returns it typed as MessageCore; the passed
        /// target is replaced, not filled. Every presence flag must be read even when it is false.
        /// Example: a null PayItems was written as one false byte and nothing else, so the next
        /// byte is the StageAdjusts flag. Skipping or reordering a read shifts every later field.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, SyncReq target)
        {
            target = new SyncReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            // ReadString pairs with the writer.Write(string) call used for Filter, not with
            // ReadLengthCheckedString.
            if (filterExists) { target.Filter = reader.ReadString(); }
            target.LastPostReportId = reader.ReadInt64();
            bool payItemsExists = reader.ReadBoolean();
            if (payItemsExists) { target.PayItems = Deserialize(reader, target.PayItems); }
            bool stageAdjustsExists = reader.ReadBoolean();
            if (stageAdjustsExists) { target.StageAdjusts = Deserialize(reader, target.StageAdjusts); }
            bool eventInfosExists = reader.ReadBoolean();
            if (eventInfosExists) { target.EventInfos = Deserialize(reader, target.EventInfos); }
            bool specialOffersExists = reader.ReadBoolean();
            if (specialOffersExists) { target.SpecialOffers = Deserialize(reader, target.SpecialOffers); }
            target.MainStageNumber = reader.ReadInt32();
            target.MainStageLimit = reader.ReadInt32();
            target.RepeatStageGroup = reader.ReadLengthCheckedString();
            bool totalItemsExists = reader.ReadBoolean();
            if (totalItemsExists) { target.TotalItems = Deserialize(reader, target.TotalItems); }
            target.SnsId = reader.ReadLengthCheckedString();
            bool friendsExists = reader.ReadBoolean();
            if (friendsExists) { target.Friends = Deserialize(reader, target.Friends); }
            bool mailsExists = reader.ReadBoolean();
            if (mailsExists) { target.Mails = Deserialize(reader, target.Mails); }
            bool inAppPayInfoExists = reader.ReadBoolean();
            if (inAppPayInfoExists) { target.InAppPayInfo = Deserialize(reader, target.InAppPayInfo); }
            bool dailyRewardSolidExists = reader.ReadBoolean();
            if (dailyRewardSolidExists) { target.DailyRewardSolid = Deserialize(reader, target.DailyRewardSolid); }
            return target;
        }
        /// <summary>
        /// Request form: writes only the flag and optional filter. None of the payload members
        /// appear here. DeserializeReq reads exactly these fields.
        /// </summary>
        public static void SerializeReq(System.IO.BinaryWriter writer, SyncReq target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
        }
        /// <summary>
        /// Reply form: the header followed by every payload member, byte for byte the same as
        /// Serialize. A layout change must be made in both methods and mirrored in DeserializeRep
        /// and Deserialize.
        /// </summary>
        public static void SerializeRep(System.IO.BinaryWriter writer, SyncReq target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            writer.Write(target.LastPostReportId);
            bool payItemsExists = target.PayItems != null;
            writer.Write(payItemsExists);
            if (payItemsExists) { Serialize(writer, target.PayItems); }
            bool stageAdjustsExists = target.StageAdjusts != null;
            writer.Write(stageAdjustsExists);
            if (stageAdjustsExists) { Serialize(writer, target.StageAdjusts); }
            bool eventInfosExists = target.EventInfos != null;
            writer.Write(eventInfosExists);
            if (eventInfosExists) { Serialize(writer, target.EventInfos); }
            bool specialOffersExists = target.SpecialOffers != null;
            writer.Write(specialOffersExists);
            if (specialOffersExists) { Serialize(writer, target.SpecialOffers); }
            writer.Write(target.MainStageNumber);
            writer.Write(target.MainStageLimit);
            writer.WriteLengthCheckedString(target.RepeatStageGroup == null ? string.Empty : target.RepeatStageGroup);
            bool totalItemsExists = target.TotalItems != null;
            writer.Write(totalItemsExists);
            if (totalItemsExists) { Serialize(writer, target.TotalItems); }
            writer.WriteLengthCheckedString(target.SnsId == null ? string.Empty : target.SnsId);
            bool friendsExists = target.Friends != null;
            writer.Write(friendsExists);
            if (friendsExists) { Serialize(writer, target.Friends); }
            bool mailsExists = target.Mails != null;
            writer.Write(mailsExists);
            if (mailsExists) { Serialize(writer, target.Mails); }
            bool inAppPayInfoExists = target.InAppPayInfo != null;
            writer.Write(inAppPayInfoExists);
            if (inAppPayInfoExists) { Serialize(writer, target.InAppPayInfo); }
            bool dailyRewardSolidExists = target.DailyRewardSolid != null;
            writer.Write(dailyRewardSolidExists);
            if (dailyRewardSolidExists) { Serialize(writer, target.DailyRewardSolid); }
        }
        /// <summary>
        /// Counterpart of SerializeReq. It reads only the flag and filter into a new SyncReq and
        /// leaves every payload member at the value a new SyncReq gives it. If this is called on a
        /// full-form stream, the reader stops where LastPostReportId begins.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(System.IO.BinaryReader reader, SyncReq target)
        {
            target = new SyncReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            if (filterExists) { target.Filter = reader.ReadString(); }
            return target;
        }
        /// <summary>
        /// Reads the same layout as Deserialize, field for field, but returns the new SyncReq as
        /// RequestBase.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(System.IO.BinaryReader reader, SyncReq target)
        {
            target = new SyncReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            if (filterExists) { target.Filter = reader.ReadString(); }
            target.LastPostReportId = reader.ReadInt64();
            bool payItemsExists = reader.ReadBoolean();
            if (payItemsExists) { target.PayItems = Deserialize(reader, target.PayItems); }
            bool stageAdjustsExists = reader.ReadBoolean();
            if (stageAdjustsExists) { target.StageAdjusts = Deserialize(reader, target.StageAdjusts); }
            bool eventInfosExists = reader.ReadBoolean();
            if (eventInfosExists) { target.EventInfos = Deserialize(reader, target.EventInfos); }
            bool specialOffersExists = reader.ReadBoolean();
            if (specialOffersExists) { target.SpecialOffers = Deserialize(reader, target.SpecialOffers); }
            target.MainStageNumber = reader.ReadInt32();
            target.MainStageLimit = reader.ReadInt32();
            target.RepeatStageGroup = reader.ReadLengthCheckedString();
            bool totalItemsExists = reader.ReadBoolean();
            if (totalItemsExists) { target.TotalItems = Deserialize(reader, target.TotalItems); }
            target.SnsId = reader.ReadLengthCheckedString();
            bool friendsExists = reader.ReadBoolean();
            if (friendsExists) { target.Friends = Deserialize(reader, target.Friends); }
            bool mailsExists = reader.ReadBoolean();
            if (mailsExists) { target.Mails = Deserialize(reader, target.Mails); }
            bool inAppPayInfoExists = reader.ReadBoolean();
            if (inAppPayInfoExists) { target.InAppPayInfo = Deserialize(reader, target.InAppPayInfo); }
            bool dailyRewardSolidExists = reader.ReadBoolean();
            if (dailyRewardSolidExists) { target.DailyRewardSolid = Deserialize(reader, target.DailyRewardSolid); }
            return target;
        }
        /// <summary>
        /// Copies every reply member onto the request. Filter is the one exception and keeps the
        /// request's own value, while FlagValue is taken from the reply. No member is skipped for
        /// being null, so a null reply member sets the request's member to null.
        /// </summary>
        public static void MergeRequestReply(SyncReq req, SyncReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.LastPostReportId = rep.LastPostReportId;
            req.PayItems = rep.PayItems;
            req.StageAdjusts = rep.StageAdjusts;
            req.EventInfos = rep.EventInfos;
            req.SpecialOffers = rep.SpecialOffers;
            req.MainStageNumber = rep.MainStageNumber;
            req.MainStageLimit = rep.MainStageLimit;
            req.RepeatStageGroup = rep.RepeatStageGroup;
            req.TotalItems = rep.TotalItems;
            req.SnsId = rep.SnsId;
            req.Friends = rep.Friends;
            req.Mails = rep.Mails;
            req.InAppPayInfo = rep.InAppPayInfo;
            req.DailyRewardSolid = rep.DailyRewardSolid;
        }
        /// <summary>
        /// Writes the Id string, then two objectives, each as an int type, a color and a value. A
        /// null Id is written as an empty string and reads back as empty.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, MT.Common.StageFixRow target)
        {
            writer.WriteLengthCheckedString(target.Id == null ? string.Empty : target.Id);
            writer.Write((int)target.Objective1Type);
            writer.Write(target.Objective1Color);
            writer.Write(target.Objective1Value);
            writer.Write((int)target.Objective2Type);
            writer.Write(target.Objective2Color);
            writer.Write(target.Objective2Value);
        }
        /// <summary>
        /// The initializer order fixes the read order, which matches the seven writes above.
        /// </summary>
        public static MT.Common.StageFixRow Deserialize(System.IO.BinaryReader reader, MT.Common.StageFixRow target)
        {
            return new MT.Common.StageFixRow
            {
                Id = reader.ReadLengthCheckedString(),
                Objective1Type = (MT.Common.ObjectiveType)reader.ReadInt32(),
                Objective1Color = reader.ReadInt32(),
                Objective1Value = reader.ReadInt32(),
                Objective2Type = (MT.Common.ObjectiveType)reader.ReadInt32(),
                Objective2Color = reader.ReadInt32(),
                Objective2Value = reader.ReadInt32()
            };
        }
        /// <summary>
        /// Same count-and-presence-flag framing as the Mail list. A null list writes count 0 and
        /// reads back as an empty list.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, System.Collections.Generic.List<MT.Common.StageFixRow> target)
        {
            int count = target == null ? 0 : target.Count;
            writer.Write7BitEncodedInt(count);
            for (int i = 0; i < count; i++)
            {
                MT.Common.StageFixRow item = target[i];
                bool itemNotNull = item != null;
                writer.Write(itemNotNull);
                if (itemNotNull) { Serialize(writer, item); }
            }
        }
        public static System.Collections.Generic.List<MT.Common.StageFixRow> Deserialize(System.IO.BinaryReader reader, System.Collections.Generic.List<MT.Common.StageFixRow> target)
        {
            int count = reader.Read7BitEncodedInt();
            // Minimum stream size assumed for this many rows. Example: 4 rows need 100 bytes, and
            // fewer remaining bytes end the read before the list is allocated.
            int minRequiredBytes = count * 25;
            if (reader.GetLengthLeft() < minRequiredBytes) { reader.ThrowEndOfStream(); }
            target = new System.Collections.Generic.List<MT.Common.StageFixRow>(count);
            for (int i = 0; i < count; i++)
            {
                MT.Common.StageFixRow item = null;
                bool itemNotNull = reader.ReadBoolean();
                // A false flag keeps a null entry at this index, matching the writer's list.
                if (itemNotNull) { item = Deserialize(reader, item); }
                target.Add(item);
            }
            return target;
        }
        /// <summary>
        /// Same framing as SyncReq, except that the single StageAdjusts slot becomes two flagged
        /// members, StageAdjustRows and then StageFixRows. From the member after PayItems onward,
        /// the byte layouts of the two message types differ and cannot be read with each other's
        /// methods.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, SyncReqV2 target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            writer.Write(target.LastPostReportId);
            bool payItemsExists = target.PayItems != null;
            writer.Write(payItemsExists);
            if (payItemsExists) { Serialize(writer, target.PayItems); }
            bool stageAdjustRowsExists = target.StageAdjustRows != null;
            writer.Write(stageAdjustRowsExists);
            if (stageAdjustRowsExists) { Serialize(writer, target.StageAdjustRows); }
            bool stageFixRowsExists = target.StageFixRows != null;
            writer.Write(stageFixRowsExists);
            // StageFixRows goes through the List<StageFixRow> overload above, so each row is
            // written with its own presence byte.
            if (stageFixRowsExists) { Serialize(writer, target.StageFixRows); }
            bool eventInfosExists = target.EventInfos != null;
            writer.Write(eventInfosExists);
            if (eventInfosExists) { Serialize(writer, target.EventInfos); }
            bool specialOffersExists = target.SpecialOffers != null;
            writer.Write(specialOffersExists);
            if (specialOffersExists) { Serialize(writer, target.SpecialOffers); }
            writer.Write(target.MainStageNumber);
            writer.Write(target.MainStageLimit);
            writer.WriteLengthCheckedString(target.RepeatStageGroup == null ? string.Empty : target.RepeatStageGroup);
            bool totalItemsExists = target.TotalItems != null;
            writer.Write(totalItemsExists);
            if (totalItemsExists) { Serialize(writer, target.TotalItems); }
            writer.WriteLengthCheckedString(target.SnsId == null ? string.Empty : target.SnsId);
            bool friendsExists = target.Friends != null;
            writer.Write(friendsExists);
            if (friendsExists) { Serialize(writer, target.Friends); }
            bool mailsExists = target.Mails != null;
            writer.Write(mailsExists);
            if (mailsExists) { Serialize(writer, target.Mails); }
            bool inAppPayInfoExists = target.InAppPayInfo != null;
            writer.Write(inAppPayInfoExists);
            if (inAppPayInfoExists) { Serialize(writer, target.InAppPayInfo); }
            bool dailyRewardSolidExists = target.DailyRewardSolid != null;
            writer.Write(dailyRewardSolidExists);
            if (dailyRewardSolidExists) { Serialize(writer, target.DailyRewardSolid); }
        }
        /// <summary>
        /// Mirror of the SyncReqV2 Serialize method. StageAdjustRows must be read before
        /// StageFixRows because that is the order in which they are written. Like the SyncReq
        /// version, it replaces the passed target and returns the new object typed as MessageCore.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, SyncReqV2 target)
        {
            target = new SyncReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            if (filterExists) { target.Filter = reader.ReadString(); }
            target.LastPostReportId = reader.ReadInt64();
            bool payItemsExists = reader.ReadBoolean();
            if (payItemsExists) { target.PayItems = Deserialize(reader, target.PayItems); }
            bool stageAdjustRowsExists = reader.ReadBoolean();
            if (stageAdjustRowsExists) { target.StageAdjustRows = Deserialize(reader, target.StageAdjustRows); }
            bool stageFixRowsExists = reader.ReadBoolean();
            if (stageFixRowsExists) { target.StageFixRows = Deserialize(reader, target.StageFixRows); }
            bool eventInfosExists = reader.ReadBoolean();
            if (eventInfosExists) { target.EventInfos = Deserialize(reader, target.EventInfos); }
            bool specialOffersExists = reader.ReadBoolean();
            if (specialOffersExists) { target.SpecialOffers = Deserialize(reader, target.SpecialOffers); }
            target.MainStageNumber = reader.ReadInt32();
            target.MainStageLimit = reader.ReadInt32();
            target.RepeatStageGroup = reader.ReadLengthCheckedString();
            bool totalItemsExists = reader.ReadBoolean();
            if (totalItemsExists) { target.TotalItems = Deserialize(reader, target.TotalItems); }
            target.SnsId = reader.ReadLengthCheckedString();
            bool friendsExists = reader.ReadBoolean();
            if (friendsExists) { target.Friends = Deserialize(reader, target.Friends); }
            bool mailsExists = reader.ReadBoolean();
            if (mailsExists) { target.Mails = Deserialize(reader, target.Mails); }
            bool inAppPayInfoExists = reader.ReadBoolean();
            if (inAppPayInfoExists) { target.InAppPayInfo = Deserialize(reader, target.InAppPayInfo); }
            bool dailyRewardSolidExists = reader.ReadBoolean();
            if (dailyRewardSolidExists) { target.DailyRewardSolid = Deserialize(reader, target.DailyRewardSolid); }
            return target;
        }
        /// <summary>
        /// Request form for SyncReqV2: the flag and optional filter only, the same bytes SyncReq's
        /// request form produces.
        /// </summary>
        public static void SerializeReq(System.IO.BinaryWriter writer, SyncReqV2 target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
        }
        /// <summary>
        /// Reply form, identical to the SyncReqV2 Serialize output. Keep the two in step with
        /// DeserializeRep.
        /// </summary>
        public static void SerializeRep(System.IO.BinaryWriter writer, SyncReqV2 target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            writer.Write(target.LastPostReportId);
            bool payItemsExists = target.PayItems != null;
            writer.Write(payItemsExists);
            if (payItemsExists) { Serialize(writer, target.PayItems); }
            bool stageAdjustRowsExists = target.StageAdjustRows != null;
            writer.Write(stageAdjustRowsExists);
            if (stageAdjustRowsExists) { Serialize(writer, target.StageAdjustRows); }
            bool stageFixRowsExists = target.StageFixRows != null;
            writer.Write(stageFixRowsExists);
            if (stageFixRowsExists) { Serialize(writer, target.StageFixRows); }
            bool eventInfosExists = target.EventInfos != null;
            writer.Write(eventInfosExists);
            if (eventInfosExists) { Serialize(writer, target.EventInfos); }
            bool specialOffersExists = target.SpecialOffers != null;
            writer.Write(specialOffersExists);
            if (specialOffersExists) { Serialize(writer, target.SpecialOffers); }
            writer.Write(target.MainStageNumber);
            writer.Write(target.MainStageLimit);
            writer.WriteLengthCheckedString(target.RepeatStageGroup == null ? string.Empty : target.RepeatStageGroup);
            bool totalItemsExists = target.TotalItems != null;
            writer.Write(totalItemsExists);
            if (totalItemsExists) { Serialize(writer, target.TotalItems); }
            writer.WriteLengthCheckedString(target.SnsId == null ? string.Empty : target.SnsId);
            bool friendsExists = target.Friends != null;
            writer.Write(friendsExists);
            if (friendsExists) { Serialize(writer, target.Friends); }
            bool mailsExists = target.Mails != null;
            writer.Write(mailsExists);
            if (mailsExists) { Serialize(writer, target.Mails); }
            bool inAppPayInfoExists = target.InAppPayInfo != null;
            writer.Write(inAppPayInfoExists);
            if (inAppPayInfoExists) { Serialize(writer, target.InAppPayInfo); }
            bool dailyRewardSolidExists = target.DailyRewardSolid != null;
            writer.Write(dailyRewardSolidExists);
            if (dailyRewardSolidExists) { Serialize(writer, target.DailyRewardSolid); }
        }
        /// <summary>
        /// Reads only the header written by SerializeReq. The payload members keep the values a new
        /// SyncReqV2 gives them.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(System.IO.BinaryReader reader, SyncReqV2 target)
        {
            target = new SyncReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            if (filterExists) { target.Filter = reader.ReadString(); }
            return target;
        }
        /// <summary>
        /// Reads the full SyncReqV2 layout, in the same order as the SyncReqV2 Deserialize method,
        /// and returns the result as RequestBase.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(System.IO.BinaryReader reader, SyncReqV2 target)
        {
            target = new SyncReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            if (filterExists) { target.Filter = reader.ReadString(); }
            target.LastPostReportId = reader.ReadInt64();
            bool payItemsExists = reader.ReadBoolean();
            if (payItemsExists) { target.PayItems = Deserialize(reader, target.PayItems); }
            bool stageAdjustRowsExists = reader.ReadBoolean();
            if (stageAdjustRowsExists) { target.StageAdjustRows = Deserialize(reader, target.StageAdjustRows); }
            bool stageFixRowsExists = reader.ReadBoolean();
            if (stageFixRowsExists) { target.StageFixRows = Deserialize(reader, target.StageFixRows); }
            bool eventInfosExists = reader.ReadBoolean();
            if (eventInfosExists) { target.EventInfos = Deserialize(reader, target.EventInfos); }
            bool specialOffersExists = reader.ReadBoolean();
            if (specialOffersExists) { target.SpecialOffers = Deserialize(reader, target.SpecialOffers); }
            target.MainStageNumber = reader.ReadInt32();
            target.MainStageLimit = reader.ReadInt32();
            target.RepeatStageGroup = reader.ReadLengthCheckedString();
            bool totalItemsExists = reader.ReadBoolean();
            if (totalItemsExists) { target.TotalItems = Deserialize(reader, target.TotalItems); }
            target.SnsId = reader.ReadLengthCheckedString();
            bool friendsExists = reader.ReadBoolean();
            if (friendsExists) { target.Friends = Deserialize(reader, target.Friends); }
            bool mailsExists = reader.ReadBoolean();
            if (mailsExists) { target.Mails = Deserialize(reader, target.Mails); }
            bool inAppPayInfoExists = reader.ReadBoolean();
            if (inAppPayInfoExists) { target.InAppPayInfo = Deserialize(reader, target.InAppPayInfo); }
            bool dailyRewardSolidExists = reader.ReadBoolean();
            if (dailyRewardSolidExists) { target.DailyRewardSolid = Deserialize(reader, target.DailyRewardSolid); }
            return target;
        }
        /// <summary>
        /// Works like the SyncReq merge, covering both stage row lists. Filter keeps the request's
        /// value, and null reply members still overwrite the request's members.
        /// </summary>
        public static void MergeRequestReply(SyncReqV2 req, SyncReqV2 rep)
        {
            req.FlagValue = rep.FlagValue;
            req.LastPostReportId = rep.LastPostReportId;
            req.PayItems = rep.PayItems;
            req.StageAdjustRows = rep.StageAdjustRows;
            req.StageFixRows = rep.StageFixRows;
            req.EventInfos = rep.EventInfos;
            req.SpecialOffers = rep.SpecialOffers;
            req.MainStageNumber = rep.MainStageNumber;
            req.MainStageLimit = rep.MainStageLimit;
            req.RepeatStageGroup = rep.RepeatStageGroup;
            req.TotalItems = rep.TotalItems;
            req.SnsId = rep.SnsId;
            req.Friends = rep.Friends;
            req.Mails = rep.Mails;
            req.InAppPayInfo = rep.InAppPayInfo;
            req.DailyRewardSolid = rep.DailyRewardSolid;
        }
        /// <summary>
        /// Full form: the header, eight 32-bit counters, then four pairs of an obsoleted flag and a
        /// timestamp, and finally the stash timestamp. SerializeReq writes the header and counters,
        /// and SerializeRep writes the header and the flag/timestamp part. The full form is
        /// therefore those two bodies joined after a single shared header.
        /// </summary>
        public static void Serialize(System.IO.BinaryWriter writer, ProbeSolidTimestampsReq target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            // The eight counters form the request half; SerializeReq writes the same values in the
            // same order.
            writer.Write(target.StoryCurrentAreaNumber);
            writer.Write(target.StoryCurrentDayNumber);
            writer.Write(target.StoryCompletedDayQuestCount);
            writer.Write(target.StoryCharacterUnlockInfoCount);
            writer.Write(target.StoryPropChangeHistoryCount);
            writer.Write(target.CostumeWearCount);
            writer.Write(target.CostumeCollectCount);
            writer.Write(target.SeenCostumeCount);
            // From here on is the reply half: each obsoleted flag comes directly before its
            // timestamp, matching SerializeRep.
            writer.Write(target.StorySolidObsoleted);
            writer.Write(target.StoryTimestamp);
            writer.Write(target.StoryCharacterSolidObsoleted);
            writer.Write(target.StoryCharacterTimestamp);
            writer.Write(target.StoryPropSolidObsoleted);
            writer.Write(target.StoryPropTimestamp);
            writer.Write(target.CostumeSolidObsoleted);
            writer.Write(target.CostumeTimestamp);
            writer.Write(target.StashTimestamp);
        }
        /// <summary>
        /// Reads only the full form into a new ProbeSolidTimestampsReq. A stream from SerializeReq
        /// or SerializeRep lacks one of the two halves, so reading it here would misalign from the
        /// first missing field.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, ProbeSolidTimestampsReq target)
        {
            target = new ProbeSolidTimestampsReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool filterExists = reader.ReadBoolean();
            if (filterExists) { target.Filter = reader.ReadString(); }
            target.StoryCurrentAreaNumber = reader.ReadInt32();
            target.StoryCurrentDayNumber = reader.ReadInt32();
            target.StoryCompletedDayQuestCount = reader.ReadInt32();
            target.StoryCharacterUnlockInfoCount = reader.ReadInt32();
            target.StoryPropChangeHistoryCount = reader.ReadInt32();
            target.CostumeWearCount = reader.ReadInt32();
            target.CostumeCollectCount = reader.ReadInt32();
            target.SeenCostumeCount = reader.ReadInt32();
            target.StorySolidObsoleted = reader.ReadBoolean();
            target.StoryTimestamp = reader.ReadDateTime();
            target.StoryCharacterSolidObsoleted = reader.ReadBoolean();
            target.StoryCharacterTimestamp = reader.ReadDateTime();
            target.StoryPropSolidObsoleted = reader.ReadBoolean();
            target.StoryPropTimestamp = reader.ReadDateTime();
            target.CostumeSolidObsoleted = reader.ReadBoolean();
            target.CostumeTimestamp = reader.ReadDateTime();
            target.StashTimestamp = reader.ReadDateTime();
            return target;
        }
        /// <summary>
        /// Request form: the header followed by the eight counters, without the obsoleted flags or
        /// timestamps.
        /// </summary>
        public static void SerializeReq(System.IO.BinaryWriter writer, ProbeSolidTimestampsReq target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            writer.Write(target.StoryCurrentAreaNumber);
            writer.Write(target.StoryCurrentDayNumber);
            writer.Write(target.StoryCompletedDayQuestCount);
            writer.Write(target.StoryCharacterUnlockInfoCount);
            writer.Write(target.StoryPropChangeHistoryCount);
            writer.Write(target.CostumeWearCount);
            writer.Write(target.CostumeCollectCount);
            writer.Write(target.SeenCostumeCount);
        }
        /// <summary>
        /// Reply form: the header followed by the obsoleted flags, their timestamps and the stash
        /// timestamp, without the counters written by the request form.
        /// </summary>
        public static void SerializeRep(System.IO.BinaryWriter writer, ProbeSolidTimestampsReq target)
        {
            writer.Write((int)target.FlagValue);
            bool filterExists = target.Filter is string;
            writer.Write(filterExists);
            if (filterExists) { writer.Write(target.Filter as string); }
            writer.Write(target.StorySolidObsoleted);
            writer.Write(target.StoryTimestamp);
            writer.Write(target.StoryCharacterSolidObsoleted);
            writer.Write(target.StoryCharacterTimestamp);
            writer.Write(target.StoryPropSolidObsoleted);
            writer.Write(target.StoryPropTimestamp);
            writer.Write(target.CostumeSolidObsoleted);
            writer.Write(target.CostumeTimestamp);
            writer.Write(target.StashTimestamp);
        }
    }
}
