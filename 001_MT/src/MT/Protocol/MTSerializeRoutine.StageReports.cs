/*
 * Converts stage, item, star, costume and story report messages to and from a binary stream, with
 * one overload per message type picked by the static type of the target argument. Most types have
 * three groups of routines. A full Serialize/Deserialize pair writes every field. A Req pair
 * carries the flag, the filter, PostReportId, TimestampUtc and the client-side fields. A Rep pair
 * carries the flag, the filter and the totals filled in by the other side. MergeRequestReply then
 * copies the reply's FlagValue and totals onto the original request object. The stream has no
 * field tags, so each reader must consume fields in exactly its writer's order, and nullable
 * members are preceded by a boolean presence byte.
 */
using System.IO;
using Melvezo;

namespace MT.Protocol
{
    public partial class MTSerializeRoutine : ITagSerializeRoutine
    {
        #region StageStartedReqV2

        // Deserialize: 서버에서 받은 데이터를 객체로 변환 (읽기만)
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, StageStartedReqV2 target)
        {
            // The passed-in target is thrown away and replaced with a fresh object. The parameter
            // only selects this overload, so callers must use the returned value, which they need
            // to cast back from RequestBase.
            target = new StageStartedReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            // A presence byte comes before Filter. The string is read only when that byte is true;
            // otherwise Filter keeps whatever the new object was constructed with.
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            // In the request form, PostReportId and TimestampUtc come straight after the filter,
            // not at the end as in the full forms. This is the same sequence StageStartedReqV3's
            // SerializeReq writes.
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            // Enums travel as Int32. Casting an unknown number succeeds without error and yields
            // an undefined StageKind value, so range checks, if needed, belong to the caller.
            target.Kind = (StageKind)reader.ReadInt32();
            target.StageNumber = reader.ReadInt32();
            target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            bool hasUsedItems = reader.ReadBoolean();
            if (hasUsedItems)
            {
                // target.UsedItems is passed only so that overload resolution picks the
                // deserializer for that field's static type. The nested call builds and returns
                // its own object, which replaces the field.
                target.UsedItems = Deserialize(reader, target.UsedItems);
            }
            bool hasAppliedItems = reader.ReadBoolean();
            if (hasAppliedItems)
            {
                target.AppliedItems = Deserialize(reader, target.AppliedItems);
            }
            // The request form ends with the heart fields. TotalItems belongs to the reply and is
            // read by DeserializeRep.
            target.HeartCount = reader.ReadInt32();
            target.IsInfiniteHeart = reader.ReadBoolean();
            return target;
        }

        /// <summary>
        /// Reply form: only the flag, the filter and TotalItems come back. The returned object
        /// holds constructor defaults for every stage field and is meant to be merged into the
        /// request with MergeRequestReply.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, StageStartedReqV2 target)
        {
            target = new StageStartedReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            // TotalItems has its own presence byte. When the byte is false, nothing more is read
            // and the field is left as constructed.
            bool isTotalItemsNotNull = reader.ReadBoolean();
            if(isTotalItemsNotNull)
            {
                target.TotalItems = Deserialize(reader, target.TotalItems);
            }
            return target;
        }

        /// <summary>
        /// Copies the reply's FlagValue and TotalItems onto the request so that one object holds
        /// both sides. The reply's Filter is not copied, and the request's stage, item and heart
        /// fields are left as they were.
        /// </summary>
        public static void MergeRequestReply(StageStartedReqV2 req, StageStartedReqV2 rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }

        #region StageStartedReqV3

        // --- 직렬화 함수 ---
        // 이 함수는 StageStartedReqV3 객체를 서버에 전송할 바이트 배열로 변환합니다.
        public static void Serialize(System.IO.BinaryWriter writer, StageStartedReqV3 target)
        {
            // The full form writes every field, totals included, with PostReportId and
            // TimestampUtc last. Deserialize for StageStartedReqV3 must read in exactly this
            // order.
            writer.Write((int)target.FlagValue); // FlagValue: 서버와의 통신 플래그
            // `is string` is false for null, so a null Filter produces a single false byte and no
            // string bytes. BinaryWriter.Write(string) would throw on null.
            bool isFilterNotNull = target.Filter is string; // Filter 필드 null 여부 체크
            writer.Write(isFilterNotNull); // null 여부 먼저 기록
            if(isFilterNotNull)
            {
                // BinaryWriter writes a 7-bit length prefix followed by the encoded characters.
                // For example, a two-letter ASCII filter under UTF-8 costs 1 + 2 = 3 bytes after
                // the presence byte.
                writer.Write(target.Filter as string); // Filter 필드: 필터 정보
            }
            writer.Write((int)target.Kind); // Kind: 스테이지 종류
            writer.Write(target.StageNumber); // StageNumber: 스테이지 번호
            writer.Write((int)target.Partner); // Partner: 파트너 캐릭터
            bool hasUsedItems = !(target.UsedItems == null); // UsedItems 필드 null 여부 체크
            writer.Write(hasUsedItems); // null 여부 먼저 기록
            if (hasUsedItems)
            {
                // Item data is written by the overload for UsedItems' type, after its presence
                // byte. A null UsedItems costs exactly one false byte.
                Serialize(writer, target.UsedItems); // UsedItems 필드: 사용한 아이템 정보
            }
            bool hasAppliedItems = !(target.AppliedItems == null); // AppliedItems 필드 null 여부 체크
            writer.Write(hasAppliedItems); // null 여부 먼저 기록
            if (hasAppliedItems)
            {
                Serialize(writer, target.AppliedItems); // AppliedItems 필드: 적용한 아이템 정보
            }
            writer.Write(target.HeartCount); // HeartCount: 하트 개수
            writer.Write(target.IsInfiniteHeart); // IsInfiniteHeart: 무한 하트 여부
            // In the full form, TotalItems sits between the heart fields and PostReportId. Its
            // presence byte lets a null total be sent without breaking the layout.
            bool hasTotalItems = !(target.TotalItems == null); // TotalItems 필드 null 여부 체크
            writer.Write(hasTotalItems); // null 여부 먼저 기록
            if (hasTotalItems)
            {
                Serialize(writer, target.TotalItems); // TotalItems 필드: 총 아이템 정보
            }
            // Request metadata closes the full form, whereas SerializeReq writes it right after
            // the filter. A stream from one writer therefore cannot be read by the other's reader.
            writer.Write(target.PostReportId); // PostReportId: 보고서 ID
            writer.Write(target.TimestampUtc); // TimestampUtc: UTC 타임스탬프
        }
        #endregion

