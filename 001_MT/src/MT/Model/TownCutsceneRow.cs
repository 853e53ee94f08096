using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using System.Diagnostics.Contracts;
using MT.Model;




#pragma warning disable 0649

namespace MT.Model
{
    // Do Not Edit - Auto-generated file
    public class TownCutsceneRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>파일 - </summary>
		public string File;
        /// <summary>조건 - Flag_SetImage에는 조건을 넣지 마세요.</summary>
		public List<string> Condition;
        /// <summary>캐릭터_배치 - </summary>
		public List<string> CharacterArrangement;
    }
} // namespace MT.Model
