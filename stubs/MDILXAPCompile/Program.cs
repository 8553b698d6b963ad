// Stand-in for the phone SDK's MDIL compiler MDILXAPCompile.exe, which no registry serves. It
// compiles nothing: it takes the input and output folders, the first two arguments of the command
// line that GenerateMDILTask builds, and writes into the output folder an .mdil file, a copy of the
// assembly, for each .dll in the input folder. A missing input folder exits with 1.
using System;
using System.IO;

namespace MDILXAPCompile
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("MDILXAPCompile: no input folder");
                return 1;
            }
            Directory.CreateDirectory(args[1]);
            foreach (string assembly in Directory.GetFiles(args[0], "*.dll"))
            {
                File.Copy(assembly, Path.Combine(args[1], Path.GetFileNameWithoutExtension(assembly) + ".mdil"), true);
            }
            return 0;
        }
    }
}
