using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MT
{
	/// <summary>
	/// 마술사 모자 기믹의 칸 정보. 스테이지 파일의 값을 그대로 보관하고 그대로 다시 쓴다.
	/// </summary>
	public class MagicianHatInfo
	{
		public JToken Data;

		public void Serialize(JsonTextWriter w)
		{
			if (Data == null)
				w.WriteNull();
			else
				Data.WriteTo(w);
		}

		public void Deserialize(JsonTextReader r)
		{
			Data = JToken.ReadFrom(r);
			r.Read();
		}
	}
}
