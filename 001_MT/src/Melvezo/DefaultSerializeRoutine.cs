/*
 * Writes and reads the binary form of a fixed set of message types, with one static
 * Serialize/Deserialize pair per type. Every message starts with its flags as a 32-bit int and its
 * filter through SerializeHelper, followed by its own fields in a fixed order. The matching
 * Deserialize reads them back in the same order into a new instance. Null strings are written as
 * empty, so they come back empty, while other nullable fields get a bool presence flag. Lists and
 * byte arrays carry a count, which is checked against the bytes left before anything is allocated.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Melvezo
{
	/// <summary>
	/// Instances hold no state; all the routines are static.
	/// </summary>
	public class DefaultSerializeRoutine : ITagSerializeRoutine
	{
		public DefaultSerializeRoutine() {}

		#region MessageProtocol.Version

		public static void Serialize(BinaryWriter writer, MessageProtocol.Version target)
		{
			// Changing the order or width of any write breaks reading of data written before, and
			// must be mirrored in the matching Deserialize.
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.WriteLengthCheckedString(target.Id ?? string.Empty);
			writer.Write(target.Hash);
		}

		public static MessageCore Deserialize(BinaryReader reader, MessageProtocol.Version target)
		{
			// The passed target is replaced at once; it serves only to pick this overload by its
			// static type.
			target = new MessageProtocol.Version();
			// Casting back to the enum does not check the value, so an unknown number becomes an
			// unnamed flag value.
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.Id = reader.ReadLengthCheckedString();
			target.Hash = reader.ReadInt32();
			return target;
		}
		#endregion // MessageProtocol.Version


		#region MessageProtocol.VersionResponse

		public static void Serialize(BinaryWriter writer, MessageProtocol.VersionResponse target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.Write(target.Accepted);
		}

		public static MessageCore Deserialize(BinaryReader reader, MessageProtocol.VersionResponse target)
		{
			target = new MessageProtocol.VersionResponse();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.Accepted = reader.ReadBoolean();
			return target;
		}
		#endregion // MessageProtocol.VersionResponse


		#region MessageLogOutput.Log

		public static void Serialize(BinaryWriter writer, MessageLogOutput.Log target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			// Kind and Level go out as 32-bit ints, so the enums round-trip by number, and
			// renumbering them changes the meaning of stored data.
			writer.Write((int)target.Kind);
			writer.Write((int)target.Level);
			// Channel, message and stack trace are written in that order; a null one is read back
			// as an empty string.
			writer.WriteLengthCheckedString(target.Channel ?? string.Empty);
			writer.WriteLengthCheckedString(target.Message ?? string.Empty);
			writer.WriteLengthCheckedString(target.Stacktrace ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, MessageLogOutput.Log target)
		{
			target = new MessageLogOutput.Log();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.Kind = (LogKind)reader.ReadInt32();
			target.Level = (LogLevel)reader.ReadInt32();
			target.Channel = reader.ReadLengthCheckedString();
			target.Message = reader.ReadLengthCheckedString();
			target.Stacktrace = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // MessageLogOutput.Log


		#region Watcher.VariablesListed

		public static void Serialize(BinaryWriter writer, Watcher.VariablesListed target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			// The presence flag comes first, and the list body follows only when it is true, so a
			// null list costs just the one-byte bool.
			bool Variables_isNotNull = target.Variables != null;
			writer.Write(Variables_isNotNull);
			if (Variables_isNotNull)
			{
				DefaultSerializeRoutine.Serialize(writer, target.Variables);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, Watcher.VariablesListed target)
		{
			target = new Watcher.VariablesListed();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			bool Variables_isNotNull = reader.ReadBoolean();
			// Passing the current field value picks the overload for its type; on a false flag
			// nothing more is read and the field stays null.
			target.Variables = Variables_isNotNull ? DefaultSerializeRoutine.Deserialize(reader, target.Variables) : null;
			return target;
		}
		#endregion // Watcher.VariablesListed


		#region Watcher.VariableEdited

		public static void Serialize(BinaryWriter writer, Watcher.VariableEdited target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			// Name then Value; the reader relies on this order.
			writer.WriteLengthCheckedString(target.Name ?? string.Empty);
			writer.WriteLengthCheckedString(target.Value ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, Watcher.VariableEdited target)
		{
			target = new Watcher.VariableEdited();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.Name = reader.ReadLengthCheckedString();
			target.Value = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // Watcher.VariableEdited


		#region Watcher.ExecuteCommandLine

		public static void Serialize(BinaryWriter writer, Watcher.ExecuteCommandLine target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.WriteLengthCheckedString(target.CommandLine ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, Watcher.ExecuteCommandLine target)
		{
			target = new Watcher.ExecuteCommandLine();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.CommandLine = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // Watcher.ExecuteCommandLine


		#region Watcher.Reporting

		/// <summary>
		/// Same field layout as VariableEdited; the two differ only in the type created on read.
		/// </summary>
		public static void Serialize(BinaryWriter writer, Watcher.Reporting target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.WriteLengthCheckedString(target.Name ?? string.Empty);
			writer.WriteLengthCheckedString(target.Value ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, Watcher.Reporting target)
		{
			target = new Watcher.Reporting();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.Name = reader.ReadLengthCheckedString();
			target.Value = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // Watcher.Reporting


		#region DevCommandManager.CommandAdded

		public static void Serialize(BinaryWriter writer, DevCommandManager.CommandAdded target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			// The three strings come first in this order, then each argument list behind its own
			// presence flag.
			writer.WriteLengthCheckedString(target.CommandName ?? string.Empty);
			writer.WriteLengthCheckedString(target.FriendlyName ?? string.Empty);
			writer.WriteLengthCheckedString(target.Group ?? string.Empty);
			bool ArgumentTypes_isNotNull = target.ArgumentTypes != null;
			writer.Write(ArgumentTypes_isNotNull);
			if (ArgumentTypes_isNotNull)
			{
				DefaultSerializeRoutine.Serialize(writer, target.ArgumentTypes);
			}
			bool ArgumentNames_isNotNull = target.ArgumentNames != null;
			writer.Write(ArgumentNames_isNotNull);
			if (ArgumentNames_isNotNull)
			{
				DefaultSerializeRoutine.Serialize(writer, target.ArgumentNames);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, DevCommandManager.CommandAdded target)
		{
			target = new DevCommandManager.CommandAdded();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.CommandName = reader.ReadLengthCheckedString();
			target.FriendlyName = reader.ReadLengthCheckedString();
			target.Group = reader.ReadLengthCheckedString();
			bool ArgumentTypes_isNotNull = reader.ReadBoolean();
			// Types and names are read in the order they were written; a false flag leaves that
			// list null, not empty.
			target.ArgumentTypes = ArgumentTypes_isNotNull ? DefaultSerializeRoutine.Deserialize(reader, target.ArgumentTypes) : null;
			bool ArgumentNames_isNotNull = reader.ReadBoolean();
			target.ArgumentNames = ArgumentNames_isNotNull ? DefaultSerializeRoutine.Deserialize(reader, target.ArgumentNames) : null;
			return target;
		}
		#endregion // DevCommandManager.CommandAdded


		#region DevCommandManager.CommandRemoved

		public static void Serialize(BinaryWriter writer, DevCommandManager.CommandRemoved target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.WriteLengthCheckedString(target.CommandName ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, DevCommandManager.CommandRemoved target)
		{
			target = new DevCommandManager.CommandRemoved();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.CommandName = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // DevCommandManager.CommandRemoved


		#region DevCommandManager.ExecuteCommandLineCall

		/// <summary>
		/// Same layout as Watcher.ExecuteCommandLine: flags, filter, then one command-line string.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DevCommandManager.ExecuteCommandLineCall target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.WriteLengthCheckedString(target.CommandLine ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, DevCommandManager.ExecuteCommandLineCall target)
		{
			target = new DevCommandManager.ExecuteCommandLineCall();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.CommandLine = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // DevCommandManager.ExecuteCommandLineCall


		#region DevCommandManager.SaveFileCall

		public static void Serialize(BinaryWriter writer, DevCommandManager.SaveFileCall target)
		{
			writer.Write((int)target.FlagValue);
			SerializeHelper.WriteFilter(writer, target.Filter);
			writer.WriteLengthCheckedString(target.Category ?? string.Empty);
			writer.WriteLengthCheckedString(target.Filename ?? string.Empty);
			// A null array writes only false, while an empty array writes true and a zero count,
			// so the two stay distinct.
			bool Data_isNotNull = target.Data != null;
			writer.Write(Data_isNotNull);
			if (Data_isNotNull)
			{
				// The count comes first so the reader knows how many raw bytes follow.
				writer.Write7BitEncodedInt(target.Data.Length);
				writer.Write(target.Data);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, DevCommandManager.SaveFileCall target)
		{
			target = new DevCommandManager.SaveFileCall();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			target.Filter = SerializeHelper.ReadFilter(reader);
			target.Category = reader.ReadLengthCheckedString();
			target.Filename = reader.ReadLengthCheckedString();
			// The presence flag decides whether a count and bytes follow; when it is false, Data
			// keeps its null default.
			bool Data_isNotNull = reader.ReadBoolean();
			if (Data_isNotNull)
			{
				int count_ = reader.Read7BitEncodedInt();
				// A count larger than the remaining bytes goes to ThrowEndOfStream before
				// ReadBytes. For example, a count of 5000 with 200 bytes left never reaches the
				// read.
				if (reader.GetLengthLeft() < count_)
				{
					reader.ThrowEndOfStream();
				}
				target.Data = reader.ReadBytes(count_);
			}
			return target;
		}
		#endregion // DevCommandManager.SaveFileCall


		/// <summary>
		/// A null list is written as a zero count, so it reads back as an empty list; callers that
		/// need null use a presence flag.
		/// </summary>
		public static void Serialize(BinaryWriter writer, List<string> target)
		{
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			for (int i = 0; i < count_; ++i)
			{
				// Null items are written as empty strings.
				writer.WriteLengthCheckedString(target[i] ?? string.Empty);
			}
		}

		public static List<string> Deserialize(BinaryReader reader, List<string> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			// This is the same guard as for byte arrays, comparing the item count with the bytes
			// left. For example, a count of 1000 with 40 bytes left stops before a list with
			// capacity 1000 is created.
			if (reader.GetLengthLeft() < count_)
			{
				reader.ThrowEndOfStream();
			}
			// The capacity comes from the checked count, so a bad count cannot reserve more slots
			// than bytes remain.
			target = new List<string>(count_);
			for (int i = 0; i < count_; ++i)
			{
				target.Add(reader.ReadLengthCheckedString());
			}
			return target;
		}

		public static void Serialize(BinaryWriter writer, List<Type> target)
		{
			int count_ = target == null ? 0 : target.Count;
			writer.Write7BitEncodedInt(count_);
			for (int i = 0; i < count_; ++i)
			{
				// Each type is written with writer.Write and read back below with ReadType, one
				// per slot in the same order.
				writer.Write(target[i]);
			}
		}

		public static List<Type> Deserialize(BinaryReader reader, List<Type> target)
		{
			int count_ = reader.Read7BitEncodedInt();
			if (reader.GetLengthLeft() < count_)
			{
				reader.ThrowEndOfStream();
			}
			target = new List<Type>(count_);
			for (int i = 0; i < count_; ++i)
			{
				target.Add(reader.ReadType());
			}
			return target;
		}
	}
}
