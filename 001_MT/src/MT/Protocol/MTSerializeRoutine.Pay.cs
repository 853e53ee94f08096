/*
 * Converts a set of request/reply message types to and from a binary stream by writing and reading
 * their fields in a fixed order with BinaryWriter and BinaryReader. Each message starts with the
 * same header: its flag as an Int32, then a bool and, if true, a filter string. For each message,
 * SerializeReq and DeserializeReq carry the fields the sender fills in. SerializeRep and
 * DeserializeRep carry the header plus the fields the other side returns, and the full Serialize
 * and Deserialize write the header, the request fields and then the reply fields.
 * MergeRequestReply copies the returned fields from a decoded reply onto the original request
 * object. Because no field carries a tag, every reader must consume exactly the bytes its matching
 * writer produced, in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MT.Protocol
{
    public partial class MTSerializeRoutine : Melvezo.ITagSerializeRoutine
    {
        #region SendHeartMailsReq
        /// <summary>
        /// Reads the full SendHeartMailsReq layout: header, then an optional receiver-id list. The
        /// target argument only selects this overload. A new object is created and returned, so the
        /// caller's instance is never filled in.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, SendHeartMailsReq target)
        {
            target = new SendHeartMailsReq();
            // The flag is read as a raw Int32 and cast, so a number with no named enum member is
            // kept as-is instead of causing an error.
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            // The bool was written by the matching writer. When it is false nothing else follows,
            // and Filter keeps whatever value the new object was created with.
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            // Passing target.ReceiverIds only picks the List<Int64> overload of Deserialize. Its
            // result replaces the property.
            if (reader.ReadBoolean()) target.ReceiverIds = (List<Int64>)Deserialize(reader, target.ReceiverIds);
            return target;
        }
        /// <summary>
        /// Writes the request half: header plus the receiver ids. The reply half has no receiver-id
        /// data.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, SendHeartMailsReq target)
        {
            writer.Write((Int32)target.FlagValue);
            // The presence test is a type test, so a null filter writes only false.
            // BinaryWriter.Write(string) puts a length prefix before the text, and
            // reader.ReadString reads it back.
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            // A null list writes false and nothing more. An empty list writes true followed by the
            // list overload's output, so null and empty stay distinct on the wire.
            bool hasReceiverIds = !(target.ReceiverIds is null);
            writer.Write(hasReceiverIds);
            if (hasReceiverIds) Serialize(writer, target.ReceiverIds);
        }
        /// <summary>
        /// Writes the reply half, which for this message is the header alone.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, SendHeartMailsReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
        }
        /// <summary>
        /// Mirrors SerializeReq step for step. Changing the order of either method without the
        /// other misaligns every later read.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, SendHeartMailsReq target)
        {
            target = new SendHeartMailsReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            if (reader.ReadBoolean()) target.ReceiverIds = (List<Int64>)Deserialize(reader, target.ReceiverIds);
            return target;
        }
        /// <summary>
        /// Mirrors SerializeRep: header only. ReceiverIds is not set on the returned object.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, SendHeartMailsReq target)
        {
            target = new SendHeartMailsReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            return target;
        }
        /// <summary>
        /// Only the flag is taken from the reply. Filter and ReceiverIds on req keep the values
        /// that were sent.
        /// </summary>
        public static void MergeRequestReply(SendHeartMailsReq req, SendHeartMailsReq rep)
        {
            req.FlagValue = rep.FlagValue;
        }
        #endregion
        #region PreparePayReq
        /// <summary>
        /// The full layout here matches SerializeReq byte for byte: header, ProductId, IntArg1.
        /// That is because the reply adds nothing beyond the header.
        /// </summary>
        public static void Serialize(BinaryWriter writer, PreparePayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            // ProductId has no presence marker. A null value is written as an empty string, so a
            // reader cannot tell null from "" and always gets a string back.
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductId ?? string.Empty));
            // IntArg1 is always written as 4 bytes, so it must stay directly after ProductId in
            // every reader.
            writer.Write((Int32)target.IntArg1);
        }
        /// <summary>
        /// Builds and returns a new PreparePayReq from the full layout. The incoming target is
        /// ignored apart from choosing the overload.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, PreparePayReq target)
        {
            target = new PreparePayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            // ProductId is read before IntArg1, matching the writer's order.
            target.ProductId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.IntArg1 = (Int32)reader.ReadInt32();
            return target;
        }
        /// <summary>
        /// Writes the request half, which holds all of this message's data fields.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, PreparePayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductId ?? string.Empty));
            writer.Write((Int32)target.IntArg1);
        }
        /// <summary>
        /// The reply carries only the header. ProductId and IntArg1 are not echoed back.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, PreparePayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
        }
        /// <summary>
        /// Mirrors SerializeReq: header, ProductId, then IntArg1.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, PreparePayReq target)
        {
            target = new PreparePayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.ProductId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.IntArg1 = (Int32)reader.ReadInt32();
            return target;
        }
        /// <summary>
        /// Reads the header-only reply. The returned object's ProductId and IntArg1 are left at
        /// their defaults.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, PreparePayReq target)
        {
            target = new PreparePayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            return target;
        }
        /// <summary>
        /// Only the flag moves from the reply to the request. The request's own ProductId and
        /// IntArg1 are untouched.
        /// </summary>
        public static void MergeRequestReply(PreparePayReq req, PreparePayReq rep)
        {
            req.FlagValue = rep.FlagValue;
        }
        #endregion
        #region ToyBillingInfo
        /// <summary>
        /// A nested record with no flag, filter or presence markers. All three strings are always
        /// written in the order ProductId, StampToken, ServicePayload, with null replaced by an
        /// empty string.
        /// </summary>
        public static void Serialize(BinaryWriter writer, MT.Common.ToyBillingInfo target)
        {
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductId ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.StampToken ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ServicePayload ?? string.Empty));
        }
        /// <summary>
        /// C# object initializers run their assignments in textual order. So the three reads happen
        /// in the same order the writer used, and reordering the lines changes which string lands
        /// in which property.
        /// </summary>
        public static MT.Common.ToyBillingInfo Deserialize(BinaryReader reader, MT.Common.ToyBillingInfo target)
        {
            return new MT.Common.ToyBillingInfo()
            {
                ProductId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
                StampToken = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
                ServicePayload = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
            };
        }
        #endregion
        #region ToyProductInfo
        /// <summary>
        /// Writes ProductId, an 8-byte PriceAmountMicros, then four strings. The Int64 sits between
        /// strings, so a reader that skipped it would read its 8 bytes as the next string's length
        /// and text.
        /// </summary>
        public static void Serialize(BinaryWriter writer, MT.Common.ToyProductInfo target)
        {
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductId ?? string.Empty));
            // The cast fixes the width at 8 bytes no matter how the property is declared, matching
            // ReadInt64 in the reader.
            writer.Write((Int64)target.PriceAmountMicros);
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.LocalizedDescription ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.LocalizedPrice ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.LocalizedTitle ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.PriceCurrencyCode ?? string.Empty));
        }
        /// <summary>
        /// Reads the fields in initializer order, which must follow the writer: ProductId, the
        /// Int64 price, then the description, price, title and currency-code strings.
        /// </summary>
        public static MT.Common.ToyProductInfo Deserialize(BinaryReader reader, MT.Common.ToyProductInfo target)
        {
            return new MT.Common.ToyProductInfo()
            {
                ProductId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
                PriceAmountMicros = (Int64)reader.ReadInt64(),
                LocalizedDescription = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
                LocalizedPrice = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
                LocalizedTitle = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
                PriceCurrencyCode = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader),
            };
        }
        #endregion
        #region PayReq
        /// <summary>
        /// The full layout is the header, then the request fields (ItemId, billing info, product
        /// info), then the reply fields (Result, VariedItems, InAppPayInfo). The header is not
        /// repeated between the two groups.
        /// </summary>
        public static void Serialize(BinaryWriter writer, PayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            // ItemId is always present on the wire. Null becomes an empty string.
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ItemId ?? string.Empty));
            // Each nested object gets its own presence bool. When it is false, the nested
            // Serialize is skipped and the reader leaves the property unset.
            bool hasToyBillingInfo = !(target.ToyBillingInfo is null);
            writer.Write(hasToyBillingInfo);
            if (hasToyBillingInfo) Serialize(writer, target.ToyBillingInfo);
            bool hasToyProductInfo = !(target.ToyProductInfo is null);
            writer.Write(hasToyProductInfo);
            if (hasToyProductInfo) Serialize(writer, target.ToyProductInfo);
            // Result is always written as 4 bytes, even if every optional field around it is
            // absent.
            writer.Write((Int32)target.Result);
            bool hasVariedItems = !(target.VariedItems is null);
            writer.Write(hasVariedItems);
            if (hasVariedItems) Serialize(writer, target.VariedItems);
            bool hasInAppPayInfo = !(target.InAppPayInfo is null);
            writer.Write(hasInAppPayInfo);
            if (hasInAppPayInfo) Serialize(writer, target.InAppPayInfo);
        }
        /// <summary>
        /// Reads the full PayReq layout into a new object. The nested-object calls pass the current
        /// property only to select the right Deserialize overload.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, PayReq target)
        {
            target = new PayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.ItemId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            if (reader.ReadBoolean()) target.ToyBillingInfo = (MT.Common.ToyBillingInfo)Deserialize(reader, target.ToyBillingInfo);
            if (reader.ReadBoolean()) target.ToyProductInfo = (MT.Common.ToyProductInfo)Deserialize(reader, target.ToyProductInfo);
            // Result is cast from the raw Int32, so unknown numbers are kept rather than rejected.
            target.Result = (PayReqResult)reader.ReadInt32();
            if (reader.ReadBoolean()) target.VariedItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.VariedItems);
            if (reader.ReadBoolean()) target.InAppPayInfo = (MT.Common.InAppPayInfo)Deserialize(reader, target.InAppPayInfo);
            return target;
        }
        /// <summary>
        /// The request half stops after product info. Result, VariedItems and InAppPayInfo travel
        /// only in the reply.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, PayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ItemId ?? string.Empty));
            bool hasToyBillingInfo = !(target.ToyBillingInfo is null);
            writer.Write(hasToyBillingInfo);
            if (hasToyBillingInfo) Serialize(writer, target.ToyBillingInfo);
            bool hasToyProductInfo = !(target.ToyProductInfo is null);
            writer.Write(hasToyProductInfo);
            if (hasToyProductInfo) Serialize(writer, target.ToyProductInfo);
        }
        /// <summary>
        /// The reply half: header, Result, then the two optional fields. ItemId and the billing and
        /// product records are not sent back.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, PayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            writer.Write((Int32)target.Result);
            bool hasVariedItems = !(target.VariedItems is null);
            writer.Write(hasVariedItems);
            if (hasVariedItems) Serialize(writer, target.VariedItems);
            bool hasInAppPayInfo = !(target.InAppPayInfo is null);
            writer.Write(hasInAppPayInfo);
            if (hasInAppPayInfo) Serialize(writer, target.InAppPayInfo);
        }
        /// <summary>
        /// Mirrors SerializeReq. The reply-only properties of the returned object stay at their
        /// defaults.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, PayReq target)
        {
            target = new PayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.ItemId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            if (reader.ReadBoolean()) target.ToyBillingInfo = (MT.Common.ToyBillingInfo)Deserialize(reader, target.ToyBillingInfo);
            if (reader.ReadBoolean()) target.ToyProductInfo = (MT.Common.ToyProductInfo)Deserialize(reader, target.ToyProductInfo);
            return target;
        }
        /// <summary>
        /// Mirrors SerializeRep. ItemId, ToyBillingInfo and ToyProductInfo stay unset on the
        /// returned object.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, PayReq target)
        {
            target = new PayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Result = (PayReqResult)reader.ReadInt32();
            if (reader.ReadBoolean()) target.VariedItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.VariedItems);
            if (reader.ReadBoolean()) target.InAppPayInfo = (MT.Common.InAppPayInfo)Deserialize(reader, target.InAppPayInfo);
            return target;
        }
        /// <summary>
        /// Copies the reply fields onto the request by reference. Afterwards req and rep share the
        /// same VariedItems list and InAppPayInfo object, so changing one through either message is
        /// seen by both. ItemId, Filter and the billing and product records keep the request's
        /// values.
        /// </summary>
        public static void MergeRequestReply(PayReq req, PayReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.Result = rep.Result;
            req.VariedItems = rep.VariedItems;
            req.InAppPayInfo = rep.InAppPayInfo;
        }
        #endregion
        #region RestoredPayReq
        /// <summary>
        /// The full layout is the header followed by the reply fields Result, RestoredProductIds,
        /// VariedItems and InAppPayInfo. The request adds no data of its own.
        /// </summary>
        public static void Serialize(BinaryWriter writer, RestoredPayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            writer.Write((Int32)target.Result);
            // A null id list writes only false. The reader then leaves RestoredProductIds unset,
            // so a receiver cannot rely on getting an empty list.
            bool hasRestoredProductIds = !(target.RestoredProductIds is null);
            writer.Write(hasRestoredProductIds);
            if (hasRestoredProductIds) Serialize(writer, target.RestoredProductIds);
            bool hasVariedItems = !(target.VariedItems is null);
            writer.Write(hasVariedItems);
            if (hasVariedItems) Serialize(writer, target.VariedItems);
            bool hasInAppPayInfo = !(target.InAppPayInfo is null);
            writer.Write(hasInAppPayInfo);
            if (hasInAppPayInfo) Serialize(writer, target.InAppPayInfo);
        }
        /// <summary>
        /// Reads the same sequence as Serialize above into a new RestoredPayReq.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, RestoredPayReq target)
        {
            target = new RestoredPayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Result = (RestoredPayResult)reader.ReadInt32();
            // The List<String> overload is chosen by the type of the property passed in. Its
            // return value replaces the property.
            if (reader.ReadBoolean()) target.RestoredProductIds = (List<String>)Deserialize(reader, target.RestoredProductIds);
            if (reader.ReadBoolean()) target.VariedItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.VariedItems);
            if (reader.ReadBoolean()) target.InAppPayInfo = (MT.Common.InAppPayInfo)Deserialize(reader, target.InAppPayInfo);
            return target;
        }
        /// <summary>
        /// The request carries only the header: flag and optional filter.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, RestoredPayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
        }
        /// <summary>
        /// The reply half carries all of the message's data. The order Result, ids, items, pay info
        /// must match DeserializeRep.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, RestoredPayReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            writer.Write((Int32)target.Result);
            bool hasRestoredProductIds = !(target.RestoredProductIds is null);
            writer.Write(hasRestoredProductIds);
            if (hasRestoredProductIds) Serialize(writer, target.RestoredProductIds);
            bool hasVariedItems = !(target.VariedItems is null);
            writer.Write(hasVariedItems);
            if (hasVariedItems) Serialize(writer, target.VariedItems);
            bool hasInAppPayInfo = !(target.InAppPayInfo is null);
            writer.Write(hasInAppPayInfo);
            if (hasInAppPayInfo) Serialize(writer, target.InAppPayInfo);
        }
        /// <summary>
        /// Reads the header-only request. All data properties are left at their defaults.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, RestoredPayReq target)
        {
            target = new RestoredPayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            return target;
        }
        /// <summary>
        /// Mirrors SerializeRep field for field.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, RestoredPayReq target)
        {
            target = new RestoredPayReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Result = (RestoredPayResult)reader.ReadInt32();
            if (reader.ReadBoolean()) target.RestoredProductIds = (List<String>)Deserialize(reader, target.RestoredProductIds);
            if (reader.ReadBoolean()) target.VariedItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.VariedItems);
            if (reader.ReadBoolean()) target.InAppPayInfo = (MT.Common.InAppPayInfo)Deserialize(reader, target.InAppPayInfo);
            return target;
        }
        /// <summary>
        /// Copies the flag and all four reply fields. The two lists and the pay-info object become
        /// shared between req and rep.
        /// </summary>
        public static void MergeRequestReply(RestoredPayReq req, RestoredPayReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.Result = rep.Result;
            req.RestoredProductIds = rep.RestoredProductIds;
            req.VariedItems = rep.VariedItems;
            req.InAppPayInfo = rep.InAppPayInfo;
        }
        #endregion
        #region ReportPayFailReq
        /// <summary>
        /// Five strings follow the header, each always present, with null written as an empty
        /// string. The reply carries nothing beyond the header.
        /// </summary>
        public static void Serialize(BinaryWriter writer, ReportPayFailReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            // The order Reason, ProductId, ProductName, LocalizedPrice, Market has no tags to
            // guard it. Swapping two lines here without the readers silently swaps those values on
            // the receiving side.
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.Reason ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductId ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductName ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.LocalizedPrice ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.Market ?? string.Empty));
        }
        /// <summary>
        /// Reads the full layout, which equals the request layout, into a new object.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, ReportPayFailReq target)
        {
            target = new ReportPayFailReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Reason = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.ProductId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.ProductName = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.LocalizedPrice = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.Market = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            return target;
        }
        /// <summary>
        /// Writes the same bytes as the full Serialize, since every data field belongs to the
        /// request.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, ReportPayFailReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.Reason ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductId ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.ProductName ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.LocalizedPrice ?? string.Empty));
            Melvezo.BinaryWriterExtMethod.WriteLengthCheckedString(writer, (target.Market ?? string.Empty));
        }
        /// <summary>
        /// The reply echoes only the header.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, ReportPayFailReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
        }
        /// <summary>
        /// Mirrors SerializeReq. Every string comes back non-null because nulls were sent as empty
        /// strings.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, ReportPayFailReq target)
        {
            target = new ReportPayFailReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Reason = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.ProductId = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.ProductName = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.LocalizedPrice = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            target.Market = (String)Melvezo.BinaryReaderExtMethod.ReadLengthCheckedString(reader);
            return target;
        }
        /// <summary>
        /// Reads the header-only reply. The five strings stay at their defaults on the returned
        /// object.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, ReportPayFailReq target)
        {
            target = new ReportPayFailReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            return target;
        }
        /// <summary>
        /// Only the flag is copied. The request keeps its own five strings.
        /// </summary>
        public static void MergeRequestReply(ReportPayFailReq req, ReportPayFailReq rep)
        {
            req.FlagValue = rep.FlagValue;
        }
        #endregion
        #region PurchaseReq
        /// <summary>
        /// The full layout is the header, Kind as 4 bytes, then the optional TotalItems list from
        /// the reply.
        /// </summary>
        public static void Serialize(BinaryWriter writer, PurchaseReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            // Kind is sent as its Int32 value and cast back on read, so both sides must agree on
            // the enum's numbers.
            writer.Write((Int32)target.Kind);
            bool hasTotalItems = !(target.TotalItems is null);
            writer.Write(hasTotalItems);
            if (hasTotalItems) Serialize(writer, target.TotalItems);
        }
        /// <summary>
        /// Reads header, Kind and optional TotalItems into a new PurchaseReq.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, PurchaseReq target)
        {
            target = new PurchaseReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Kind = (PurchaseKind)reader.ReadInt32();
            if (reader.ReadBoolean()) target.TotalItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.TotalItems);
            return target;
        }
        /// <summary>
        /// The request half: header and Kind, with no item list.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, PurchaseReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            writer.Write((Int32)target.Kind);
        }
        /// <summary>
        /// The reply half: header and TotalItems. Kind is not echoed back.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, PurchaseReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            bool hasTotalItems = !(target.TotalItems is null);
            writer.Write(hasTotalItems);
            if (hasTotalItems) Serialize(writer, target.TotalItems);
        }
        /// <summary>
        /// Mirrors SerializeReq. TotalItems is left unset.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, PurchaseReq target)
        {
            target = new PurchaseReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.Kind = (PurchaseKind)reader.ReadInt32();
            return target;
        }
        /// <summary>
        /// Mirrors SerializeRep. Kind keeps its default on the returned object.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, PurchaseReq target)
        {
            target = new PurchaseReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            if (reader.ReadBoolean()) target.TotalItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.TotalItems);
            return target;
        }
        /// <summary>
        /// Takes the flag and the TotalItems list from the reply. The list instance is shared with
        /// rep.
        /// </summary>
        public static void MergeRequestReply(PurchaseReq req, PurchaseReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }
        #endregion
        #region PurchaseCostumeReq
        /// <summary>
        /// Writes the element count with Write7BitEncodedInt, then each CostumeItem through its own
        /// overload. A null list writes count 0, the same bytes as an empty list. The message
        /// writers in this file write a presence bool first, so null does not reach here from them.
        /// </summary>
        public static void Serialize(BinaryWriter writer, List<MT.Common.CostumeItem> target)
        {
            var len = target is null ? 0 : target.Count;
            Melvezo.BinaryWriterExtMethod.Write7BitEncodedInt(writer, len);
            for (int index = 0; index < len; index++)
            {
                var elm = target[index];
                Serialize(writer, elm);
            }
        }
        /// <summary>
        /// Reads the count, checks it against the bytes left in the stream, then reads that many
        /// CostumeItem values into a list created with that capacity.
        /// </summary>
        public static List<MT.Common.CostumeItem> Deserialize(BinaryReader reader, List<MT.Common.CostumeItem> target)
        {
            var len = Melvezo.BinaryReaderExtMethod.Read7BitEncodedInt(reader);
            // Each element is treated as needing at least 6 bytes. For example, a count of 10
            // needs 60 bytes left, and with 40 left ThrowEndOfStream is called. A truncated or
            // corrupt count therefore fails here, before it is used to size the list.
            if (Melvezo.BinaryReaderExtMethod.GetLengthLeft(reader) < (len * 6)) Melvezo.BinaryReaderExtMethod.ThrowEndOfStream(reader);
            target = new List<MT.Common.CostumeItem>(len);
            for (int index = 0; index < len; index++)
            {
                MT.Common.CostumeItem elm;
                elm = default(MT.Common.CostumeItem);
                // The null Boxing<CostumeItem> argument only steers overload resolution to the
                // single-element reader. The result is cast back to CostumeItem, so the earlier
                // default assignment is overwritten.
                elm = (MT.Common.CostumeItem)Deserialize(reader, (Melvezo.Boxing<MT.Common.CostumeItem>)null);
                target.Add(elm);
            }
            return target;
        }
        /// <summary>
        /// The full layout is the header, optional Costumes, TotalPrice as 4 bytes, then optional
        /// TotalItems. TotalPrice is written even when Costumes is absent.
        /// </summary>
        public static void Serialize(BinaryWriter writer, PurchaseCostumeReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            bool hasCostumes = !(target.Costumes is null);
            writer.Write(hasCostumes);
            if (hasCostumes) Serialize(writer, target.Costumes);
            writer.Write((Int32)target.TotalPrice);
            bool hasTotalItems = !(target.TotalItems is null);
            writer.Write(hasTotalItems);
            if (hasTotalItems) Serialize(writer, target.TotalItems);
        }
        /// <summary>
        /// Reads the full layout into a new PurchaseCostumeReq. TotalPrice must be read between the
        /// two optional lists.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, PurchaseCostumeReq target)
        {
            target = new PurchaseCostumeReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            if (reader.ReadBoolean()) target.Costumes = (List<MT.Common.CostumeItem>)Deserialize(reader, target.Costumes);
            target.TotalPrice = (Int32)reader.ReadInt32();
            if (reader.ReadBoolean()) target.TotalItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.TotalItems);
            return target;
        }
        /// <summary>
        /// The request half: header, Costumes and TotalPrice.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, PurchaseCostumeReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            bool hasCostumes = !(target.Costumes is null);
            writer.Write(hasCostumes);
            if (hasCostumes) Serialize(writer, target.Costumes);
            writer.Write((Int32)target.TotalPrice);
        }
        /// <summary>
        /// The reply half: header and TotalItems. The costume list and price are not sent back.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, PurchaseCostumeReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            bool hasTotalItems = !(target.TotalItems is null);
            writer.Write(hasTotalItems);
            if (hasTotalItems) Serialize(writer, target.TotalItems);
        }
        /// <summary>
        /// Mirrors SerializeReq. TotalItems stays unset.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, PurchaseCostumeReq target)
        {
            target = new PurchaseCostumeReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            if (reader.ReadBoolean()) target.Costumes = (List<MT.Common.CostumeItem>)Deserialize(reader, target.Costumes);
            target.TotalPrice = (Int32)reader.ReadInt32();
            return target;
        }
        /// <summary>
        /// Mirrors SerializeRep. Costumes and TotalPrice keep their defaults.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, PurchaseCostumeReq target)
        {
            target = new PurchaseCostumeReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            if (reader.ReadBoolean()) target.TotalItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.TotalItems);
            return target;
        }
        /// <summary>
        /// Copies the flag and the TotalItems list reference. The request's costumes and price are
        /// unchanged.
        /// </summary>
        public static void MergeRequestReply(PurchaseCostumeReq req, PurchaseCostumeReq rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }
        #endregion
        #region FirstDailyRewardReq
        /// <summary>
        /// The full layout is the header, LocalTime, then the reply fields Result, DayNumber,
        /// GainedItems and Solid.
        /// </summary>
        public static void Serialize(BinaryWriter writer, FirstDailyRewardReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            // LocalTime goes through the Melvezo Write extension and comes back through
            // ReadDateTime. Both sides must use this pair, because BinaryWriter has no DateTime
            // overload of its own.
            Melvezo.BinaryWriterExtMethod.Write(writer, target.LocalTime);
            // Result and DayNumber are always written as 4 bytes each, in this order, before the
            // optional parts.
            writer.Write((Int32)target.Result);
            writer.Write((Int32)target.DayNumber);
            bool hasGainedItems = !(target.GainedItems is null);
            writer.Write(hasGainedItems);
            if (hasGainedItems) Serialize(writer, target.GainedItems);
            // Solid is a nested object with its own presence bool. When it is false, its Serialize
            // overload is not called.
            bool hasSolid = !(target.Solid is null);
            writer.Write(hasSolid);
            if (hasSolid) Serialize(writer, target.Solid);
        }
        /// <summary>
        /// Reads the full layout into a new FirstDailyRewardReq, following the writer's order
        /// exactly.
        /// </summary>
        public static Melvezo.MessageCore Deserialize(BinaryReader reader, FirstDailyRewardReq target)
        {
            target = new FirstDailyRewardReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.LocalTime = (DateTime)Melvezo.BinaryReaderExtMethod.ReadDateTime(reader);
            target.Result = (DailyRewardReqResult)reader.ReadInt32();
            target.DayNumber = (Int32)reader.ReadInt32();
            if (reader.ReadBoolean()) target.GainedItems = (List<MT.Common.ServerItem>)Deserialize(reader, target.GainedItems);
            if (reader.ReadBoolean()) target.Solid = (MT.Common.DailyRewardSolid)Deserialize(reader, target.Solid);
            return target;
        }
        /// <summary>
        /// The request half sends only the header and LocalTime.
        /// </summary>
        public static void SerializeReq(BinaryWriter writer, FirstDailyRewardReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            Melvezo.BinaryWriterExtMethod.Write(writer, target.LocalTime);
        }
        /// <summary>
        /// The reply half: header, Result, DayNumber, then the optional GainedItems and Solid.
        /// LocalTime is not echoed back.
        /// </summary>
        public static void SerializeRep(BinaryWriter writer, FirstDailyRewardReq target)
        {
            writer.Write((Int32)target.FlagValue);
            bool hasFilter = target.Filter is String;
            writer.Write(hasFilter);
            if (hasFilter) writer.Write((target.Filter as String));
            writer.Write((Int32)target.Result);
            writer.Write((Int32)target.DayNumber);
            bool hasGainedItems = !(target.GainedItems is null);
            writer.Write(hasGainedItems);
            if (hasGainedItems) Serialize(writer, target.GainedItems);
            bool hasSolid = !(target.Solid is null);
            writer.Write(hasSolid);
            if (hasSolid) Serialize(writer, target.Solid);
        }
        /// <summary>
        /// Mirrors SerializeReq. The reply properties of the returned object stay at their
        /// defaults.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, FirstDailyRewardReq target)
        {
            target = new FirstDailyRewardReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            if (reader.ReadBoolean()) target.Filter = (String)reader.ReadString();
            target.LocalTime = (DateTime)Melvezo.BinaryReaderExtMethod.ReadDateTime(reader);
            return target;
        }
        #endregion
    }
}
