// The start: plays the engine player's part. Loads the first scene, "Loader", then reads commands, one a line,
// from the file given as argument or from standard input, and prints what the game logs.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Out.Flush();
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            HostRunner host = new HostRunner();
            host.Start();
            string line;
            while (!host.Finished && (line = input.ReadLine()) != null)
                host.Execute(line);
            return 0;
        }
    }
}
