/*
 * Converts story, story-character, story-prop and costume state, and the messages that carry that
 * state, to and from a binary stream using BinaryWriter and BinaryReader. Download messages are
 * written and read in three forms: a whole-message form, a request form that holds only FlagValue
 * and Filter, and a reply form that adds the Solid payload. Payload readers call down into
 * overloads for nested solids, maps, lists and sets, and the static type of the second argument
 * selects each overload. Each reader must therefore consume fields in exactly the order its
 * matching writer emits them. Nullable fields are preceded by a presence boolean, and collection
 * readers check the bytes left against a per-element minimum before allocating. MergeRequestReply
 * copies a decoded reply's results back onto the pending request object.
 */
namespace MT.Protocol
{
	using Melvezo;
	using MessageCore = Melvezo.MessageCore;
	using System.IO;

	public partial class MTSerializeRoutine : ITagSerializeRoutine
	{
		/// <summary>
		/// Reads the request form of ProbeSolidTimestampsReq into a new instance. The layout is the
		/// int32 flag, an optional Filter, then eight int32 values in fixed order, so the body
		/// after the filter is always 32 bytes. The incoming target argument is never read; it only
		/// selects this overload.
		/// </summary>
		public static RequestBase DeserializeReq(BinaryReader reader, ProbeSolidTimestampsReq target)
		{
			target = new ProbeSolidTimestampsReq();
			// FlagValue travels as a raw int32 and is cast back as-is, so whatever number the
			// sender wrote becomes the Flag, whether or not it names a member.
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			// True when the sender's Filter was non-null, including an empty string. When false,
			// nothing follows for Filter and the property is left unassigned.
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				// Filter uses BinaryReader.ReadString, which expects a 7-bit encoded byte length,
				// not the ReadLengthCheckedString helper used for strings inside payloads.
				target.Filter = reader.ReadString();
			}
			target.StoryCurrentAreaNumber = reader.ReadInt32();
			target.StoryCurrentDayNumber = reader.ReadInt32();
			target.StoryCompletedDayQuestCount = reader.ReadInt32();
			target.StoryCharacterUnlockInfoCount = reader.ReadInt32();
			target.StoryPropChangeHistoryCount = reader.ReadInt32();
			target.CostumeWearCount = reader.ReadInt32();
			target.CostumeCollectCount = reader.ReadInt32();
			target.SeenCostumeCount = reader.ReadInt32();
			return target;
		}
		/// <summary>
		/// Reads the reply form of ProbeSolidTimestampsReq into a fresh object. After the flag and
		/// Filter come four pairs of an obsoleted boolean and a timestamp, for story, story
		/// character, story prop and costume, then StashTimestamp with no boolean. The eight
		/// request counts are not read here.
		/// </summary>
		public static RequestBase DeserializeRep(BinaryReader reader, ProbeSolidTimestampsReq target)
		{
			target = new ProbeSolidTimestampsReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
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
		/// Copies the reply's flag and every reply-only field onto the request, so the caller keeps
		/// one object holding what it sent and what came back. Filter and the eight count fields on
		/// req are left untouched.
		/// </summary>
		public static void MergeRequestReply(ProbeSolidTimestampsReq req, ProbeSolidTimestampsReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.StorySolidObsoleted = rep.StorySolidObsoleted;
			req.StoryTimestamp = rep.StoryTimestamp;
			req.StoryCharacterSolidObsoleted = rep.StoryCharacterSolidObsoleted;
			req.StoryCharacterTimestamp = rep.StoryCharacterTimestamp;
			req.StoryPropSolidObsoleted = rep.StoryPropSolidObsoleted;
			req.StoryPropTimestamp = rep.StoryPropTimestamp;
			req.CostumeSolidObsoleted = rep.CostumeSolidObsoleted;
			req.CostumeTimestamp = rep.CostumeTimestamp;
			req.StashTimestamp = rep.StashTimestamp;
		}
		///<summary MT.Protocol.ProbeSolidTimestampsReq.req end>
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.List<string> target)
		{
			// Writes a string list as a 7-bit encoded count followed by each element. A null list
			// is written as count zero and reads back as an empty list, not null, so callers that
			// must keep null write a presence boolean first. For example, two strings start with
			// the single count byte 2, while 300 elements need a two-byte count.
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			for (int i = 0; i < count_; ++i)
			{
				string item0 = target[i];
				// Elements carry no presence flag, and null is replaced by the empty string, so
				// null and empty elements produce the same bytes.
				writer.WriteLengthCheckedString(item0 ?? string.Empty);
			}
		}
		/// <summary>
		/// Reads a list written by the overload above. The target argument only selects this
		/// overload; a new list with capacity count_ is returned.
		/// </summary>
		public static System.Collections.Generic.List<string> Deserialize(BinaryReader reader, System.Collections.Generic.List<string> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// The check assumes at least one byte per element. A count of 1000 with 600 bytes left
			// throws through ThrowEndOfStream before a 1000-slot list is reserved.
			if (reader.GetLengthLeft() < count_)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.List<string>(count_);
			for (int i = 0; i < count_; ++i)
			{
				string item1_ = null;
				item1_ = reader.ReadLengthCheckedString();
				target.Add(item1_);
			}
			return target;
		}
		/// <summary>
		/// Writes StorySolid as CurrentAreaNumber and CurrentDayNumber as int32, then five nested
		/// fields each behind a presence boolean, then Timestamp last. The reader below relies on
		/// this exact order, so a new field has to be added at the same position in both methods.
		/// </summary>
		public static void Serialize(BinaryWriter writer, MT.Common.StorySolid target)
		{
			writer.Write(target.CurrentAreaNumber);
			writer.Write(target.CurrentDayNumber);
			// For a null field only the false flag is written, so null survives the round trip
			// instead of turning into an empty collection.
			bool isNotNullFloag_CompletedDayQuests = !(target.CompletedDayQuests == null);
			writer.Write(isNotNullFloag_CompletedDayQuests);
			if (isNotNullFloag_CompletedDayQuests)
			{
				// The overload is picked by the compile-time type of the property, and that choice
				// fixes the byte layout of the nested value.
				MTSerializeRoutine.Serialize(writer, target.CompletedDayQuests);
			}
			bool isNotNullFloag_CurrentQuests = !(target.CurrentQuests == null);
			writer.Write(isNotNullFloag_CurrentQuests);
			if (isNotNullFloag_CurrentQuests)
			{
				MTSerializeRoutine.Serialize(writer, target.CurrentQuests);
			}
			bool isNotNullFloag_ReceivedRewards = !(target.ReceivedRewards == null);
			writer.Write(isNotNullFloag_ReceivedRewards);
			if (isNotNullFloag_ReceivedRewards)
			{
				MTSerializeRoutine.Serialize(writer, target.ReceivedRewards);
			}
			bool isNotNullFloag_UnlockedEpisodes = !(target.UnlockedEpisodes == null);
			writer.Write(isNotNullFloag_UnlockedEpisodes);
			if (isNotNullFloag_UnlockedEpisodes)
			{
				MTSerializeRoutine.Serialize(writer, target.UnlockedEpisodes);
			}
			bool isNotNullFloag_SeenCutscenes = !(target.SeenCutscenes == null);
			writer.Write(isNotNullFloag_SeenCutscenes);
			if (isNotNullFloag_SeenCutscenes)
			{
				MTSerializeRoutine.Serialize(writer, target.SeenCutscenes);
			}
			writer.Write(target.Timestamp);
		}
		/// <summary>
		/// Rebuilds StorySolid from the layout above into a new instance. Each nested field is
		/// assigned only when its flag is true; otherwise it keeps whatever the new object starts
		/// with.
		/// </summary>
		public static MT.Common.StorySolid Deserialize(BinaryReader reader, MT.Common.StorySolid target)
		{
			target = new MT.Common.StorySolid();
			target.CurrentAreaNumber = reader.ReadInt32();
			target.CurrentDayNumber = reader.ReadInt32();
			bool isNotNullFloag_CompletedDayQuests = reader.ReadBoolean();
			if (isNotNullFloag_CompletedDayQuests)
			{
				// target.CompletedDayQuests is still unset when passed. It serves only to choose
				// the reader overload, whose returned value is then stored.
				target.CompletedDayQuests = MTSerializeRoutine.Deserialize(reader, target.CompletedDayQuests);
			}
			bool isNotNullFloag_CurrentQuests = reader.ReadBoolean();
			if (isNotNullFloag_CurrentQuests)
			{
				target.CurrentQuests = MTSerializeRoutine.Deserialize(reader, target.CurrentQuests);
			}
			bool isNotNullFloag_ReceivedRewards = reader.ReadBoolean();
			if (isNotNullFloag_ReceivedRewards)
			{
				target.ReceivedRewards = MTSerializeRoutine.Deserialize(reader, target.ReceivedRewards);
			}
			bool isNotNullFloag_UnlockedEpisodes = reader.ReadBoolean();
			if (isNotNullFloag_UnlockedEpisodes)
			{
				target.UnlockedEpisodes = MTSerializeRoutine.Deserialize(reader, target.UnlockedEpisodes);
			}
			bool isNotNullFloag_SeenCutscenes = reader.ReadBoolean();
			if (isNotNullFloag_SeenCutscenes)
			{
				target.SeenCutscenes = MTSerializeRoutine.Deserialize(reader, target.SeenCutscenes);
			}
			// Timestamp is read after all five flagged fields because the writer puts it last.
			target.Timestamp = reader.ReadDateTime();
			return target;
		}
		///<summary MT.Protocol.DownloadStorySolidReq.message begin>
		public static void Serialize(BinaryWriter writer, DownloadStorySolidReq target)
		{
			// Whole-message form: flag, optional Filter, then the StorySolid behind a presence
			// boolean. SerializeRep writes the same bytes, so Deserialize and DeserializeRep can
			// each read the output of either writer.
			writer.Write((int)target.FlagValue);
			// The `is string` test is false only for null. An empty Filter is still marked present
			// and written with a zero length prefix.
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				// BinaryWriter.Write(string) puts a 7-bit encoded byte length before the encoded
				// characters, which is what ReadString expects on the reading side.
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		/// <summary>
		/// Returns the message typed as MessageCore. Its body matches DeserializeRep, which returns
		/// the same data typed as RequestBase.
		/// </summary>
		public static MessageCore Deserialize(BinaryReader reader, DownloadStorySolidReq target)
		{
			target = new DownloadStorySolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		///<summary MT.Protocol.DownloadStorySolidReq.message end>
		///<summary MT.Protocol.DownloadStorySolidReq.req begin>
		public static void SerializeReq(BinaryWriter writer, DownloadStorySolidReq target)
		{
			// Request form: only the flag and Filter are sent, never Solid, even when the object
			// holds one. DeserializeReq reads exactly these fields.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
		}
		public static void SerializeRep(BinaryWriter writer, DownloadStorySolidReq target)
		{
			// Reply form, producing the same bytes as the whole-message Serialize above.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		public static RequestBase DeserializeReq(BinaryReader reader, DownloadStorySolidReq target)
		{
			// A new request object is built, and Solid stays unassigned because the request form
			// never carries it.
			target = new DownloadStorySolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DownloadStorySolidReq target)
		{
			// The reply is decoded into its own object, not into the pending request.
			// MergeRequestReply then moves FlagValue and Solid across.
			target = new DownloadStorySolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		public static void MergeRequestReply(DownloadStorySolidReq req, DownloadStorySolidReq rep)
		{
			// Only FlagValue and Solid are taken from the reply, and req keeps its own Filter.
			req.FlagValue = rep.FlagValue;
			req.Solid = rep.Solid;
		}
		///<summary MT.Protocol.DownloadStorySolidReq.req end>
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> target)
		{
			// Writes a string-keyed map as a 7-bit count, then for each entry the key, a presence
			// boolean and, when present, the value list. Entries go out in the dictionary's
			// enumeration order, and the reader adds them back in that order.
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			foreach(System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<string>> pair_ in target)
			{
				string key_ = pair_.Key;
				System.Collections.Generic.List<string> value_ = pair_.Value;
				writer.WriteLengthCheckedString(key_ ?? string.Empty);
				// A null value list is written as false alone and read back as a null entry. An
				// empty list writes true and then a zero count, so the two stay distinct.
				bool isNotNullFloag_key_ = !(value_ == null);
				writer.Write(isNotNullFloag_key_);
				if (isNotNullFloag_key_)
				{
					MTSerializeRoutine.Serialize(writer, value_);
				}
			}
		}
		public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> Deserialize(BinaryReader reader, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Two bytes are charged per entry, and the product is taken in long so a huge count
			// cannot overflow int. For example, 1,500,000,000 entries need 3,000,000,000 bytes,
			// past int.MaxValue.
			if (reader.GetLengthLeft() < count_ * 2L)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>(count_);
			for (int i = 0; i < count_; ++i)
			{
				string key_ = null;
				key_ = reader.ReadLengthCheckedString();
				System.Collections.Generic.List<string> value_ = null;
				bool isNotNullFloag_key_ = reader.ReadBoolean();
				if (isNotNullFloag_key_)
				{
					value_ = MTSerializeRoutine.Deserialize(reader, value_);
				}
				// Dictionary.Add throws ArgumentException if the stream repeats a key, so a
				// duplicate key ends the read instead of overwriting the earlier entry.
				target.Add(key_, value_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, MT.Common.StoryCharacterSolid target)
		{
			// StoryCharacterSolid is one nested field behind a presence boolean, followed by
			// Timestamp. The reader below takes them in that order.
			bool isNotNullFloag_CharacterUnlockInfos = !(target.CharacterUnlockInfos == null);
			writer.Write(isNotNullFloag_CharacterUnlockInfos);
			if (isNotNullFloag_CharacterUnlockInfos)
			{
				MTSerializeRoutine.Serialize(writer, target.CharacterUnlockInfos);
			}
			writer.Write(target.Timestamp);
		}
		public static MT.Common.StoryCharacterSolid Deserialize(BinaryReader reader, MT.Common.StoryCharacterSolid target)
		{
			// A new instance is returned; CharacterUnlockInfos is assigned only when its flag is
			// true.
			target = new MT.Common.StoryCharacterSolid();
			bool isNotNullFloag_CharacterUnlockInfos = reader.ReadBoolean();
			if (isNotNullFloag_CharacterUnlockInfos)
			{
				target.CharacterUnlockInfos = MTSerializeRoutine.Deserialize(reader, target.CharacterUnlockInfos);
			}
			target.Timestamp = reader.ReadDateTime();
			return target;
		}
		///<summary MT.Protocol.DownloadStoryCharacterSolidReq.message begin>
		public static void Serialize(BinaryWriter writer, DownloadStoryCharacterSolidReq target)
		{
			// Same whole-message layout as the story message, but with a StoryCharacterSolid
			// payload. SerializeRep writes identical bytes for this type.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		public static MessageCore Deserialize(BinaryReader reader, DownloadStoryCharacterSolidReq target)
		{
			target = new DownloadStoryCharacterSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		///<summary MT.Protocol.DownloadStoryCharacterSolidReq.message end>
		///<summary MT.Protocol.DownloadStoryCharacterSolidReq.req begin>
		public static void SerializeReq(BinaryWriter writer, DownloadStoryCharacterSolidReq target)
		{
			// Request form: only the flag and Filter are written, and the payload is never
			// included.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
		}
		public static void SerializeRep(BinaryWriter writer, DownloadStoryCharacterSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		public static RequestBase DeserializeReq(BinaryReader reader, DownloadStoryCharacterSolidReq target)
		{
			// Solid is never read in the request form, so it stays unassigned on the returned
			// object.
			target = new DownloadStoryCharacterSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DownloadStoryCharacterSolidReq target)
		{
			// The reply is decoded into a separate object, which MergeRequestReply later copies
			// from.
			target = new DownloadStoryCharacterSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		public static void MergeRequestReply(DownloadStoryCharacterSolidReq req, DownloadStoryCharacterSolidReq rep)
		{
			// Copies only the flag and payload. The request's Filter is kept.
			req.FlagValue = rep.FlagValue;
			req.Solid = rep.Solid;
		}
		///<summary MT.Protocol.DownloadStoryCharacterSolidReq.req end>
		public static void Serialize(BinaryWriter writer, MT.Common.PropChangeData target)
		{
			// PropChangeData has no presence flags of its own. ViewType is written as int32,
			// PropName goes through the length-checked helper with null written as empty, IsActive
			// as one byte and Delay as a four-byte float.
			writer.Write((int)target.ViewType);
			writer.WriteLengthCheckedString(target.PropName ?? string.Empty);
			writer.Write(target.IsActive);
			writer.Write(target.Delay);
		}
		public static MT.Common.PropChangeData Deserialize(BinaryReader reader, MT.Common.PropChangeData target)
		{
			// Object-initializer assignments run in textual order, so the reads go ViewType,
			// PropName, IsActive, Delay, matching Serialize. Reordering these lines would change
			// the wire order. The target argument is ignored.
			return new MT.Common.PropChangeData()
			{
				ViewType = (MT.Common.TownViewType)reader.ReadInt32(), 
				PropName = reader.ReadLengthCheckedString(), 
				IsActive = reader.ReadBoolean(), 
				Delay = reader.ReadSingle()
			};
		}
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.List<MT.Common.PropChangeData> target)
		{
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			for (int i = 0; i < count_; ++i)
			{
				MT.Common.PropChangeData item0 = target[i];
				// Unlike the string list, each element here gets its own presence boolean, so a
				// null entry comes back as null at the same index.
				bool isNotNullFloag_item0 = !(item0 == null);
				writer.Write(isNotNullFloag_item0);
				if (isNotNullFloag_item0)
				{
					MTSerializeRoutine.Serialize(writer, item0);
				}
			}
		}
		public static System.Collections.Generic.List<MT.Common.PropChangeData> Deserialize(BinaryReader reader, System.Collections.Generic.List<MT.Common.PropChangeData> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Ten bytes are charged per element, computed in long. Twelve elements therefore need
			// at least 120 bytes left, or ThrowEndOfStream fires before the list is allocated.
			if (reader.GetLengthLeft() < count_ * 10L)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.List<MT.Common.PropChangeData>(count_);
			for (int i = 0; i < count_; ++i)
			{
				MT.Common.PropChangeData item1_ = null;
				bool isNotNullFloag_item1_ = reader.ReadBoolean();
				if (isNotNullFloag_item1_)
				{
					item1_ = MTSerializeRoutine.Deserialize(reader, item1_);
				}
				// Null items are added as-is, so the list length always equals count_.
				target.Add(item1_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<MT.Common.PropChangeData>> target)
		{
			// Same entry layout as the string-list map: key, presence boolean, then the
			// PropChangeData list when present.
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			foreach(System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<MT.Common.PropChangeData>> pair_ in target)
			{
				string key_ = pair_.Key;
				System.Collections.Generic.List<MT.Common.PropChangeData> value_ = pair_.Value;
				writer.WriteLengthCheckedString(key_ ?? string.Empty);
				bool isNotNullFloag_key_ = !(value_ == null);
				writer.Write(isNotNullFloag_key_);
				if (isNotNullFloag_key_)
				{
					MTSerializeRoutine.Serialize(writer, value_);
				}
			}
		}
		public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<MT.Common.PropChangeData>> Deserialize(BinaryReader reader, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<MT.Common.PropChangeData>> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Two bytes are charged per entry, the same minimum as the string-list map. The value
			// lists then run their own check when they are read.
			if (reader.GetLengthLeft() < count_ * 2L)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<MT.Common.PropChangeData>>(count_);
			for (int i = 0; i < count_; ++i)
			{
				string key_ = null;
				key_ = reader.ReadLengthCheckedString();
				System.Collections.Generic.List<MT.Common.PropChangeData> value_ = null;
				bool isNotNullFloag_key_ = reader.ReadBoolean();
				if (isNotNullFloag_key_)
				{
					value_ = MTSerializeRoutine.Deserialize(reader, value_);
				}
				target.Add(key_, value_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, MT.Common.StoryPropSolid target)
		{
			// StoryPropSolid is PropChangeHistory behind a presence boolean, then Timestamp. The
			// reader below mirrors this order.
			bool isNotNullFloag_PropChangeHistory = !(target.PropChangeHistory == null);
			writer.Write(isNotNullFloag_PropChangeHistory);
			if (isNotNullFloag_PropChangeHistory)
			{
				MTSerializeRoutine.Serialize(writer, target.PropChangeHistory);
			}
			writer.Write(target.Timestamp);
		}
		public static MT.Common.StoryPropSolid Deserialize(BinaryReader reader, MT.Common.StoryPropSolid target)
		{
			// A new instance is returned; PropChangeHistory stays unassigned when its flag is
			// false.
			target = new MT.Common.StoryPropSolid();
			bool isNotNullFloag_PropChangeHistory = reader.ReadBoolean();
			if (isNotNullFloag_PropChangeHistory)
			{
				target.PropChangeHistory = MTSerializeRoutine.Deserialize(reader, target.PropChangeHistory);
			}
			target.Timestamp = reader.ReadDateTime();
			return target;
		}
		///<summary MT.Protocol.DownloadStoryPropSolidReq.message begin>
		public static void Serialize(BinaryWriter writer, DownloadStoryPropSolidReq target)
		{
			// Whole-message form with a StoryPropSolid payload, byte-identical to SerializeRep for
			// this type.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		public static MessageCore Deserialize(BinaryReader reader, DownloadStoryPropSolidReq target)
		{
			target = new DownloadStoryPropSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		///<summary MT.Protocol.DownloadStoryPropSolidReq.message end>
		///<summary MT.Protocol.DownloadStoryPropSolidReq.req begin>
		public static void SerializeReq(BinaryWriter writer, DownloadStoryPropSolidReq target)
		{
			// Request form: only the flag and Filter are written.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
		}
		public static void SerializeRep(BinaryWriter writer, DownloadStoryPropSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		public static RequestBase DeserializeReq(BinaryReader reader, DownloadStoryPropSolidReq target)
		{
			// Only the flag and Filter are read; Solid is left unassigned.
			target = new DownloadStoryPropSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DownloadStoryPropSolidReq target)
		{
			// Reply reader. Its result is meant to be passed to MergeRequestReply as rep.
			target = new DownloadStoryPropSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		public static void MergeRequestReply(DownloadStoryPropSolidReq req, DownloadStoryPropSolidReq rep)
		{
			// Moves the flag and payload onto the request, and leaves the request's Filter in
			// place.
			req.FlagValue = rep.FlagValue;
			req.Solid = rep.Solid;
		}
		///<summary MT.Protocol.DownloadStoryPropSolidReq.req end>
		public static void Serialize(BinaryWriter writer, MT.Common.CostumeItem target)
		{
			// Written as ItemType as int32, then CharacterId and CostumeId through the
			// length-checked helper. A null id produces the same bytes as an empty one.
			writer.Write((int)target.ItemType);
			writer.WriteLengthCheckedString(target.CharacterId ?? string.Empty);
			writer.WriteLengthCheckedString(target.CostumeId ?? string.Empty);
		}
		/// <summary>
		/// Reads ItemType, CharacterId and CostumeId in the writer's order. The Boxing argument is
		/// never read; callers pass a typed null only to select this overload.
		/// </summary>
		public static MT.Common.CostumeItem Deserialize(BinaryReader reader, Boxing<MT.Common.CostumeItem> box)
		{
			return new MT.Common.CostumeItem()
			{
				ItemType = (MT.Common.CostumeItemType)reader.ReadInt32(), 
				CharacterId = reader.ReadLengthCheckedString(), 
				CostumeId = reader.ReadLengthCheckedString()
			};
		}
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem> target)
		{
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			// Keys are enum values written as int32, and values follow with no presence flag, so
			// the reader always decodes a full CostumeItem for every key.
			foreach(System.Collections.Generic.KeyValuePair<MT.Common.CostumeItemType, MT.Common.CostumeItem> pair_ in target)
			{
				MT.Common.CostumeItemType key_ = pair_.Key;
				MT.Common.CostumeItem value_ = pair_.Value;
				writer.Write((int)key_);
				MTSerializeRoutine.Serialize(writer, value_);
			}
		}
		public static System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem> Deserialize(BinaryReader reader, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Ten bytes are charged per entry, so seven entries need 70 bytes left.
			if (reader.GetLengthLeft() < count_ * 10L)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem>(count_);
			for (int i = 0; i < count_; ++i)
			{
				MT.Common.CostumeItemType key_ = default(MT.Common.CostumeItemType);
				key_ = (MT.Common.CostumeItemType)reader.ReadInt32();
				MT.Common.CostumeItem value_ = default(MT.Common.CostumeItem);
				// Casting null to Boxing<CostumeItem> selects the CostumeItem reader rather than
				// another overload taking a reader and one argument.
				value_ = MTSerializeRoutine.Deserialize(reader, (Boxing<MT.Common.CostumeItem>)null);
				// A repeated enum key in the stream makes Dictionary.Add throw.
				target.Add(key_, value_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem>> target)
		{
			int count_ = target == null ? 0 : target.Count;
			// Outer map of string keys, each followed by a presence boolean and, when present, the
			// enum-keyed costume map.
			writer.Write7BitEncodedInt(count_);
			foreach(System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem>> pair_ in target)
			{
				string key_ = pair_.Key;
				System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem> value_ = pair_.Value;
				writer.WriteLengthCheckedString(key_ ?? string.Empty);
				bool isNotNullFloag_key_ = !(value_ == null);
				writer.Write(isNotNullFloag_key_);
				if (isNotNullFloag_key_)
				{
					MTSerializeRoutine.Serialize(writer, value_);
				}
			}
		}
		public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem>> Deserialize(BinaryReader reader, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem>> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Two bytes are charged per outer entry; each inner map then runs its own ten-byte
			// check.
			if (reader.GetLengthLeft() < count_ * 2L)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem>>(count_);
			for (int i = 0; i < count_; ++i)
			{
				string key_ = null;
				key_ = reader.ReadLengthCheckedString();
				System.Collections.Generic.Dictionary<MT.Common.CostumeItemType, MT.Common.CostumeItem> value_ = null;
				bool isNotNullFloag_key_ = reader.ReadBoolean();
				if (isNotNullFloag_key_)
				{
					value_ = MTSerializeRoutine.Deserialize(reader, value_);
				}
				target.Add(key_, value_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.HashSet<MT.Common.CostumeItem> target)
		{
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			// Set members are written in enumeration order with no presence flag, each through the
			// CostumeItem writer.
			foreach(MT.Common.CostumeItem key_ in target)
			{
				MTSerializeRoutine.Serialize(writer, key_);
			}
		}
		public static System.Collections.Generic.HashSet<MT.Common.CostumeItem> Deserialize(BinaryReader reader, System.Collections.Generic.HashSet<MT.Common.CostumeItem> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Six bytes are charged per member, so 20 members need at least 120 bytes left.
			if (reader.GetLengthLeft() < count_ * 6L)
			{
				reader.ThrowEndOfStream();
			}
			// Unlike the other collection readers, the set is created without a capacity from
			// count_.
			target = new System.Collections.Generic.HashSet<MT.Common.CostumeItem>();
			for (int i = 0; i < count_; ++i)
			{
				MT.Common.CostumeItem key_ = default(MT.Common.CostumeItem);
				key_ = MTSerializeRoutine.Deserialize(reader, (Boxing<MT.Common.CostumeItem>)null);
				// HashSet.Add skips a member equal to one already read, using CostumeItem's
				// equality. Duplicates in the stream therefore shrink the set instead of throwing.
				target.Add(key_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<MT.Common.CostumeItem>> target)
		{
			// Same entry layout as the other string-keyed maps: key, presence boolean, then the
			// costume set when present.
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			foreach(System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.HashSet<MT.Common.CostumeItem>> pair_ in target)
			{
				string key_ = pair_.Key;
				System.Collections.Generic.HashSet<MT.Common.CostumeItem> value_ = pair_.Value;
				writer.WriteLengthCheckedString(key_ ?? string.Empty);
				bool isNotNullFloag_key_ = !(value_ == null);
				writer.Write(isNotNullFloag_key_);
				if (isNotNullFloag_key_)
				{
					MTSerializeRoutine.Serialize(writer, value_);
				}
			}
		}
		public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<MT.Common.CostumeItem>> Deserialize(BinaryReader reader, System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<MT.Common.CostumeItem>> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// Two bytes are charged per entry before the set readers run their own six-byte
			// checks.
			if (reader.GetLengthLeft() < count_ * 2L)
			{
				reader.ThrowEndOfStream();
			}
			target = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<MT.Common.CostumeItem>>(count_);
			for (int i = 0; i < count_; ++i)
			{
				string key_ = null;
				key_ = reader.ReadLengthCheckedString();
				System.Collections.Generic.HashSet<MT.Common.CostumeItem> value_ = null;
				bool isNotNullFloag_key_ = reader.ReadBoolean();
				if (isNotNullFloag_key_)
				{
					value_ = MTSerializeRoutine.Deserialize(reader, value_);
				}
				target.Add(key_, value_);
			}
			return target;
		}
		public static void Serialize(BinaryWriter writer, MT.Common.CostumeSolid target)
		{
			// CostumeSolid is WearCostumes, CollectCostumes and SeenCostumes, each behind a
			// presence boolean, then Timestamp. The reader below takes them in the same order.
			bool isNotNullFloag_WearCostumes = !(target.WearCostumes == null);
			writer.Write(isNotNullFloag_WearCostumes);
			if (isNotNullFloag_WearCostumes)
			{
				MTSerializeRoutine.Serialize(writer, target.WearCostumes);
			}
			bool isNotNullFloag_CollectCostumes = !(target.CollectCostumes == null);
			writer.Write(isNotNullFloag_CollectCostumes);
			if (isNotNullFloag_CollectCostumes)
			{
				MTSerializeRoutine.Serialize(writer, target.CollectCostumes);
			}
			bool isNotNullFloag_SeenCostumes = !(target.SeenCostumes == null);
			writer.Write(isNotNullFloag_SeenCostumes);
			if (isNotNullFloag_SeenCostumes)
			{
				MTSerializeRoutine.Serialize(writer, target.SeenCostumes);
			}
			writer.Write(target.Timestamp);
		}
		public static MT.Common.CostumeSolid Deserialize(BinaryReader reader, MT.Common.CostumeSolid target)
		{
			// Each field is assigned only when its flag is true. Timestamp is read last because
			// the writer puts it last.
			target = new MT.Common.CostumeSolid();
			bool isNotNullFloag_WearCostumes = reader.ReadBoolean();
			if (isNotNullFloag_WearCostumes)
			{
				target.WearCostumes = MTSerializeRoutine.Deserialize(reader, target.WearCostumes);
			}
			bool isNotNullFloag_CollectCostumes = reader.ReadBoolean();
			if (isNotNullFloag_CollectCostumes)
			{
				target.CollectCostumes = MTSerializeRoutine.Deserialize(reader, target.CollectCostumes);
			}
			bool isNotNullFloag_SeenCostumes = reader.ReadBoolean();
			if (isNotNullFloag_SeenCostumes)
			{
				target.SeenCostumes = MTSerializeRoutine.Deserialize(reader, target.SeenCostumes);
			}
			target.Timestamp = reader.ReadDateTime();
			return target;
		}
		///<summary MT.Protocol.DownloadCostumeSolidReq.message begin>
		public static void Serialize(BinaryWriter writer, DownloadCostumeSolidReq target)
		{
			// Whole-message form with a CostumeSolid payload behind a presence boolean, after the
			// flag and Filter.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
			bool isNotNullFloag_Solid = !(target.Solid == null);
			writer.Write(isNotNullFloag_Solid);
			if (isNotNullFloag_Solid)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}
		public static MessageCore Deserialize(BinaryReader reader, DownloadCostumeSolidReq target)
		{
			// A new message is built; Solid is filled only when its presence flag is true.
			target = new DownloadCostumeSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool isStringNullOrEmptyFloag1_ = reader.ReadBoolean();
			if (isStringNullOrEmptyFloag1_)
			{
				target.Filter = reader.ReadString();
			}
			bool isNotNullFloag_Solid = reader.ReadBoolean();
			if (isNotNullFloag_Solid)
			{
				target.Solid = MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		///<summary MT.Protocol.DownloadCostumeSolidReq.message end>
		///<summary MT.Protocol.DownloadCostumeSolidReq.req begin>
		public static void SerializeReq(BinaryWriter writer, DownloadCostumeSolidReq target)
		{
			// Request form of the costume download message: only the flag and Filter, as with the
			// other download requests.
			writer.Write((int)target.FlagValue);
			bool isStringNullOrEmptyFloag1_ = target.Filter is string;
			writer.Write(isStringNullOrEmptyFloag1_);
			if (isStringNullOrEmptyFloag1_)
			{
				writer.Write(target.Filter as string);
			}
		}
	}
}
