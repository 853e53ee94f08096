using System.Collections.Generic;

namespace MT.Model
{
    /// <summary> 꾸미기 부위 하나의 색 조합 목록 </summary>
    public class ColorPreset
    {
        public List<ColorPresetItem> Items = new List<ColorPresetItem>();
    }
}
