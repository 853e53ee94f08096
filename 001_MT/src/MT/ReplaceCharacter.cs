using System.Linq;
using Melvezo;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// When no child sets them, AnimType stays None and AnimPauseFrame stays -1.
	/// </summary>
	public class ReplaceCharacterData
	{
		public string CharacterId;
		public bool FlipX;
		public string ClippingType;

        public CharacterAnimation.AnimType AnimType = CharacterAnimation.AnimType.None;
        public int AnimPauseFrame = -1;
	}
	
	/// <summary>
	/// Level Design 할때 배치용 캐릭터 Sprite에 대한 파싱용 클래스
	/// </summary>
	public class ReplaceCharacterParser
	{
		/// <summary>
		/// PlaceHolder 태그 구분자.
		/// 좌우 공백 제거한다.
		/// </summary>
		const char SPLIT_SEPARATOR = '|';

		/// <summary>
		/// 캐릭터 ID 지정 식별자.
		/// </summary>
		const string NAME_IDENTIFIER = "character"; // Example 'character|대상타입|대상레벨|대상번호'

		/// <summary>
		/// 방향 지정 식별자.
		/// </summary>
		const string DIRECTION_IDENTIFIER = "direction"; // Example 'direction|left'

		/// <summary>
		/// 애니메이션 지정 식별자.
		/// </summary>
		const string ANIMATION_IDENTIFIER = "animation"; // Example 'animation|COMPLETE_READY|10'

		/// <summary>
		/// 영역 설정 식별자.
		/// </summary>
		const string CLIPPING_IDENTIFIER = "clipping"; // Example 'clipping|bottomhalfclippingtype'

		/// <summary>
		/// Reads the object's name, for example "character | id" gives CharacterId "id". Returns
		/// null when there are fewer than two tokens or the first is not "character" in any case.
		/// Children set options, and a later child overrides an earlier one.
		/// </summary>
		public static ReplaceCharacterData TryParse(Transform tr)
		{
			var placeholderSplit = tr.name.Split(SPLIT_SEPARATOR).Select(x => x.Trim()).ToList();
			if (placeholderSplit.Count < 2 || placeholderSplit[0].ToLower() != NAME_IDENTIFIER)
				return null;
			
			var data = new ReplaceCharacterData()
			{
				CharacterId = placeholderSplit[1]
			};
			
			foreach (Transform child in tr)
			{
				placeholderSplit = child.name.Split(SPLIT_SEPARATOR).Select(x => x.Trim()).ToList();
				// Children without a value after the separator are ignored.
				if (placeholderSplit.Count < 2)
					continue;

				switch (placeholderSplit[0].ToLower())
				{
					case DIRECTION_IDENTIFIER:
						// Any direction other than "left" leaves FlipX false.
						data.FlipX = placeholderSplit[1].ToLower() == "left";
						break;

					case ANIMATION_IDENTIFIER:
						data.AnimType = StringConv.ToEnum<CharacterAnimation.AnimType>(placeholderSplit[1], true);
						// Pause_Frame이 있을 경우만 설정.
						if(3 <= placeholderSplit.Count)
							data.AnimPauseFrame = placeholderSplit[2].ToInt(-1);
						break;

					case CLIPPING_IDENTIFIER:
						// An invalid clipping value leaves ClippingType unset.
						if (ClippingType.IsValidType(placeholderSplit[1]))
							data.ClippingType = placeholderSplit[1];
						break;

					default:
						// Unknown keys only warn and do not stop parsing.
						Debug.LogWarning($"ReplaceCharacterParser.TryParse, 알 수 없는 타입의 파라미터입니다, type={placeholderSplit[0]}");
						break;
				}
			}
			
			return data;
		}
	}
}
