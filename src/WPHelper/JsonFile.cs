using System;
using System.Runtime.Serialization;
using System.IO;

namespace WPHelper
{
    /// <summary>
    /// Information of file or directory
    /// </summary>
    [DataContract]
    public class JsonFile
    {
        /// <summary>
        /// Backing fields carry no DataMember; serialization goes through the marked properties.
        /// </summary>
        private DateTime _CreationTime;
        private FileAttributes _FileAttribute;
        private DateTime _LastAccessTime;
        private DateTime _LastWriteTime;
        /// <summary>
        /// Holds the byte size as a long so files over 2 GB fit.
        /// </summary>
        private long _Length;
        private string _FullName;
        private string _Name;
        private bool _IsDirectory;


        /// <summary>
        /// File creation time
        /// </summary>
        [DataMember]
        public DateTime CreationTime
        {
            get { return _CreationTime; }
            set { _CreationTime = value; }
        }

        /// <summary>
        /// Attribute of file or directory
        /// </summary>
        [DataMember]
        public FileAttributes FileAttribute
        {
            get { return _FileAttribute; }
            set { _FileAttribute = value; }
        }

        /// <summary>
        /// Last file access time
        /// </summary>
        [DataMember]
        public DateTime LastAccessTime
        {
            get { return _LastAccessTime; }
            set { _LastAccessTime = value; }
        }

        /// <summary>
        /// Last file write time
        /// </summary>
        [DataMember]
        public DateTime LastWriteTime
        {
            get { return _LastWriteTime; }
            set { _LastWriteTime = value; }
        }

        /// <summary>
        /// File size
        /// </summary>
        [DataMember]
        public long Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        /// <summary>
        /// Full file/directory path
        /// </summary>
        [DataMember]
        public string FullName
        {
            get { return _FullName; }
            set { _FullName = value; }
        }

        /// <summary>
        /// File/Directory name
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Check target is directory.
        /// True : Target data is directory
        /// False : Target data is file
        /// </summary>
        [DataMember]
        public bool IsDirectory
        {
            get { return _IsDirectory; }
            set { _IsDirectory = value; }
        }
    }
}
