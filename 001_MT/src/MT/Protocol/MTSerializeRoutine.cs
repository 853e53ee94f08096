/*
 * Converts login and membership-cancel messages, plus several row, item, friend and mail types, to
 * and from a binary stream by writing and reading their fields one at a time in a fixed order.
 * Each Serialize overload has a matching Deserialize overload, and the two must read exactly the
 * same fields in the same order, or every later field is misread. Messages have three encodings:
 * the whole message, only the request half (SerializeReq/DeserializeReq), and only the reply half
 * (SerializeRep/DeserializeRep). All three start with the same flag and optional filter header.
 * MergeRequestReply copies a decoded reply into the request object that was sent. Lists are
 * written as a count, then a presence marker and a body for each element.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Protocol
{

public partial class MTSerializeRoutine : ITagSerializeRoutine
{
    public MTSerializeRoutine() {}

    /// <summary>
    /// Writes every LoginReq field, the request half and then the reply half, in the order the
    /// matching Deserialize reads them back.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, LoginReq target)
    {
        // This header is shared by every message encoding here: the flag as a 32-bit int, then a
        // bool telling whether a filter string follows.
        writer.Write((int)target.FlagValue);
        // The pattern test is false for null, so a missing filter costs only the one false byte
        // and no string is written.
        bool tmpFilter = target.Filter is string;
        writer.Write(tmpFilter);
        if (tmpFilter)
            writer.Write(target.Filter as string);
        // A null string is written the same way as an empty one, so after a round trip the two
        // cannot be told apart.
        writer.WriteLengthCheckedString(target.ClientVersion ?? string.Empty);
        writer.WriteLengthCheckedString(target.ProtocolVersion ?? string.Empty);
        writer.WriteLengthCheckedString(target.LoginKey ?? string.Empty);
        writer.WriteLengthCheckedString(target.UserName ?? string.Empty);
        writer.WriteLengthCheckedString(target.Secret ?? string.Empty);
        writer.WriteLengthCheckedString(target.NpToken ?? string.Empty);
        writer.WriteLengthCheckedString(target.WelvivikCode ?? string.Empty);
        // Enums are written as their int value, and the reader casts the int straight back without
        // checking that it names a defined member.
        writer.Write((int)target.AccountLink);
        writer.WriteLengthCheckedString(target.Market ?? string.Empty);
        writer.WriteLengthCheckedString(target.Country ?? string.Empty);
        writer.WriteLengthCheckedString(target.CountryCode ?? string.Empty);
        writer.WriteLengthCheckedString(target.Locale ?? string.Empty);
        writer.Write((int)target.LangCode);
        writer.WriteLengthCheckedString(target.OS ?? string.Empty);
        writer.WriteLengthCheckedString(target.Device ?? string.Empty);
        writer.WriteLengthCheckedString(target.Ip ?? string.Empty);
        writer.WriteLengthCheckedString(target.AdId ?? string.Empty);
        // ClockTime is read back with ReadDateTime, so this write must produce exactly that
        // format, or HeartCount and everything after it shift.
        writer.Write(target.ClockTime);
        writer.Write(target.HeartCount);
        writer.WriteLengthCheckedString(target.ProtocolFieldSignature ?? string.Empty);
        // From here on the fields form the reply half, the same fields SerializeRep writes after
        // its header.
        writer.Write((int)target.Result);
        writer.WriteLengthCheckedString(target.ServerName ?? string.Empty);
        writer.Write(target.ServerTime);
        writer.Write(target.IsNewUser);
        writer.Write(target.IsUpdatedRecommended);
        writer.Write(target.UserId);
        writer.WriteLengthCheckedString(target.SnsId ?? string.Empty);
        writer.WriteLengthCheckedString(target.Message ?? string.Empty);
    }

    /// <summary>
    /// The target argument only selects this overload by its type. It is replaced by a new
    /// LoginReq, and because it is not passed by ref, the caller must use the returned object.
    /// </summary>
    public static MessageCore Deserialize(System.IO.BinaryReader reader, LoginReq target)
    {
        target = new LoginReq();
        target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
        // The filter is written with BinaryWriter's own length-prefixed string format, not the
        // length-checked one, so it is read with ReadString, and only when the marker is true.
        if (reader.ReadBoolean()) target.Filter = reader.ReadString();
        target.ClientVersion = reader.ReadLengthCheckedString();
        target.ProtocolVersion = reader.ReadLengthCheckedString();
        target.LoginKey = reader.ReadLengthCheckedString();
        target.UserName = reader.ReadLengthCheckedString();
        target.Secret = reader.ReadLengthCheckedString();
        target.NpToken = reader.ReadLengthCheckedString();
        target.WelvivikCode = reader.ReadLengthCheckedString();
        target.AccountLink = (AccountLink)reader.ReadInt32();
        target.Market = reader.ReadLengthCheckedString();
        target.Country = reader.ReadLengthCheckedString();
        target.CountryCode = reader.ReadLengthCheckedString();
        target.Locale = reader.ReadLengthCheckedString();
        target.LangCode = (MT.Common.LangCode)reader.ReadInt32();
        target.OS = reader.ReadLengthCheckedString();
        target.Device = reader.ReadLengthCheckedString();
        target.Ip = reader.ReadLengthCheckedString();
        target.AdId = reader.ReadLengthCheckedString();
        target.ClockTime = reader.ReadDateTime();
        target.HeartCount = reader.ReadInt32();
        target.ProtocolFieldSignature = reader.ReadLengthCheckedString();
        target.Result = (LoginResult)reader.ReadInt32();
        target.ServerName = reader.ReadLengthCheckedString();
        target.ServerTime = reader.ReadDateTime();
        target.IsNewUser = reader.ReadBoolean();
        target.IsUpdatedRecommended = reader.ReadBoolean();
        target.UserId = reader.ReadInt64();
        target.SnsId = reader.ReadLengthCheckedString();
        target.Message = reader.ReadLengthCheckedString();
        return target;
    }

    /// <summary>
    /// Writes the header, then only the request-side fields, stopping at ProtocolFieldSignature;
    /// the reply fields are left to SerializeRep.
    /// </summary>
    public static void SerializeReq(System.IO.BinaryWriter writer, LoginReq target)
    {
        writer.Write((int)target.FlagValue);
        bool tmpFilter = target.Filter is string;
        writer.Write(tmpFilter);
        if (tmpFilter)
            writer.Write(target.Filter as string);
        writer.WriteLengthCheckedString(target.ClientVersion ?? string.Empty);
        writer.WriteLengthCheckedString(target.ProtocolVersion ?? string.Empty);
        writer.WriteLengthCheckedString(target.LoginKey ?? string.Empty);
        writer.WriteLengthCheckedString(target.UserName ?? string.Empty);
        writer.WriteLengthCheckedString(target.Secret ?? string.Empty);
        writer.WriteLengthCheckedString(target.NpToken ?? string.Empty);
        writer.WriteLengthCheckedString(target.WelvivikCode ?? string.Empty);
        writer.Write((int)target.AccountLink);
        writer.WriteLengthCheckedString(target.Market ?? string.Empty);
        writer.WriteLengthCheckedString(target.Country ?? string.Empty);
        writer.WriteLengthCheckedString(target.CountryCode ?? string.Empty);
        writer.WriteLengthCheckedString(target.Locale ?? string.Empty);
        writer.Write((int)target.LangCode);
        writer.WriteLengthCheckedString(target.OS ?? string.Empty);
        writer.WriteLengthCheckedString(target.Device ?? string.Empty);
        writer.WriteLengthCheckedString(target.Ip ?? string.Empty);
        writer.WriteLengthCheckedString(target.AdId ?? string.Empty);
        writer.Write(target.ClockTime);
        writer.Write(target.HeartCount);
        writer.WriteLengthCheckedString(target.ProtocolFieldSignature ?? string.Empty);

    }

    /// <summary>
    /// Writes the header, then only the reply-side fields from Result onward, in the order
    /// DeserializeRep reads them.
    /// </summary>
    public static void SerializeRep(System.IO.BinaryWriter writer, LoginReq target)
    {
        writer.Write((int)target.FlagValue);
        bool tmpFilter = target.Filter is string;
        writer.Write(tmpFilter);
        if (tmpFilter)
            writer.Write(target.Filter as string);
        writer.Write((int)target.Result);
        writer.WriteLengthCheckedString(target.ServerName ?? string.Empty);
        writer.Write(target.ServerTime);
        writer.Write(target.IsNewUser);
        writer.Write(target.IsUpdatedRecommended);
        writer.Write(target.UserId);
        writer.WriteLengthCheckedString(target.SnsId ?? string.Empty);
        writer.WriteLengthCheckedString(target.Message ?? string.Empty);
    }

     /// <summary>
     /// Reads the request half written by SerializeReq; the reply fields of the returned object
     /// keep the values a new LoginReq starts with.
     /// </summary>
     public static RequestBase DeserializeReq(System.IO.BinaryReader reader, LoginReq target)
    {
        target = new LoginReq();
        target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
        if (reader.ReadBoolean()) target.Filter = reader.ReadString();
        target.ClientVersion = reader.ReadLengthCheckedString();
        target.ProtocolVersion = reader.ReadLengthCheckedString();
        target.LoginKey = reader.ReadLengthCheckedString();
        target.UserName = reader.ReadLengthCheckedString();
        target.Secret = reader.ReadLengthCheckedString();
        target.NpToken = reader.ReadLengthCheckedString();
        target.WelvivikCode = reader.ReadLengthCheckedString();
        target.AccountLink = (AccountLink)reader.ReadInt32();
        target.Market = reader.ReadLengthCheckedString();
        target.Country = reader.ReadLengthCheckedString();
        target.CountryCode = reader.ReadLengthCheckedString();
        target.Locale = reader.ReadLengthCheckedString();
        target.LangCode = (MT.Common.LangCode)reader.ReadInt32();
        target.OS = reader.ReadLengthCheckedString();
        target.Device = reader.ReadLengthCheckedString();
        target.Ip = reader.ReadLengthCheckedString();
        target.AdId = reader.ReadLengthCheckedString();
        target.ClockTime = reader.ReadDateTime();
        target.HeartCount = reader.ReadInt32();
        target.ProtocolFieldSignature = reader.ReadLengthCheckedString();
        return target;
    }

    /// <summary>
    /// Reads the reply half written by SerializeRep into a new object whose request fields are left
    /// unset; MergeRequestReply can then copy these reply fields into the request that was sent.
    /// </summary>
    public static RequestBase DeserializeRep(System.IO.BinaryReader reader, LoginReq target)
    {
        target = new LoginReq();
        target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
        if (reader.ReadBoolean()) target.Filter = reader.ReadString();
        target.Result = (LoginResult)reader.ReadInt32();
        target.ServerName = reader.ReadLengthCheckedString();
        target.ServerTime = reader.ReadDateTime();
        target.IsNewUser = reader.ReadBoolean();
        target.IsUpdatedRecommended = reader.ReadBoolean();
        target.UserId = reader.ReadInt64();
        target.SnsId = reader.ReadLengthCheckedString();
        target.Message = reader.ReadLengthCheckedString();
        return target;
    }

    /// <summary>
    /// Copies the flag and every reply-side field from the decoded reply into the request, leaving
    /// the request's own fields and its Filter unchanged. Example: after the merge, req.UserId
    /// holds the value from the reply while req.UserName is still the one the request carried.
    /// </summary>
    public static void MergeRequestReply(LoginReq req, LoginReq rep)
    {
        req.FlagValue = rep.FlagValue;
        req.Result = rep.Result;
        req.ServerName = rep.ServerName;
        req.ServerTime = rep.ServerTime;
        req.IsNewUser = rep.IsNewUser;
        req.IsUpdatedRecommended = rep.IsUpdatedRecommended;
        req.UserId = rep.UserId;
        req.SnsId = rep.SnsId;
        req.Message = rep.Message;
    }

    /// <summary>
    /// CancelMembershipReq has one body field, AccountState, so the full encoding is the header
    /// followed by that int.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, CancelMembershipReq target)
    {
        writer.Write((int)target.FlagValue);
        bool tmpFilter = target.Filter is string;
        writer.Write(tmpFilter);
        if (tmpFilter)
            writer.Write(target.Filter as string);
        writer.Write((int)target.AccountState);
    }

    public static MessageCore Deserialize(System.IO.BinaryReader reader, CancelMembershipReq target)
    {
        target = new CancelMembershipReq();
        target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
        if (reader.ReadBoolean()) target.Filter = reader.ReadString();
        target.AccountState = (AccountState)reader.ReadInt32();
        return target;
    }

    /// <summary>
    /// The request half of this message is the header alone.
    /// </summary>
    public static void SerializeReq(System.IO.BinaryWriter writer, CancelMembershipReq target)
    {
        writer.Write((int)target.FlagValue);
        bool tmpFilter = target.Filter is string;
        writer.Write(tmpFilter);
        if (tmpFilter)
            writer.Write(target.Filter as string);
    }

    /// <summary>
    /// The reply half carries AccountState, so its bytes are identical to those of the full
    /// encoding above.
    /// </summary>
    public static void SerializeRep(System.IO.BinaryWriter writer, CancelMembershipReq target)
    {
        writer.Write((int)target.FlagValue);
        bool tmpFilter = target.Filter is string;
        writer.Write(tmpFilter);
        if (tmpFilter)
            writer.Write(target.Filter as string);
        writer.Write((int)target.AccountState);
    }

     /// <summary>
     /// Because the request carries no body, the returned object's AccountState is the enum's
     /// default value.
     /// </summary>
     public static RequestBase DeserializeReq(System.IO.BinaryReader reader, CancelMembershipReq target)
    {
        target = new CancelMembershipReq();
        target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
        if (reader.ReadBoolean()) target.Filter = reader.ReadString();
        return target;
    }

    /// <summary>
    /// Reads the same bytes as the full Deserialize but returns the result as a RequestBase.
    /// </summary>
    public static RequestBase DeserializeRep(System.IO.BinaryReader reader, CancelMembershipReq target)
    {
        target = new CancelMembershipReq();
        target.FlagValue = (MessageCore.Flag)reader.ReadInt32();
        if (reader.ReadBoolean()) target.Filter = reader.ReadString();
        target.AccountState = (AccountState)reader.ReadInt32();
        return target;
    }

    /// <summary>
    /// Only FlagValue and AccountState move across; the request keeps its own Filter.
    /// </summary>
    public static void MergeRequestReply(CancelMembershipReq req, CancelMembershipReq rep)
    {
        req.FlagValue = rep.FlagValue;
        req.AccountState = rep.AccountState;
    }

    /// <summary>
    /// A row has no presence marker of its own; the list overload adds one per element. Price is a
    /// float and is read back with ReadSingle.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.PayItemRow target)
    {
        writer.WriteLengthCheckedString(target.Id ?? string.Empty);
        writer.WriteLengthCheckedString(target.ProductId ?? string.Empty);
        writer.Write(target.Price);
        writer.Write(target.CashCoin);
        writer.Write(target.FreeCoin);
        writer.Write(target.RocketAndButterfly);
        writer.Write(target.Bomb);
        writer.Write(target.Cube);
        writer.Write(target.Eraser);
        writer.Write(target.Scissors);
        writer.Write(target.Hammer);
        writer.Write(target.InfiniteHeart);
        writer.Write(target.ArgMin);
        writer.Write(target.ArgMax);
        writer.WriteLengthCheckedString(target.Costumes ?? string.Empty);
        writer.WriteLengthCheckedString(target.ArgsForClient ?? string.Empty);
        writer.Write(target.Active);
    }

    public static MT.Common.PayItemRow Deserialize(System.IO.BinaryReader reader, MT.Common.PayItemRow target)
    {
        target = new MT.Common.PayItemRow();
        target.Id = reader.ReadLengthCheckedString();
        target.ProductId = reader.ReadLengthCheckedString();
        target.Price = reader.ReadSingle();
        target.CashCoin = reader.ReadInt32();
        target.FreeCoin = reader.ReadInt32();
        target.RocketAndButterfly = reader.ReadInt32();
        target.Bomb = reader.ReadInt32();
        target.Cube = reader.ReadInt32();
        target.Eraser = reader.ReadInt32();
        target.Scissors = reader.ReadInt32();
        target.Hammer = reader.ReadInt32();
        target.InfiniteHeart = reader.ReadInt32();
        target.ArgMin = reader.ReadInt32();
        target.ArgMax = reader.ReadInt32();
        target.Costumes = reader.ReadLengthCheckedString();
        target.ArgsForClient = reader.ReadLengthCheckedString();
        target.Active = reader.ReadBoolean();
        return target;
    }

    /// <summary>
    /// A null list is written as count 0, so it comes back as an empty list, not null. Each element
    /// is preceded by a bool: false for a null element with nothing after it, or true followed by
    /// the row.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, List<MT.Common.PayItemRow> target)
    {
        int count = target == null ? 0 : target.Count;
        // The count uses a 7-bit variable-length encoding: one byte for counts under 128, while a
        // count of 300, for example, takes two bytes.
        writer.Write7BitEncodedInt(count);

        for (int i = 0; i < count; ++i)
        {
            var value = target[i];
            if (value == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                Serialize(writer, value);
            }
        }
    }

    public static List<MT.Common.PayItemRow> Deserialize(System.IO.BinaryReader reader, List<MT.Common.PayItemRow> target)
    {
        // The count comes from the stream, so it is checked against the bytes left before it is
        // used to size the list.
        int count = reader.Read7BitEncodedInt();

        // If fewer than count × 53 bytes remain, this throws an end-of-stream error instead of
        // allocating. The long literal keeps the product in 64 bits, so a count of 50,000,000
        // gives 2,650,000,000 instead of overflowing int.
        if (reader.GetLengthLeft() < count * 53L)
            reader.ThrowEndOfStream();

        // Capacity is set to the checked count, so the adds in the loop do not reallocate.
        target = new List<MT.Common.PayItemRow>(count);

        for (int i = 0; i < count; ++i)
        {
            // This null, typed as a row, selects the single-row Deserialize overload, which
            // ignores it and returns a new row.
            MT.Common.PayItemRow value = null;
            if (reader.ReadBoolean())
            {
                value = Deserialize(reader, value);
            }

            // A false marker still adds null, so element positions and null entries survive the
            // round trip.
            target.Add(value);
        }

        return target;
    }

    /// <summary>
    /// The row is written as an id string, five 32-bit ints and a bool, in the order the matching
    /// Deserialize reads them.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.StageAdjustRow target)
    {
        writer.WriteLengthCheckedString(target.Id ?? string.Empty);
        writer.Write(target.StageNumber);
        writer.Write(target.Turn);
        writer.Write(target.ColorCount);
        writer.Write(target.Objective1Count);
        writer.Write(target.Objective2Count);
        writer.Write(target.TestGroup);
    }

    public static MT.Common.StageAdjustRow Deserialize(System.IO.BinaryReader reader, MT.Common.StageAdjustRow target)
    {
        target = new MT.Common.StageAdjustRow();
        target.Id = reader.ReadLengthCheckedString();
        target.StageNumber = reader.ReadInt32();
        target.Turn = reader.ReadInt32();
        target.ColorCount = reader.ReadInt32();
        target.Objective1Count = reader.ReadInt32();
        target.Objective2Count = reader.ReadInt32();
        target.TestGroup = reader.ReadBoolean();
        return target;
    }

    /// <summary>
    /// Same list layout as the PayItemRow list: a 7-bit count, then a marker and a row for each
    /// element.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, List<MT.Common.StageAdjustRow> target)
    {
        int count = target == null ? 0 : target.Count;
        writer.Write7BitEncodedInt(count);

        for (int i = 0; i < count; ++i)
        {
            var value = target[i];
            if (value == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                Serialize(writer, value);
            }
        }
    }

    public static List<MT.Common.StageAdjustRow> Deserialize(System.IO.BinaryReader reader, List<MT.Common.StageAdjustRow> target)
    {
        int count = reader.Read7BitEncodedInt();

        // Same guard as the other lists with a factor of 22, so 1,000 elements need at least
        // 22,000 bytes left.
        if (reader.GetLengthLeft() < count * 22L)
            reader.ThrowEndOfStream();

        target = new List<MT.Common.StageAdjustRow>(count);

        for (int i = 0; i < count; ++i)
        {
            MT.Common.StageAdjustRow value = null;
            if (reader.ReadBoolean())
            {
                // Recurses into the single-row overload only when the marker byte was true.
                value = Deserialize(reader, value);
            }

            target.Add(value);
        }

        return target;
    }

    /// <summary>
    /// Begin and End are read back with ReadDateTime, so the writes used for them must match that
    /// format.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.EventInfoRow target)
    {
        writer.WriteLengthCheckedString(target.Id ?? string.Empty);
        writer.WriteLengthCheckedString(target.Type ?? string.Empty);
        writer.Write(target.Begin);
        writer.Write(target.End);
        writer.Write(target.Active);
        writer.Write(target.IsClockTime);
    }

    public static MT.Common.EventInfoRow Deserialize(System.IO.BinaryReader reader, MT.Common.EventInfoRow target)
    {
        target = new MT.Common.EventInfoRow();
        target.Id = reader.ReadLengthCheckedString();
        target.Type = reader.ReadLengthCheckedString();
        target.Begin = reader.ReadDateTime();
        target.End = reader.ReadDateTime();
        target.Active = reader.ReadBoolean();
        target.IsClockTime = reader.ReadBoolean();
        return target;
    }

    /// <summary>
    /// A null list and an empty list both produce a single zero count byte.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, List<MT.Common.EventInfoRow> target)
    {
        int count = target == null ? 0 : target.Count;
        writer.Write7BitEncodedInt(count);

        for (int i = 0; i < count; ++i)
        {
            var value = target[i];
            if (value == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                Serialize(writer, value);
            }
        }
    }

    public static List<MT.Common.EventInfoRow> Deserialize(System.IO.BinaryReader reader, List<MT.Common.EventInfoRow> target)
    {
        int count = reader.Read7BitEncodedInt();

        // The factor here is 12, so 10 elements need at least 120 bytes remaining.
        if (reader.GetLengthLeft() < count * 12L)
            reader.ThrowEndOfStream();

        target = new List<MT.Common.EventInfoRow>(count);

        for (int i = 0; i < count; ++i)
        {
            MT.Common.EventInfoRow value = null;
            if (reader.ReadBoolean())
            {
                value = Deserialize(reader, value);
            }

            target.Add(value);
        }

        return target;
    }

    /// <summary>
    /// The three product id strings sit between the two dates and ArgsForClient, and each null
    /// product id is written as empty.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.SpecialOfferRow target)
    {
        writer.WriteLengthCheckedString(target.Id ?? string.Empty);
        writer.Write(target.Begin);
        writer.Write(target.End);
        writer.WriteLengthCheckedString(target.ProductId1 ?? string.Empty);
        writer.WriteLengthCheckedString(target.ProductId2 ?? string.Empty);
        writer.WriteLengthCheckedString(target.ProductId3 ?? string.Empty);
        writer.WriteLengthCheckedString(target.ArgsForClient ?? string.Empty);
        writer.Write(target.Active);
    }

    public static MT.Common.SpecialOfferRow Deserialize(System.IO.BinaryReader reader, MT.Common.SpecialOfferRow target)
    {
        target = new MT.Common.SpecialOfferRow();
        target.Id = reader.ReadLengthCheckedString();
        target.Begin = reader.ReadDateTime();
        target.End = reader.ReadDateTime();
        target.ProductId1 = reader.ReadLengthCheckedString();
        target.ProductId2 = reader.ReadLengthCheckedString();
        target.ProductId3 = reader.ReadLengthCheckedString();
        target.ArgsForClient = reader.ReadLengthCheckedString();
        target.Active = reader.ReadBoolean();
        return target;
    }

    /// <summary>
    /// Elements are written in list order, and the reader rebuilds them in that same order.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, List<MT.Common.SpecialOfferRow> target)
    {
        int count = target == null ? 0 : target.Count;
        writer.Write7BitEncodedInt(count);

        for (int i = 0; i < count; ++i)
        {
            var value = target[i];
            if (value == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                Serialize(writer, value);
            }
        }
    }

    public static List<MT.Common.SpecialOfferRow> Deserialize(System.IO.BinaryReader reader, List<MT.Common.SpecialOfferRow> target)
    {
        int count = reader.Read7BitEncodedInt();

        // The factor here is 14, so a count of 100 needs at least 1,400 bytes left.
        if (reader.GetLengthLeft() < count * 14L)
            reader.ThrowEndOfStream();

        target = new List<MT.Common.SpecialOfferRow>(count);

        for (int i = 0; i < count; ++i)
        {
            MT.Common.SpecialOfferRow value = null;
            if (reader.ReadBoolean())
            {
                value = Deserialize(reader, value);
            }

            target.Add(value);
        }

        return target;
    }

    /// <summary>
    /// The item is written as its type as an int, then IntArg, then StringArg; Mail attachments are
    /// written as a list of these items.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.ServerItem target)
    {
        writer.Write((int)target.Type);
        writer.Write(target.IntArg);
        writer.WriteLengthCheckedString(target.StringArg ?? string.Empty);
    }

    public static MT.Common.ServerItem Deserialize(System.IO.BinaryReader reader, MT.Common.ServerItem target)
    {
        target = new MT.Common.ServerItem();
        target.Type = (MT.Common.ServerItemType)reader.ReadInt32();
        target.IntArg = reader.ReadInt32();
        target.StringArg = reader.ReadLengthCheckedString();
        return target;
    }

    /// <summary>
    /// A null element is written as just the false marker, with no item body.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, List<MT.Common.ServerItem> target)
    {
        int count = target == null ? 0 : target.Count;
        writer.Write7BitEncodedInt(count);

        for (int i = 0; i < count; ++i)
        {
            var value = target[i];
            if (value == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                Serialize(writer, value);
            }
        }
    }

    public static List<MT.Common.ServerItem> Deserialize(System.IO.BinaryReader reader, List<MT.Common.ServerItem> target)
    {
        int count = reader.Read7BitEncodedInt();

        // The factor here is 9, so 200 items need at least 1,800 bytes left.
        if (reader.GetLengthLeft() < count * 9L)
            reader.ThrowEndOfStream();

        target = new List<MT.Common.ServerItem>(count);

        for (int i = 0; i < count; ++i)
        {
            MT.Common.ServerItem value = null;
            if (reader.ReadBoolean())
            {
                value = Deserialize(reader, value);
            }

            target.Add(value);
        }

        return target;
    }

    /// <summary>
    /// UserId is written first as a 64-bit value. Two string/int pairs follow, then two timestamps
    /// read back with ReadDateTime.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.Friend target)
    {
        writer.Write(target.UserId);
        writer.WriteLengthCheckedString(target.Npsn ?? string.Empty);
        writer.Write(target.StageNumber);
        writer.WriteLengthCheckedString(target.ButterflyEventId ?? string.Empty);
        writer.Write(target.ButterflyCatchCount);
        writer.Write(target.LastHeartAskingTime);
        writer.Write(target.LastHeartSendingTime);
    }

    public static MT.Common.Friend Deserialize(System.IO.BinaryReader reader, MT.Common.Friend target)
    {
        target = new MT.Common.Friend();
        target.UserId = reader.ReadInt64();
        target.Npsn = reader.ReadLengthCheckedString();
        target.StageNumber = reader.ReadInt32();
        target.ButterflyEventId = reader.ReadLengthCheckedString();
        target.ButterflyCatchCount = reader.ReadInt32();
        target.LastHeartAskingTime = reader.ReadDateTime();
        target.LastHeartSendingTime = reader.ReadDateTime();
        return target;
    }

    /// <summary>
    /// Same count-then-marker layout as the other list overloads.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, List<MT.Common.Friend> target)
    {
        int count = target == null ? 0 : target.Count;
        writer.Write7BitEncodedInt(count);

        for (int i = 0; i < count; ++i)
        {
            var value = target[i];
            if (value == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                Serialize(writer, value);
            }
        }
    }

    public static List<MT.Common.Friend> Deserialize(System.IO.BinaryReader reader, List<MT.Common.Friend> target)
    {
        int count = reader.Read7BitEncodedInt();

        // The factor here is 26, so 40 friends need at least 1,040 bytes remaining.
        if (reader.GetLengthLeft() < count * 26L)
            reader.ThrowEndOfStream();

        target = new List<MT.Common.Friend>(count);

        for (int i = 0; i < count; ++i)
        {
            MT.Common.Friend value = null;
            if (reader.ReadBoolean())
            {
                value = Deserialize(reader, value);
            }

            target.Add(value);
        }

        return target;
    }

    /// <summary>
    /// Fixed fields come first and the optional attachment list comes last, so everything before it
    /// has a position that does not depend on the attachments.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter writer, MT.Common.Mail target)
    {
        writer.Write(target.Id);
        writer.Write(target.SenderId);
        writer.WriteLengthCheckedString(target.SenderDisplayName ?? string.Empty);
        writer.Write((int)target.Type);
        writer.WriteLengthCheckedString(target.Title ?? string.Empty);
        writer.WriteLengthCheckedString(target.Content ?? string.Empty);
        writer.Write(target.TimeToSendUtc);
        writer.Write(target.ExpiredAtUtc);
        // The marker keeps a null Attachments list distinct from an empty one, because the list
        // encoding alone writes count 0 for both.
        bool tmpAttachments = target.Attachments is List<MT.Common.ServerItem>;
        writer.Write(tmpAttachments);
        if (tmpAttachments)
            Serialize(writer, target.Attachments as List<MT.Common.ServerItem>);
    }
}

}//end of namespace Protocol
