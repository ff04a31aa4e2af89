using System;
using System.Net;

namespace util.Example
{
    // Prints what the library's classes return on this machine. Give a URL as the argument to GET it.
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine($"OS version: {os.version} ({os.version_str}), {os.get_bits}-bit OS, 64-bit process: {os.is_64bit_process}");

            string user = os.GetActiveUser();
            try
            {
                Console.WriteLine($"Signed-in user: {user}, SID {os.GetActiveUserSIDString()}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Signed-in user: {user}, SID unknown: {e.Message}");
            }

            try
            {
                var info = Machine.GetMachineInfo();
                Console.WriteLine($"CPU: {info.CPU.Name} ({info.CPU.Manufacturer}), {info.CPU.NumberOfCores} cores, {info.CPU.NumberOfLogicalProcessors} threads, {info.CPU.MaxClockSpeed} MHz, {info.CPU.LoadPercentage}% load");
                Console.WriteLine($"Memory: {StringExtensions.FormatBytes((long)info.Memory.AvailableMemory, StringExtensions.ByteSuffix.KiloByte)} free of {StringExtensions.FormatBytes((long)info.Memory.TotalMemory, StringExtensions.ByteSuffix.KiloByte)}");
                foreach (var gpu in info.GPU)
                {
                    Console.WriteLine($"GPU: {gpu.Name} ({gpu.AdapterCompatibility}), {StringExtensions.FormatBytes(gpu.AdapterRAM)}");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Hardware snapshot failed: {e.Message}");
            }

            var url = new URL("https:", "example.org", 443, "front");
            Console.WriteLine($"URL: {url} / {url.ToString(true)}");
            Console.WriteLine($"FormatBytes(1536): {StringExtensions.FormatBytes(1536)}");
            Console.WriteLine($"ToSnakeCase(\"MaxClockSpeed\"): {"MaxClockSpeed".ToSnakeCase()}");

            Tray.GetPosition(300, 200, out int left, out int top);
            Console.WriteLine($"A 300x200 window beside the tray: left {left}, top {top}");

            var (server, client) = pipe.create_pair("example", 4096, 4096);
            using (server)
            using (client)
            {
                server.send("hello over the pipe");
                Console.WriteLine($"Pipe {client.name}: {client.recv()}");
            }

            if (args.Length > 0)
            {
                using (var web = new WebClient2 { Timeout = 10000 })
                {
                    try
                    {
                        string body = web.DownloadString(args[0]);
                        Console.WriteLine($"GET {args[0]}: {web.StatusCode}, {body.Length} characters");
                    }
                    catch (WebException e)
                    {
                        Console.WriteLine($"GET {args[0]} failed: {e.Message}");
                    }
                }
            }
        }
    }
}
