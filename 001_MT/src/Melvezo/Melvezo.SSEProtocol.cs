/*
 * Keeps a two-way registry between message types and numeric ids, with each type's allowed
 * direction and field signature, and checks two peers against each other. A protocol subclass
 * fills the registry through Add. The socket module reads this registry to route outgoing messages
 * and decode incoming ones. FieldSignatures turns the registry into an "Id,Sig" list, and
 * CheckFieldSignatures compares such a list from the other side against the local entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melvezo;

namespace Melvezo
{
	public abstract class SSEProtocol : ITagProtocol
    {
        public const string RESULT_KEY = "Result";
        public const string RESULT_GAMETYPE_INVALID = "GameTypeInvalid";
        public const string RESULT_PROTOCOL_VERSION_LOW = "ProtocolVersionLow";
        public const string RESULT_PROTOCOL_VERSION_HIGH = "ProtocolVersionHigh";

        public const string OUTPUT_KEY = "Output";

        public const string CLIENT_PROTOCOL_VERSION_KEY = "ClientProtocolVersion";
        public const string SERVER_PROTOCOL_VERSION_KEY = "ServerProtocolVersion";

        // SSE에서 "SSE 채널 생성 + secret 비교"가 완료되면 의미도 없이 보내주는 값.
        public const byte SSE_LOGIN_COMPLETED = (byte)'B';
        /// <summary>
        /// Holds the same single byte as SSE_LOGIN_COMPLETED, as a ready-made one-element array.
        /// </summary>
        public static byte[] LoginCompletedBytes = new byte[] { (byte)'B' }; // dummy..

        /// <summary>
        /// One registry entry, created only by Add and stored under both its type and its id.
        /// </summary>
        public class MessageInfo
        {
            public Type Type;
            public MessageDirection Direction;
            public int Id;
            public int FieldSig;
        }

        /// <summary>
        /// Both maps are filled together by Add, so each id in IdToType has a matching entry here.
        /// </summary>
        public Dictionary<Type, MessageInfo> TypeToInfo = new Dictionary<Type, MessageInfo>();
        public Dictionary<int, Type> IdToType = new Dictionary<int, Type>();

        public abstract string GameName { get; }
        /// <summary>
        /// SSEModule.Open sends this as the ClientProtocolVersion login parameter.
        /// </summary>
        public abstract string Version { get; }

        protected SSEProtocol()
        {
        }

        public bool IsValid(Type t)
        {
            return TypeToInfo.ContainsKey(t);
        }
        
        /// <summary>
        /// An unregistered type yields id 0 instead of throwing.
        /// </summary>
        public int ToId(Type t)
        {
            var info = TypeToInfo.GetOrDefault (t);
            return info != null ? info.Id : 0;
        }
        
        public Type ToType(int id)
        {
            return IdToType.GetOrDefault(id);
        }

        public MessageDirection ToDirection(Type t)
        {
            var info = TypeToInfo.GetOrDefault (t);
            // An unregistered type yields MessageDirection.None, so any direction test on it
            // fails.
            return info != null ? info.Direction : MessageDirection.None;
        }
        
        //============= GameVersion 연동 ================//
        
        public string FieldSignatures()
        {
            // Dictionary order is not fixed, but each id travels beside its own signature, so
            // CheckFieldSignatures does not depend on the order.
            var buf = new StringBuilder();

            // comma separated format "Id,Sig,Id,Sig,Id,Sig,...."
            foreach (var kv in TypeToInfo)
            {
                var info = kv.Value;

                if (buf.Length != 0)
                    buf.Append(',');

                buf.Append(info.Id);
                buf.Append(',');
                buf.Append(info.FieldSig);
            }
            
            return buf.ToString();
        }

        /// <summary>
        /// Reads the list as id/signature pairs. Ids this side does not know are skipped, and local
        /// types missing from the list are not checked. For example, with "3,17,5,9" where id 5 has
        /// a local FieldSig of 8, the result is false and mismatchId is 5. Malformed input returns
        /// false with mismatchId still 0.
        /// </summary>
        public bool CheckFieldSignatures(string signatures, out int mismatchId)
        {
            mismatchId = 0;

            string[] sig = signatures.Split(Separator.COMMA_SEPARATORS);
            // An odd piece count cannot form pairs, so the whole list is rejected.
            if (sig.Length.IsOdd())
                return false;

            for (int i = 0; i < sig.Length; i += 2)
            {
                int id;
                if (!int.TryParse(sig[i], out id))
                    return false;

                int code;
                if (!int.TryParse(sig[i + 1], out code))
                    return false;

                Type type = ToType(id);
                if (type == null)
                    continue;
                
                var info = TypeToInfo.GetOrDefault (type); 
                if (info.FieldSig != code)
                {
                    mismatchId = id;
                    return false;
                }
            }

            return true;
        }
        
        //======== Generated protocol interfaces impl... ==============//
        
		protected void Add (Type type, MessageDirection dir, int id, int sig)
		{
			var info = new MessageInfo ();

			info.Type = type;
			info.Direction = dir;
			info.Id = id;
			info.FieldSig = sig;

			// might be exception occursr ....
			TypeToInfo.Add(info.Type, info);
			IdToType.Add(info.Id, info.Type);
		}
    }
}
