namespace MT
{
    public static class I18NEx
    {
        /// <summary>
        /// 텍스트 ID 의 현재 언어 텍스트 ("btn_ok".GetText())
        /// </summary>
        public static string GetText(this string textId)
        {
            return Model.I18N.GetText(textId);
        }
    }
}
