/*
 * Runs one purchase as a chore that yields a bool result. It first makes sure of a login, then
 * sends a purchase request and waits for its reply. A failed purchase shows a failure dialog and
 * waits until it is closed, before the request's success flag is returned.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using MT.Protocol;

namespace MT
{
    public static class PurchaseHelper
    {
        public static ChoreReturnEnumerator<bool> WaitForPurchaseReturn(PurchaseKind kind)
        {
            return ChoreReturn.Call(TryPurchaseChore(kind));
        }

        static IEnumerator<ChoreReturn<bool>> TryPurchaseChore(PurchaseKind kind)
        {
            var loginWaiter = ConnectionModule.WaitForLoginReturn(false);
            // If login fails, false is returned without sending the purchase request.
            yield return ChoreReturn.Control(loginWaiter);
            if(!loginWaiter.Value)
                yield return ChoreReturn.Return(false);

            var req = new SyncReportModule.PurchaseReq() { Kind = kind };
            yield return ChoreReturn.Control(WaitFor.Reply(req));

            // Called after the reply arrives and before any failure dialog is shown.
            InputBlockModule.Allow(false);

            if (!req.Success)
            {
                var dialog = ClosableDialog.Show(I18N.GetText("dialog_buyFail"), I18N.GetText("dialog_buySpecialFail"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                yield return ChoreReturn.Control(dialog.WaitForClose());
            }

            yield return ChoreReturn.Return(req.Success);
        }
    }
}
