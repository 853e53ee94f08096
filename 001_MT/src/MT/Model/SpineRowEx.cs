namespace MT.Model
{
    public static class SpineRowEx
    {
        /// <summary> 스파인 캐릭터에 스파인 DB의 체형, 기본 파츠, 기본 코스메틱을 적용 </summary>
        public static void ApplyRow(this CompositeSpineCharacter character, SpineRow row)
        {
            character.ApplyRow(row);
        }
    }
}
