/*
 * Wraps the remote isolated-storage API of a device application so callers can list, find, copy,
 * create and delete its entries by paths relative to that application's store. Public methods take
 * the application and remote entries as plain objects and cast them back through small internal
 * wrappers, which call into each other. Copies in either direction turn an entry's full name into
 * a store path through GetApplicationRelativePath. Lookups after a send or a create go through
 * FindFirstMatch, which lists the folder with ListDirectoryFiltered, and folder copies recurse
 * once per nested folder. Most public methods return an empty, null or false result early when the
 * application is null or its store could not be opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.SmartDevice.Connectivity.Interface;
using WPHelper;

namespace RemoteFileService
{
    /// <summary>
    /// Holds no state; every member is static and works only on the arguments it is given.
    /// </summary>
    class RemoteStorageHelper
    { 
        /// <summary>
        /// Builds plain JsonFile records from one folder listing of the application's store. A
        /// missing folder gives an empty list instead of an exception, and so does a store that
        /// could not be opened. FullName keeps the entry's name as the listing reports it, while
        /// Name runs it through FileInfo to keep only the last segment, so "Data\Logs\a.txt" gives
        /// "a.txt".
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static List< JsonFile > GetJsonFileList(object application,object directory)
        {
            List< JsonFile > jsonFiles = new List< JsonFile>();
            // Precondition: application is a non-null IRemoteApplication, since the cast and the
            // call both come before any check.
            IRemoteIsolatedStorageFile isolatedStorage = ((IRemoteApplication)application).GetIsolatedStore();
            if(isolatedStorage != null)
            {
                List<IRemoteFileInfo> remoteFileByDir;
                try
                {
                    remoteFileByDir = isolatedStorage.GetDirectoryListing( (string)directory);

                }
                catch (FileNotFoundException)
                {
                    // Either exception is treated as an absent folder, and both end in the same
                    // empty listing, so callers see no entries rather than an error.
                    remoteFileByDir = new List<IRemoteFileInfo>();
                }
                catch (DirectoryNotFoundException)
                {
                    remoteFileByDir = new List<IRemoteFileInfo>();
                }
                foreach (IRemoteFileInfo item in remoteFileByDir)
                { 
                    // IsDirectory is a method on the remote entry, so it is read once here and
                    // kept as a plain flag.
                    var file = new JsonFile()
                    {
                        FileAttribute = item.FileAttribute,
                        IsDirectory = item.IsDirectory(),
                        Length = item.Length,
                        FullName=item.Name,
                        Name=new FileInfo(item.Name).Name
                    };

                    jsonFiles.Add(file);                       
                }

            }
            return jsonFiles;
        }
        /// <summary>
        /// Lists one folder and keeps entries by kind: null keeps all, true keeps only folders,
        /// false keeps only files. A missing folder and an unopened store give an empty list, as in
        /// GetJsonFileList. The returned items are the remote entries themselves, so later calls
        /// can pass them back in as remoteFile or remoteDirectory.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static List< IRemoteFileInfo> ListDirectoryFiltered(object application,object directory,bool ? isDirectoryPattern)
        {
            List< IRemoteFileInfo> entries = new List< IRemoteFileInfo>();
            IRemoteIsolatedStorageFile isolatedStorage = ((IRemoteApplication)application).GetIsolatedStore();
            if(isolatedStorage != null)
            {
                List<IRemoteFileInfo> remoteFileByDir;
                try
                {
                    remoteFileByDir = isolatedStorage.GetDirectoryListing( (string)directory);
                }
                catch (FileNotFoundException)
                {
                    remoteFileByDir = new List<IRemoteFileInfo>();
                }
                catch (DirectoryNotFoundException)
                {
                    remoteFileByDir = new List<IRemoteFileInfo>();
                }
                foreach (IRemoteFileInfo item in remoteFileByDir)
                {

                    // The bool is compared with the nullable pattern, so with a non-null pattern
                    // an entry of the other kind is skipped; pattern false skips every folder.
                    if (isDirectoryPattern != null && item.IsDirectory() != isDirectoryPattern)
                        continue;
                    entries.Add(item);
                }

            }
            return entries;
        }
        /// <summary>
        /// Returns the last segment of the entry's full name, or an empty string for null. The
        /// empty result matters to callers that combine it into a path: Path.Combine(dir, "") gives
        /// dir unchanged, which is how ReceiveDirectory with a null remote folder copies into
        /// localDirectory itself.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static string GetFileName(object remoteFile)
        {
            if(remoteFile != null)
            {
                var file = new FileInfo((string)GetRemoteFileName(remoteFile));
                return (string)GetFileSystemInfoName(file);
            }
            return string.Empty;
        }
        /// <summary>
        /// Fills a localized format string with the application's product ID; the result is the
        /// prefix that GetApplicationRelativePath matches and removes from entry names.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static string FormatProductId(object application)
        {
            return (string)FormatString(Localization.Checks.GetString(1764), GetProductId(application));
        }
        /// <summary>
        /// Returns the folder part of an entry's store-relative path, trailing separator included,
        /// by cutting the file name's length off the end. For relative path "Data\Img\a.png" and
        /// name "a.png", 14 minus 5 leaves the first 9 characters, "Data\Img\".
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static string StripSuffix(object application,object remoteFile)
        {
            var relativePath= ((string)GetRelativePath(application,remoteFile));
            string fileName=((string)GetFileNameOf(remoteFile));
            return (string)SubstringRange(relativePath,0,GetStringLength(relativePath) - GetStringLength(fileName));
        }
        /// <summary>
        /// Finds the folder entry that holds remoteFile by listing the folder one level above it
        /// and matching a folder with the same last segment. Continuing the StripSuffix example,
        /// "Data\Img\" is trimmed to "Data\Img", so the listing of "Data" is searched for a folder
        /// named "Img". Null comes back for null input, a missing store, or no match.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static IRemoteFileInfo FindRemoteFile(object application,object remoteFile)
        {
            string directoryName;
            string folderName;
            string parentPath;
            if(application == null || remoteFile == null)
            {
                return null;
            }
            directoryName =  ((string)GetRelativeDirectory(application,remoteFile)).TrimEnd('\\');
            // An entry at the store root has no folder entry above it, and null is the root.
            if(IsNullOrWhiteSpace(directoryName))
            {
                return null;
            }
            // The last segment of the directory part is the name searched for, and the listing is
            // taken in the folder that holds it.
            folderName =  ((string)GetFileSystemInfoName(new DirectoryInfo( directoryName)));
            parentPath=((string)GetParentPath(directoryName));
            IRemoteIsolatedStorageFile isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return null;
            }
            List<IRemoteFileInfo> remoteFileByDir;
            // No catch surrounds this listing, unlike in ListDirectoryFiltered, so any exception
            // it throws reaches the caller.
            remoteFileByDir = isolatedStorage.GetDirectoryListing( parentPath);
            foreach (IRemoteFileInfo item in remoteFileByDir)
            {
                string file = ((string)GetFileNameOf(item));
                // The name test is ordinal and case-sensitive, and a file that shares the folder's
                // name is passed over.
                if(IsDirectory(item) && StringEquals(file,folderName))
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Turns an entry's full name into a path relative to the application's store by removing
        /// the product-ID prefix. The prefix test lowercases both sides with the current culture,
        /// but the cut keeps the original case of what remains and removes as many characters as
        /// the prefix has. A null entry gives an empty string, which callers treat as no folder
        /// part, and a name outside the prefix gives null.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static string GetApplicationRelativePath(object application,object remoteFile)
        {
            string prefix;
            if(remoteFile == null)
            {
                return string.Empty;
            }
            prefix=((string)ToLowerText(GetProductIdString(application)));
            if(!StartsWithText(ToLowerText(GetRemoteFileName(remoteFile)),prefix))
            {
                return null;
            }
            return (string)SubstringFrom(GetRemoteFileName(remoteFile),GetStringLength(prefix));
        }
        /// <summary>
        /// Looks up an entry by exact last-segment name inside a folder; a null folder maps to the
        /// empty relative path. The whole folder is listed and scanned, so the first entry whose
        /// name matches wins, file or folder alike. Null comes back when the application or store
        /// is missing, the name is blank, or nothing matches.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static IRemoteFileInfo FindFirstMatch(object application,object directory,object fileOrDirectoryName)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string fullName;
            List<IRemoteFileInfo> remoteFiles;
            string nameOfFileOrDirectory = (string)fileOrDirectoryName;
            if(application == null)
            {
                return null;
            }
            if(IsNullOrWhiteSpace(nameOfFileOrDirectory))
            {
                return null;
            }
            isolatedStorage = (IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return null;
            }
            fullName = ((string)GetRelativePath(application,directory));
            remoteFiles = ListDirectoryFiltered(application,fullName, null);
            // GetFileName strips the folders from each entry's full name, so only last segments
            // are compared, with ordinal string equality.
            return remoteFiles.FirstOrDefault<IRemoteFileInfo>(item => GetFileName(item) == nameOfFileOrDirectory);
        }
        /// <summary>
        /// Reports whether a name exists under the folder as either kind. The folder test runs
        /// first and the file test only when it fails, so a hit on either gives true.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool PathExists(object application,object directory,object name)
        {
            bool result;
            IRemoteIsolatedStorageFile isolatedStorage;
            string fullName;
            if(application == null)
            {
                return false;
            }
            if(IsNullOrWhiteSpace(name))
            {
                return false;
            }
            isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return false;
            }
            // With a null directory the relative path is empty and Path.Combine returns name
            // alone.
            fullName = ((string)CombinePath(GetRelativePath(application,directory),name));
            result =  RemoteDirectoryExists(isolatedStorage,fullName);
            if(!result)
            {
                result =  RemoteFileExists(isolatedStorage,fullName);
            }
            return result;
        }
        /// <summary>
        /// Creates a folder named name under directory in the store and returns its listing entry,
        /// found afresh through FindFirstMatch. No existence check comes before the create call.
        /// Null comes back on a null application, a blank name, a missing store, or when the lookup
        /// finds no match.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static IRemoteFileInfo GetOrCreateFileInfo(object application,object directory,object name)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string fullName;
            if(application == null)
            {
                return null;
            }
            if(IsNullOrWhiteSpace(name))
            {
                return null;
            }
            isolatedStorage = (IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return null;
            }
            fullName = ((string)CombinePath(GetRelativePath(application,directory),name));
            CreateRemoteDirectory(isolatedStorage,fullName);
            // CreateDirectory returns nothing, so the parent folder is listed again to get the new
            // folder's IRemoteFileInfo.
            return (IRemoteFileInfo)FindFirstMatchAsObject(application,directory,name);
        }
        /// <summary>
        /// Deletes one store path; path is passed through as given, so it must already be relative
        /// to the store rather than an entry's full name. A null application or a missing store
        /// makes this return without deleting.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void DeleteDirectoryTree(object application,object path,bool isDirectory)
        {
            if(application == null)
            {
                return;
            }
            IRemoteIsolatedStorageFile isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return;
            }
            // True deletes a folder with its contents, false a file.
            if(isDirectory)
            {
                DeleteRemoteDirectory(isolatedStorage,path);
            }
            else
            {
                DeleteRemoteFile(isolatedStorage,path);
            }
        }
        /// <summary>
        /// Deletes remoteFile's folder from the store when remoteFile is a folder entry; file
        /// entries are left in place. The store path comes from GetApplicationRelativePath, so the
        /// entry must carry this application's prefix.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void DeleteDirectoryIfExists(object application,object remoteFile)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string fullName;
            FindRemoteFileAsObject(application,remoteFile);
            if(application == null)
            {
                return;
            }
            if(remoteFile == null)
            {
                return;
            }
            isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return;
            }
            fullName=((string)GetRelativePath(application,remoteFile));
            if(IsDirectory(remoteFile))
            {
                DeleteRemoteDirectory(isolatedStorage,fullName);
            }
        }
        /// <summary>
        /// Copies one remote file into localDirectory under its own name, overwriting any local
        /// file there. Folder entries, null arguments and a missing store all return without
        /// copying, and callers get no signal of that. For an entry whose relative path is
        /// "Data\a.txt" and local folder "out", the store path "Data\a.txt" is received into
        /// "out\a.txt".
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void ReceiveFileToLocal(object application,object remoteFile,object localDirectory)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string fullName;
            if(application == null)
            {
                return;
            }
            if(remoteFile == null)
            {
                return;
            }
            if(localDirectory == null)
            {
                return;
            }
            if(IsDirectory(remoteFile))
            {
                return;
            }
            isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return;
            }
            // The parameter holds the full local file path from here on.
            localDirectory= CombinePath(localDirectory,GetFileNameOf(remoteFile));
            fullName = ((string)GetRelativePath(application,remoteFile));
            ReceiveRemoteFile(isolatedStorage,fullName,localDirectory, true);
        }
        /// <summary>
        /// Uploads one local file into a store folder under its local file name, overwriting a
        /// remote file of that name, and returns the new entry by listing the folder. A null
        /// remoteDirectory maps to the empty relative path, and a remoteDirectory that is a file
        /// entry makes this return null before anything is sent.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static IRemoteFileInfo SendFileAndGetInfo(object application,object remoteDirectory,object localFile)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string directoryName,fileName,fullName;
            if(application == null)
            {
                return null;
            }
            if(localFile == null)
            {
                return null;
            }
            if(remoteDirectory != null && ! IsDirectory(remoteDirectory))
            {
                return null;
            }
            isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return null;
            }
            directoryName = ((string)GetRelativePath(application,remoteDirectory));
            // FileInfo.Name keeps only the last segment, so "in\log.txt" is stored as "log.txt"
            // inside directoryName.
            fileName = ((string)GetFileSystemInfoName(new FileInfo((string)localFile)));
            fullName = ((string)CombinePath(directoryName,fileName));
            SendRemoteFile(isolatedStorage,localFile,fullName, true);
            return ( IRemoteFileInfo)FindFirstMatchAsObject(application,remoteDirectory
                                                        ,fileName);
        }
        /// <summary>
        /// Copies a remote folder tree into localDirectory, making a local folder named after the
        /// remote one and recursing into subfolders. A file entry passed as remoteDirectory is
        /// copied as a single file instead. A null remoteDirectory has an empty name, so the
        /// top-level entries are copied straight into localDirectory rather than into a new
        /// subfolder.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void ReceiveDirectory(object application,object remoteDirectory,object localDirectory, bool createWhenEmpty = true)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string fullName;
            if(application == null)
            {
                return;
            }
            if(localDirectory == null)
            {
                return;
            }
            isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage == null)
            {
                return;
            }
            if(remoteDirectory != null && ! IsDirectory(remoteDirectory))
            {
                CopyFromDevice(application,remoteDirectory,localDirectory);
                return;
            }
            fullName = ((string)GetRelativePath(application,remoteDirectory));
            var directories = ListDirectoryFiltered(application,fullName,null);
            // For remote folder "Data\Img" and local "out", contents go to "out\Img"; each nested
            // call repeats this one level down, such as "out\Img\Thumbs".
            localDirectory= CombinePath(localDirectory,GetFileNameOf(remoteDirectory));
            // With createWhenEmpty true, the folder is created before anything is copied. With
            // false, it is created only when an entry is met, so an empty remote folder makes none.
            // Recursive calls always pass true.
            if(createWhenEmpty)
            {
                CreateLocalDirectory(localDirectory);
            }
            foreach (IRemoteFileInfo entry in directories)
            {
                if(!createWhenEmpty)
                {
                    // Directory.CreateDirectory leaves an existing folder as it is, so the calls
                    // after the first change nothing.
                    CreateLocalDirectory(localDirectory);
                }
                if(IsDirectory(entry))
                {
                    ReceiveDirectory(application,entry,localDirectory,true);
                }
                else
                {
                    CopyFromDevice(application,entry,localDirectory);
                }
            }
        }
        /// <summary>
        /// Uploads a local folder tree into a store folder and returns the remote folder that
        /// received the top level's contents. A path that is not an existing local folder is sent
        /// as a single file, and that file's entry is returned. With createRemoteDirectory false,
        /// the top level's files and subfolders go straight into remoteDirectory; nested calls pass
        /// true, so each local subfolder gets a matching remote folder. At each level subfolders
        /// are sent before files.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static IRemoteFileInfo SendDirectoryTree(object application,object remoteDirectory,object localDirectory,bool createRemoteDirectory = false)
        {
            IRemoteIsolatedStorageFile isolatedStorage;
            string directoryName;
            IRemoteFileInfo target;
            string[]directoryEntries,fileEntries;
            if(application == null)
            {
                return null;
            }
            if(localDirectory == null)
            {
                return null;
            }
            if(remoteDirectory != null && ! IsDirectory(remoteDirectory))
            {
                return null;
            }
            isolatedStorage=(IRemoteIsolatedStorageFile)GetIsolatedStore(application);
            if(isolatedStorage==null)
            {
                return null;
            }
            if(! LocalDirectoryExists(localDirectory))
            {
                return (IRemoteFileInfo)SendLocalFile(application,remoteDirectory,localDirectory);
            }
            directoryName=((string)GetFileSystemInfoName(new DirectoryInfo((string)localDirectory)));
            target=(IRemoteFileInfo)remoteDirectory;
            if(createRemoteDirectory)
            {
                // GetOrCreateDirectory returns the listing entry, so target is a remote folder
                // entry that the nested calls can test with IsDirectory.
                target=(IRemoteFileInfo)GetOrCreateDirectory(application,remoteDirectory,directoryName);
            }
            // Directory.GetDirectories and GetFiles return paths that already start with
            // localDirectory; Path.Combine keeps a rooted second argument as is, so with an
            // absolute localDirectory the combine below yields that same path.
            directoryEntries=(string[])GetLocalDirectories(localDirectory);
            for(int i=0; i < directoryEntries.Length; i++)
            {
                var subDirectory=((string)CombinePath(localDirectory,directoryEntries[i]));
                SendDirectoryTree(application,target,subDirectory,true);
            }
            fileEntries= (string[])GetLocalFiles(localDirectory);
            for(int i=0; i < fileEntries.Length; i++)
            {
                var file=((string)CombinePath(localDirectory,fileEntries[i]));
                SendLocalFile(application,target,file);
            }
            return target;
        }
        /// <summary>
        /// Copies remoteFile into localDirectory and opens the local copy for reading; the caller
        /// owns the returned stream and must dispose it. The opened path is localDirectory combined
        /// with the entry's last segment, the same path ReceiveFileToLocal writes to.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static FileStream CopyAndOpenFile(object application, object remoteFile, object localDirectory)
        {
            CopyFromDevice(application, remoteFile, localDirectory);
            var pathName= (string)CombinePath(localDirectory, GetFileNameOf(remoteFile));
            return (FileStream)OpenFileForRead(pathName);
        }
        /// <summary>
        /// The stream itself is not read here; only its Name, the file path, is passed on to be
        /// uploaded.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void SendFileByStream(object application, object remoteDirectory, object stream)
        {
            SendLocalFile(application, remoteDirectory, GetFileStreamName(stream));
        }
        /// <summary>
        /// Reads a remote file's text by first copying it into localDirectory, so a local copy
        /// stays behind after the call. Both the reader and the stream are disposed on return;
        /// StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static string ReadFileText(object application, object remoteFile, object localDirectory)
        {
            using (var fs = (FileStream)OpenReadStream(application, remoteFile, localDirectory))
            {
                using (var reader = new StreamReader(fs))
                {
                    return (string)ReadToEnd(reader);
                }
            }
        }
        /// <summary>
        /// Writes text to localPath, creating or truncating that file, then uploads it into
        /// remoteDirectory under its local file name. The file is still open by this stream when it
        /// is sent.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void WriteFileText(object application, object remoteDirectory, object localPath, object text)
        {
            using (var fs= new FileStream((string)localPath, FileMode.Create))
            {
                using (var writer = new StreamWriter(fs))
                {
					WriteText(writer, text);
					// Flush moves the buffered text through to the file before the upload; the
					// writer is only closed after the using block ends, so without it the sent
					// file could be empty or short.
					writer.Flush();
					SendFileStream(application, remoteDirectory, fs);
				}
			}
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetRemoteFileName(object remoteFile)
		{
			return ((IRemoteFileInfo)remoteFile).Name;
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetFileSystemInfoName(object info)
		{
			return ((FileSystemInfo)info).Name;
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static Guid GetProductId(object application)
		{
			return ((IRemoteApplication)application).ProductID;
		}
	    /// <summary>
	    /// A boxed Guid formats in its default form, 32 hex digits in hyphen-separated groups.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object FormatString(object format, object arg)
		{
			return string.Format((string)format, arg);
		}
	    /// <summary>
	    /// Null for entries outside the application's prefix, empty for a null entry; see
	    /// GetApplicationRelativePath.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetRelativePath(object application, object remoteFile)
		{
			return GetApplicationRelativePath(application, remoteFile);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetFileNameOf(object remoteFile)
		{
			return GetFileName(remoteFile);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static int GetStringLength(object text)
		{
			return ((string)text).Length;
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object SubstringRange(object text, int startIndex, int length)
		{
			return ((string)text).Substring(startIndex, length);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetRelativeDirectory(object application, object remoteFile)
		{
			return StripSuffix(application, remoteFile);
		}
	    /// <summary>
	    /// Path.GetDirectoryName drops the last segment: "Data\Img" gives "Data", and a
	    /// single-segment path such as "Img" gives an empty string.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetParentPath(object path)
		{
			return Path.GetDirectoryName((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetIsolatedStore(object application)
		{
			return ((IRemoteApplication)application).GetIsolatedStore();
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool IsDirectory(object remoteFile)
		{
			return ((IRemoteFileInfo)remoteFile).IsDirectory();
		}
	    /// <summary>
	    /// Ordinal, case-sensitive equality; two nulls count as equal.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool StringEquals(object left, object right)
		{
			return (string)left == (string)right;
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetProductIdString(object application)
		{
			return FormatProductId(application);
		}
	    /// <summary>
	    /// ToLower uses the current culture, so the prefix test in GetApplicationRelativePath can
	    /// depend on the machine's culture settings.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object ToLowerText(object text)
		{
			return ((string)text).ToLower();
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool StartsWithText(object text, object prefix)
		{
			return ((string)text).StartsWith((string)prefix);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object SubstringFrom(object text, int startIndex)
		{
			return ((string)text).Substring(startIndex);
		}
	    /// <summary>
	    /// Null passes the cast and counts as blank; a non-string object throws
	    /// InvalidCastException.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool IsNullOrWhiteSpace(object text)
		{
			return string.IsNullOrWhiteSpace((string)text);
		}
	    /// <summary>
	    /// Path.Combine returns path2 alone when it is rooted and adds a separator only when path1
	    /// does not already end with one.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object CombinePath(object path1, object path2)
		{
			return Path.Combine((string)path1, (string)path2);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool RemoteDirectoryExists(object isolatedStorage, object path)
		{
			return ((IRemoteIsolatedStorageFile)isolatedStorage).DirectoryExists((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool RemoteFileExists(object isolatedStorage, object path)
		{
			return ((IRemoteIsolatedStorageFile)isolatedStorage).FileExists((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void CreateRemoteDirectory(object isolatedStorage, object path)
		{
			((IRemoteIsolatedStorageFile)isolatedStorage).CreateDirectory((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object FindFirstMatchAsObject(object application, object directory, object name)
		{
			return FindFirstMatch(application, directory, name);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void DeleteRemoteDirectory(object isolatedStorage, object path)
		{
			((IRemoteIsolatedStorageFile)isolatedStorage).DeleteDirectory((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void DeleteRemoteFile(object isolatedStorage, object path)
		{
			((IRemoteIsolatedStorageFile)isolatedStorage).DeleteFile((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object FindRemoteFileAsObject(object application, object remoteFile)
		{
			return FindRemoteFile(application, remoteFile);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void ReceiveRemoteFile(object isolatedStorage, object remotePath, object localPath, bool overwrite)
		{
			((IRemoteIsolatedStorageFile)isolatedStorage).ReceiveFile((string)remotePath, (string)localPath, overwrite);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void SendRemoteFile(object isolatedStorage, object localPath, object remotePath, bool overwrite)
		{
			((IRemoteIsolatedStorageFile)isolatedStorage).SendFile((string)localPath, (string)remotePath, overwrite);
		}
	    /// <summary>
	    /// Returns the DirectoryInfo, which the callers in this class ignore.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object CreateLocalDirectory(object path)
		{
			return Directory.CreateDirectory((string)path);
		}
	    /// <summary>
	    /// Same as ReceiveFileToLocal: a folder entry passed here copies nothing.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void CopyFromDevice(object application, object remoteFile, object localDirectory)
		{
			ReceiveFileToLocal(application, remoteFile, localDirectory);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static bool LocalDirectoryExists(object path)
		{
			return Directory.Exists((string)path);
		}
	    /// <summary>
	    /// Despite the callee's name, this creates a remote folder and returns its entry.
	    /// </summary>
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetOrCreateDirectory(object application, object directory, object name)
		{
			return GetOrCreateFileInfo(application, directory, name);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetLocalDirectories(object path)
		{
			return Directory.GetDirectories((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetLocalFiles(object path)
		{
			return Directory.GetFiles((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object SendLocalFile(object application, object remoteDirectory, object localFile)
		{
			return SendFileAndGetInfo(application, remoteDirectory, localFile);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object OpenFileForRead(object path)
		{
			// Opens with read access and read sharing, so other readers may open the same local
			// copy at once.
			return File.OpenRead((string)path);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object GetFileStreamName(object stream)
		{
			return ((FileStream)stream).Name;
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object OpenReadStream(object application, object remoteFile, object localDirectory)
		{
			return CopyAndOpenFile(application, remoteFile, localDirectory);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static object ReadToEnd(object reader)
		{
			return ((TextReader)reader).ReadToEnd();
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void WriteText(object writer, object text)
		{
			((TextWriter)writer).Write((string)text);
		}
	    [MethodImpl( MethodImplOptions.NoInlining )]
		internal static void SendFileStream(object application, object remoteDirectory, object stream)
		{
			SendFileByStream(application, remoteDirectory, stream);
		}
	}
}
