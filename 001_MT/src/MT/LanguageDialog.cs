/*
 * Lets the player pick one of seven UI languages. OnSetup finds the Selected marker under each
 * language button, and UpdateButtons shows only the marker that matches the stored language code.
 * Each language button handler passes its LangCode to LanguageButtonClick, which saves the new
 * code through BasicStorage and StorageModule and closes the dialog with Ok. The close button
 * cancels instead.
 */
using MT.Common;
using MT.Model;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class LanguageDialog : Dialog
    {
		/// <summary>
		/// There is one Selected marker per button; the Kr field maps to the KoBtn child.
		/// </summary>
		protected RectTransform KrBtnSelected;
	    protected RectTransform EnBtnSelected;
	    protected RectTransform ZhCnBtnSelected;
	    protected RectTransform ZhTwBtnSelected;
	    protected RectTransform DeBtnSelected;
	    protected RectTransform FrBtnSelected;
	    protected RectTransform EsBtnSelected;

		public override string PrefabName => "UI/LanguageDialog";
		
	    protected override bool OnSetup(RectTransform parentTr)
	    {
		    base.OnSetup(parentTr);
		    
		    KrBtnSelected = Tr.FindChildByPath<RectTransform>("KoBtn/Selected");
		    EnBtnSelected = Tr.FindChildByPath<RectTransform>("EnBtn/Selected");
		    ZhCnBtnSelected = Tr.FindChildByPath<RectTransform>("ZhCnBtn/Selected");
		    ZhTwBtnSelected = Tr.FindChildByPath<RectTransform>("ZhTwBtn/Selected");
		    DeBtnSelected = Tr.FindChildByPath<RectTransform>("DeBtn/Selected");
		    FrBtnSelected = Tr.FindChildByPath<RectTransform>("FrBtn/Selected");
		    EsBtnSelected = Tr.FindChildByPath<RectTransform>("EsBtn/Selected");

		    UpdateButtons();

		    return true;
	    }
	    
	    [Handler("./KoBtn")]
	    void Handler_KoBtn(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.KO);
	    }

	    [Handler("./EnBtn")]
	    void Handler_EnBtn(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.EN);
	    }

	    [Handler("./ZhCnBtn")]
	    void Handler_JpBtn(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.ZH_CN);
	    }

	    [Handler("./ZhTwBtn")]
	    void Handler_ChBtn(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.ZH_TW);
	    }

		[Handler("./DeBtn")]
		void Handler_OkButton(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.DE);
	    }

	    [Handler("./FrBtn")]
	    void Handler_FrBtn(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.FR);
	    }

	    [Handler("./EsBtn")]
	    void Handler_EsBtn(InputAssistant.Clicked msg)
	    {
		    LanguageButtonClick(LangCode.ES);
	    }

	    [Handler("./CloseButton")]
	    void Handler_CancelButton(InputAssistant.Clicked msg)
	    {
		    SoundModule.PlaySound("ButtonClick", 1f, 0f);
		    Cancel(DialogCancelType.Cancel);
	    }
	    
	    /// <summary>
	    /// Takes no content arguments; the current choice is read from storage during setup.
	    /// </summary>
	    public static LanguageDialog Show(DialogOptions options = DialogOptions.AutoClose)
	    {
		    var dialog = new LanguageDialog
		    {
			    Options = options
		    };
		    
		    DialogModule.Show(dialog);

		    return dialog;
	    }

	    /// <summary>
	    /// Each marker is switched on or off, so exactly one is visible when the stored code is one
	    /// of the seven, and none when it is any other value.
	    /// </summary>
	    private void UpdateButtons()
	    {
		    var codeCurrent = BasicStorage.GetLangCode();

		    KrBtnSelected.SetActive(codeCurrent == LangCode.KO);
		    EnBtnSelected.SetActive(codeCurrent == LangCode.EN);
		    ZhCnBtnSelected.SetActive(codeCurrent == LangCode.ZH_CN);
		    ZhTwBtnSelected.SetActive(codeCurrent == LangCode.ZH_TW);
		    DeBtnSelected.SetActive(codeCurrent == LangCode.DE);
		    FrBtnSelected.SetActive(codeCurrent == LangCode.FR);
		    EsBtnSelected.SetActive(codeCurrent == LangCode.ES);
	    }

	    /// <summary>
	    /// Picking the language that is already stored returns at once: no sound plays, nothing is
	    /// saved and the dialog stays open. Otherwise the enum's string form is written to
	    /// BasicStorage.LangCode (for example "DE" for LangCode.DE) and saved before Confirm, so
	    /// the choice is already persisted when the caller sees Ok.
	    /// </summary>
	    private void LanguageButtonClick(LangCode e)
	    {
		    if (BasicStorage.LangCode == e.ToString())
		    {
			    return;
		    }

		    UpdateButtons();
		    SoundModule.PlaySound("ButtonClick", 1f, 0f);

            BasicStorage.LangCode = e.ToString();
		    StorageModule.Save<BasicStorage>();

		    Confirm(DialogConfirmType.Ok);
	    }
    }
}
