/*
 * Writes and reads Unity vectors, quaternions and IdKey as fixed-size binary fields, plus a tagged
 * filter value that is a string, a token, or nothing. Types and TypeToMinSize let callers check
 * whether a type is supported and how many bytes it needs. Each Serialize overload writes fields
 * in the same order its Deserialize reads them, and that order defines the format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Melvezo {
    public class SerializeHelper {
        /// <summary>
        /// Matched exactly by Type, so derived or nullable forms are not supported.
        /// </summary>
        public static readonly Type[] Types = new Type[] {
            typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Quaternion),
            typeof(IdKey)
        };

        /// <summary>
        /// Each float takes 4 bytes, so Vector3 needs 3 × 4 = 12. IdKey is written as one long,
        /// which takes 8.
        /// </summary>
        public static readonly Dictionary<Type, int> TypeToMinSize = new Dictionary<Type, int>() {
            { typeof(Vector2), 8 },
            { typeof(Vector3), 12 },
            { typeof(Vector4), 16 },
            { typeof(Quaternion), 16 },
            { typeof(IdKey), 8 },
        };

        /// <summary>
        /// Written as a 2-byte short: String = 0, Token = 1, None = 2.
        /// </summary>
        enum FilterType {
            String,
            Token,
            None,
        }

        // 마지막 값에 null이 들어올 수 있는 직렬화 함수는 ReadFilter에서 null을 반환하는 꼴로 추가.

        // 지원하지 않는 클래스에 대해서는 false 반환하도록 한다.
        public static bool IsSupported(Type type) {
            return Types.Contains(type);
        }

        // 지원하지 않는 클래스에 대해서는 0 반환.
        public static int GetMinSize(Type type) {
            return TypeToMinSize.GetOrDefault(type);
        }

        /// <summary>
        /// Strings are checked first. Null and any object that is neither a string nor a
        /// TokenFilter are written as None. A string is written length-prefixed, so "ab" takes 2 +
        /// 1 + 2 = 5 bytes.
        /// </summary>
        public static void WriteFilter(BinaryWriter writer, object filter) {
            var strFilter = filter as string;
            if (strFilter != null) {
                writer.Write((short)FilterType.String);
                writer.Write(strFilter);
                return;
            }

            var tokenFilter = filter as TokenFilter;
            if (tokenFilter != (TokenFilter)null) {
                writer.Write((short)FilterType.Token);
                writer.Write(tokenFilter.Value);
                return;
            }

            writer.Write((short)FilterType.None);
        }

        /// <summary>
        /// Reads the same short. None and any unknown tag return null. A token is rebuilt from its
        /// int through GameSystem.ChannelMaster.SpawnToken.
        /// </summary>
        public static object ReadFilter(BinaryReader reader) {
            switch ((FilterType)reader.ReadInt16()) {
                case FilterType.String:
                    return reader.ReadString();
                case FilterType.Token:
                    var tokenValue = reader.ReadInt32();
                    return GameSystem.ChannelMaster.SpawnToken(tokenValue);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes x then y as 4-byte floats. Deserialize must read them in that order.
        /// </summary>
        public static void Serialize(BinaryWriter writer, Vector2 target) {
            writer.Write(target.x);
            writer.Write(target.y);
        }
        public static void Deserialize(BinaryReader reader, out Vector2 target) {
            target.x = reader.ReadSingle();
            target.y = reader.ReadSingle();
        }

        public static void Serialize(BinaryWriter writer, Vector3 target) {
            writer.Write(target.x);
            writer.Write(target.y);
            writer.Write(target.z);
        }
        public static void Deserialize(BinaryReader reader, out Vector3 target) {
            target.x = reader.ReadSingle();
            target.y = reader.ReadSingle();
            target.z = reader.ReadSingle();
        }

        public static void Serialize(BinaryWriter writer, Vector4 target) {
            writer.Write(target.x);
            writer.Write(target.y);
            writer.Write(target.z);
            writer.Write(target.w);
        }
        public static void Deserialize(BinaryReader reader, out Vector4 target) {
            target.x = reader.ReadSingle();
            target.y = reader.ReadSingle();
            target.z = reader.ReadSingle();
            target.w = reader.ReadSingle();
        }

        /// <summary>
        /// Uses the same x, y, z, w order as Vector4.
        /// </summary>
        public static void Serialize(BinaryWriter writer, Quaternion target) {
            writer.Write(target.x);
            writer.Write(target.y);
            writer.Write(target.z);
            writer.Write(target.w);
        }
        public static void Deserialize(BinaryReader reader, out Quaternion target) {
            target.x = reader.ReadSingle();
            target.y = reader.ReadSingle();
            target.z = reader.ReadSingle();
            target.w = reader.ReadSingle();
        }

        /// <summary>
        /// Writes the key as its 8-byte long value. Deserialize rebuilds it through the IdKey
        /// constructor.
        /// </summary>
        public static void Serialize(BinaryWriter writer, IdKey key) {
            writer.Write((long)key);
        }
        public static void Deserialize(BinaryReader reader, out IdKey key) {
            key = new IdKey(reader.ReadInt64());
        }
    }
}
