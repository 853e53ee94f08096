namespace Melvezo
{
    public class ExitableDispatch : ExitableInstrution
    {
        public MessageBase Message;
        public object Filter;

        protected override void OnExecute()
        {
            var msg = Message; var filter = Filter;
            Message = null; Filter = null;
            if (msg != null) Cord.Dispatch(msg, filter);
        }
    }
}
