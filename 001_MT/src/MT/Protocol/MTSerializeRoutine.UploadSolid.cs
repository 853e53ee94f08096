/*
 * Converts protocol messages and their nested stash data to and from a compact binary form using
 * BinaryWriter and BinaryReader. Each message type has a full Serialize/Deserialize pair that
 * carries every field. It also has SerializeReq/DeserializeReq and SerializeRep/DeserializeRep
 * pairs that carry only the fields of the request or of the reply. Message methods hand nested
 * Solid values and string-keyed dictionaries to the shared overloads here, chosen by the declared
 * type of each field. After a reply is decoded with DeserializeRep, MergeRequestReply copies its
 * reply-side fields onto the original request object. The stream has no field names or tags, so
 * each reader must visit fields in exactly the order its writer used.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Melvezo;

namespace MT.Protocol
{
	public partial class MTSerializeRoutine : Melvezo.ITagSerializeRoutine
	{

		/// <summary>
		/// Reply encoding for a costume download: the flag, an optional filter, then the optional
		/// Solid payload. DeserializeRep is the matching reader, while DeserializeReq reads only
		/// the first two fields.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, DownloadCostumeSolidReq target)
		{
			// The enum is stored as a 4-byte integer, and readers cast it back without checking
			// that the value is a defined member.
			writer.Write((int)target.FlagValue);
			// A one-byte presence marker comes before each optional value: true is followed by the
			// length-prefixed string, false by nothing. A null Filter therefore decodes back as
			// null, not as an empty string.
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			// A nested object uses the same marker scheme, so the reader skips the nested call
			// entirely when the value was null.
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		/// <summary>
		/// Reads only the flag and filter, matching a request that carries no Solid. The passed-in
		/// target is discarded; the parameter only selects this overload.
		/// </summary>
		public static RequestBase DeserializeReq(BinaryReader reader, DownloadCostumeSolidReq target)
		{
			// Each call builds a fresh instance, so an object the caller already holds is never
			// filled in place.
			target = new DownloadCostumeSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		/// <summary>
		/// Mirror of SerializeRep above. If the fields are read in any other order than they were
		/// written, every later field is misaligned.
		/// </summary>
		public static RequestBase DeserializeRep(BinaryReader reader, DownloadCostumeSolidReq target)
		{
			target = new DownloadCostumeSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			// Calls the Deserialize overload picked at compile time by the declared type of
			// target.Solid.
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		/// <summary>
		/// Copies the reply-only fields onto the request the caller holds, leaving Filter as it was
		/// on req. The Solid reference is assigned directly, so req and rep then share one object.
		/// </summary>
		public static void MergeRequestReply(DownloadCostumeSolidReq req, DownloadCostumeSolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.Solid = rep.Solid;
		}
		
		/// <summary>
		/// Encodes a count followed by the key/value pairs. The count uses the 7-bit
		/// variable-length form, so up to 127 entries cost a single header byte.
		/// </summary>
		public static void Serialize(BinaryWriter writer, Dictionary<System.String, System.Int32> target)
		{
			int count = target == null ? 0 : target.Count;
			// For example, 3 entries write one byte, while 300 entries need two bytes because 300
			// does not fit in seven bits.
			writer.Write7BitEncodedInt(count);
			foreach (var p in target)
			{
				var key = p.Key;
				var value = p.Value;
				// A null key is written as an empty string, and each key is followed directly by
				// its 4-byte value with no separator.
				writer.WriteLengthCheckedString(key ?? string.Empty);
				writer.Write(value);
			}
		}

		/// <summary>
		/// Inverse of the Int32-valued Serialize above; it returns a new dictionary sized to the
		/// decoded count.
		/// </summary>
		public static Dictionary<System.String, System.Int32> Deserialize(BinaryReader reader, Dictionary<System.String, System.Int32> target)
		{
			var count = reader.Read7BitEncodedInt();
			// Rejects impossible counts before allocating. The multiplier assumes at least one
			// byte per key plus the four-byte value, so a count of 1000 with fewer than 5000 bytes
			// left fails early. The long literal keeps count * 5 from overflowing int.
			if(reader.GetLengthLeft() < count * 5L)
				reader.ThrowEndOfStream();
			// Sizing the dictionary to count up front avoids rehashing while entries are added.
			target = new Dictionary<System.String, System.Int32>(count);
			for (int i=0; i<count; i++)
			{
				System.String key = default(System.String);
				key = reader.ReadLengthCheckedString();
				System.Int32 value = default(System.Int32);
				value = reader.ReadInt32();
				// Add throws if the stream repeats a key, so a duplicate aborts the whole decode
				// instead of overwriting the earlier entry.
				target.Add(key, value);
			}
			return target;
		}
		
		/// <summary>
		/// Same layout as the Int32 variant, except each value is an 8-byte Int64.
		/// </summary>
		public static void Serialize(BinaryWriter writer, Dictionary<System.String, System.Int64> target)
		{
			int count = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count);
			foreach (var p in target)
			{
				var key = p.Key;
				var value = p.Value;
				writer.WriteLengthCheckedString(key ?? string.Empty);
				writer.Write(value);
			}
		}

		public static Dictionary<System.String, System.Int64> Deserialize(BinaryReader reader, Dictionary<System.String, System.Int64> target)
		{
			var count = reader.Read7BitEncodedInt();
			// The minimum entry size here is 9 bytes, one for the key and eight for the value, so
			// 100 entries need at least 900 bytes remaining.
			if(reader.GetLengthLeft() < count * 9L)
				reader.ThrowEndOfStream();
			target = new Dictionary<System.String, System.Int64>(count);
			for (int i=0; i<count; i++)
			{
				System.String key = default(System.String);
				key = reader.ReadLengthCheckedString();
				System.Int64 value = default(System.Int64);
				value = reader.ReadInt64();
				target.Add(key, value);
			}
			return target;
		}
		
		/// <summary>
		/// Both key and value are length-checked strings. Null values are written as empty strings,
		/// so after a round trip they come back empty rather than null.
		/// </summary>
		public static void Serialize(BinaryWriter writer, Dictionary<System.String, System.String> target)
		{
			int count = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count);
			foreach (var p in target)
			{
				var key = p.Key;
				var value = p.Value;
				writer.WriteLengthCheckedString(key ?? string.Empty);
				writer.WriteLengthCheckedString(value ?? string.Empty);
			}
		}

		/// <summary>
		/// Inverse of the string-valued Serialize above, reading key then value for each entry in
		/// write order.
		/// </summary>
		public static Dictionary<System.String, System.String> Deserialize(BinaryReader reader, Dictionary<System.String, System.String> target)
		{
			var count = reader.Read7BitEncodedInt();
			// Each entry needs at least two bytes, one per string, so a count of 50 requires 100
			// bytes left before anything is allocated.
			if(reader.GetLengthLeft() < count * 2L)
				reader.ThrowEndOfStream();
			target = new Dictionary<System.String, System.String>(count);
			for (int i=0; i<count; i++)
			{
				System.String key = default(System.String);
				key = reader.ReadLengthCheckedString();
				System.String value = default(System.String);
				value = reader.ReadLengthCheckedString();
				target.Add(key, value);
			}
			return target;
		}

		/// <summary>
		/// Writes three optional dictionaries, one per value type, followed by a timestamp that is
		/// always written.
		/// </summary>
		public static void Serialize(BinaryWriter writer, MT.Common.StashSolid target)
		{
			// Each dictionary gets its own presence marker, which keeps an absent map distinct
			// from an empty one. Null writes false; an empty map writes true and then a zero
			// count.
			if (target.IntKeys != null) { writer.Write(true); Serialize(writer, target.IntKeys); }
			else writer.Write(false);
			if (target.LongKeys != null) { writer.Write(true); Serialize(writer, target.LongKeys); }
			else writer.Write(false);
			if (target.StringKeys != null) { writer.Write(true); Serialize(writer, target.StringKeys); }
			else writer.Write(false);
			// The timestamp has no marker and comes last, matching the reader's final
			// ReadDateTime.
			writer.Write(target.Timestamp);
		}

		/// <summary>
		/// Reads the three markers in the same Int, Long, String order as Serialize. Each call
		/// resolves to the dictionary overload for that field's value type.
		/// </summary>
		public static MT.Common.StashSolid Deserialize(BinaryReader reader, MT.Common.StashSolid target)
		{
			target = new MT.Common.StashSolid();
			if (reader.ReadBoolean()) { target.IntKeys = Deserialize(reader, target.IntKeys); }
			if (reader.ReadBoolean()) { target.LongKeys = Deserialize(reader, target.LongKeys); }
			if (reader.ReadBoolean()) { target.StringKeys = Deserialize(reader, target.StringKeys); }
			target.Timestamp = reader.ReadDateTime();
			return target;
		}

		/// <summary>
		/// Full encoding of the stash download message: the flag, an optional filter and an
		/// optional Solid.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DownloadStashSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		/// <summary>
		/// Reads the full encoding and returns it typed as MessageCore. Its layout is the same as
		/// the reply encoding below.
		/// </summary>
		public static MessageCore Deserialize(BinaryReader reader, DownloadStashSolidReq target)
		{
			target = new DownloadStashSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		/// <summary>
		/// The request encoding stops after the filter, because a download request sends no Solid.
		/// </summary>
		public static void SerializeReq(BinaryWriter writer, DownloadStashSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
		}

		/// <summary>
		/// Produces the same bytes as the full Serialize for this type, since the only field beyond
		/// flag and filter is the reply payload.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, DownloadStashSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		/// <summary>
		/// Reads the two fields SerializeReq writes and leaves Solid unset on the result.
		/// </summary>
		public static RequestBase DeserializeReq(BinaryReader reader, DownloadStashSolidReq target)
		{
			target = new DownloadStashSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		/// <summary>
		/// Counterpart of SerializeRep; Solid stays null when its marker is false.
		/// </summary>
		public static RequestBase DeserializeRep(BinaryReader reader, DownloadStashSolidReq target)
		{
			target = new DownloadStashSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		/// <summary>
		/// Afterwards req.Solid refers to the decoded reply payload and req.FlagValue holds the
		/// reply's flag.
		/// </summary>
		public static void MergeRequestReply(DownloadStashSolidReq req, DownloadStashSolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.Solid = rep.Solid;
		}

		/// <summary>
		/// Upload messages reverse the download split: the Solid travels with the request, and the
		/// reply carries only the flag and filter.
		/// </summary>
		public static void Serialize(BinaryWriter writer, UploadStorySolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static MessageCore Deserialize(BinaryReader reader, UploadStorySolidReq target)
		{
			target = new UploadStorySolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		/// <summary>
		/// Produces the same bytes as the full Serialize above, because the Solid belongs to the
		/// request side.
		/// </summary>
		public static void SerializeReq(BinaryWriter writer, UploadStorySolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		/// <summary>
		/// The reply omits the Solid, so a receiver using DeserializeRep gets only the flag and
		/// filter.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, UploadStorySolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
		}

		/// <summary>
		/// Must stay in step with SerializeReq, including the Solid marker.
		/// </summary>
		public static RequestBase DeserializeReq(BinaryReader reader, UploadStorySolidReq target)
		{
			target = new UploadStorySolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static RequestBase DeserializeRep(BinaryReader reader, UploadStorySolidReq target)
		{
			target = new UploadStorySolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		/// <summary>
		/// Only the flag comes back, so the uploaded Solid on req is left untouched.
		/// </summary>
		public static void MergeRequestReply(UploadStorySolidReq req, UploadStorySolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}

		/// <summary>
		/// Same upload pattern as UploadStorySolidReq: the Solid goes with the request, and the
		/// flag and filter go with the reply.
		/// </summary>
		public static void Serialize(BinaryWriter writer, UploadStoryCharacterSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static MessageCore Deserialize(BinaryReader reader, UploadStoryCharacterSolidReq target)
		{
			target = new UploadStoryCharacterSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static void SerializeReq(BinaryWriter writer, UploadStoryCharacterSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static void SerializeRep(BinaryWriter writer, UploadStoryCharacterSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
		}

		public static RequestBase DeserializeReq(BinaryReader reader, UploadStoryCharacterSolidReq target)
		{
			target = new UploadStoryCharacterSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static RequestBase DeserializeRep(BinaryReader reader, UploadStoryCharacterSolidReq target)
		{
			target = new UploadStoryCharacterSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		public static void MergeRequestReply(UploadStoryCharacterSolidReq req, UploadStoryCharacterSolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}

		/// <summary>
		/// Same upload layout again; only the message type differs.
		/// </summary>
		public static void Serialize(BinaryWriter writer, UploadStoryPropSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static MessageCore Deserialize(BinaryReader reader, UploadStoryPropSolidReq target)
		{
			target = new UploadStoryPropSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static void SerializeReq(BinaryWriter writer, UploadStoryPropSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static void SerializeRep(BinaryWriter writer, UploadStoryPropSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
		}

		public static RequestBase DeserializeReq(BinaryReader reader, UploadStoryPropSolidReq target)
		{
			target = new UploadStoryPropSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static RequestBase DeserializeRep(BinaryReader reader, UploadStoryPropSolidReq target)
		{
			target = new UploadStoryPropSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		public static void MergeRequestReply(UploadStoryPropSolidReq req, UploadStoryPropSolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}

		/// <summary>
		/// Same upload layout: the request carries the Solid, and the reply carries the flag and
		/// filter.
		/// </summary>
		public static void Serialize(BinaryWriter writer, UploadCostumeSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static MessageCore Deserialize(BinaryReader reader, UploadCostumeSolidReq target)
		{
			target = new UploadCostumeSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static void SerializeReq(BinaryWriter writer, UploadCostumeSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static void SerializeRep(BinaryWriter writer, UploadCostumeSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
		}

		public static RequestBase DeserializeReq(BinaryReader reader, UploadCostumeSolidReq target)
		{
			target = new UploadCostumeSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static RequestBase DeserializeRep(BinaryReader reader, UploadCostumeSolidReq target)
		{
			target = new UploadCostumeSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		public static void MergeRequestReply(UploadCostumeSolidReq req, UploadCostumeSolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}

		/// <summary>
		/// Same upload layout; the nested Solid is encoded by whichever Serialize overload matches
		/// its declared type.
		/// </summary>
		public static void Serialize(BinaryWriter writer, UploadStashSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static MessageCore Deserialize(BinaryReader reader, UploadStashSolidReq target)
		{
			target = new UploadStashSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static void SerializeReq(BinaryWriter writer, UploadStashSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.Solid != null) { writer.Write(true); Serialize(writer, target.Solid); }
			else writer.Write(false);
		}

		public static void SerializeRep(BinaryWriter writer, UploadStashSolidReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
		}

		public static RequestBase DeserializeReq(BinaryReader reader, UploadStashSolidReq target)
		{
			target = new UploadStashSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.Solid = Deserialize(reader, target.Solid); }
			return target;
		}

		public static RequestBase DeserializeRep(BinaryReader reader, UploadStashSolidReq target)
		{
			target = new UploadStashSolidReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			return target;
		}

		/// <summary>
		/// The reply returns only FlagValue, so nothing else on req changes.
		/// </summary>
		public static void MergeRequestReply(UploadStashSolidReq req, UploadStashSolidReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}

		/// <summary>
		/// Full encoding of a stage start. It writes the stage descriptors, the optional item maps
		/// and the heart state, then the report id and UTC timestamp at the end.
		/// </summary>
		public static void Serialize(BinaryWriter writer, StageStartedReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			// Kind and Partner are enums stored as 4-byte integers, and they are cast back on read
			// without range checks.
			writer.Write((int)target.Kind);
			writer.Write(target.StageNumber);
			writer.Write((int)target.Partner);
			if (target.UsedItems != null) { writer.Write(true); Serialize(writer, target.UsedItems); }
			else writer.Write(false);
			writer.Write(target.HeartCount);
			writer.Write(target.IsInfiniteHeart);
			if (target.TotalItems != null) { writer.Write(true); Serialize(writer, target.TotalItems); }
			else writer.Write(false);
			// In the full form PostReportId and TimestampUtc come last. The request form moves
			// them to just after the filter, so the two encodings cannot be read with each other's
			// reader.
			writer.Write(target.PostReportId);
			writer.Write(target.TimestampUtc);
		}

		/// <summary>
		/// Reads in the full-form order; UsedItems and TotalItems stay null unless their marker is
		/// true.
		/// </summary>
		public static MessageCore Deserialize(BinaryReader reader, StageStartedReq target)
		{
			target = new StageStartedReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			target.Kind = (StageKind)reader.ReadInt32();
			target.StageNumber = reader.ReadInt32();
			target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.UsedItems = Deserialize(reader, target.UsedItems); }
			target.HeartCount = reader.ReadInt32();
			target.IsInfiniteHeart = reader.ReadBoolean();
			if (reader.ReadBoolean()) { target.TotalItems = Deserialize(reader, target.TotalItems); }
			target.PostReportId = reader.ReadInt64();
			target.TimestampUtc = reader.ReadDateTime();
			return target;
		}

		/// <summary>
		/// The request order differs from the full form: the report id and timestamp come first
		/// after the filter. TotalItems is left out because it belongs to the reply.
		/// </summary>
		public static void SerializeReq(BinaryWriter writer, StageStartedReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			// DeserializeReq reads these two immediately after the filter, so moving them would
			// shift every later field.
			writer.Write(target.PostReportId);
			writer.Write(target.TimestampUtc);
			writer.Write((int)target.Kind);
			writer.Write(target.StageNumber);
			writer.Write((int)target.Partner);
			if (target.UsedItems != null) { writer.Write(true); Serialize(writer, target.UsedItems); }
			else writer.Write(false);
			writer.Write(target.HeartCount);
			writer.Write(target.IsInfiniteHeart);
		}

		/// <summary>
		/// The reply carries only the flag, the filter and the optional TotalItems map.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, StageStartedReq target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.TotalItems != null) { writer.Write(true); Serialize(writer, target.TotalItems); }
			else writer.Write(false);
		}

		/// <summary>
		/// Matches SerializeReq's order exactly, including the early report id and timestamp.
		/// </summary>
		public static RequestBase DeserializeReq(BinaryReader reader, StageStartedReq target)
		{
			target = new StageStartedReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			// Reads an 8-byte Int64 followed by the DateTime, as SerializeReq wrote them.
			target.PostReportId = reader.ReadInt64();
			target.TimestampUtc = reader.ReadDateTime();
			target.Kind = (StageKind)reader.ReadInt32();
			target.StageNumber = reader.ReadInt32();
			target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.UsedItems = Deserialize(reader, target.UsedItems); }
			target.HeartCount = reader.ReadInt32();
			target.IsInfiniteHeart = reader.ReadBoolean();
			return target;
		}

		/// <summary>
		/// TotalItems stays null when the reply's marker is false.
		/// </summary>
		public static RequestBase DeserializeRep(BinaryReader reader, StageStartedReq target)
		{
			target = new StageStartedReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			if (reader.ReadBoolean()) { target.TotalItems = Deserialize(reader, target.TotalItems); }
			return target;
		}

		/// <summary>
		/// Copies TotalItems onto the original request along with the flag. A null map in the reply
		/// replaces any existing req.TotalItems with null.
		/// </summary>
		public static void MergeRequestReply(StageStartedReq req, StageStartedReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.TotalItems = rep.TotalItems;
		}

		/// <summary>
		/// Extends the StageStartedReq layout with an AppliedItems map placed between UsedItems and
		/// HeartCount. Every other position matches StageStartedReq's full form.
		/// </summary>
		public static void Serialize(BinaryWriter writer, StageStartedReqV2 target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			writer.Write((int)target.Kind);
			writer.Write(target.StageNumber);
			writer.Write((int)target.Partner);
			if (target.UsedItems != null) { writer.Write(true); Serialize(writer, target.UsedItems); }
			else writer.Write(false);
			// AppliedItems has its own presence marker, so an absent map costs one byte.
			if (target.AppliedItems != null) { writer.Write(true); Serialize(writer, target.AppliedItems); }
			else writer.Write(false);
			writer.Write(target.HeartCount);
			writer.Write(target.IsInfiniteHeart);
			if (target.TotalItems != null) { writer.Write(true); Serialize(writer, target.TotalItems); }
			else writer.Write(false);
			writer.Write(target.PostReportId);
			writer.Write(target.TimestampUtc);
		}

		public static MessageCore Deserialize(BinaryReader reader, StageStartedReqV2 target)
		{
			target = new StageStartedReqV2();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.Filter = reader.ReadString(); }
			target.Kind = (StageKind)reader.ReadInt32();
			target.StageNumber = reader.ReadInt32();
			target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
			if (reader.ReadBoolean()) { target.UsedItems = Deserialize(reader, target.UsedItems); }
			// Read right after UsedItems to mirror the write order above.
			if (reader.ReadBoolean()) { target.AppliedItems = Deserialize(reader, target.AppliedItems); }
			target.HeartCount = reader.ReadInt32();
			target.IsInfiniteHeart = reader.ReadBoolean();
			if (reader.ReadBoolean()) { target.TotalItems = Deserialize(reader, target.TotalItems); }
			target.PostReportId = reader.ReadInt64();
			target.TimestampUtc = reader.ReadDateTime();
			return target;
		}

		/// <summary>
		/// Request form for StageStartedReqV2: the same early report id and timestamp as
		/// StageStartedReq's request, with AppliedItems added after UsedItems.
		/// </summary>
		public static void SerializeReq(BinaryWriter writer, StageStartedReqV2 target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			writer.Write(target.PostReportId);
			writer.Write(target.TimestampUtc);
			writer.Write((int)target.Kind);
			writer.Write(target.StageNumber);
			writer.Write((int)target.Partner);
			if (target.UsedItems != null) { writer.Write(true); Serialize(writer, target.UsedItems); }
			else writer.Write(false);
			if (target.AppliedItems != null) { writer.Write(true); Serialize(writer, target.AppliedItems); }
			else writer.Write(false);
			writer.Write(target.HeartCount);
			writer.Write(target.IsInfiniteHeart);
		}

		/// <summary>
		/// The reply has the same shape as StageStartedReq's reply: the flag, the filter and the
		/// optional TotalItems.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, StageStartedReqV2 target)
		{
			writer.Write((int)target.FlagValue);
			if (target.Filter is string) { writer.Write(true); writer.Write(target.Filter as string); }
			else writer.Write(false);
			if (target.TotalItems != null) { writer.Write(true); Serialize(writer, target.TotalItems); }
			else writer.Write(false);
		}
	}
}
