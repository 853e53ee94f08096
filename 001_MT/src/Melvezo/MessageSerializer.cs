using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;


using MessageTypeId = System.Int32;


namespace Melvezo
{
	///
	/// MessageSerializer.
	///
	public class MessageSerializer
	{
		public const string DEFAULT_SERIALIZER_NAME = "DefaultSerializeRoutine";


		private static Dictionary<string, MessageTypeId> typeIdTable;


		/// <summary>
		/// Holds one serializer per message type. Only Parse adds entries, and Initialize and
		/// Cleanup remove them all at once.
		/// </summary>
		private Dictionary<Type, ISerializer> typeToSerializer = new Dictionary<Type, ISerializer>();


		/// Constructor.
		public MessageSerializer()
		{
		}


		///
		/// Gets the type count.
		///
		/// The type count.
		public int TypeCount
		{
			get { return typeToSerializer.Count; }
		}


		///
		/// Initialize this MessageSerializer.
		///
		public void Initialize()
		{
			typeToSerializer.Clear();
		}


		///
		/// Parse specified type.
		///
		/// Type.
		public void Parse<T>()
		{
			this.Parse(typeof(T));
		}


		///
		/// Parse specified type.
		///
		/// Type.
		public void Parse(Type type)
		{
			// 메소드 캐싱을 위한 중간 저장소를 만든다.
			var serializeMethodHolder = new Dictionary<Type, MethodInfo>();
			var serializeReqMethodHolder = new Dictionary<Type, MethodInfo>();
			var serializeRepMethodHolder = new Dictionary<Type, MethodInfo>();
			var deserializeMethodHolder = new Dictionary<Type, MethodInfo>();
			var deserializeReqMethodHolder = new Dictionary<Type, MethodInfo>();
			var deserializeRepMethodHolder = new Dictionary<Type, MethodInfo>();
			var mergeReqRepMethodHolder = new Dictionary<Type, MethodInfo>();


			// 보관중인 메소드들을 모두 찾아서 캐싱한다.
			foreach (var ei in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// 매개변수가 2개 이상일때
				var parameters = ei.GetParameters();
				// The message type is read from the second parameter, so methods with fewer than
				// two parameters are skipped.
				if (parameters.Length < 2) continue;


				// BinaryWriter나 Reader가 아닌 다른 2번째 매개변수가 어떤 MessageCore로부터 상속되야한다.
				var secondParam = parameters[1].ParameterType;
				// IsSubclassOf excludes MessageCore itself, so only derived message types are
				// collected.
				if (!secondParam.IsSubclassOf(typeof(MessageCore))) continue;


				// 발견한 메소드의 이름을 통해 해당되는 메소드 캐싱 저장소에 집어 넣는다.
				switch (ei.Name)
				{
				case "Serialize":
					// Dictionary.Add throws ArgumentException if two static methods share both a
					// name and a second-parameter type, and that aborts the whole Parse.
					serializeMethodHolder.Add(secondParam, ei);
					break;
				case "SerializeReq":
					serializeReqMethodHolder.Add(secondParam, ei);
					break;
				case "SerializeRep":
					serializeRepMethodHolder.Add(secondParam, ei);
					break;
				case "Deserialize":
					deserializeMethodHolder.Add(secondParam, ei);
					break;
				case "DeserializeReq":
					deserializeReqMethodHolder.Add(secondParam, ei);
					break;
				case "DeserializeRep":
					deserializeRepMethodHolder.Add(secondParam, ei);
					break;
				case "MergeRequestReply":
					mergeReqRepMethodHolder.Add(secondParam, ei);
					break;
				}
			}


			// Only types that have a Serialize method get registered; a Deserialize or any other
			// method without a matching Serialize is ignored.
			foreach (var serialize in serializeMethodHolder)
			{
				// 매개변수 타입을 기반으로 메소드들을 가져온다.
				var targetType = serialize.Key;
				var seriMethod = serialize.Value;
				var seriReqMethod = serializeReqMethodHolder.GetOrDefault(targetType);
				var seriRepMethod = serializeRepMethodHolder.GetOrDefault(targetType);
				var deseriMethod = deserializeMethodHolder.GetOrDefault(targetType);
				var deseriReqMethod = deserializeReqMethodHolder.GetOrDefault(targetType);
				var deseriRepMethod = deserializeRepMethodHolder.GetOrDefault(targetType);
				var mergeMethod = mergeReqRepMethodHolder.GetOrDefault(targetType);


				// Deserialize is required. The other five methods are optional and become null
				// delegates.
				if (deseriMethod == null)
				{
					LogSystem.Warning("MessageSerializer.Parse(): Can't find Deserializer for: " + targetType.FullName);
					continue;
				}


				// A type that is already registered, by this or an earlier Parse, keeps its first
				// serializer.
				this.CreateSerializer(targetType, seriMethod, seriReqMethod, seriRepMethod, deseriMethod, deseriReqMethod, deseriRepMethod, mergeMethod);
			}
		}


