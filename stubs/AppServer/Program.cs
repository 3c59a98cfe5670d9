// AppServer: a stand-in for the framework's application server, which is not in this repository.
// It answers the library's calls over efir sockets and WCF; see Server.cs.
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main()
        {
            Server.Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
