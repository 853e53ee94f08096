/*
 * Language codes valued 0 to 6 in declared order, KO first and ES last.
 */
namespace MT.Common {
    public enum LangCode {
        KO,
        EN,
        ZH_CN,
        ZH_TW,
        DE,
        FR,
        ES
    };
}
