/*
 * Sends the stored message to Receiver, or through Cord.Dispatch when none is set; fields are
 * cleared first, and a null message does nothing.
 */
namespace Melvezo
{
    public class ExitableDispatch : ExitableInstrution
    {
        public MessageBase Message;
        public object Filter;
        public object Receiver;

        protected override void OnExecute()
        {
            var msg = Message; var filter = Filter; var receiver = Receiver;
            Message = null; Filter = null; Receiver = null;
            if (msg == null) return;
            if (receiver != null) msg.DispatchTo(receiver, filter);
            else Cord.Dispatch(msg, filter);
        }
    }
}
