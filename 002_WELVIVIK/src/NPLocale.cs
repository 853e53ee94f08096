/*
 * Locales numbered from OTHER = 0 to ES_ES = 7.
 */
namespace WELVIVIK
{
	public enum NPLocale
	{
		OTHER = 0,
		KO_KR,
		EN_US,
		ZH_CN,
		ZH_TW,
		DE_DE,
		FR_FR,
		ES_ES,
	}
}
