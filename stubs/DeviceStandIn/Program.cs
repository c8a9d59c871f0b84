// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. README.md says how to start it and point the program at it.
using System;
using System.Configuration;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// DeviceStandIn.exe [--model MCR42|MTK952_PLUS] [--port N]: without them the Model and Port settings of
        /// DeviceStandIn.exe.config are taken. Runs until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            string model = ConfigurationManager.AppSettings["Model"] ?? Mcr42.Model;
            string port = ConfigurationManager.AppSettings["Port"] ?? "10001";
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 < args.Length && args[i] == "--model")
                    model = args[i + 1];
                else if (i + 1 < args.Length && args[i] == "--port")
                    port = args[i + 1];
                else
                    return Usage();
            }
            if (!int.TryParse(port, out int portNumber) || portNumber < 0 || portNumber > 65535)
                return Usage();

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            try
            {
                using (var standIn = new StandIn(model, portNumber, Console.Out))
                using (new NetModule(model, standIn.Port, Console.Out))
                    stop.WaitOne();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is System.Net.Sockets.SocketException)
            {
                Console.Error.WriteLine("DeviceStandIn: " + ex.Message);
                return 1;
            }
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: mono DeviceStandIn.exe [--model MCR42|MTK952_PLUS] [--port N]");
            return 2;
        }
    }
}
