/*
 * Converts protocol messages for daily rewards, offerwall checks, console commands, developer
 * item, stage and attendance tools, and echo to and from a binary stream. Every message starts
 * with its flag as an int32, then a presence bool and the Filter string, then its own fields in a
 * fixed order. Most messages get six routines. Serialize and Deserialize move every field,
 * SerializeReq and DeserializeReq move only the request fields, and SerializeRep and
 * DeserializeRep move only the reply fields. After a reply is read, MergeRequestReply copies its
 * reply fields onto the request object. Readers must consume fields in exactly the order the
 * matching writer wrote them.
 */
using Melvezo;
using MT.Common;
using System.IO;

namespace MT.Protocol
{
	public partial class MTSerializeRoutine : ITagSerializeRoutine
	{
		#region FirstDailyRewardReq

		/// <summary>
		/// Reply layout is flag, optional Filter, Result, DayNumber, optional GainedItems and
		/// optional Solid; unlike BasicDailyRewardReq there is no Table field. The passed target is
		/// replaced by a fresh object, so the argument only selects this overload.
		/// </summary>
		public static RequestBase DeserializeRep(System.IO.BinaryReader reader, FirstDailyRewardReq target)
		{
			target = new FirstDailyRewardReq();
			// The flag is read first as an int32 and cast to MessageCore.Flag; the cast accepts
			// any int32.
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			// Despite its name, true means a Filter string follows. The writers send true for any
			// non-null string, including an empty one.
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.Result = (DailyRewardReqResult)reader.ReadInt32();
			target.DayNumber = reader.ReadInt32();
			bool GainedItems_isNotNull = reader.ReadBoolean();
			if (GainedItems_isNotNull)
			{
				// target.GainedItems is still null here. Passing it selects the list overload by
				// its static type, and the returned object is cast back.
				target.GainedItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.GainedItems);
			}
			bool Solid_isNotNull = reader.ReadBoolean();
			if (Solid_isNotNull)
			{
				// Solid is read only when its presence bool was true; otherwise it stays null.
				target.Solid = (MT.Common.DailyRewardSolid)MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}

		/// <summary>
		/// Copies the reply fields onto the request. Filter keeps the request's value, and
		/// req.GainedItems ends up sharing the reply's list instead of copying it.
		/// </summary>
		public static void MergeRequestReply(FirstDailyRewardReq req, FirstDailyRewardReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.Result = rep.Result;
			req.DayNumber = rep.DayNumber;
			req.GainedItems = rep.GainedItems;
			req.Solid = rep.Solid;
		}
		#endregion // FirstDailyRewardReq


		#region BasicDailyRewardReq

