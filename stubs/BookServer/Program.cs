// 替身（stand-in）：独立运行的小说站点接口。dotnet run --project stubs/BookServer -- PORT [catalog.json]
using System;
using System.IO;
using System.Threading;

namespace BookServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string catalog = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "catalog.json");
            using (Server server = new Server(int.Parse(args[0]), catalog))
            {
                Console.WriteLine("BookServer listening on " + server.Url + " (catalog " + catalog + ")");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
