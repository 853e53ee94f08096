// Stand-in for the Silvervine Server Engine client library: what a connection is opened with.
using System.Collections.Generic;

namespace SilvervineServerEngine
{
    public class ConnectionArgument
    {
        public string GameName;
        public string ServerEndpoint;
        public Dictionary<string, string> LoginParameters;
    }
}