		///
		/// Cleanup this MessageSerializer.
		///
		public void Cleanup()
		{
			typeToSerializer.Clear();
		}


		///
		/// Determines if is supported the specified type.
		///
		/// true if is supported the specified type; otherwise, false.
		/// Type.
		public bool IsSupported(Type type)
		{
			// Unlike GetSerializer, this lookup logs nothing for an unknown type.
			return typeToSerializer.GetOrDefault(type) != null;
		}


		///
		/// Serialize the specified MessageCore according to its flag kind.
		///
		/// true if message core serialized, false otherwise.
		/// Msg.
		/// OutputStream.
		public bool SerializeProperly(BinaryWriter writer, MessageCore msg)
		{
			// Request and Reply are written through the Req and Rep methods; any other kind falls
			// back to the plain Serialize.
			switch (msg.FlagKind)
			{
			case DispatchKind.Request:
				return this.SerializeReq(writer, msg as RequestBase);
			case DispatchKind.Reply:
				return this.SerializeRep(writer, msg as RequestBase);
			case DispatchKind.Dispatch:
			default:
				return this.Serialize(writer, msg);
			}
		}


		///
		/// Serialize the specified MessageCore.
		///
		/// true if message core serialized, false otherwise.
		/// Msg.
		/// OutputStream.
		public bool Serialize(BinaryWriter writer, MessageCore msg)
		{
			// The lookup uses the runtime type, so a subclass without its own registration is not
			// found.
			var serializer = this.GetSerializer(msg.GetType());
			if (serializer == null)
				return false;


			// 실질적인 메세지 인코딩은 등록된 Serializer를 통해서 이루어진다.
			serializer.Serialize(writer, msg);


			return true;
		}


		///
		/// SerializeReq the specified OutputStream and RequestBase.
		///
		/// true if Request serialized, false otherwise.
		/// OutputStream.
		/// Request.
		public bool SerializeReq(BinaryWriter writer, RequestBase req)
		{
			var serializer = this.GetSerializer(req.GetType());
			if (serializer == null)
				return false;


			// 실질적인 메세지 인코딩은 등록된 Serializer를 통해서 이루어진다.
			serializer.SerializeReq(writer, req);


			return true;
		}


		///
		/// SerializeRep the specified req and OutputStream.
		///
		/// true if Reply serialized, false otherwise.
		/// Req.
		/// OutputStream.
		public bool SerializeRep(BinaryWriter writer, RequestBase req)
		{
			var serializer = this.GetSerializer(req.GetType());
			if (serializer == null)
				return false;


			// 실질적인 메세지 인코딩은 등록된 Serializer를 통해서 이루어진다.
			serializer.SerializeRep(writer, req);


			return true;
		}


		///
		/// Deserialize the specified InputStream.
		///
		/// Deserialized MessageCore, null otherwise.
		/// InputStream.
		/// <T>Supported message type</T>
		public MessageCore Deserialize<T>(BinaryReader reader)
		{
			return this.Deserialize(reader, typeof(T));
		}


		///
		/// Deserializes the request.
		///
		/// The request.
		/// OutputStream.
		/// <T>The 1st type parameter.</T>
		public RequestBase DeserializeReq<T>(BinaryReader reader)
		{
			return this.DeserializeReq(reader, typeof(T));
		}


		///
		/// Deserializes the reply.
		///
		/// The reply.
		/// OutputStream.
		/// <T>The 1st type parameter.</T>
		public RequestBase DeserializeRep<T>(BinaryReader reader)
		{
			return this.DeserializeRep(reader, typeof(T));
		}


		///
		/// DeserializeProperly the specified reader.
		///
		/// MessageCore or Request or Reply.
		/// Reader.
		public MessageCore DeserializeProperly(BinaryReader reader, Type type)
		{
			// The leading Int32 carries the flag kind. It is only peeked, and the position is
			// moved back 4 bytes so the chosen deserializer reads the message from its start. This
			// needs a seekable stream.
			int signature = reader.ReadInt32();


			reader.BaseStream.Position -= 4;


			switch (MessageCore.ExtractFlagKind(signature))
			{
			case DispatchKind.Request:
				return this.DeserializeReq(reader, type);
			case DispatchKind.Reply:
				return this.DeserializeRep(reader, type);
			case DispatchKind.Dispatch:
			default:
				return this.Deserialize(reader, type);
			}
		}


