/*
 * Writes a polymorphic reward as an object whose first property is Type, followed by the
 * subclass's own fields. On reading, the Type value goes to Create to pick the subclass that
 * parses the rest. A null reward is written and read as a JSON null.
 */
using Melvezo;
using Newtonsoft.Json;

namespace MT.Model
{
	/// <summary>
	/// 컷신 보상 정보. Type 에 따라 ClothRewardInfo, CosmeticRewardInfo 로 저장된다.
	/// </summary>
	public abstract class RewardInfo
	{
		public RewardType Type;

		public abstract RewardInfo Clone();

		protected abstract void Serialize(JsonWriter w);

		protected abstract void Deserialize(JsonReader r);

		public static RewardInfo Create(RewardType type)
		{
			switch (type)
			{
				case RewardType.Cloth: return new ClothRewardInfo { Type = type };
				case RewardType.Cosmetic: return new CosmeticRewardInfo { Type = type };
				default: return null;
			}
		}

		public static void Serialize(JsonWriter w, RewardInfo info)
		{
			if (info == null)
			{
				w.WriteNull();
				return;
			}

			w.StartObject();
			w.PropertyEnum(nameof(Type), info.Type);
			info.Serialize(w);
			w.End();
		}

		public static void Deserialize(JsonReader r, out RewardInfo info)
		{
			// The reader must be on the value's first token; for null, it is advanced past that
			// token so the caller continues from the next token.
			if (r.TokenType == JsonToken.Null)
			{
				info = null;
				r.Read();
				return;
			}

			r.StartObject();
			RewardType type;
			r.PropertyEnum(nameof(Type), out type);
			info = Create(type);
			info.Deserialize(r);
			r.EndObject();
		}
	}
}
