/*
 * Extension methods that set a UI Text's content, from a raw string, a format or an I18N lookup,
 * after switching its font to match the current language. The SetText calls in ObjectiveItem,
 * LogCanvasController and NotificationModule go through this font switch.
 */
using System;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

public static class TextExForLocalize
{
    const string INVARIANT_FONT_TAG = "InvariantFont";

    static Font defaultFont;
    static Font etcFont;

    public static void SetText(this Text text, string value)
    {
        SetLocalizedFont(text);
        text.text = value;
    }

    public static void SetFormatText(this Text text, string format, params object[] args)
    {
        SetLocalizedFont(text);
        text.text = string.Format(format, args);
    }

    public static void SetLocalizedText(this Text text, string textId)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetText(textId);
    }

    public static void SetLocalizedFormatText(this Text text, string textId, params object[] args)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetFormatText(textId, args);
    }

    public static void SetLocalizedTimeSpan(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpan(timeSpan);
    }

    public static void SetLocalizedTimeSpanShort(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpanShort(timeSpan);
    }

    public static void GetLocalizedTimeSpanShort(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpanShort(timeSpan);
    }

    public static void SetLocalizedTimeSpanForStatus(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpanForStatus(timeSpan);
    }

    static void SetLocalizedFont(this Text text)
    {
        // Fonts that are not dynamic, and objects tagged InvariantFont, keep their own font.
        if (!text.font.dynamic)
            return;

        if (text.CompareTag(INVARIANT_FONT_TAG))
            return;

        Font font;
        // Korean and English use the default font resource; every other language code uses the
        // second one.
        switch (I18N.Code)
        {
            case LangCode.KO:
            case LangCode.EN:
                // Each font is loaded from Resources on first use and cached in a static field for
                // later calls.
                if (defaultFont == null)
                    defaultFont = Resources.Load<Font>("Fonts/Font_BinggraeBold");
                font = defaultFont;
                break;
            case LangCode.ZH_CN:
            case LangCode.ZH_TW:
            case LangCode.DE:
            case LangCode.FR:
            case LangCode.ES:
            default:
                if (etcFont == null)
                    etcFont = Resources.Load<Font>("Fonts/Font_NotoSansBold");
                font = etcFont;
                break;
        }

        // If loading returned null, the current font stays; the font is assigned only when it
        // actually differs.
        if (font != null && text.font != font)
            text.font = font;
    }
}
