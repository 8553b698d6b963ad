/*
 * Runs an external compiler executable as an MSBuild task, feeding it a command line built from
 * the task's folders and an optional list of files, and reports its exit code through ErrorCode.
 * The compiler folder is either set directly or found through a registry value that is looked up
 * when the folder is blank. Execute checks that the executable exists, builds the arguments with
 * BuildCommand, runs the process to completion and succeeds only on exit code zero. A static
 * helper reads a result XML file and collects the source attribute of each listed entry. TRACE is
 * defined so that the Trace.WriteLine call in Execute is compiled in.
 */
#define TRACE

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Microsoft.VisualStudio.CommonProject.SmartDevice.GenerateMDIL
{
    public class GenerateMDILTask : Microsoft.Build.Utilities.Task
    {
        private const string InstallPathValueName = "Install Path";
        private const string MdilFolderName = "MDIL";
        private const string MDILXapCompileInputFileName = "MDILXapCompileInput.xml";
        private const string MDILXapCompileExeName = "MDILXAPCompile.exe";
        private const string MDILXapCompileLogFileName = "MDILXapCompileLog.txt";
        private string _inputPath;
        private string _outputPath;
        public static readonly string MDILOutputFileName = "MDIL.txt";
        private readonly Version _sdkVersion;
        /// <summary>
        /// Holds the process exit code, or 9999 when the executable was not found.
        /// </summary>
        private int _errorCode;
        private string[] _fileList;
        private string _fileListArgument;
        private string _sdkPath;

        [Output]
        public int ErrorCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _errorCode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _errorCode = value;
            }
        }

        public string[] FileList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _fileList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _fileList = value;
            }
        }
        /// <summary>
        /// Xap's location
        /// </summary>
        [Required]
        public string InputPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _inputPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _inputPath = value;
            }
        }

        public string MDILCompileOutputFile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return "MDILXapCompileOutput.xml";
            }
        }

        /// <summary>
        /// Reading this path reads MDILXapCompileFolder, so it can trigger the registry lookup.
        /// </summary>
        private string MDILXapCompileExePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Path.Combine(this.MDILXapCompileFolder, MDILXapCompileExeName);
            }
        }

        /// <summary>
        /// MDILXapCompileFolder
        /// </summary>
        public string MDILXapCompileFolder
        {
            // A blank folder is looked up again on each read, so a failed lookup is retried rather
            // than cached.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (String.IsNullOrWhiteSpace(this._sdkPath))
                {
                    var path = Path.Combine(Path.Combine(Localization.Checks.GetString(2318), string.Concat(Localization.Checks.GetString(2452), this._sdkVersion.ToString())), Localization.Checks.GetString(2458));
                    // Registry.GetValue returns null when the key or value is absent; the folder
                    // then stays empty, so a machine without the SDK fails the File.Exists check
                    // in Execute with 9999.
                    var installPath = (string)Registry.GetValue(path, InstallPathValueName, null);
                    this._sdkPath = installPath == null ? string.Empty : Path.Combine(installPath, Localization.Checks.GetString(2514));
                }
                return this._sdkPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sdkPath = value;
            }
        }

        public string OutputPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _outputPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _outputPath = value;
            }
        }

        /// <summary>
        /// The joined list is built once and cached, so changes to FileList after the first read
        /// are not picked up.
        /// </summary>
        private string FileListArgument
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this._fileListArgument == null)
                {
                    if (FileList != null)
                    {
                        // The builder starts as null so the separator goes only between items:
                        // {"a", "b"} gives "a", then the separator, then "b". An empty array
                        // leaves it null and yields an empty string.
                        StringBuilder fileListBuilder = null;
                        foreach (var file in FileList)
                        {
                            if (fileListBuilder != null)
                            {
                                fileListBuilder.Append(Localization.Checks.GetString(2226));
                            }
                            else
                            {
                                fileListBuilder = new StringBuilder();
                            }
                            fileListBuilder.Append(file);
                        }
                        this._fileListArgument = fileListBuilder != null ? fileListBuilder.ToString() : string.Empty;
                    }
                    else
                    {
                        this._fileListArgument = string.Empty;
                    }
                }
                return this._fileListArgument;
            }
        }

        /// <summary>
        /// The empty folder makes the first read of MDILXapCompileFolder query the registry, using
        /// the fixed version 8.0 in the key path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GenerateMDILTask()
        {
            _sdkVersion = new System.Version(8, 0);
            this._sdkPath = string.Empty;
        }

        /// <summary>
        /// Sets all inputs in one call as an alternative to assigning the properties one by one; it
        /// must come before Execute. A blank folder argument still falls back to the registry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(string inputPath, string outputPath, string[] fileList, string mdilXapCompileFolder)
        {
            InputPath = inputPath;
            OutputPath = outputPath;
            FileList = fileList;
            MDILXapCompileFolder = mdilXapCompileFolder;
        }

        /// <summary>
        /// Returns false without starting anything when the executable is missing. Otherwise it
        /// blocks until the process ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Execute()
        {
            bool succeeded;
            Process process;

            if (!File.Exists(this.MDILXapCompileExePath))
            {
                ErrorCode = 9999;
                return false;
            }
            succeeded = false;
            process = new Process();
            process.StartInfo.Arguments = this.BuildCommand();
            process.StartInfo.FileName = this.MDILXapCompileExePath;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.WaitForExit();
            // The exit code is copied out before Dispose releases the process.
            ErrorCode = process.ExitCode;
            process.Dispose();

            if (ErrorCode == 0)
            {
                succeeded = true;
            }
            Trace.WriteLine(Localization.Checks.GetString(1884) + ErrorCode);
            return succeeded;
        }

        /// <summary>
        /// Parses the file with DTDs ignored and no resolver, then returns the source attribute of
        /// every NullAssembly element directly under the CompileAssemblies root, in document order.
        /// If nothing matches, it returns an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> ListOfMDILFileGenerated(string fileName)
        {
            var mdilFileList = new List<string>();
            XPathDocument doc;
            using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                doc = new XPathDocument(reader);
            }
            var navi = doc.CreateNavigator();

            var selector = "/CompileAssemblies/NullAssembly/@source";
            var nodes = navi.Select(selector);

            foreach (XPathNavigator node in nodes)
                mdilFileList.Add(node.Value);

            return mdilFileList;
        }

        /// <summary>
        /// Builds, in a fixed order: the input folder, the output folder, a path inside the
        /// compiler folder, an output-derived path wrapped in localized text, and finally the
        /// optional file list. InputPath and OutputPath must be non-null here, because they are
        /// trimmed directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BuildCommand()
        {
            StringBuilder commandBuilder = new StringBuilder();

            // Both folders are quoted without a trailing separator, so no closing quote is
            // escaped by a backslash before it.
            commandBuilder.Append('"' + this.InputPath.Trim().TrimEnd(Path.DirectorySeparatorChar) +
                "\" ");

            // Trim runs first so that trailing spaces do not hide a separator. For example,
            // "C:\out\ " becomes "C:\out" before it is quoted.
            commandBuilder.Append('"' + this.OutputPath.Trim().TrimEnd(Path.DirectorySeparatorChar) +
                "\" ");

            commandBuilder.Append("\"" + Path.Combine(this.MDILXapCompileFolder, Localization.Checks.GetString(2040)).Trim() +
                "\"");

            // The output folder is stripped of its trailing separator again before Combine, so the
            // path matches the quoted folder argument.
            commandBuilder.Append(Localization.Checks.GetString(2096) + Path.Combine(this.OutputPath.Trim().TrimEnd(Path.DirectorySeparatorChar), Localization.Checks.GetString(2114)).Trim() +
                Localization.Checks.GetString(2160));

            // A null or empty FileList adds nothing here, because FileListArgument is then empty.
            if (!string.IsNullOrWhiteSpace(this.FileListArgument))
                commandBuilder.Append(Localization.Checks.GetString(2166) + this.FileListArgument + Localization.Checks.GetString(2204));

            return commandBuilder.ToString();
        }
    }
}
