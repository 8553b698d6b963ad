/*
 * A command-line driver whose first argument picks a verb. Most verbs create a new Deploy, call
 * one IDeploy method with the next arguments, and print the code or text it returns. The xapdeploy
 * verb instead parses a command and an optional target, then calls
 * XapDeployUtil.DoXapDeployCommand. The process exits with 2 for a missing or unknown verb, 1 for
 * an InfoException on the xapdeploy path, and 0 otherwise.
 */
using System;
using Microsoft.Phone.Tools;
using WPToolXap;

namespace WPToolXap.Example
{
    /// <summary>
    /// Does the caller's part: creates the Deploy class as the desktop tool does through COM, or
    /// calls XapDeployUtil.DoXapDeployCommand, and prints what comes back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: deploy <xap> | uninstall <pid> | apps | pid <xap> | files <pid> <dir> | mkdir <pid> <parent> <name>"
                    + " | upload <pid> <file> <dir> | delete <pid> <path> <isDirectory> | installed <pid>"
                    + " | xapdeploy <installlaunch|update|launch|uninstall|enumeratedevices> [<arg>] [<target>]");
                return 2;
            }
            IDeploy deploy = new Deploy();
            switch (args[0])
            {
                // The number of arguments is not checked for any verb, so a missing argument
                // throws IndexOutOfRangeException instead of printing the usage text.
                case "deploy": Console.WriteLine(deploy.DeployXap(args[1])); break;
                case "uninstall": Console.WriteLine(deploy.UninstallXap(args[1])); break;
                case "apps": Console.WriteLine(deploy.GetInstallsApplications()); break;
                case "pid": Console.WriteLine(deploy.GetXapProductID(args[1])); break;
                case "files": Console.WriteLine(deploy.GetFiles(args[1], args[2])); break;
                case "mkdir": Console.WriteLine(deploy.CreateDirectory(args[1], args[2], args[3])); break;
                case "upload": Console.WriteLine(deploy.UploadFile(args[1], args[2], args[3])); break;
                // bool.Parse accepts only "true" or "false" in any case; any other text throws
                // FormatException.
                case "delete": Console.WriteLine(deploy.DeleteFile(args[1], args[2], bool.Parse(args[3]))); break;
                case "installed": Console.WriteLine(deploy.IsInstalledApplication(args[1])); break;
                case "xapdeploy": return XapDeploy(args);
                default: Console.Error.WriteLine("unknown verb " + args[0]); return 2;
            }
            return 0;
        }

        private static int XapDeploy(string[] args)
        {
            // A verb such as "installlaunch" becomes "cmdinstalllaunch", which matches
            // cmdInstallLaunch because ignoreCase is true. An unknown verb throws
            // ArgumentException, which is outside the try block and so is not caught.
            EXapDeployCmd cmd = (EXapDeployCmd)Enum.Parse(typeof(EXapDeployCmd), "cmd" + args[1], true);
            string cmdArg = args.Length > 2 ? args[2] : null;
            try
            {
                // The argument and the target are positional, so naming a target also requires an
                // argument before it.
                TargetedDevice target = args.Length > 3 ? Utils.GetTargetedDevice(args[3]) : null;
                string[] result;
                XapDeployUtil.DoXapDeployCommand(cmd, cmdArg, target, out result);
                foreach (string line in result)
                {
                    Console.WriteLine(line);
                }
                Console.WriteLine("done");
                return 0;
            }
            catch (InfoException e)
            {
                // The exception message is mapped back to its InfoData value, which is printed as
                // both its name and its number.
                InfoData code = InfoException.ToEnum(e.Message);
                Console.WriteLine(code + " " + (int)code);
                return 1;
            }
        }
    }
}