		///
		/// Deserialize the specified InputStream.
		///
		/// Deserialized MessageCore, null otherwise.
		/// InputStream.
		public MessageCore Deserialize(BinaryReader reader, Type type)
		{
			// Returns null both for an unregistered type and, through Serializer, for a read that
			// throws.
			var serializer = this.GetSerializer(type);
			if (serializer == null)
				return null;


			return serializer.Deserialize(reader);
		}


		///
		/// Deserializes the request.
		///
		/// The request.
		/// OutputStream.
		public RequestBase DeserializeReq(BinaryReader reader, Type type)
		{
			var serializer = this.GetSerializer(type);
			if (serializer == null)
				return null;


			return serializer.DeserializeReq(reader);
		}


		///
		/// Deserializes the reply.
		///
		/// The reply.
		/// OutputStream.
		public RequestBase DeserializeRep(BinaryReader reader, Type type)
		{
			var serializer = this.GetSerializer(type);
			if (serializer == null)
				return null;


			return serializer.DeserializeRep(reader);
		}


		///
		/// Merges the request reply.
		///
		/// Request.
		/// Reply.
		public void MergeRequestReply(RequestBase req, RequestBase rep)
		{
			var serializer = this.GetSerializer(req.GetType());
			if (serializer == null)
				return;


			serializer.MergeRequestReply(req, rep);
		}


		/// Create and register the serializer.
		private void CreateSerializer(Type targetType, MethodInfo seriMethod, MethodInfo seriReqMethod, MethodInfo seriRepMethod, MethodInfo deseriMethod, MethodInfo deseriReqMethod, MethodInfo deseriRepMethod, MethodInfo mergeMethod)
		{
			// 이미 만들어져 있다면 중단.
			if (this.typeToSerializer.ContainsKey(targetType))
				return;


			#region Create Delgates

			// throwOnBindFailure is false, so a method whose signature does not match gives a null
			// delegate instead of an exception.
			Type serializeDelegateType = typeof(Action<,>).MakeGenericType(typeof(BinaryWriter), targetType);
			var seriFunc = Delegate.CreateDelegate(serializeDelegateType, seriMethod, false);
			var seriReqFunc = seriReqMethod != null ? Delegate.CreateDelegate(serializeDelegateType, seriReqMethod, false) : null;
			var seriRepFunc = seriRepMethod != null ? Delegate.CreateDelegate(serializeDelegateType, seriRepMethod, false) : null;


			// The second parameter of a deserialize method only selects the overload by message
			// type; Serializer calls it with default(T), which is null.
			var deserializeDelegateType = typeof(Func<,,>).MakeGenericType(typeof(BinaryReader), targetType, typeof(MessageCore));
			var deseriFunc = Delegate.CreateDelegate(deserializeDelegateType, deseriMethod, false);
			var deserializeReqRepDelegateType = typeof(Func<,,>).MakeGenericType(typeof(BinaryReader), targetType, typeof(RequestBase));
			var deseriReqFunc = deseriReqMethod != null ? Delegate.CreateDelegate(deserializeReqRepDelegateType, deseriReqMethod, false) : null;
			var deseriRepFunc = deseriRepMethod != null ? Delegate.CreateDelegate(deserializeReqRepDelegateType, deseriRepMethod, false) : null;


			// Merge takes both the request and the reply typed as the message type.
			var mergeDelegateType = typeof(Action<,>).MakeGenericType(targetType, targetType);
			var mergeFunc = mergeMethod != null ? Delegate.CreateDelegate(mergeDelegateType, mergeMethod, false) : null;

			#endregion


			var genericType = typeof(Serializer<>).MakeGenericType(targetType);
			var serializer = Activator.CreateInstance(genericType) as ISerializer;


			// Initialize casts each object to the delegate type built above, so the argument order
			// must match its parameters.
			serializer.Initialize(seriFunc, seriReqFunc, seriRepFunc, deseriFunc, deseriReqFunc, deseriRepFunc, mergeFunc);


			// Added last, so any exception above leaves the type unregistered.
			this.typeToSerializer.Add(targetType, serializer);
		}


		///
		/// Gets the type to deserialize.
		///
		/// The type to deserialize.
		private ISerializer GetSerializer(Type type)
		{
			// Logs an error for an unknown type; callers turn the null into a false or null
			// result.
			var serializer = typeToSerializer.GetOrDefault(type);
			if (serializer == null)
			{
				LogSystem.Error("MessageSerializer.GetSerializer(): No such type: " + type.FullName);
				return null;
			}


			return serializer;
		}