		/// <summary>
		/// Full form, with LocalTime between Filter and Result. This layout is read back only by
		/// Deserialize, not by DeserializeReq or DeserializeRep.
		/// </summary>
		public static void Serialize(BinaryWriter writer, BasicDailyRewardReq target)
		{
			writer.Write((int)target.FlagValue);
			// "is string" is false only for null or a non-string value, so an empty Filter is
			// still written.
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.LocalTime);
			writer.Write((int)target.Result);
			writer.Write((int)target.Table);
			writer.Write(target.DayNumber);
			// A presence bool comes before each optional object. When it is false nothing more is
			// written for that field, and the reader leaves the field null.
			bool GainedItems_isNotNull = target.GainedItems != null;
			writer.Write(GainedItems_isNotNull);
			if (GainedItems_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.GainedItems);
			}
			bool Solid_isNotNull = target.Solid != null;
			writer.Write(Solid_isNotNull);
			if (Solid_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, BasicDailyRewardReq target)
		{
			// Reads back exactly what Serialize wrote, in the same order. Inserting or moving a
			// field on only one side shifts every later read.
			target = new BasicDailyRewardReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			// LocalTime is read with ReadDateTime, which must consume the same bytes that the
			// writer.Write(target.LocalTime) call produced.
			target.LocalTime = reader.ReadDateTime();
			target.Result = (DailyRewardReqResult)reader.ReadInt32();
			// Table arrives as an int32 and is cast without a range check, so an unknown number
			// becomes an unnamed BasicDailyRewardTable value.
			target.Table = (BasicDailyRewardTable)reader.ReadInt32();
			target.DayNumber = reader.ReadInt32();
			bool GainedItems_isNotNull = reader.ReadBoolean();
			if (GainedItems_isNotNull)
			{
				target.GainedItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.GainedItems);
			}
			bool Solid_isNotNull = reader.ReadBoolean();
			if (Solid_isNotNull)
			{
				target.Solid = (MT.Common.DailyRewardSolid)MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}
		/// <summary>
		/// Request part only: the flag, Filter and LocalTime. The reply fields are written by
		/// SerializeRep.
		/// </summary>
		public static void SerializeReq(BinaryWriter writer, BasicDailyRewardReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.LocalTime);
		}
		/// <summary>
		/// Reply part: Result, Table, DayNumber, GainedItems and Solid after the header, with
		/// LocalTime left out.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, BasicDailyRewardReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write((int)target.Result);
			writer.Write((int)target.Table);
			writer.Write(target.DayNumber);
			bool GainedItems_isNotNull = target.GainedItems != null;
			writer.Write(GainedItems_isNotNull);
			if (GainedItems_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.GainedItems);
			}
			bool Solid_isNotNull = target.Solid != null;
			writer.Write(Solid_isNotNull);
			if (Solid_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.Solid);
			}
		}

		/// <summary>
		/// Mirrors SerializeReq; Result, Table, DayNumber and the item fields stay at their
		/// defaults.
		/// </summary>
		public static RequestBase DeserializeReq(BinaryReader reader, BasicDailyRewardReq target)
		{
			target = new BasicDailyRewardReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.LocalTime = reader.ReadDateTime();
			return target;
		}
		/// <summary>
		/// Mirrors SerializeRep. LocalTime is not on the wire here and stays at its default.
		/// </summary>
		public static RequestBase DeserializeRep(BinaryReader reader, BasicDailyRewardReq target)
		{
			target = new BasicDailyRewardReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.Result = (DailyRewardReqResult)reader.ReadInt32();
			target.Table = (BasicDailyRewardTable)reader.ReadInt32();
			target.DayNumber = reader.ReadInt32();
			bool GainedItems_isNotNull = reader.ReadBoolean();
			if (GainedItems_isNotNull)
			{
				target.GainedItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.GainedItems);
			}
			bool Solid_isNotNull = reader.ReadBoolean();
			if (Solid_isNotNull)
			{
				target.Solid = (MT.Common.DailyRewardSolid)MTSerializeRoutine.Deserialize(reader, target.Solid);
			}
			return target;
		}

		/// <summary>
		/// LocalTime and Filter are kept from req; everything else after the flag comes from the
		/// reply.
		/// </summary>
		public static void MergeRequestReply(BasicDailyRewardReq req, BasicDailyRewardReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.Result = rep.Result;
			req.Table = rep.Table;
			req.DayNumber = rep.DayNumber;
			req.GainedItems = rep.GainedItems;
			req.Solid = rep.Solid;
		}
		#endregion // BasicDailyRewardReq


		#region CheckOfferwallReq

		/// <summary>
		/// Carries no fields beyond the header, so all six routines for this message use the same
		/// bytes: int32 flag, bool, then the string only when Filter is set.
		/// </summary>
		public static void Serialize(BinaryWriter writer, CheckOfferwallReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, CheckOfferwallReq target)
		{
			target = new CheckOfferwallReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static void SerializeReq(BinaryWriter writer, CheckOfferwallReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}
		public static void SerializeRep(BinaryWriter writer, CheckOfferwallReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}

		public static RequestBase DeserializeReq(BinaryReader reader, CheckOfferwallReq target)
		{
			target = new CheckOfferwallReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, CheckOfferwallReq target)
		{
			target = new CheckOfferwallReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}

		/// <summary>
		/// Only the flag comes back for this message.
		/// </summary>
		public static void MergeRequestReply(CheckOfferwallReq req, CheckOfferwallReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}
		#endregion // CheckOfferwallReq


		#region ConsoleCommandReq

		public static void Serialize(BinaryWriter writer, ConsoleCommandReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			// A null CommandLine is written as an empty string, so the receiver cannot tell null
			// from empty.
			writer.WriteLengthCheckedString(target.CommandLine ?? string.Empty);
			// Code sits between the two strings, and Deserialize reads it from the same position.
			writer.Write(target.Code);
			writer.WriteLengthCheckedString(target.Output ?? string.Empty);
		}

		public static MessageCore Deserialize(BinaryReader reader, ConsoleCommandReq target)
		{
			target = new ConsoleCommandReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			// The strings here go through ReadLengthCheckedString, the reading counterpart of
			// WriteLengthCheckedString, while Filter uses plain ReadString.
			target.CommandLine = reader.ReadLengthCheckedString();
			target.Code = reader.ReadInt32();
			target.Output = reader.ReadLengthCheckedString();
			return target;
		}
		public static void SerializeReq(BinaryWriter writer, ConsoleCommandReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			// The request carries only the command line; Code and Output travel in the reply.
			writer.WriteLengthCheckedString(target.CommandLine ?? string.Empty);
		}
		/// <summary>
		/// Reply part: the integer Code and then the Output string, with a null Output sent as
		/// empty.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, ConsoleCommandReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.Code);
			writer.WriteLengthCheckedString(target.Output ?? string.Empty);
		}

		public static RequestBase DeserializeReq(BinaryReader reader, ConsoleCommandReq target)
		{
			target = new ConsoleCommandReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			// Reads only CommandLine, to match SerializeReq; Code and Output stay at their
			// defaults.
			target.CommandLine = reader.ReadLengthCheckedString();
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, ConsoleCommandReq target)
		{
			target = new ConsoleCommandReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			// Code and then Output, in the order SerializeRep writes them.
			target.Code = reader.ReadInt32();
			target.Output = reader.ReadLengthCheckedString();
			return target;
		}

		/// <summary>
		/// CommandLine is kept from the request; only Code and Output are taken from the reply.
		/// </summary>
		public static void MergeRequestReply(ConsoleCommandReq req, ConsoleCommandReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.Code = rep.Code;
			req.Output = rep.Output;
		}
		#endregion // ConsoleCommandReq


		#region DevAddItemReq

		/// <summary>
		/// Full form writes Item and then TotalItems, each behind its own presence bool.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DevAddItemReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			bool Item_isNotNull = target.Item != null;
			writer.Write(Item_isNotNull);
			if (Item_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.Item);
			}
			bool TotalItems_isNotNull = target.TotalItems != null;
			writer.Write(TotalItems_isNotNull);
			if (TotalItems_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.TotalItems);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, DevAddItemReq target)
		{
			target = new DevAddItemReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			bool Item_isNotNull = reader.ReadBoolean();
			if (Item_isNotNull)
			{
				// Item is null on the fresh target. Passing it selects the ServerItem overload,
				// and the result is cast.
				target.Item = (ServerItem)MTSerializeRoutine.Deserialize(reader, target.Item);
			}
			bool TotalItems_isNotNull = reader.ReadBoolean();
			if (TotalItems_isNotNull)
			{
				target.TotalItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.TotalItems);
			}
			return target;
		}
		/// <summary>
		/// The request sends the single Item, and the reply sends the resulting TotalItems list.
		/// </summary>
		public static void SerializeReq(BinaryWriter writer, DevAddItemReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			bool Item_isNotNull = target.Item != null;
			writer.Write(Item_isNotNull);
			if (Item_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.Item);
			}
		}
		/// <summary>
		/// Writes TotalItems only; Item is not sent back.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, DevAddItemReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			bool TotalItems_isNotNull = target.TotalItems != null;
			writer.Write(TotalItems_isNotNull);
			if (TotalItems_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.TotalItems);
			}
		}

		public static RequestBase DeserializeReq(BinaryReader reader, DevAddItemReq target)
		{
			target = new DevAddItemReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			bool Item_isNotNull = reader.ReadBoolean();
			if (Item_isNotNull)
			{
				// Item is the only body field of the request; when its bool is false it stays
				// null.
				target.Item = (ServerItem)MTSerializeRoutine.Deserialize(reader, target.Item);
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DevAddItemReq target)
		{
			target = new DevAddItemReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			bool TotalItems_isNotNull = reader.ReadBoolean();
			if (TotalItems_isNotNull)
			{
				// TotalItems is the only body field of the reply; when its bool is false it stays
				// null.
				target.TotalItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.TotalItems);
			}
			return target;
		}

		/// <summary>
		/// Item keeps the value that was sent, and req.TotalItems now shares the reply's list.
		/// </summary>
		public static void MergeRequestReply(DevAddItemReq req, DevAddItemReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.TotalItems = rep.TotalItems;
		}
		#endregion // DevAddItemReq


		#region DevSetItemReq

		/// <summary>
		/// Same layout as DevAddItemReq: Item in the request, TotalItems in the reply and both in
		/// the full form.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DevSetItemReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			bool Item_isNotNull = target.Item != null;
			writer.Write(Item_isNotNull);
			if (Item_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.Item);
			}
			bool TotalItems_isNotNull = target.TotalItems != null;
			writer.Write(TotalItems_isNotNull);
			if (TotalItems_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.TotalItems);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, DevSetItemReq target)
		{
			target = new DevSetItemReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			bool Item_isNotNull = reader.ReadBoolean();
			if (Item_isNotNull)
			{
				target.Item = (ServerItem)MTSerializeRoutine.Deserialize(reader, target.Item);
			}
			bool TotalItems_isNotNull = reader.ReadBoolean();
			if (TotalItems_isNotNull)
			{
				target.TotalItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.TotalItems);
			}
			return target;
		}
		public static void SerializeReq(BinaryWriter writer, DevSetItemReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			bool Item_isNotNull = target.Item != null;
			writer.Write(Item_isNotNull);
			if (Item_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.Item);
			}
		}
		public static void SerializeRep(BinaryWriter writer, DevSetItemReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			bool TotalItems_isNotNull = target.TotalItems != null;
			writer.Write(TotalItems_isNotNull);
			if (TotalItems_isNotNull)
			{
				MTSerializeRoutine.Serialize(writer, target.TotalItems);
			}
		}

		public static RequestBase DeserializeReq(BinaryReader reader, DevSetItemReq target)
		{
			target = new DevSetItemReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			bool Item_isNotNull = reader.ReadBoolean();
			if (Item_isNotNull)
			{
				target.Item = (ServerItem)MTSerializeRoutine.Deserialize(reader, target.Item);
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DevSetItemReq target)
		{
			target = new DevSetItemReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			bool TotalItems_isNotNull = reader.ReadBoolean();
			if (TotalItems_isNotNull)
			{
				target.TotalItems = (System.Collections.Generic.List<MT.Common.ServerItem>)MTSerializeRoutine.Deserialize(reader, target.TotalItems);
			}
			return target;
		}

		/// <summary>
		/// As with DevAddItemReq, only the flag and TotalItems are taken from the reply.
		/// </summary>
		public static void MergeRequestReply(DevSetItemReq req, DevSetItemReq rep)
		{
			req.FlagValue = rep.FlagValue;
			req.TotalItems = rep.TotalItems;
		}
		#endregion // DevSetItemReq


		#region DevSetStageReq

		/// <summary>
		/// StageNumber is written as an int32 after the header, in both the full form and the
		/// request form.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DevSetStageReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.StageNumber);
		}

		public static MessageCore Deserialize(BinaryReader reader, DevSetStageReq target)
		{
			target = new DevSetStageReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.StageNumber = reader.ReadInt32();
			return target;
		}
		public static void SerializeReq(BinaryWriter writer, DevSetStageReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.StageNumber);
		}
		/// <summary>
		/// The reply has no body; only the flag and Filter come back.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, DevSetStageReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}

		public static RequestBase DeserializeReq(BinaryReader reader, DevSetStageReq target)
		{
			target = new DevSetStageReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			// Matches SerializeReq, which writes StageNumber right after the header.
			target.StageNumber = reader.ReadInt32();
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DevSetStageReq target)
		{
			target = new DevSetStageReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}

		public static void MergeRequestReply(DevSetStageReq req, DevSetStageReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}
		#endregion // DevSetStageReq


		#region DevResetPlayRecordReq

		/// <summary>
		/// No body in either direction; each routine writes or reads just the flag and the optional
		/// Filter.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DevResetPlayRecordReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}

		public static MessageCore Deserialize(BinaryReader reader, DevResetPlayRecordReq target)
		{
			target = new DevResetPlayRecordReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static void SerializeReq(BinaryWriter writer, DevResetPlayRecordReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}
		public static void SerializeRep(BinaryWriter writer, DevResetPlayRecordReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}

		public static RequestBase DeserializeReq(BinaryReader reader, DevResetPlayRecordReq target)
		{
			target = new DevResetPlayRecordReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}
		public static RequestBase DeserializeRep(BinaryReader reader, DevResetPlayRecordReq target)
		{
			target = new DevResetPlayRecordReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}

		public static void MergeRequestReply(DevResetPlayRecordReq req, DevResetPlayRecordReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}
		#endregion // DevResetPlayRecordReq


		#region DevSetAttendanceTimeReq

		/// <summary>
		/// Body order is IsFirstDailyReward, Time, Table, and the request form uses this same
		/// layout.
		/// </summary>
		public static void Serialize(BinaryWriter writer, DevSetAttendanceTimeReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.IsFirstDailyReward);
			writer.Write(target.Time);
			// Table is sent as its int32 value and cast back on read, so the reader accepts any
			// int32 as a table value.
			writer.Write((int)target.Table);
		}

		public static MessageCore Deserialize(BinaryReader reader, DevSetAttendanceTimeReq target)
		{
			target = new DevSetAttendanceTimeReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.IsFirstDailyReward = reader.ReadBoolean();
			target.Time = reader.ReadDateTime();
			target.Table = (BasicDailyRewardTable)reader.ReadInt32();
			return target;
		}
		public static void SerializeReq(BinaryWriter writer, DevSetAttendanceTimeReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.Write(target.IsFirstDailyReward);
			writer.Write(target.Time);
			writer.Write((int)target.Table);
		}
		/// <summary>
		/// The reply carries only the header.
		/// </summary>
		public static void SerializeRep(BinaryWriter writer, DevSetAttendanceTimeReq target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
		}

		public static RequestBase DeserializeReq(BinaryReader reader, DevSetAttendanceTimeReq target)
		{
			target = new DevSetAttendanceTimeReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.IsFirstDailyReward = reader.ReadBoolean();
			target.Time = reader.ReadDateTime();
			target.Table = (BasicDailyRewardTable)reader.ReadInt32();
			return target;
		}
		/// <summary>
		/// Reads only the header; IsFirstDailyReward, Time and Table keep their defaults.
		/// </summary>
		public static RequestBase DeserializeRep(BinaryReader reader, DevSetAttendanceTimeReq target)
		{
			target = new DevSetAttendanceTimeReq();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			return target;
		}

		public static void MergeRequestReply(DevSetAttendanceTimeReq req, DevSetAttendanceTimeReq rep)
		{
			req.FlagValue = rep.FlagValue;
		}
		#endregion // DevSetAttendanceTimeReq


		#region Echo

		/// <summary>
		/// Echo has only the full form: the header and then Text, with a null Text sent as an empty
		/// string.
		/// </summary>
		public static void Serialize(BinaryWriter writer, Echo target)
		{
			writer.Write((int)target.FlagValue);
			bool Filter_isNullOrEmpty = target.Filter is string;
			writer.Write(Filter_isNullOrEmpty);
			if (Filter_isNullOrEmpty)
			{
				writer.Write(target.Filter as string);
			}
			writer.WriteLengthCheckedString(target.Text ?? string.Empty);
		}

		/// <summary>
		/// Reads the header and Text in the order Serialize wrote them; the given target is
		/// replaced by a new Echo.
		/// </summary>
		public static MessageCore Deserialize(BinaryReader reader, Echo target)
		{
			target = new Echo();
			target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
			bool Filter_isNullOrEmpty = reader.ReadBoolean();
			if (Filter_isNullOrEmpty)
			{
				target.Filter = reader.ReadString();
			}
			target.Text = reader.ReadLengthCheckedString();
			return target;
		}
		#endregion // Echo

	}
}
