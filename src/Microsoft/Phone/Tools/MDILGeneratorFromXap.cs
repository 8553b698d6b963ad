/*
 * Unpacks a package file into a per-user working folder, runs the external MDIL generation task
 * over the extracted MSIL folder, then collects the produced MDIL files and the extracted MSIL
 * files as full and folder-relative path lists. GenerateMDILTask drives the whole sequence, and
 * the four list properties stay null until it reaches the file-search step. Cleanup removes the
 * working folder afterwards. The working, extraction and target folder paths are derived lazily
 * from the package file name and cached in fields, so every method uses the same locations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Build.Utilities;

namespace Microsoft.Phone.Tools
{
    public class MDILGeneratorFromXap : IGenerateMDIL
    {
        private const string MSIL_FILE_EXTENSION = "MSIL";
        private const string MDIL_FILE_EXTENSION = "MDIL";
        private const string DIRECTORY_SEARCH = "Directory";

        private string xapFilePath;
        /// <summary>
        /// Bare file name that the generation task reports on success; it is filtered out of the
        /// MDIL list and stays null if the task never succeeded.
        /// </summary>
        private string mdilOutputFile;

        public MDILGeneratorFromXap(String xapFile)
        {
            this.xapFilePath = xapFile;
        }

        /// <summary>
        /// Recursively deletes the working folder, which holds both the extraction and output
        /// folders, so the full paths in the file lists no longer point at existing files
        /// afterwards.
        /// </summary>
        public void Cleanup()
        {
            Directory.Delete(this.WorkingDirectory, true);
        }

        /// <summary>
        /// Returns 0 on success, otherwise the task's own error code, which the caller turns into
        /// an InfoData value through MapErrorCode.
        /// </summary>
        private int InvokeGenerateMDILTask(String SDKMsilFolder, string SDKMDILFolder)
        {
            int retValue = 0;

            Microsoft.VisualStudio.CommonProject.SmartDevice.GenerateMDIL.GenerateMDILTask generateMDILTask = new Microsoft.VisualStudio.CommonProject.SmartDevice.GenerateMDIL.GenerateMDILTask();

            // The MSIL folder is the input and the MDIL folder is the output; the last two
            // arguments are passed as null.
            generateMDILTask.Initialize(SDKMsilFolder, SDKMDILFolder, null, null);
            if (generateMDILTask.Execute())
            {
                this.mdilOutputFile = generateMDILTask.MDILCompileOutputFile;
            }
            else
            {
                retValue = generateMDILTask.ErrorCode;
            }

            return retValue;
        }

        /// <summary>
        /// Returns false when the package file is absent, when the output folder cannot be made, or
        /// when either file search finds nothing. Throws InfoException for a package that cannot be
        /// extracted or for a nonzero generation code. The MDIL search is skipped when the MSIL
        /// search fails.
        /// </summary>
        public bool GenerateMDILTask()
        {
            Int32 retValue;
            if (!File.Exists(this.xapFilePath))
            {
                return false;
            }

            if (!Utils.ExtractXap(this.xapFilePath, this.XAPSDKExtractionDirectory))
            {
                throw new InfoException(InfoData.XapFileIsInvalid);
            }

            if (!Directory.Exists(this.TargetDirectory) && Directory.CreateDirectory(this.TargetDirectory) == null)
            {
                Trace.WriteLine("Unable to create MDIL output folder");
                return false;
            }

            retValue = InvokeGenerateMDILTask(this.XAPSDKExtractionDirectory, this.TargetDirectory);

            if (retValue != 0)
            {
                Trace.WriteLine("MDIL generation failed: " + this.TargetDirectory);
                throw new InfoException(MapErrorCode(retValue));
            }

            // at least one MSIL and one MDIL
            if (!FindRelativeMSILFiles() || !FindRelativeMDILFiles())
            {
                Trace.WriteLine("Missing MSIL or MDIL in App");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Codes 1006, 1300, 2001, 2002 and 9999 each get their own InfoData value; any other code,
        /// for example 42, falls through to MDILGenerationFail_RepairVS.
        /// </summary>
        private InfoData MapErrorCode(int errorCode)
        {
            switch (errorCode)
            {
                case 1006:
                    return InfoData.MDILGenerationFail_1006;
                case 1300:
                    return InfoData.MDILGenerationFail_1300;
                case 2001:
                    return InfoData.MDILGenerationFail_2001;
                case 2002:
                    return InfoData.MDILGenerationFail_2002;
                case 9999:
                    return InfoData.MDILGenerationFail_9999;
                default:
                    return InfoData.MDILGenerationFail_RepairVS;
            }
        }

        /// <summary>
        /// Rebuilds both MDIL lists from every *.MDIL file anywhere under the target folder, except
        /// the task's output file; the two lists grow in step, so the second count check mirrors
        /// the first.
        /// </summary>
        private bool FindRelativeMDILFiles()
        {
            this.mdilFileList = new List<string>();
            this.xapRelativeMDILFileList = new List<string>();
            DirectoryInfo dirInfo = new DirectoryInfo(this.TargetDirectory);

            FileInfo[] fileInfoList = dirInfo.GetFiles("*." + MDIL_FILE_EXTENSION, SearchOption.AllDirectories);

            foreach (FileInfo fileInfo in fileInfoList)
            {
                // don't add the compile output file
                if (fileInfo.Name.Equals(this.mdilOutputFile, StringComparison.OrdinalIgnoreCase) ) 
                    continue;
                this.MDILFileList.Add(fileInfo.FullName);
                // Strips the target folder plus one separator character, so a file at
                // <target>\Sub\App.mdil is stored as Sub\App.mdil.
                this.xapRelativeMDILFileList.Add(fileInfo.FullName.Remove(0,this.TargetDirectory.Length+1));

            }

            if (this.MDILFileList.Count == 0)
            {
                return false;
            }

            return this.xapRelativeMDILFileList.Count != 0;
        }

        /// <summary>
        /// Runs the same scan over the extraction folder for *.MSIL files, excluding none, and
        /// returns false when none are found.
        /// </summary>
        private bool FindRelativeMSILFiles()
        {
            this.xapRelativeMSILFileList = new List<string>();
            this.msilFileList = new List<string>();
            DirectoryInfo dirInfo = new DirectoryInfo(this.XAPSDKExtractionDirectory);

            FileInfo[] fileInfoList = dirInfo.GetFiles("*." + MSIL_FILE_EXTENSION, SearchOption.AllDirectories);
            
            foreach (FileInfo fileInfo in fileInfoList)
            {
                MSILFileList.Add(fileInfo.FullName);
                this.xapRelativeMSILFileList.Add(fileInfo.FullName.Remove(0, this.XAPSDKExtractionDirectory.Length + 1));
            }

            if (MSILFileList.Count == 0)
            {
                return false;
            }

            return this.xapRelativeMSILFileList.Count != 0;
        }

        private string tempDirectory;
        private string WorkingDirectory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.tempDirectory))
                {
                    // The package's file name, not its whole path, names the folder, so each
                    // package file gets its own folder under the per-user local data folder; the
                    // folder is computed once and cached.
                    this.tempDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format(@"ExtractedXaps\{0}-{1}", Path.GetFileName(this.xapFilePath), DIRECTORY_SEARCH));
                }
                return this.tempDirectory;
            }
        }

        private string xapSDKExtractionDirectory;
        private string XAPSDKExtractionDirectory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.xapSDKExtractionDirectory))
                {
                    // Extracted package contents go to an MSIL subfolder of the working folder.
                    this.xapSDKExtractionDirectory = Path.Combine(this.WorkingDirectory, MSIL_FILE_EXTENSION);
                }
                return this.xapSDKExtractionDirectory;
            }
        }

        public List<string> MDILFileList
        {
            get
            {
                return mdilFileList;
            }
        }
        private List<string> mdilFileList;

        public List<string> MSILFileList
        {
            get
            {
                return msilFileList;
            }
        }
        private List<string> msilFileList;

        private String targetDirectory;
        private string TargetDirectory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.targetDirectory))
                {
                    // Generated files go to a sibling MDIL subfolder, so the extracted input and
                    // the output never share a folder.
                    this.targetDirectory = Path.Combine(this.WorkingDirectory, MDIL_FILE_EXTENSION);
                }
                return this.targetDirectory;
            }
        }

        /// <summary>
        /// Paths relative to the target folder, in the same order as MDILFileList.
        /// </summary>
        public List<string> XapRelativeMDILFileList
        {
            get
            {
                return xapRelativeMDILFileList;
            }
        }
        private List<string> xapRelativeMDILFileList;

        /// <summary>
        /// Paths relative to the extraction folder, in the same order as MSILFileList.
        /// </summary>
        public List<string> XapRelativeMSILFileList
        {
            get
            {
                return xapRelativeMSILFileList;
            }
        }
        private List<string> xapRelativeMSILFileList;
	
    
    }
}