        #region StageStartedReqV3 - 역직렬화 함수
        // --- 역직렬화 함수 ---
        // 이 함수는 서버로부터 받은 바이트 배열을 StageStartedReqV3 객체로 변환합니다.
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, StageStartedReqV3 target)
        {
            // As in every deserializer here, the argument is replaced by a new instance, and the
            // caller receives the result typed as MessageCore.
            target = new StageStartedReqV3();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString(); // Filter
            }
            target.Kind = (StageKind)reader.ReadInt32(); // Kind
            target.StageNumber = reader.ReadInt32(); // StageNumber
            target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            bool hasUsedItems = reader.ReadBoolean();
            if (hasUsedItems)
            {
                target.UsedItems = Deserialize(reader, target.UsedItems); // UsedItems
            }
            bool hasAppliedItems = reader.ReadBoolean();
            if (hasAppliedItems)
            {
                target.AppliedItems = Deserialize(reader, target.AppliedItems); // AppliedItems
            }
            target.HeartCount = reader.ReadInt32(); // HeartCount
            target.IsInfiniteHeart = reader.ReadBoolean(); // IsInfiniteHeart
            // The TotalItems presence byte is read at the same point where Serialize wrote it,
            // after IsInfiniteHeart and before PostReportId.
            bool hasTotalItems = reader.ReadBoolean();
            if (hasTotalItems)
            {
                target.TotalItems = Deserialize(reader, target.TotalItems); // TotalItems
            }
            target.PostReportId = reader.ReadInt64(); // PostReportId
            target.TimestampUtc = reader.ReadDateTime(); // TimestampUtc
            return target;
        }
        #endregion

        #region StageStartedReqV3 - 작성자 편의 SerializeReq/Rep 래퍼
        /// <summary>
        /// Request form for V3: flag and filter, then PostReportId and TimestampUtc, then stage,
        /// partner, item and heart data. TotalItems is left out and travels in SerializeRep;
        /// DeserializeReq reads this layout.
        /// </summary>
        public static void SerializeReq(System.IO.BinaryWriter writer, StageStartedReqV3 target)
        {
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string; // Filter null 체크
            writer.Write(isFilterNotNull); // null 여부 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter
            }
            // Writing the report metadata early keeps the request layout identical to what
            // DeserializeReq for both StageStartedReqV2 and StageStartedReqV3 expects.
            writer.Write(target.PostReportId); // PostReportId
            writer.Write(target.TimestampUtc); // TimestampUtc
            writer.Write((int)target.Kind); // Kind
            writer.Write(target.StageNumber); // StageNumber
            writer.Write((int)target.Partner); // Partner
            // The same presence-byte scheme as the full form, so null item collections are allowed
            // in requests.
            bool hasUsedItems = !(target.UsedItems == null); // UsedItems null 체크
            writer.Write(hasUsedItems); // null 여부 기록
            if (hasUsedItems)
            {
                Serialize(writer, target.UsedItems); // UsedItems
            }
            bool hasAppliedItems = !(target.AppliedItems == null); // AppliedItems null 체크
            writer.Write(hasAppliedItems); // null 여부 기록
            if (hasAppliedItems)
            {
                Serialize(writer, target.AppliedItems); // AppliedItems
            }
            writer.Write(target.HeartCount); // HeartCount
            writer.Write(target.IsInfiniteHeart); // IsInfiniteHeart
        }

        /// <summary>
        /// Reply form for V3: flag, filter and TotalItems only. With a null filter and null
        /// TotalItems it is 4 + 1 + 1 = 6 bytes.
        /// </summary>
        public static void SerializeRep(System.IO.BinaryWriter writer, StageStartedReqV3 target)
        {
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string; // Filter null 체크
            writer.Write(isFilterNotNull); // null 여부 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter
            }
            bool hasTotalItems = !(target.TotalItems == null); // TotalItems null 체크
            writer.Write(hasTotalItems); // null 여부 기록
            if (hasTotalItems)
            {
                Serialize(writer, target.TotalItems); // TotalItems
            }
        }

        /// <summary>
        /// Mirrors SerializeReq for V3. Feeding it a full-form stream would misalign right after
        /// the filter, because the 8 bytes taken as PostReportId would really be the Kind and
        /// StageNumber integers.
        /// </summary>
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, StageStartedReqV3 target)
        {
            target = new StageStartedReqV3();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();

            // Stage data follows the timestamp, in the order SerializeReq wrote Kind, StageNumber
            // and Partner.
            target.Kind = (StageKind)reader.ReadInt32();
            target.StageNumber = reader.ReadInt32();
        
            target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            
            bool hasUsedItems = reader.ReadBoolean();
            if (hasUsedItems)
            {
                target.UsedItems = Deserialize(reader, target.UsedItems); // UsedItems
            }
            bool hasAppliedItems = reader.ReadBoolean();
            if (hasAppliedItems)
            {
                target.AppliedItems = Deserialize(reader, target.AppliedItems); // AppliedItems
            }
            // The heart fields end the request. No TotalItems presence byte is read here, matching
            // SerializeReq, which never writes one.
            target.HeartCount = reader.ReadInt32(); // HeartCount
            target.IsInfiniteHeart = reader.ReadBoolean(); // IsInfiniteHeart
            
            return target;
        }
        #endregion

        #region StageStartedReqV3 - 역직렬화 - 응답
        /// <summary>
        /// Mirrors SerializeRep for V3: flag, filter, then an optional TotalItems. All request-side
        /// fields stay at constructor defaults.
        /// </summary>
        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, StageStartedReqV3 target)
        {
            target = new StageStartedReqV3();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            bool isTotalItemsNotNull = reader.ReadBoolean();
            if(isTotalItemsNotNull)
            {
                target.TotalItems = Deserialize(reader, target.TotalItems);
            }
            return target;
        }

        /// <summary>
        /// Pulls the server-side FlagValue and TotalItems from the reply into the request object.
        /// Everything else in req, including its Filter, is kept.
        /// </summary>
        public static void MergeRequestReply(StageStartedReqV3 req, StageStartedReqV3 rep)
        {
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }
        #endregion

        #endregion
        #region ItemUsedReq

        #region ItemUsedReq
        // 이 함수는 ItemUsedReq 객체를 서버에 전송할 바이트 배열로 변환합니다.
        public static void Serialize(System.IO.BinaryWriter writer, ItemUsedReq target)
        {
            // The full form for ItemUsedReq writes flag, filter, UsedItems, TotalItems, then
            // PostReportId and TimestampUtc. The Deserialize overload for ItemUsedReq reads the
            // same sequence.
            writer.Write((int)target.FlagValue); // FlagValue: 서버와의 통신 플래그
            bool isFilterNotNull = target.Filter is string; // Filter 필드 null 여부 체크
            writer.Write(isFilterNotNull); // null 여부 먼저 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter 필드: 필터 정보
            }
            // Both item collections are optional and are each guarded by their own presence byte,
            // so any combination of null and non-null fields is valid.
            bool hasUsedItems = !(target.UsedItems == null); // UsedItems 필드 null 여부 체크
            writer.Write(hasUsedItems);
            if (hasUsedItems)
            {
                Serialize(writer, target.UsedItems); // UsedItems 필드: 사용한 아이템 정보
            }
            bool hasTotalItems = !(target.TotalItems == null); // TotalItems 필드 null 여부 체크
            writer.Write(hasTotalItems);
            if (hasTotalItems)
            {
                Serialize(writer, target.TotalItems); // TotalItems 필드: 총 아이템 정보
            }
            // Report metadata goes last in the full form, unlike in SerializeReq, where it follows
            // the filter.
            writer.Write(target.PostReportId); // PostReportId: 보고서 ID
            writer.Write(target.TimestampUtc); // TimestampUtc: UTC 타임스탬프
        }
        #endregion

        #region ItemUsedReq - 역직렬화
        // 이 함수는 서버로부터 받은 바이트 배열을 ItemUsedReq 객체로 변환합니다.
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, ItemUsedReq target)
        {
            // Fresh instance; the incoming target only drives overload choice. Nested item objects
            // are built by their own Deserialize overloads.
            target = new ItemUsedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString(); // Filter
            }
            // The presence bytes are read in the same order they were written: UsedItems first,
            // then TotalItems.
            bool hasUsedItems = reader.ReadBoolean();
            if (hasUsedItems)
            {
                target.UsedItems = Deserialize(reader, target.UsedItems); // UsedItems
            }
            bool hasTotalItems = reader.ReadBoolean();
            if (hasTotalItems)
            {
                target.TotalItems = Deserialize(reader, target.TotalItems); // TotalItems
            }
            target.PostReportId = reader.ReadInt64(); // PostReportId
            target.TimestampUtc = reader.ReadDateTime(); // TimestampUtc
            return target;
        }
        #endregion

        #region ItemUsedReq - 요청/응답 분리 작성자 편의 함수
        public static void SerializeReq(System.IO.BinaryWriter writer, ItemUsedReq target)
        {
            // Request form: flag, filter, PostReportId, TimestampUtc, then an optional UsedItems.
            // Because TotalItems is omitted, DeserializeReq reads nothing past UsedItems.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.PostReportId); // PostReportId
            writer.Write(target.TimestampUtc); // TimestampUtc
            bool hasUsedItems = !(target.UsedItems == null);
            writer.Write(hasUsedItems);
            if (hasUsedItems)
            {
                Serialize(writer, target.UsedItems); // UsedItems
            }
            // TotalItems는 요청에서 제외 (응답으로 받음)
        }

        public static void SerializeRep(System.IO.BinaryWriter writer, ItemUsedReq target)
        {
            // Reply form: flag, filter and an optional TotalItems, the counterpart of
            // DeserializeRep for ItemUsedReq.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            bool hasTotalItems = !(target.TotalItems == null);
            writer.Write(hasTotalItems);
            if (hasTotalItems)
            {
                Serialize(writer, target.TotalItems); // TotalItems
            }
        }

        // 퍼블릭 분리 역직렬화 함수
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, ItemUsedReq target)
        {
            // Mirrors SerializeReq: the metadata is read before UsedItems. The returned object has
            // no TotalItems from the stream until a reply is merged in.
            target = new ItemUsedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            bool hasUsedItems = reader.ReadBoolean();
            if (hasUsedItems)
            {
                target.UsedItems = Deserialize(reader, target.UsedItems); // UsedItems
            }
            return target;
        }

        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, ItemUsedReq target)
        {
            // Mirrors SerializeRep. The resulting object carries only FlagValue, Filter and
            // TotalItems and is meant for MergeRequestReply.
            target = new ItemUsedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            bool hasTotalItems = reader.ReadBoolean();
            if (hasTotalItems)
            {
                target.TotalItems = Deserialize(reader, target.TotalItems);
            }
            return target;
        }

        public static void MergeRequestReply(ItemUsedReq req, ItemUsedReq rep)
        {
            // Only FlagValue and TotalItems move from reply to request. UsedItems and the report
            // metadata of req are kept unchanged.
            req.FlagValue = rep.FlagValue;
            req.TotalItems = rep.TotalItems;
        }
        #endregion
        #endregion
        #region StagePlayResultReq

        #region StagePlayResultReq - 직렬화
        public static void Serialize(System.IO.BinaryWriter writer, StagePlayResultReq target)
        {
            // The full form for StagePlayResultReq has no nested objects; Filter is its only
            // optional part. The order is stage, play outcome, hearts, totals, then metadata.
            writer.Write((int)target.FlagValue); // FlagValue: 서버와의 통신 플래그
            bool isFilterNotNull = target.Filter is string; // Filter 필드 null 여부 체크
            writer.Write(isFilterNotNull); // null 여부 먼저 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter 필드: 필터 정보
            }
            writer.Write((int)target.Kind); // Kind: 스테이지 종류
            writer.Write(target.StageNumber); // StageNumber: 스테이지 번호
            writer.Write((int)target.Partner); // Partner: 파트너 캐릭터

            // The outcome fields follow Partner. Deserialize reads the two flags as booleans and
            // the turn and coin values as Int32, so the writer's field types must stay in step
            // with those reads.
            writer.Write(target.IsCleared); // IsCleared: 스테이지 클리어 여부
            writer.Write(target.IsGiveUp); // IsGiveUp: 포기 여부
            writer.Write(target.TurnUsed); // TurnUsed: 사용한 턴 수
            writer.Write(target.TurnLeft); // TurnLeft: 남은 턴 수
            writer.Write(target.RewardCoin); // RewardCoin: 획득한 코인 수
            writer.Write(target.HeartCount); // HeartCount: 하트 개수
            writer.Write(target.IsInfiniteHeart); // IsInfiniteHeart: 무한 하트 여부

            // The totals appear in the full form, but in the split forms they are reply-only
            // fields sent by SerializeRep.
            writer.Write(target.TotalCoinCount); // TotalCoinCount: 총 코인 수
            writer.Write(target.TotalStarCount); // TotalStarCount: 총 별 수
            writer.Write(target.PostReportId); // PostReportId: 보고서 ID
            writer.Write(target.TimestampUtc); // TimestampUtc: UTC 타임스탬프
        }
        #endregion
        #region StagePlayResultReq - 역직렬화
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, StagePlayResultReq target)
        {
            // Reads the full form in Serialize's order. A single misplaced read would shift every
            // later field, since nothing in the stream marks field boundaries.
            target = new StagePlayResultReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString(); // Filter
            }
            target.Kind = (StageKind)reader.ReadInt32(); // Kind
            target.StageNumber = reader.ReadInt32(); // StageNumber
            target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            target.IsCleared = reader.ReadBoolean(); // IsCleared
            target.IsGiveUp = reader.ReadBoolean(); // IsGiveUp
            target.TurnUsed = reader.ReadInt32(); // TurnUsed
            target.TurnLeft = reader.ReadInt32(); // TurnLeft
            target.RewardCoin = reader.ReadInt32(); // RewardCoin
            target.HeartCount = reader.ReadInt32(); // HeartCount
            target.IsInfiniteHeart = reader.ReadBoolean(); // IsInfiniteHeart
            target.TotalCoinCount = reader.ReadInt32(); // TotalCoinCount
            target.TotalStarCount = reader.ReadInt32(); // TotalStarCount
            target.PostReportId = reader.ReadInt64(); // PostReportId
            target.TimestampUtc = reader.ReadDateTime(); // TimestampUtc
            return target;
        }
        #endregion

        #region StagePlayResultReq - 요청/응답
        public static void SerializeReq(System.IO.BinaryWriter writer, StagePlayResultReq target)
        {
            // Request form: flag, filter, PostReportId and TimestampUtc, then the stage and
            // outcome fields through IsInfiniteHeart. The totals are left for the reply.
            writer.Write((int)target.FlagValue);
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.PostReportId); // (Req 경로)
            writer.Write(target.TimestampUtc); // (Req 경로)
            writer.Write((int)target.Kind);
            writer.Write(target.StageNumber);
            writer.Write((int)target.Partner);
            writer.Write(target.IsCleared);
            writer.Write(target.IsGiveUp);
            writer.Write(target.TurnUsed);
            writer.Write(target.TurnLeft);
            writer.Write(target.RewardCoin);
            writer.Write(target.HeartCount);
            writer.Write(target.IsInfiniteHeart);
        }

        public static void SerializeRep(System.IO.BinaryWriter writer, StagePlayResultReq target)
        {
            // Reply form: two counts after the filter. DeserializeRep reads them as two Int32
            // values, so with no filter the reply is 4 + 1 + 4 + 4 = 13 bytes.
            writer.Write((int)target.FlagValue);
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            
            writer.Write(target.TotalCoinCount);
            writer.Write(target.TotalStarCount);
        }

        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, StagePlayResultReq target)
        {
            // Mirrors SerializeReq for StagePlayResultReq. TotalCoinCount and TotalStarCount stay
            // at their defaults until MergeRequestReply copies them in.
            target = new StagePlayResultReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.Kind = (StageKind)reader.ReadInt32();
            target.StageNumber = reader.ReadInt32();
        
            target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            target.IsCleared = reader.ReadBoolean();
            target.IsGiveUp = reader.ReadBoolean();
            target.TurnUsed = reader.ReadInt32();
            target.TurnLeft = reader.ReadInt32();
            target.RewardCoin = reader.ReadInt32();
            target.HeartCount = reader.ReadInt32();
            target.IsInfiniteHeart = reader.ReadBoolean();
            // TotalCoinCount, TotalStarCount는 응답에서 읽어옴
            return target;
        }

    public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, StagePlayResultReq target)
        {
            // Mirrors SerializeRep: after the filter it reads exactly two Int32 counts, in the
            // order coin then star.
            target = new StagePlayResultReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }

            target.TotalCoinCount = reader.ReadInt32();
            target.TotalStarCount = reader.ReadInt32();
            return target;
        }

        // MergeRequestReply: 응답을 기존 리퀘스트 객체에 병합
        public static void MergeRequestReply(StagePlayResultReq req, StagePlayResultReq rep)
        {
            // The reply's FlagValue and both totals overwrite req's values, while req's stage and
            // outcome fields stay as sent.
            req.FlagValue = rep.FlagValue;
            req.TotalCoinCount = rep.TotalCoinCount;
            req.TotalStarCount = rep.TotalStarCount;
        }
        #endregion
        #endregion
        #region StagePlayResultReqV2

        #region StagePlayResultReqV2 - 직렬화
        public static void Serialize(System.IO.BinaryWriter writer, StagePlayResultReqV2 target)
        {
            // V2 extends StagePlayResultReq with IsHardStage after StageNumber, ObjectiveProgress
            // and ContinueCount after RewardCoin, and TotalEventTicketCount after TotalStarCount.
            // For that reason, the V1 and V2 layouts cannot be read with each other's routines.
            writer.Write((int)target.FlagValue);
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write((int)target.Kind);
            writer.Write(target.StageNumber);
            // IsHardStage sits between StageNumber and Partner, so every reader of V2 must take a
            // boolean at this point.
            writer.Write(target.IsHardStage); // 추가된 필드
            writer.Write((int)target.Partner);
            writer.Write(target.IsCleared);
            writer.Write(target.IsGiveUp);
            writer.Write(target.TurnUsed);
            writer.Write(target.TurnLeft);
            writer.Write(target.RewardCoin);
            // ObjectiveProgress is read back with ReadSingle, a 4-byte float, while ContinueCount
            // is read with ReadInt32.
            writer.Write(target.ObjectiveProgress); // 추가된 필드
            writer.Write(target.ContinueCount);    // 추가된 필드
            writer.Write(target.HeartCount);
            writer.Write(target.IsInfiniteHeart);
            writer.Write(target.TotalCoinCount);
            writer.Write(target.TotalStarCount);
            // The third total is new in V2. Deserialize reads it right after TotalStarCount.
            writer.Write(target.TotalEventTicketCount);
            writer.Write(target.PostReportId);
            writer.Write(target.TimestampUtc);
        }
        #endregion

        #region StagePlayResultReqV2 - 역직렬화
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, StagePlayResultReqV2 target)
        {
            // Reads the full V2 form. Its order matches Serialize field for field, including the
            // three fields added in V2.
            target = new StagePlayResultReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.Kind = (StageKind)reader.ReadInt32();
            target.StageNumber = reader.ReadInt32();
            // A boolean here, not in V1's reader, is what separates the two formats' byte
            // positions from StageNumber onward.
            target.IsHardStage = reader.ReadBoolean(); // 추가
            target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            target.IsCleared = reader.ReadBoolean();
            target.IsGiveUp = reader.ReadBoolean();
            target.TurnUsed = reader.ReadInt32();
            target.TurnLeft = reader.ReadInt32();
            target.RewardCoin = reader.ReadInt32();
            target.ObjectiveProgress = reader.ReadSingle(); // 추가
            target.ContinueCount = reader.ReadInt32();     // 추가
            target.HeartCount = reader.ReadInt32();
            target.IsInfiniteHeart = reader.ReadBoolean();
            target.TotalCoinCount = reader.ReadInt32();
            target.TotalStarCount = reader.ReadInt32();
            target.TotalEventTicketCount = reader.ReadInt32();
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            return target;
        }
        #endregion

        #region StagePlayResultReqV2 - 직렬화(요청/응답)
        public static void SerializeReq(System.IO.BinaryWriter writer, StagePlayResultReqV2 target)
        {
            // V2 request form: metadata after the filter, then all stage and outcome fields,
            // including the three added in V2, up to IsInfiniteHeart.
            writer.Write((int)target.FlagValue);
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.PostReportId);
            writer.Write(target.TimestampUtc);
            writer.Write((int)target.Kind);
            writer.Write(target.StageNumber);
            writer.Write(target.IsHardStage); // 추가
            writer.Write((int)target.Partner);
            writer.Write(target.IsCleared);
            writer.Write(target.IsGiveUp);
            writer.Write(target.TurnUsed);
            writer.Write(target.TurnLeft);
            writer.Write(target.RewardCoin);
            writer.Write(target.ObjectiveProgress); // 추가
            writer.Write(target.ContinueCount);    // 추가
            writer.Write(target.HeartCount);
            writer.Write(target.IsInfiniteHeart);
        }

        public static void SerializeRep(System.IO.BinaryWriter writer, StagePlayResultReqV2 target)
        {
            // V2 reply form: three counts after the filter. When read back as Int32 values with no
            // filter, this is 4 + 1 + 12 = 17 bytes.
            writer.Write((int)target.FlagValue);
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.TotalCoinCount);
            writer.Write(target.TotalStarCount);
            writer.Write(target.TotalEventTicketCount);
        }
        #endregion

        #region StagePlayResultReqV2 - 역직렬화(요청/응답)
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, StagePlayResultReqV2 target)
        {
            // Mirrors SerializeReq for V2. The reads of IsHardStage, ObjectiveProgress and
            // ContinueCount must stay at the same positions as in the writer.
            target = new StagePlayResultReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.Kind = (StageKind)reader.ReadInt32();
            target.StageNumber = reader.ReadInt32();
            target.IsHardStage = reader.ReadBoolean(); // 추가
        
    target.Partner = (MT.Common.PartnerCharacter)reader.ReadInt32();
            target.IsCleared = reader.ReadBoolean();
            target.IsGiveUp = reader.ReadBoolean();
            target.TurnUsed = reader.ReadInt32();
            target.TurnLeft = reader.ReadInt32();
            target.RewardCoin = reader.ReadInt32();
            target.ObjectiveProgress = reader.ReadSingle(); // 추가
            target.ContinueCount = reader.ReadInt32();     // 추가
            target.HeartCount = reader.ReadInt32();
            target.IsInfiniteHeart = reader.ReadBoolean();
            return target;
        }

        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, StagePlayResultReqV2 target)
        {
            // Mirrors SerializeRep for V2, reading coin, star and event-ticket totals in that
            // order.
            target = new StagePlayResultReqV2();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.TotalCoinCount = reader.ReadInt32();
            target.TotalStarCount = reader.ReadInt32();
            target.TotalEventTicketCount = reader.ReadInt32();
            return target;
        }
        #endregion

        #region StagePlayResultReqV2 - 병합
        public static void MergeRequestReply(StagePlayResultReqV2 req, StagePlayResultReqV2 rep)
        {
            // Copies the flag and all three totals from the reply; the request keeps its own stage
            // and outcome data.
            req.FlagValue = rep.FlagValue;
            req.TotalCoinCount = rep.TotalCoinCount;
            req.TotalStarCount = rep.TotalStarCount;
            req.TotalEventTicketCount = rep.TotalEventTicketCount;
        }
        #endregion
        #endregion
        #region StarUsedReq Serialize

        #region StarUsedReq
        // 이 함수는 StarUsedReq 객체를 서버에 전송할 바이트 배열로 변환합니다.
        public static void Serialize(System.IO.BinaryWriter writer, StarUsedReq target)
        {
            // The full form for StarUsedReq is flag, filter, the used and total star counts, then
            // the report metadata. There are no other optional members.
            writer.Write((int)target.FlagValue); // FlagValue: 서버와의 통신 플래그
            bool isFilterNotNull = target.Filter is string; // Filter 필드 null 여부 체크
            writer.Write(isFilterNotNull); // null 여부 먼저 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter 필드: 필터 정보
            }
            writer.Write(target.UsedStarCount); // UsedStarCount: 사용한 별 개수
            writer.Write(target.TotalStarCount); // TotalStarCount: 총 별 개수
            writer.Write(target.PostReportId); // PostReportId: 보고서 ID
            writer.Write(target.TimestampUtc); // TimestampUtc: UTC 타임스탬프
        }
        #endregion

        #region StarUsedReq - 역직렬화
        // 이 함수는 서버로부터 받은 바이트 배열을 StarUsedReq 객체로 변환합니다.
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, StarUsedReq target)
        {
            // Reads the full StarUsedReq form in Serialize's order, with both counts read as
            // Int32.
            target = new StarUsedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString(); // Filter
            }
            target.UsedStarCount = reader.ReadInt32(); // UsedStarCount
            target.TotalStarCount = reader.ReadInt32(); // TotalStarCount
            target.PostReportId = reader.ReadInt64(); // PostReportId
            target.TimestampUtc = reader.ReadDateTime(); // TimestampUtc
            return target;
        }
        #endregion

        #region 요청/응답 분리 작성자 편의 함수
        public static void SerializeReq(System.IO.BinaryWriter writer, StarUsedReq target)
        {
            // Request form: flag, filter, PostReportId and TimestampUtc, then UsedStarCount as the
            // only payload.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.PostReportId); // PostReportId
            writer.Write(target.TimestampUtc); // TimestampUtc
            writer.Write(target.UsedStarCount); // UsedStarCount
            // TotalStarCount는 요청에서 제외 (응답으로 받음)
        }

        public static void SerializeRep(System.IO.BinaryWriter writer, StarUsedReq target)
        {
            // Reply form: TotalStarCount alone after the filter. With no filter and a 4-byte
            // count, as DeserializeRep reads it, this is 4 + 1 + 4 = 9 bytes.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.TotalStarCount); // TotalStarCount
        }

        // 퍼블릭 분리 역직렬화 함수
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, StarUsedReq target)
        {
            // Mirrors SerializeReq for StarUsedReq; TotalStarCount is not in the request stream.
            target = new StarUsedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.UsedStarCount = reader.ReadInt32(); // UsedStarCount
            return target;
        }

        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, StarUsedReq target)
        {
            // Mirrors SerializeRep: only FlagValue, Filter and TotalStarCount are set from the
            // stream.
            target = new StarUsedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.TotalStarCount = reader.ReadInt32(); // TotalStarCount
            return target;
        }

        public static void MergeRequestReply(StarUsedReq req, StarUsedReq rep)
        {
            // Merges the server's flag and resulting star total into the request; UsedStarCount
            // and the metadata keep req's values.
            req.FlagValue = rep.FlagValue;
            req.TotalStarCount = rep.TotalStarCount;
        }
        #endregion
        #endregion

        #region CostumeBoughtReq

        #region CostumeBoughtReq
        // 이 함수는 CostumeBoughtReq 객체를 서버에 전송할 바이트 배열로 변환합니다.
        public static void Serialize(System.IO.BinaryWriter writer, CostumeBoughtReq target)
        {
            // The full form for CostumeBoughtReq: flag, filter, CostumeKey, the two costs, the two
            // totals, then PostReportId and TimestampUtc.
            writer.Write((int)target.FlagValue); // FlagValue: 서버와의 통신 플래그
            bool isFilterNotNull = target.Filter is string; // Filter 필드 null 여부 체크
            writer.Write(isFilterNotNull); // null 여부 먼저 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter 필드: 필터 정보
            }
            // CostumeKey has no presence byte. Null is turned into an empty string by `??` before
            // WriteLengthCheckedString, so a null key and an empty key produce the same bytes.
            writer.WriteLengthCheckedString(target.CostumeKey ?? string.Empty); // CostumeKey: 의상 키
            writer.Write(target.CoinCost); // CoinCost: 코인 비용
            writer.Write(target.EventTicketCost); // EventTicketCost: 이벤트 티켓 비용
            writer.Write(target.TotalCoinCount); // TotalCoinCount: 총 코인 수
            writer.Write(target.TotalEventTicketCount); // TotalEventTicketCount: 총 이벤트 티켓 수
            writer.Write(target.PostReportId); // PostReportId: 보고서 ID
            writer.Write(target.TimestampUtc); // TimestampUtc: UTC 타임스탬프
        }
        #endregion

        #region CostumeBoughtReq - 역직렬화
        // 이 함수는 서버로부터 받은 바이트 배열을 CostumeBoughtReq 객체로 변환합니다.
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, CostumeBoughtReq target)
        {
            target = new CostumeBoughtReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString(); // Filter
            }
            // The key is read with ReadLengthCheckedString, the counterpart of the writer call, at
            // the same position: after the filter and before the costs.
            target.CostumeKey = reader.ReadLengthCheckedString(); // CostumeKey
            target.CoinCost = reader.ReadInt32(); // CoinCost
            target.EventTicketCost = reader.ReadInt32(); // EventTicketCost
            target.TotalCoinCount = reader.ReadInt32(); // TotalCoinCount
            target.TotalEventTicketCount = reader.ReadInt32(); // TotalEventTicketCount
            target.PostReportId = reader.ReadInt64(); // PostReportId
            target.TimestampUtc = reader.ReadDateTime(); // TimestampUtc
            return target;
        }
        #endregion

        #region 요청/응답 분리 작성자 편의 함수
        public static void SerializeReq(System.IO.BinaryWriter writer, CostumeBoughtReq target)
        {
            // Request form: metadata after the filter, then CostumeKey and the two costs. The
            // totals are left for the reply.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.PostReportId); // PostReportId
            writer.Write(target.TimestampUtc); // TimestampUtc
            // The same null-to-empty rule as the full form applies, so the request never hands
            // null to WriteLengthCheckedString.
            writer.WriteLengthCheckedString(target.CostumeKey ?? string.Empty); // CostumeKey
            writer.Write(target.CoinCost); // CoinCost
            writer.Write(target.EventTicketCost); // EventTicketCost
            // TotalCoinCount, TotalEventTicketCount는 요청에서 제외 (응답으로 받음)
        }

        public static void SerializeRep(System.IO.BinaryWriter writer, CostumeBoughtReq target)
        {
            // Reply form: the coin and event-ticket totals after the filter, read back by
            // DeserializeRep as two Int32 values.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.TotalCoinCount); // TotalCoinCount
            writer.Write(target.TotalEventTicketCount); // TotalEventTicketCount
        }

        // 퍼블릭 분리 역직렬화 함수
        public static Melvezo.RequestBase DeserializeReq(BinaryReader reader, CostumeBoughtReq target)
        {
            // Mirrors SerializeReq for CostumeBoughtReq: metadata first, then key and costs.
            target = new CostumeBoughtReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.PostReportId = reader.ReadInt64();
            target.TimestampUtc = reader.ReadDateTime();
            target.CostumeKey = reader.ReadLengthCheckedString(); // CostumeKey
            target.CoinCost = reader.ReadInt32(); // CoinCost
            target.EventTicketCost = reader.ReadInt32(); // EventTicketCost
            // TotalCoinCount, TotalEventTicketCount는 요청에서 제외
            return target;
        }

        public static Melvezo.RequestBase DeserializeRep(BinaryReader reader, CostumeBoughtReq target)
        {
            // Mirrors SerializeRep. CostumeKey and the costs stay at constructor defaults in the
            // returned object.
            target = new CostumeBoughtReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString();
            }
            target.TotalCoinCount = reader.ReadInt32(); // TotalCoinCount
            target.TotalEventTicketCount = reader.ReadInt32(); // TotalEventTicketCount
            
            return target;
        }

        public static void MergeRequestReply(CostumeBoughtReq req, CostumeBoughtReq rep)
        {
            // Copies the flag and both totals from the reply. The request's CostumeKey and costs
            // are left as sent.
            req.FlagValue = rep.FlagValue;
            req.TotalCoinCount = rep.TotalCoinCount;
            req.TotalEventTicketCount = rep.TotalEventTicketCount;
        }
        #endregion
        #endregion

    #region StoryRewardedReq

    #region StoryRewardedReq
    // 이 함수는 StoryRewardedReq 객체를 서버에 전송할 바이트 배열로 변환합니다.
        public static void Serialize(System.IO.BinaryWriter writer, StoryRewardedReq target)
        {
            // The full form for StoryRewardedReq: flag, filter, RewardId, optional RewardedItems,
            // optional TotalItems, then the report metadata.
            writer.Write((int)target.FlagValue); // FlagValue: 서버와의 통신 플래그
            bool isFilterNotNull = target.Filter is string; // Filter 필드 null 여부 체크
            writer.Write(isFilterNotNull); // null 여부 먼저 기록
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string); // Filter 필드: 필터 정보
            }
            // RewardId, like CostumeKey, has no presence byte; null is written as an empty string.
            writer.WriteLengthCheckedString(target.RewardId ?? string.Empty); // RewardId: 스토리 보상 ID
            // RewardedItems and TotalItems each get a presence byte, so either may be null without
            // affecting the fields that follow.
            bool hasRewardedItems = !(target.RewardedItems == null); // RewardedItems 필드 null 여부 체크
            writer.Write(hasRewardedItems);
            if (hasRewardedItems)
            {
                Serialize(writer, target.RewardedItems); // RewardedItems 필드: 획득한 보상 아이템 정보
            }
            bool hasTotalItems = !(target.TotalItems == null); // TotalItems 필드 null 여부 체크
            writer.Write(hasTotalItems);
            if (hasTotalItems)
            {
                Serialize(writer, target.TotalItems); // TotalItems 필드: 총 아이템 정보
            }
            writer.Write(target.PostReportId); // PostReportId: 보고서 ID
            writer.Write(target.TimestampUtc); // TimestampUtc: UTC 타임스탬프
        }
    #endregion

    #region StoryRewardedReq - 역직렬화
    // 이 함수는 서버로부터 받은 바이트 배열을 StoryRewardedReq 객체로 변환합니다.
        public static Melvezo.MessageCore Deserialize(System.IO.BinaryReader reader, StoryRewardedReq target)
        {
            // Reads the full StoryRewardedReq form in Serialize's order. Nested items come from
            // the overloads for their field types.
            target = new StoryRewardedReq();
            target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32(); // FlagValue
            bool isFilterNotNull = reader.ReadBoolean();
            if(isFilterNotNull)
            {
                target.Filter = reader.ReadString(); // Filter
            }
            // ReadLengthCheckedString mirrors the writer's WriteLengthCheckedString at the same
            // position, right after the filter.
            target.RewardId = reader.ReadLengthCheckedString(); // RewardId
            bool hasRewardedItems = reader.ReadBoolean();
            if (hasRewardedItems)
            {
                target.RewardedItems = Deserialize(reader, target.RewardedItems); // RewardedItems
            }
            bool hasTotalItems = reader.ReadBoolean();
            if (hasTotalItems)
            {
                target.TotalItems = Deserialize(reader, target.TotalItems); // TotalItems
            }
            target.PostReportId = reader.ReadInt64(); // PostReportId
            target.TimestampUtc = reader.ReadDateTime(); // TimestampUtc
            return target;
        }
    #endregion

    #region 요청/응답 분리 작성자 편의 함수
    public static void SerializeReq(System.IO.BinaryWriter writer, StoryRewardedReq target)
        {
            // Request form: flag, filter, PostReportId and TimestampUtc, then RewardId and an
            // optional RewardedItems. TotalItems is sent only in the reply.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            writer.Write(target.PostReportId); // PostReportId
            writer.Write(target.TimestampUtc); // TimestampUtc
            // The same null-to-empty handling as in the full form keeps the string layout fixed.
            writer.WriteLengthCheckedString(target.RewardId ?? string.Empty); // RewardId
            bool hasRewardedItems = !(target.RewardedItems == null);
            writer.Write(hasRewardedItems);
            if (hasRewardedItems)
            {
                Serialize(writer, target.RewardedItems); // RewardedItems
            }
            // TotalItems는 요청에서 제외 (응답으로 받음)
        }

        public static void SerializeRep(System.IO.BinaryWriter writer, StoryRewardedReq target)
        {
            // Reply form: flag, filter and an optional TotalItems. With a null filter and null
            // TotalItems it is 4 + 1 + 1 = 6 bytes.
            writer.Write((int)target.FlagValue); // FlagValue
            bool isFilterNotNull = target.Filter is string;
            writer.Write(isFilterNotNull);
            if(isFilterNotNull)
            {
                writer.Write(target.Filter as string);
            }
            bool hasTotalItems = !(target.TotalItems == null);
            writer.Write(hasTotalItems);
            if (hasTotalItems)
            {
                Serialize(writer, target.TotalItems); // TotalItems
            }
        }
    #endregion
    #endregion
    }
}
