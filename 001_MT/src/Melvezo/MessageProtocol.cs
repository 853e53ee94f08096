/*
 * Assigns each message type a numeric id and converts between messages and packets. A packet holds
 * the id as an int followed by the serialized message. Subclasses call Add for each type in their
 * constructor and then Finish, which computes the Hash and Id used in the version handshake. Ids
 * follow call order, so both peers must build the same table in the same order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class MessageProtocol
	{
		public class Entry
		{
			public int Id;
			public System.Type Type;
			public bool IsRequest;
			public MessageDirection Direction;
			public object Filter;
			/// <summary>
			/// True when the entry's filter equals Filter.Override; such messages are delivered
			/// under the channel's name.
			/// </summary>
			public bool IsOverrideFilter;
		}

		[System.Serializable]
		public class Version : MessageBase
		{
			public string Id;
			/// <summary>
			/// Compared with the receiver's Hash, while Id carries the protocol class name.
			/// </summary>
			public int Hash;
		}

		[System.Serializable]
		public class VersionResponse : MessageBase
		{
			public bool Accepted;
		}

		//----------------------------------------------------------------

		public Dictionary<int, Entry> IdToEntry = new Dictionary<int, Entry>();
		/// <summary>
		/// Ids start at 1, so ToId's -1 for unknown types, and any id of 0 or below, never names a
		/// type.
		/// </summary>
		private int nextId = 1;
		public int Hash { get; private set; }
		public string Id { get; private set; }
		private Dictionary<System.Type, Entry> typeToEntry = new Dictionary<System.Type, Entry>();

		//----------------------------------------------------------------

		protected MessageProtocol()
		{
			// Runs before any subclass Add, so Version and VersionResponse get ids 1 and 2 in
			// every protocol.
			Add<Version>();
			Add<VersionResponse>();
		}

		//----------------------------------------------------------------

		public int ToId(System.Type type)
		{
			var entry = typeToEntry.GetOrDefault(type);
			return (entry == null) ? -1 : entry.Id;
		}

		//----------------------------------------------------------------

		public System.Type ToType(int id)
		{
			var entry = IdToEntry.GetOrDefault(id);
			return (entry == null) ? null : entry.Type;
		}

		#region Version

		//----------------------------------------------------------------

		public Version GetVersionMessage()
		{
			return new Version { Id = this.GetType().Name, Hash = this.Hash };
		}

		//----------------------------------------------------------------

		public VersionResponse GetVersionResponseMessage(Version versionMsg)
		{
			// Accepted only when both the class name and the Hash match the receiver's.
			return new VersionResponse { Accepted = (versionMsg.Id == this.GetType().Name) && (versionMsg.Hash == this.Hash) };
		}

		//----------------------------------------------------------------

		public bool Equals(MessageProtocol rhs)
		{
			// Id stays null until Finish runs, so an unfinished protocol never equals another.
			if (this.Id.IsNullOrEmpty() || rhs.Id.IsNullOrEmpty())
			{
				return false;
			}

			return (this.Id == rhs.Id) && (this.Hash == rhs.Hash);
		}

		#endregion

		#region Packet

		//----------------------------------------------------------------

		public Packet ToPacket(MessageCore msg)
		{
			var id = ToId(msg.GetType());

			// Unknown types give no packet rather than an invalid id.
			if (id <= 0)
			{
				return null;
			}

			var packet = GameSystem.PacketPool.Spawn(128);

			packet.Writer.Write(id);
			GameSystem.MessageSerializer.Serialize(packet.Writer, msg);

			return packet;
		}

		//----------------------------------------------------------------

		public MessageCore ToMessage(Packet packet)
		{
			var id = packet.Reader.ReadInt32();
			var type = ToType(id);

			if (type == null)
			{
				Debug.LogError("MessageProtocol.ToMessage(): InvalidTypeId: " + id);
				return null;
			}

			var msg = GameSystem.MessageSerializer.Deserialize(packet.Reader, type);

			// A failed deserialization is logged and still returns null.
			if (msg == null)
			{
				Debug.LogError("MessageProtocol.ToMessage(): Deserialize failed: " + id + " / " + packet.Length);
			}

			return msg;
		}

		//----------------------------------------------------------------

		public bool IsOverrideFilter(System.Type type)
		{
			var entry = typeToEntry.GetOrDefault(type);
			return (entry == null) ? false : entry.IsOverrideFilter;
		}

		#endregion

		#region Protocol generation

		//----------------------------------------------------------------

		protected int Add<T>(MessageDirection dir = MessageDirection.Both, object filter = null)
		{
			return Add(typeof(T), dir, filter);
		}

		//----------------------------------------------------------------

		protected int Add(System.Type type, MessageDirection both, object filter)
		{
			// Duplicates and types without [Serializable] return -1 and consume no id.
			if (typeToEntry.GetOrDefault(type) != null)
			{
				Debug.LogError("MessageProtocol.Add(): Already Added: " + this.GetType().Name + " / " + type.FullName);
				return -1;
			}

			if (!type.HasAttribute<System.SerializableAttribute>())
			{
				Debug.LogError("MessageProtocol.Add(): Message should have [Serializable]: " + this.GetType().Name + " / " + type.FullName);
				return -1;
			}

			// IsRequest uses IsSubclassOf, so only types derived from RequestBase count, not
			// RequestBase itself.
			var entry = new Entry
			{
				Id = nextId++,
				Type = type,
				IsRequest = type.IsSubclassOf(typeof(RequestBase)),
				Direction = both,
				Filter = filter,
				IsOverrideFilter = (filter != null && filter.Equals(Filter.Override))
			};

			IdToEntry.Add(entry.Id, entry);
			typeToEntry.Add(entry.Type, entry);
			return entry.Id;
		}

		//----------------------------------------------------------------

		protected void Finish()
		{
			// 프로토콜의 해시를 생성한다: Id 기준
			Hash = 1;

			// Hash starts at 1. For each entry it is taken modulo the entry's id times its
			// direction value plus 2, then multiplied by each character code of the type's full
			// name, so it depends on ids, directions, type names and enumeration order.
			foreach (var i in typeToEntry)
			{
				var entry = i.Value;
				Hash %= entry.Id * ((int)entry.Direction + 2);

				string typeString = entry.Type.FullName;
				for (int j = 0; j < typeString.Length; ++j)
				{
					Hash *= typeString[j];
				}
			}

			// Id combines the class name with Hash, and Equals compares it.
			Id = this.GetType().Name + " / " + Hash;
		}

		#endregion

		#region Utilities

		private string DumpString(byte[] data)
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(data.Length + ": ");

			for (int i = 0; i < data.Length; ++i)
			{
				var c = data[i];
				sb.Append(c);
				sb.Append(' ');
			}

			return sb.ToString();
		}

		#endregion
	}
}
