// Stand-in for MeldeDor (Nexon's analytics/tracking SDK): there is no tracking service here, so calls record nothing and send nothing.
namespace com.nexon.mpub
{
    public class MeldeDor
    {
        public static readonly MeldeDor instance = new MeldeDor();

        public void setUserId(string userId)
        {
        }

        public void trackingEvent(string eventName)
        {
        }

        public void trackingPurchase(string itemId, double price, string currency)
        {
        }
    }
}
