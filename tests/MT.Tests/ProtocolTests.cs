/*
 * Round-trips replies through a MessageSerializer loaded with MTSerializeRoutine. WriteRep
 * serializes a request into bytes with SerializeRep, and ReadRep turns the bytes back into a
 * request of the given type with DeserializeRep. The tests compare the fields that come back, and
 * they check that cut-short or inconsistent bytes give null rather than an object. Two further
 * tests cover parsing of CostumeItem unique keys and the TryProperty JSON reader extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using MT.Common;
using MT.Protocol;
using Newtonsoft.Json;
using Xunit;

namespace MT.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Each test builds its own serializer. Parse loads the routines from MTSerializeRoutine
        /// before anything is serialized.
        /// </summary>
        static MessageSerializer NewSerializer()
        {
            var serializer = new MessageSerializer();
            serializer.Parse(typeof(MTSerializeRoutine));
            return serializer;
        }

        static byte[] WriteRep(MessageSerializer serializer, RequestBase req)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The test fails at once if SerializeRep reports that it could not write the
                // request.
                Assert.True(serializer.SerializeRep(writer, req));
                // Flush pushes buffered bytes into the stream before ToArray copies them out.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns whatever DeserializeRep gives, which is null when the data is rejected, as the
        /// rejection tests expect.
        /// </summary>
        static RequestBase ReadRep(MessageSerializer serializer, byte[] bytes, Type type)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
                return serializer.DeserializeRep(reader, type);
        }

        /// <summary>
        /// Fills most sections of the reply with one row each. PayItems is left unset, and the test
        /// expects it to read back as null.
        /// </summary>
        static SyncReqV2 NewSyncReply()
        {
            var utc = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            var mail = new Mail
            {
                Id = 7,
                SenderId = 42,
                SenderDisplayName = "GM",
                Type = MailType.GMMail,
                Title = "t",
                Content = MailContent.Compensation,
                TimeToSendUtc = utc,
                ExpiredAtUtc = utc.AddDays(3),
            };
            // One coin attachment with a count of 300, checked after the round trip.
            mail.Attachments.Add(ServerItem.NewCoin(300));

            var payInfo = new InAppPayInfo { IsCoin2Bought = true };
            // The bought id is checked with Contains after reading back.
            payInfo.BoughtIds.Add("coin_2");

            return new SyncReqV2
            {
                LastPostReportId = 99,
                StageAdjustRows = new List<StageAdjustRow> { new StageAdjustRow { Id = "a1", StageNumber = 12, Turn = 25, ColorCount = 5, Objective1Count = 30, TestGroup = true } },
                StageFixRows = new List<StageFixRow> { new StageFixRow { Id = "Stage_012", Objective1Type = MT.Common.ObjectiveType.Color, Objective1Color = 2, Objective1Value = 40, Objective2Type = MT.Common.ObjectiveType.Box, Objective2Value = 8 } },
                EventInfos = new List<EventInfoRow> { new EventInfoRow { Id = "e1", Type = "ButterflyCollectingEvent", Begin = utc, End = utc.AddDays(7), Active = true } },
                SpecialOffers = new List<SpecialOfferRow> { new SpecialOfferRow { Id = "o1", Begin = utc, End = utc.AddDays(1), ProductId1 = "p1", ArgsForClient = "x=1", Active = true } },
                MainStageNumber = 12,
                MainStageLimit = 300,
                RepeatStageGroup = "Real",
                SnsId = "sns",
                Friends = new List<Friend> { new Friend { UserId = 5, Npsn = "1005", StageNumber = 30, ButterflyEventId = "e1", ButterflyCatchCount = 4, LastHeartSendingTime = utc } },
                Mails = new List<Mail> { mail },
                InAppPayInfo = payInfo,
                DailyRewardSolid = new DailyRewardSolid { LastFirstRewardDayNumber = 3, BasicRewardTable = BasicDailyRewardTable.B, Timestamp = utc },
            };
        }

        [Fact]
        public void SyncReplyReadsBackWhatWasWritten()
        {
            var serializer = NewSerializer();
            var sent = NewSyncReply();

            // IsType fails unless the read returns a SyncReqV2, then hands it back typed.
            var got = Assert.IsType<SyncReqV2>(ReadRep(serializer, WriteRep(serializer, sent), typeof(SyncReqV2)));

            Assert.Equal(99, got.LastPostReportId);
            // An unset list reads back as null, not as an empty list.
            Assert.Null(got.PayItems);
            Assert.Equal(12, got.MainStageNumber);
            Assert.Equal(300, got.MainStageLimit);
            Assert.Equal("Real", got.RepeatStageGroup);

            var adjust = Assert.Single(got.StageAdjustRows);
            Assert.Equal(("a1", 12, 25, 5, 30, true), (adjust.Id, adjust.StageNumber, adjust.Turn, adjust.ColorCount, adjust.Objective1Count, adjust.TestGroup));

            var fix = Assert.Single(got.StageFixRows);
            Assert.Equal(("Stage_012", MT.Common.ObjectiveType.Color, 40, MT.Common.ObjectiveType.Box, 8), (fix.Id, fix.Objective1Type, fix.Objective1Value, fix.Objective2Type, fix.Objective2Value));

            var evt = Assert.Single(got.EventInfos);
            Assert.Equal(sent.EventInfos[0].End, evt.End);
            // UtcEnd must equal End after the round trip.
            Assert.Equal(evt.End, evt.UtcEnd);

            Assert.Equal("p1", Assert.Single(got.SpecialOffers).ProductId1);
            Assert.Equal("1005", Assert.Single(got.Friends).Npsn);

            var mail = Assert.Single(got.Mails);
            Assert.Equal((7L, MailType.GMMail, MailContent.Compensation), (mail.Id, mail.Type, mail.Content));
            // The mail was given an ExpiredAtUtc, and after reading it counts as expirable.
            Assert.True(mail.IsExpirable);
            var coin = Assert.Single(mail.Attachments);
            Assert.Equal((ServerItemType.Coin, 300), (coin.Type, coin.Count));

            Assert.True(got.InAppPayInfo.IsCoin2Bought);
            Assert.Contains("coin_2", got.InAppPayInfo.BoughtIds);
            Assert.Equal(BasicDailyRewardTable.B, got.DailyRewardSolid.BasicRewardTable);
            Assert.Equal(sent.DailyRewardSolid.Timestamp, got.DailyRewardSolid.Timestamp);
        }

        [Fact]
        public void CostumeBackupReadsBackWhatWasWritten()
        {
            var serializer = NewSerializer();
            // Builds items from type/character/costume keys; one item is both worn and collected,
            // the other collected and seen.
            var jacket = CostumeItem.FromUniqueKey("Jacket/jamie/379");
            var hat = CostumeItem.FromUniqueKey("Cosmetic/jamie/WitchHat");
            var solid = new CostumeSolid();
            solid.WearCostumes["jamie"] = new Dictionary<CostumeItemType, CostumeItem> { { CostumeItemType.Jacket, jacket } };
            solid.CollectCostumes.Add(jacket);
            solid.CollectCostumes.Add(hat);
            solid.SeenCostumes["jamie"] = new HashSet<CostumeItem> { hat };

            var got = Assert.IsType<DownloadCostumeSolidReq>(ReadRep(serializer, WriteRep(serializer, new DownloadCostumeSolidReq { Solid = solid }), typeof(DownloadCostumeSolidReq)));

            Assert.Equal(jacket, got.Solid.WearCostumes["jamie"][CostumeItemType.Jacket]);
            // SetEquals compares the collected costumes without regard to order.
            Assert.True(got.Solid.CollectCostumes.SetEquals(new[] { hat, jacket }));
            Assert.Contains(hat, got.Solid.SeenCostumes["jamie"]);
        }

        [Fact]
        public void TruncatedReplyIsRejected()
        {
            var serializer = NewSerializer();
            var bytes = WriteRep(serializer, NewSyncReply());

            // Dropping the last 5 bytes must make the read return null instead of a partly filled
            // object.
            Assert.Null(ReadRep(serializer, bytes[..(bytes.Length - 5)], typeof(SyncReqV2)));
        }

        [Fact]
        public void ListCountBeyondTheDataIsRejected()
        {
            var serializer = NewSerializer();
            // ends with: friends exist, friend count 0, no mails, no pay info, no daily reward
            var bytes = WriteRep(serializer, new SyncReqV2 { Friends = new List<Friend>() });
            // Unchanged bytes read back as an empty friends list, the baseline for the corrupted
            // read.
            Assert.Empty(((SyncReqV2)ReadRep(serializer, bytes, typeof(SyncReqV2))).Friends);

            // Overwrites a byte of the friend count so that it claims far more friends than the
            // bytes that remain. The reader must then return null rather than read on.
            bytes[bytes.Length - 4] = 100;

            Assert.Null(ReadRep(serializer, bytes, typeof(SyncReqV2)));
        }

        /// <summary>
        /// Three-part keys give their type, character and costume. A two-part key, an unknown type
        /// word and an empty string give Unknown with null parts.
        /// </summary>
        [Theory]
        [InlineData("Pants/jerome/383", CostumeItemType.Pants, "jerome", "383")]
        [InlineData("Cosmetic/jamie/PumpkinMask", CostumeItemType.Cosmetic, "jamie", "PumpkinMask")]
        [InlineData("Jacket/jamie", CostumeItemType.Unknown, null, null)]
        [InlineData("Hat/jamie/1", CostumeItemType.Unknown, null, null)]
        [InlineData("", CostumeItemType.Unknown, null, null)]
        public void CostumeUniqueKeyIsParsed(string key, CostumeItemType type, string characterId, string costumeId)
        {
            var item = CostumeItem.FromUniqueKey(key);

            Assert.Equal((type, characterId, costumeId), (item.ItemType, item.CharacterId, item.CostumeId));
            // GetUniqueKey is checked to rebuild the same key only for keys that parsed to a known
            // type.
            if (type != CostumeItemType.Unknown)
                Assert.Equal(key, item.GetUniqueKey());
        }

        // Save data (BasicStorage reads "ShownMailIds" this way) whose list property holds null:
        // the properties after it must still be read.
        [Fact]
        public void NullListPropertyDoesNotHideTheNextProperty()
        {
            var json = "{\"ShownMailIds\":null,\"IsLocalPushEnabled\":false}";
            using (var r = new JsonTextReader(new StringReader(json)))
            {
                r.Read();
                r.StartObject();
                // Starts with one id so the test can see that a null property empties the set.
                var ids = new HashSet<long> { 1 };
                // Returns false for the null value, and the reader must still land on the next
                // property.
                Assert.False(r.TryProperty("ShownMailIds", ids));
                Assert.Empty(ids);
                // The stored false is read even though true is passed as the third argument.
                Assert.True(r.TryProperty("IsLocalPushEnabled", out bool enabled, true));
                Assert.False(enabled);
                r.EndObject();
            }
        }
    }
}
