// Starts the stand-in servers: SQL Server (TDS) and the WeChat API.
// Usage: mono Servers.exe <tds port> <data file> <schema script> <wechat port>
using System;
using System.Threading;

namespace Stubs.Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new TdsServer(args[1], args[2]).Start(int.Parse(args[0]));
            new WeixinServer().Start(int.Parse(args[3]));
            Console.WriteLine("stand-ins listening on " + args[0] + " and " + args[3]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
