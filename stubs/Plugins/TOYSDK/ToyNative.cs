// Stand-in for the Toy platform SDK's native side (sign-in, billing, push, offerwall, banners): the service is
// not rebuilt. Every request is answered as failed with errorCode 101, the SDK's "network connection cannot be
// established": nobody signs in, the store answers unpaid, no notification arrives. A test may set Answer.
using System;

namespace TOYSDK
{
    public static class ToyNative
    {
        public const int NotConnected = 101;

        // (request name, arguments as JSON) -> answer as JSON
        public static Func<string, string, string> Answer = NotAvailable;

        public static string Call(string request, string args)
        {
            return Answer(request, args);
        }

        private static string NotAvailable(string request, string args)
        {
            return "{\"errorCode\":" + NotConnected + ",\"errorText\":\"" + request + ": the Toy service is not available\"}";
        }
    }
}
