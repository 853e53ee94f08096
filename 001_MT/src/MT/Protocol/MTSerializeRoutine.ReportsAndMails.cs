/*
 * Converts report and mail messages to and from a binary stream, using three layouts per message
 * type: a full layout (Serialize/Deserialize), a request layout (SerializeReq/DeserializeReq) and
 * a reply layout (SerializeRep/DeserializeRep). Every layout starts with the same header: the flag
 * value as a 32-bit int, a bool telling whether Filter is present, and the Filter string only when
 * it is. In each request/reply pair shown, the two layouts share no fields beyond that header.
 * After a reply is decoded, MergeRequestReply copies the reply's fields onto the original request
 * object. Nothing on the wire names a field, so each reader must consume fields in exactly the
 * order its matching writer emits them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
namespace MT.Protocol {
    public partial class MTSerializeRoutine : ITagSerializeRoutine {
        /// <summary>
        /// Reads the request layout of StoryRewardedReq: the header, then PostReportId as 8 bytes,
        /// TimestampUtc, RewardId and an optional RewardedItems collection. The incoming target is
        /// overwritten with a new object, so the caller's argument is ignored (null is fine) and
        /// only the return value carries the result. TotalItems is not on the wire for a request
        /// and keeps its default.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, StoryRewardedReq target) {
            target = new StoryRewardedReq();
            // The flag is read as a raw int and cast to the enum. C# enum casts don't validate, so
            // unknown bit patterns pass through unchanged.
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            // A false presence byte means no string follows, and Filter keeps its default on the
            // new object.
            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            // In the request layout, PostReportId and TimestampUtc come straight after the header,
            // before the message's own fields.
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.RewardId = reader.ReadLengthCheckedString();

            bool rewardedItemsHasValue = reader.ReadBoolean();
            if (rewardedItemsHasValue) {
                // target.RewardedItems is still unset on this fresh object, so the argument only
                // selects the overload by its static type.
                target.RewardedItems = Deserialize(reader, target.RewardedItems);
            } 

            return target;
        }
        
        /// <summary>
        /// Reads the reply layout: the header, then only the optional TotalItems. RewardId,
        /// PostReportId and the other request fields stay at their defaults in the returned object,
        /// which is why MergeRequestReply copies just the reply fields back onto the request.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, StoryRewardedReq target) {
            target = new StoryRewardedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool totalItemsHasValue = reader.ReadBoolean();
            if (totalItemsHasValue) {
                target.TotalItems = Deserialize(reader, target.TotalItems);
            } 

            return target;
        }

        /// <summary>
        /// Copies onto the request the fields the reply layout carries, the flags and TotalItems,
        /// while its request-only fields stay as they were. Filter is not copied, so the request
        /// keeps its own.
        /// </summary>
        public static void MergeRequestReply(StoryRewardedReq req, StoryRewardedReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }
        
        /// <summary>
        /// Writes the full layout of EventRewardedReq in this order: the header, RewardId,
        /// RewardBundleId, optional RewardedItems, optional TotalItems, and PostReportId and
        /// TimestampUtc last. Deserialize reads the same order. The request layout puts
        /// PostReportId and TimestampUtc right after the header instead, so bytes written here must
        /// be read with Deserialize and not with DeserializeReq.
        /// </summary>
        public static void Serialize(BinaryWriter writer, EventRewardedReq target) {
            writer.Write((int)target.FlagValue);

            // `is string` is false for null, so a null Filter writes only a false bool. A non-null
            // Filter writes true, then the string with BinaryWriter's length prefix.
            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }
            // A null string is written as an empty one, so the stream can't tell null from empty
            // for these strings.
            writer.WriteLengthCheckedString((string)(target.RewardId ?? string.Empty));
            writer.WriteLengthCheckedString((string)(target.RewardBundleId ?? string.Empty));

            // Collections get a presence bool, unlike the strings above, so a null collection is
            // still null after the round trip.
            var rewardedItemsHasValue = target.RewardedItems != null;
            writer.Write(rewardedItemsHasValue);
            if (rewardedItemsHasValue)
            {
                Serialize(writer, target.RewardedItems);
            }
            var totalItemsHasValue = target.TotalItems != null;
            writer.Write(totalItemsHasValue);
            if (totalItemsHasValue)
            {
                Serialize(writer, target.TotalItems);
            }

            // The cast selects the 8-byte Write overload, which matches ReadInt64 in the readers.
            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);
        }
        
        /// <summary>
        /// Reads back exactly what the full Serialize for EventRewardedReq writes, in the same
        /// order. Its return type is MessageCore, whereas the Req/Rep readers return RequestBase.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, EventRewardedReq target) {
            target = new EventRewardedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.RewardId = reader.ReadLengthCheckedString();
            target.RewardBundleId = reader.ReadLengthCheckedString();

            bool rewardedItemsHasValue = reader.ReadBoolean();
            if (rewardedItemsHasValue) {
                target.RewardedItems = Deserialize(reader, target.RewardedItems);
            } 

            bool totalItemsHasValue = reader.ReadBoolean();
            if (totalItemsHasValue) {
                target.TotalItems = Deserialize(reader, target.TotalItems);
            } 

            // The report id and timestamp trail the payload here, mirroring the full writer.
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();

            return target;
        }
        
        /// <summary>
        /// Writes the request layout: the header, PostReportId, TimestampUtc, RewardId,
        /// RewardBundleId and optional RewardedItems. TotalItems belongs to the reply and is left
        /// out. DeserializeReq for this type reads the fields in this order.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, EventRewardedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);

            writer.WriteLengthCheckedString((string)(target.RewardId ?? string.Empty));
            writer.WriteLengthCheckedString((string)(target.RewardBundleId ?? string.Empty));

            var rewardedItemsHasValue = target.RewardedItems != null;
            writer.Write(rewardedItemsHasValue);
            if (rewardedItemsHasValue)
            {
                Serialize(writer, target.RewardedItems);
            }

        }
        
        /// <summary>
        /// Writes the reply layout: the header plus optional TotalItems. When TotalItems is null
        /// only a false bool follows the header, and DeserializeRep then leaves TotalItems unset.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, EventRewardedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var totalItemsHasValue = target.TotalItems != null;
            writer.Write(totalItemsHasValue);
            if (totalItemsHasValue)
            {
                Serialize(writer, target.TotalItems);
            }

        }
        
        /// <summary>
        /// Mirror of SerializeReq for EventRewardedReq. The order is the header, report id,
        /// timestamp, RewardId, RewardBundleId, then the presence bool and RewardedItems.
        /// Reordering any of these reads misaligns every field after it.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, EventRewardedReq target) {
            target = new EventRewardedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.RewardId = reader.ReadLengthCheckedString();
            target.RewardBundleId = reader.ReadLengthCheckedString();

            bool rewardedItemsHasValue = reader.ReadBoolean();
            if (rewardedItemsHasValue) {
                target.RewardedItems = Deserialize(reader, target.RewardedItems);
            } 

            return target;
        }
        
        /// <summary>
        /// Mirror of SerializeRep. Only the flags, Filter and TotalItems are filled in, and the
        /// rest stays at defaults until MergeRequestReply moves them onto the request.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, EventRewardedReq target) {
            target = new EventRewardedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool totalItemsHasValue = reader.ReadBoolean();
            if (totalItemsHasValue) {
                target.TotalItems = Deserialize(reader, target.TotalItems);
            } 

            return target;
        }

        /// <summary>
        /// Takes the reply's flags and TotalItems. RewardId, RewardBundleId, RewardedItems and the
        /// report fields stay as the request set them.
        /// </summary>
        public static void MergeRequestReply(EventRewardedReq req, EventRewardedReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }
        
        /// <summary>
        /// Writes the full layout of PhotoStudioPlayedReq: the header, five 4-byte ints (Group,
        /// PrevPhase, PrevLevel, Phase, Level), IsCleared as one byte, then PostReportId and
        /// TimestampUtc. For example, with no Filter the bytes before TimestampUtc total 4 + 1 +
        /// 5×4 + 1 + 8 = 34.
        /// </summary>
        public static void Serialize(BinaryWriter writer, PhotoStudioPlayedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write((int)target.Group);
            writer.Write((int)target.PrevPhase);
            writer.Write((int)target.PrevLevel);
            writer.Write((int)target.Phase);
            writer.Write((int)target.Level);
            writer.Write(target.IsCleared);

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);
        }
        
        /// <summary>
        /// Reads fields in the same order as the full writer above. Swapping two of the int reads
        /// would still succeed but would silently swap the values, because all five have the same
        /// width.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, PhotoStudioPlayedReq target) {
            target = new PhotoStudioPlayedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.Group = reader.ReadInt32();
            target.PrevPhase = reader.ReadInt32();
            target.PrevLevel = reader.ReadInt32();
            target.Phase = reader.ReadInt32();
            target.Level = reader.ReadInt32();
            target.IsCleared = reader.ReadBoolean();

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();

            return target;
        }
        
        /// <summary>
        /// The request layout moves PostReportId and TimestampUtc ahead of the phase and level
        /// fields. DeserializeReq reads them in that order.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, PhotoStudioPlayedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);

            writer.Write((int)target.Group);
            writer.Write((int)target.PrevPhase);
            writer.Write((int)target.PrevLevel);
            writer.Write((int)target.Phase);
            writer.Write((int)target.Level);
            writer.Write(target.IsCleared);

        }
        
        /// <summary>
        /// The reply carries only the header and has no payload, so MergeRequestReply for this type
        /// copies only the flags.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, PhotoStudioPlayedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

        }
        
        /// <summary>
        /// Mirror of SerializeReq: the header, report id, timestamp, the five ints, then IsCleared.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, PhotoStudioPlayedReq target) {
            target = new PhotoStudioPlayedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.Group = reader.ReadInt32();
            target.PrevPhase = reader.ReadInt32();
            target.PrevLevel = reader.ReadInt32();
            target.Phase = reader.ReadInt32();
            target.Level = reader.ReadInt32();
            target.IsCleared = reader.ReadBoolean();

            return target;
        }
        
        /// <summary>
        /// Reads only the header; every other field of the returned object keeps its default.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, PhotoStudioPlayedReq target) {
            target = new PhotoStudioPlayedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            return target;
        }

        /// <summary>
        /// Only the flag value comes back in the reply, so that is all that is merged.
        /// </summary>
        public static void MergeRequestReply(PhotoStudioPlayedReq req, PhotoStudioPlayedReq rep)
        {
            req.FlagValue = rep.FlagValue;
        }
        
        /// <summary>
        /// Writes the full layout of AdWatchedReq: the header, Kind as a 4-byte int, TotalCoinCount
        /// as a 4-byte int, then PostReportId and TimestampUtc.
        /// </summary>
        public static void Serialize(BinaryWriter writer, AdWatchedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write((int)target.Kind);
            writer.Write((int)target.TotalCoinCount);

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);
        }
        
        /// <summary>
        /// Reads the full layout in writer order. Kind is cast from the raw int without validation,
        /// so numbers outside AdKind's named members are kept as they are.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, AdWatchedReq target) {
            target = new AdWatchedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.Kind = (MT.Common.AdKind)reader.ReadInt32();
            target.TotalCoinCount = reader.ReadInt32();

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();

            return target;
        }
        
        /// <summary>
        /// The request layout carries Kind after the report id and timestamp. TotalCoinCount is
        /// left for the reply.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, AdWatchedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);

            writer.Write((int)target.Kind);

        }
        
        /// <summary>
        /// The reply layout adds only TotalCoinCount after the header.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, AdWatchedReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            writer.Write((int)target.TotalCoinCount);

        }
        
        /// <summary>
        /// Mirror of SerializeReq: the header, report id, timestamp, then Kind. TotalCoinCount
        /// stays at its default.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, AdWatchedReq target) {
            target = new AdWatchedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.Kind = (MT.Common.AdKind)reader.ReadInt32();

            return target;
        }
        
        /// <summary>
        /// Mirror of SerializeRep. TotalCoinCount is the only payload field read, and Kind stays at
        /// its default.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, AdWatchedReq target) {
            target = new AdWatchedReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.TotalCoinCount = reader.ReadInt32();

            return target;
        }

        /// <summary>
        /// Brings the flags and TotalCoinCount from the reply onto the request. The request's Kind
        /// and report fields are left alone.
        /// </summary>
        public static void MergeRequestReply(AdWatchedReq req, AdWatchedReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalCoinCount = rep.TotalCoinCount;
        }
        
        /// <summary>
        /// Writes the full layout of EventHappened: the header, EventName and Args as
        /// length-checked strings, then PostReportId and TimestampUtc. A null EventName or Args
        /// goes out as an empty string.
        /// </summary>
        public static void Serialize(BinaryWriter writer, EventHappened target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }
            writer.WriteLengthCheckedString((string)(target.EventName ?? string.Empty));
            writer.WriteLengthCheckedString((string)(target.Args ?? string.Empty));

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);
        }
        
        /// <summary>
        /// Reads the full layout in the writer's order.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, EventHappened target) {
            target = new EventHappened();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.EventName = reader.ReadLengthCheckedString();
            target.Args = reader.ReadLengthCheckedString();

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();

            return target;
        }
        
        /// <summary>
        /// The request layout puts the report id and timestamp first, then EventName and Args.
        /// Every field of this message is in the request.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, EventHappened target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            writer.Write((long)target.PostReportId);
            writer.Write(target.TimestampUtc);

            writer.WriteLengthCheckedString((string)(target.EventName ?? string.Empty));
            writer.WriteLengthCheckedString((string)(target.Args ?? string.Empty));

        }
        
        /// <summary>
        /// The reply is only the header; there is no payload to return for this message.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, EventHappened target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

        }
        
        /// <summary>
        /// Mirror of SerializeReq: the header, report id, timestamp, EventName, Args.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, EventHappened target) {
            target = new EventHappened();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.EventName = reader.ReadLengthCheckedString();
            target.Args = reader.ReadLengthCheckedString();

            return target;
        }
        
        /// <summary>
        /// Reads only the flags and Filter.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, EventHappened target) {
            target = new EventHappened();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            return target;
        }

        /// <summary>
        /// Only the flags are merged, since the reply has no other fields.
        /// </summary>
        public static void MergeRequestReply(EventHappened req, EventHappened rep)
        {
            req.FlagValue = rep.FlagValue;
        }
        
        /// <summary>
        /// Writes the full layout of RegisterFriendsReq: the header, SnsId, optional FriendNpsns
        /// and optional Friends. Unlike the report messages above, this layout has no PostReportId
        /// or TimestampUtc.
        /// </summary>
        public static void Serialize(BinaryWriter writer, RegisterFriendsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }
            writer.WriteLengthCheckedString((string)(target.SnsId ?? string.Empty));

            var friendNpsnsHasValue = target.FriendNpsns != null;
            writer.Write(friendNpsnsHasValue);
            if (friendNpsnsHasValue)
            {
                Serialize(writer, target.FriendNpsns);
            }
            var friendsHasValue = target.Friends != null;
            writer.Write(friendsHasValue);
            if (friendsHasValue)
            {
                Serialize(writer, target.Friends);
            }

        }
        
        /// <summary>
        /// Reads the full layout in writer order. Each collection is preceded by its own presence
        /// bool, so either can be null independently.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, RegisterFriendsReq target) {
            target = new RegisterFriendsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.SnsId = reader.ReadLengthCheckedString();

            bool friendNpsnsHasValue = reader.ReadBoolean();
            if (friendNpsnsHasValue) {
                target.FriendNpsns = Deserialize(reader, target.FriendNpsns);
            } 

            bool friendsHasValue = reader.ReadBoolean();
            if (friendsHasValue) {
                target.Friends = Deserialize(reader, target.Friends);
            } 

            return target;
        }
        
        /// <summary>
        /// The request layout carries SnsId and FriendNpsns. Friends is left for the reply.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, RegisterFriendsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            writer.WriteLengthCheckedString((string)(target.SnsId ?? string.Empty));

            var friendNpsnsHasValue = target.FriendNpsns != null;
            writer.Write(friendNpsnsHasValue);
            if (friendNpsnsHasValue)
            {
                Serialize(writer, target.FriendNpsns);
            }

        }
        
        /// <summary>
        /// The reply layout carries only the optional Friends after the header.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, RegisterFriendsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var friendsHasValue = target.Friends != null;
            writer.Write(friendsHasValue);
            if (friendsHasValue)
            {
                Serialize(writer, target.Friends);
            }
        }
        
        /// <summary>
        /// Mirror of SerializeReq: the header, SnsId, then the presence bool and FriendNpsns.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, RegisterFriendsReq target) {
            target = new RegisterFriendsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            target.SnsId = reader.ReadLengthCheckedString();

            bool friendNpsnsHasValue = reader.ReadBoolean();
            if (friendNpsnsHasValue) {
                target.FriendNpsns = Deserialize(reader, target.FriendNpsns);
            } 

            return target;
        }
        
        /// <summary>
        /// Mirror of SerializeRep. Only Friends is filled in beyond the header.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, RegisterFriendsReq target) {
            target = new RegisterFriendsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool friendsHasValue = reader.ReadBoolean();
            if (friendsHasValue) {
                target.Friends = Deserialize(reader, target.Friends);
            } 

            return target;
        }

        /// <summary>
        /// Copies the reply's flags and Friends. The request's SnsId and FriendNpsns are kept.
        /// </summary>
        public static void MergeRequestReply(RegisterFriendsReq req, RegisterFriendsReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.Friends = rep.Friends;
        }
        
        /// <summary>
        /// Writes the full layout of FetchMailsReq: the header followed by the optional Mails
        /// collection.
        /// </summary>
        public static void Serialize(BinaryWriter writer, FetchMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var mailsHasValue = target.Mails != null;
            writer.Write(mailsHasValue);
            if (mailsHasValue)
            {
                Serialize(writer, target.Mails);
            }

        }
        
        /// <summary>
        /// Reads the header, then Mails only when its presence bool is true.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, FetchMailsReq target) {
            target = new FetchMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool mailsHasValue = reader.ReadBoolean();
            if (mailsHasValue) {
                target.Mails = Deserialize(reader, target.Mails);
            } 

            return target;
        }
        
        /// <summary>
        /// The request layout is only the header; everything else of this message travels in the
        /// reply.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, FetchMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }
        }
        
        /// <summary>
        /// The reply layout adds the optional Mails after the header.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, FetchMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var mailsHasValue = target.Mails != null;
            writer.Write(mailsHasValue);
            if (mailsHasValue)
            {
                Serialize(writer, target.Mails);
            }
        }
        
        /// <summary>
        /// Reads only the flags and Filter; Mails stays at its default until a reply is merged.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, FetchMailsReq target) {
            target = new FetchMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            return target;
        }
        
        /// <summary>
        /// Mirror of SerializeRep: the header, then the presence bool and Mails.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, FetchMailsReq target) {
            target = new FetchMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool mailsHasValue = reader.ReadBoolean();
            if (mailsHasValue) {
                target.Mails = Deserialize(reader, target.Mails);
            } 

            return target;
        }

        /// <summary>
        /// Moves the reply's flags and Mails onto the request.
        /// </summary>
        public static void MergeRequestReply(FetchMailsReq req, FetchMailsReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.Mails = rep.Mails;
        }
        
        /// <summary>
        /// Writes a list of Int64 as a 7-bit encoded count followed by each element as 8 bytes. A
        /// null list is written as count 0 and reads back as an empty list, not null. The presence
        /// bools written by callers are what keep null distinct. For example, [5, 7] becomes the
        /// count byte 0x02 followed by 16 bytes.
        /// </summary>
        public static void Serialize(BinaryWriter writer, List<System.Int64> target) {
            int targetCount = target == null ? 0 : target.Count;
            // The 7-bit encoding uses one byte for counts below 128, so short lists cost little.
            writer.Write7BitEncodedInt(targetCount);
            for (int i = 0; i < targetCount; ++i) {
                var item = target[i];

                writer.Write((long)item);
            }
        }
        
        /// <summary>
        /// Reads the count, then compares it against what GetLengthLeft reports before the list is
        /// created with that count as its capacity. Each element takes 8 bytes, so a count of 3
        /// needs 24 bytes; with 20 left, ThrowEndOfStream is called before any item is read. The
        /// target argument is replaced by the new list.
        /// </summary>
        public static List<System.Int64> Deserialize(BinaryReader reader, List<System.Int64> target) {
            var targetCount = reader.Read7BitEncodedInt();
            // Multiplying by 8L does the arithmetic in long. For example, a count of 300,000,000
            // gives 2,400,000,000, which would overflow int but fits in long.
            if (reader.GetLengthLeft() < targetCount * 8L)
                reader.ThrowEndOfStream();
            target = new List<System.Int64>(targetCount);
            for (int i = 0; i < targetCount; ++i) {
                System.Int64 item = 0;
                item = reader.ReadInt64();

                target.Add(item);
            }
            return target;
        }
        
        /// <summary>
        /// Writes each entry as 12 bytes: the key as 8 bytes, then the MailTakenResult value as a
        /// 4-byte int. Entries go out in the dictionary's enumeration order. The reader rebuilds a
        /// dictionary keyed by the same values, so it does not depend on that order.
        /// </summary>
        public static void Serialize(BinaryWriter writer, Dictionary<System.Int64, MailTakenResult> target) {
            int targetCount = target == null ? 0 : target.Count;
            writer.Write7BitEncodedInt(targetCount);
            foreach (var pair in target) {
                var pairKey = pair.Key;
                var pairValue = pair.Value;

                // The key is written before the value; the reader takes them in that order.
                writer.Write((long)pairKey);
                writer.Write((int)pairValue);
            }
        }
        
        /// <summary>
        /// Reads a dictionary written by the overload above. The length check uses 12 bytes per
        /// entry to match the writer, so 10 entries need 120 bytes remaining. The value int is cast
        /// to MailTakenResult without validation.
        /// </summary>
        public static Dictionary<System.Int64, MailTakenResult> Deserialize(BinaryReader reader, Dictionary<System.Int64, MailTakenResult> target) {
            var targetCount = reader.Read7BitEncodedInt();
            if (reader.GetLengthLeft() < targetCount * 12L)
                reader.ThrowEndOfStream();
            target = new Dictionary<System.Int64, MailTakenResult>(targetCount);
            for (int i = 0; i < targetCount; ++i) {
                System.Int64 pairKey = 0;
                pairKey = reader.ReadInt64();
                MailTakenResult pairValue = default(MailTakenResult);
                pairValue = (MailTakenResult)reader.ReadInt32();

                // Dictionary.Add throws on a repeated key, so a stream with duplicate keys fails
                // here instead of overwriting the earlier entry.
                target.Add(pairKey, pairValue);
            }
            return target;
        }
        
        /// <summary>
        /// Writes the full layout of TakeMailsReq: the header, then MailIds, GainedItems and
        /// TakenResults. Each of the three has its own presence bool, so any of them may be null
        /// independently.
        /// </summary>
        public static void Serialize(BinaryWriter writer, TakeMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var mailIdsHasValue = target.MailIds != null;
            writer.Write(mailIdsHasValue);
            if (mailIdsHasValue)
            {
                Serialize(writer, target.MailIds);
            }
            var gainedItemsHasValue = target.GainedItems != null;
            writer.Write(gainedItemsHasValue);
            if (gainedItemsHasValue)
            {
                Serialize(writer, target.GainedItems);
            }
            var takenResultsHasValue = target.TakenResults != null;
            writer.Write(takenResultsHasValue);
            if (takenResultsHasValue)
            {
                Serialize(writer, target.TakenResults);
            }

        }
        
        /// <summary>
        /// Reads the full layout in the writer's order: three presence-guarded collections after
        /// the header.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, TakeMailsReq target) {
            target = new TakeMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool mailIdsHasValue = reader.ReadBoolean();
            if (mailIdsHasValue) {
                target.MailIds = Deserialize(reader, target.MailIds);
            } 

            bool gainedItemsHasValue = reader.ReadBoolean();
            if (gainedItemsHasValue) {
                target.GainedItems = Deserialize(reader, target.GainedItems);
            } 

            bool takenResultsHasValue = reader.ReadBoolean();
            if (takenResultsHasValue) {
                target.TakenResults = Deserialize(reader, target.TakenResults);
            } 

            return target;
        }
        
        /// <summary>
        /// The request layout carries only MailIds after the header. GainedItems and TakenResults
        /// are left for the reply.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, TakeMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var mailIdsHasValue = target.MailIds != null;
            writer.Write(mailIdsHasValue);
            if (mailIdsHasValue)
            {
                Serialize(writer, target.MailIds);
            }

        }
        
        /// <summary>
        /// The reply layout carries GainedItems and then TakenResults, each behind a presence bool.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, TakeMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var gainedItemsHasValue = target.GainedItems != null;
            writer.Write(gainedItemsHasValue);
            if (gainedItemsHasValue)
            {
                Serialize(writer, target.GainedItems);
            }
            var takenResultsHasValue = target.TakenResults != null;
            writer.Write(takenResultsHasValue);
            if (takenResultsHasValue)
            {
                Serialize(writer, target.TakenResults);
            }

        }
        
        /// <summary>
        /// Mirror of SerializeReq: the header, then the presence bool and MailIds.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, TakeMailsReq target) {
            target = new TakeMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool mailIdsHasValue = reader.ReadBoolean();
            if (mailIdsHasValue) {
                target.MailIds = Deserialize(reader, target.MailIds);
            } 

            return target;
        }
        
        /// <summary>
        /// Mirror of SerializeRep. MailIds stays at its default in the returned object.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, TakeMailsReq target) {
            target = new TakeMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool gainedItemsHasValue = reader.ReadBoolean();
            if (gainedItemsHasValue) {
                target.GainedItems = Deserialize(reader, target.GainedItems);
            } 

            bool takenResultsHasValue = reader.ReadBoolean();
            if (takenResultsHasValue) {
                target.TakenResults = Deserialize(reader, target.TakenResults);
            } 

            return target;
        }

        /// <summary>
        /// Copies the flags and both reply collections onto the request. The request keeps its
        /// MailIds, so the caller still sees which ids it asked for next to the results.
        /// </summary>
        public static void MergeRequestReply(TakeMailsReq req, TakeMailsReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.GainedItems = rep.GainedItems;
            req.TakenResults = rep.TakenResults;
        }
        
        /// <summary>
        /// Writes the full layout of SendHeartAskingMailsReq: the header and the optional
        /// ReceiverIds.
        /// </summary>
        public static void Serialize(BinaryWriter writer, SendHeartAskingMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var receiverIdsHasValue = target.ReceiverIds != null;
            writer.Write(receiverIdsHasValue);
            if (receiverIdsHasValue)
            {
                Serialize(writer, target.ReceiverIds);
            }

        }
        
        /// <summary>
        /// Reads the header, then ReceiverIds when its presence bool is set.
        /// </summary>
        public static MessageCore Deserialize(BinaryReader reader, SendHeartAskingMailsReq target) {
            target = new SendHeartAskingMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool receiverIdsHasValue = reader.ReadBoolean();
            if (receiverIdsHasValue) {
                target.ReceiverIds = Deserialize(reader, target.ReceiverIds);
            } 

            return target;
        }
        
        /// <summary>
        /// The request layout here is byte for byte the same as the full layout, because the reply
        /// adds no fields.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, SendHeartAskingMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var receiverIdsHasValue = target.ReceiverIds != null;
            writer.Write(receiverIdsHasValue);
            if (receiverIdsHasValue)
            {
                Serialize(writer, target.ReceiverIds);
            }

        }
        
        /// <summary>
        /// The reply is only the header.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, SendHeartAskingMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

        }
        
        /// <summary>
        /// Mirror of SerializeReq: the header, then the presence bool and ReceiverIds.
        /// </summary>
        public static RequestBase DeserializeReq(BinaryReader reader, SendHeartAskingMailsReq target) {
            target = new SendHeartAskingMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            bool receiverIdsHasValue = reader.ReadBoolean();
            if (receiverIdsHasValue) {
                target.ReceiverIds = Deserialize(reader, target.ReceiverIds);
            } 

            return target;
        }
        
        /// <summary>
        /// Reads only the flags and Filter; ReceiverIds stays at its default.
        /// </summary>
        public static RequestBase DeserializeRep(BinaryReader reader, SendHeartAskingMailsReq target) {
            target = new SendHeartAskingMailsReq();
            target.FlagValue = (MessageCore.Flag)reader.ReadInt32();

            bool filterHasValue = reader.ReadBoolean();
            if (filterHasValue) {
                target.Filter = reader.ReadString();
            } 

            return target;
        }

        /// <summary>
        /// Only the flags are merged back.
        /// </summary>
        public static void MergeRequestReply(SendHeartAskingMailsReq req, SendHeartAskingMailsReq rep)
        {
            req.FlagValue = rep.FlagValue;
        }
        
        /// <summary>
        /// Writes the full layout of SendHeartMailsReq: the header and an optional ReceiverIds
        /// collection, using the same shape as SendHeartAskingMailsReq. A reader must take the flag
        /// int, the Filter bool and string, then the ReceiverIds presence bool in that order.
        /// </summary>
        public static void Serialize(BinaryWriter writer, SendHeartMailsReq target) {
            writer.Write((int)target.FlagValue);

            var filterHasValue = target.Filter is string;
            writer.Write(filterHasValue);
            if (filterHasValue)
            {
                writer.Write(target.Filter as string);
            }

            var receiverIdsHasValue = target.ReceiverIds != null;
            writer.Write(receiverIdsHasValue);
            if (receiverIdsHasValue)
            {
                Serialize(writer, target.ReceiverIds);
            }

        }
    }
}
