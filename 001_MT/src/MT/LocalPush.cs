/*
 * Holds one scheduled local notification and builds its text by looking up StrKey in I18N, then
 * formatting in Arg1, and Arg2 as well only when Arg1 is set.
 */
using System;
using Melvezo;
using UnityEngine;

namespace MT
{
  public class LocalPush
  {
    public DateTime Date;  // 언제 보낼 건지
    public string StrKey;  // 로컬라이징 된 스트링 키
    public string Arg1;
    public string Arg2;
    public int BadgeNumber;

    public string GetLocalizedString()
    {
      string msg = MT.Model.I18N.GetText(StrKey);
      if(!Arg1.IsNullOrEmpty()) {
        if(!Arg2.IsNullOrEmpty()) {
          msg = string.Format(msg, Arg1, Arg2);
        } else {
          msg = string.Format(msg, Arg1);
        }
      }
      return msg;
    }
  }
}
