// Stand-in for the main program, which is not in this repository: it reports how the launcher
// started it, its working directory first, then each argument on a line of its own.
using System;
using System.IO;

namespace Fenlero
{
    public static class MainProgram
    {
        private static void Main(string[] args)
        {
            Console.WriteLine(Directory.GetCurrentDirectory());
            foreach (string arg in args)
            {
                Console.WriteLine(arg);
            }
        }
    }
}
