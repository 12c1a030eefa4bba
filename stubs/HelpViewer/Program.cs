// Stand-in for the vendor's help viewer (HVConsts.AppName), which is not in this repository
// and is served by no registry. It shows no help: it prints the path of the command file it
// was started with and each of the file's lines.
using System;
using System.IO;

namespace EvteRio.HelpViewer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(args[0]);
            foreach (var line in File.ReadAllLines(args[0]))
                Console.WriteLine(line);
        }
    }
}
