// Stand-in for the application server: dotnet run --project stubs/AppServer -- PORT USER PASSWORD
using System;
using System.Threading;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Servidor servidor = new Servidor();
            servidor.Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Stand-in application server listening on 127.0.0.1:" + servidor.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