		/// ISerializer.
		private interface ISerializer
		{
			Type SupportType { get; }
			void Initialize(object seriFunc, object seriReqFunc, object seriRepFunc, object deseriFunc, object deseriReqFunc, object deseriRepFunc, object mergeFunc);
			void Serialize(BinaryWriter writer, MessageCore msg);
			void SerializeReq(BinaryWriter writer, RequestBase req);
			void SerializeRep(BinaryWriter writer, RequestBase req);
			MessageCore Deserialize(BinaryReader reader);
			RequestBase DeserializeReq(BinaryReader reader);
			RequestBase DeserializeRep(BinaryReader reader);
			void MergeRequestReply(RequestBase req, RequestBase rep);
		}


		/// Serializer.
		private class Serializer<T> : ISerializer where T : MessageCore
		{
			/// <summary>
			/// The Req, Rep and merge delegates may be null, and so may any delegate whose bind
			/// failed; calling the matching method then throws NullReferenceException.
			/// </summary>
			private Action<BinaryWriter, T> serializeFunc;
			private Action<BinaryWriter, T> serializeReqFunc;
			private Action<BinaryWriter, T> serializeRepFunc;
			private Func<BinaryReader, T, MessageCore> deserializeFunc;
			private Func<BinaryReader, T, RequestBase> deserializeReqFunc;
			private Func<BinaryReader, T, RequestBase> deserializeRepFunc;
			private Action<T, T> mergeReqRepFunc;
			private Type type = typeof(T);


			/// SupportType.
			public Type SupportType
			{
				get { return type; }
			}


			///
			/// Initialize the serializer using the delegates.
			///
			/// SeriFunc.
			/// SeriReqFunc.
			/// SeriRepFunc.
			/// DeseriFunc.
			/// DeseriReqFunc.
			/// DeseriRepFunc.
			/// MergeReqRepFunc.
			public void Initialize(object seriFunc, object seriReqFunc, object seriRepFunc, object deseriFunc, object deseriReqFunc, object deseriRepFunc, object mergeFunc)
			{
				this.serializeFunc = (Action<BinaryWriter, T>)seriFunc;
				this.serializeReqFunc = (Action<BinaryWriter, T>)seriReqFunc;
				this.serializeRepFunc = (Action<BinaryWriter, T>)seriRepFunc;
				this.deserializeFunc = (Func<BinaryReader, T, MessageCore>)deseriFunc;
				this.deserializeReqFunc = (Func<BinaryReader, T, RequestBase>)deseriReqFunc;
				this.deserializeRepFunc = (Func<BinaryReader, T, RequestBase>)deseriRepFunc;
				this.mergeReqRepFunc = (Action<T, T>)mergeFunc;
			}


			///
			/// Serialize the specified writer and msg.
			///
			/// Writer.
			/// Msg.
			public void Serialize(BinaryWriter writer, MessageCore msg)
			{
				this.serializeFunc(writer, msg as T);
			}


			///
			/// SerializeReq the specified writer and req.
			///
			/// Writer.
			/// Req.
			public void SerializeReq(BinaryWriter writer, RequestBase req)
			{
				this.serializeReqFunc(writer, req as T);
			}


			///
			/// SerializeRep the specified writer and req.
			///
			/// Writer.
			/// Req.
			public void SerializeRep(BinaryWriter writer, RequestBase req)
			{
				this.serializeRepFunc(writer, req as T);
			}


			///
			/// Deserializes the specified reader.
			///
			/// Deserialize.
			/// Reader.
			public MessageCore Deserialize(BinaryReader reader)
			{
				try
				{
					// Any exception during reading is swallowed and reported as null, and the
					// reader is left wherever reading stopped.
					return this.deserializeFunc(reader, default(T));
				}
				catch (Exception)
				{
					return null;
				}
			}


			///
			/// Deserializes the request.
			///
			/// The request.
			/// Reader.
			public RequestBase DeserializeReq(BinaryReader reader)
			{
				try
				{
					return this.deserializeReqFunc(reader, default(T));
				}
				catch (Exception)
				{
					return null;
				}
			}


			///
			/// Deserializes the reply.
			///
			/// The reply.
			/// Reader.
			public RequestBase DeserializeRep(BinaryReader reader)
			{
				try
				{
					return this.deserializeRepFunc(reader, default(T));
				}
				catch (Exception)
				{
					return null;
				}
			}


			///
			/// MergeRequestReply the specified req and rep.
			///
			public void MergeRequestReply(RequestBase req, RequestBase rep)
			{
				// Both arguments are cast with "as", so one of another type reaches the merge
				// method as null.
				this.mergeReqRepFunc(req as T, rep as T);
			}
		}
	}
}
