// Stand-in phone's console: `Device [--data DIR]`, then one command a line on standard input.
using System;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null;
            for (int i = 0; i < args.Length - 1; i++) if (args[i] == "--data") data = args[i + 1];
            var device = new Device(data);
            Console.WriteLine(device.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                string output = device.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
                if (line.Trim() == "quit") return 0;
            }
            device.Quit();
            return 0;
        }
    }
}
