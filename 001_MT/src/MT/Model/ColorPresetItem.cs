using System.Collections.Generic;
using UnityEngine;

namespace MT.Model
{
    /// <summary> 이름 붙은 색 조합 하나 (예: 머리 색 1, 2). 이름이 '#'로 시작하면 목록에 보이지 않는다. </summary>
    public class ColorPresetItem
    {
        public string Name;
        public List<Color> Colors = new List<Color>();

        public int Length => Colors.Count;

        public Color Get(int index)
        {
            return Colors[index];
        }
    }
}
