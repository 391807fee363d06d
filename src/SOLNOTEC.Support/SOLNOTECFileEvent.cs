namespace SOLNOTEC.Support
{
    /// <summary>
    /// Summary of a watched change.
    /// </summary>
    public class SOLNOTECFileEvent
    {

        /// <summary>
        /// The change being described.
        /// </summary>
        private SOLNOTECFileChange _change;
        /// <summary>
        /// Plain storage with no validation. Any path may be null, and consumers must not assume a
        /// producer filled it.
        /// </summary>
        private string _fullPath;
        private string _relativePath;
        private string _folder;
        private string _name;
        /// <summary>
        /// Defaults to false, so false means "not known to be a directory", not "is a file".
        /// </summary>
        private bool _isDirectory;
        /// <summary>
        /// The old* fields only carry meaning for Renamed. ToString reads oldRelativePath only in
        /// that case.
        /// </summary>
        private string _oldFullPath;
        private string _oldRelativePath;
        private string _oldName;

        /// <summary>
        /// Describes the type of file-system event.
        /// </summary>
        public SOLNOTECFileChange change
        {
            get
            {
                return _change;
            }
            set
            {
                _change = value;
            }
        }

        /// <summary>
        /// Resolved destination path for created, changed, deleted, and renamed events.
        /// </summary>
        public string fullPath
        {
            get
            {
                return _fullPath;
            }
            set
            {
                _fullPath = value;
            }
        }

        /// <summary>
        /// Destination path relative to the watched root.
        /// </summary>
        public string relativePath
        {
            get
            {
                return _relativePath;
            }
            set
            {
                _relativePath = value;
            }
        }

        /// <summary>
        /// Absolute directory containing the subject.
        /// For a watched-root event, this is the watched root itself.
        /// </summary>
        public string folder
        {
            get
            {
                return _folder;
            }
            set
            {
                _folder = value;
            }
        }

        /// <summary>
        /// File or directory name within the containing folder.
        /// </summary>
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// True if the structured subject is known to be a directory.
        /// </summary>
        public bool isDirectory
        {
            get
            {
                return _isDirectory;
            }
            set
            {
                _isDirectory = value;
            }
        }

        /// <summary>
        /// Resolved source path for rename events.
        /// Empty for all other event types.
        /// </summary>
        public string oldFullPath
        {
            get
            {
                return _oldFullPath;
            }
            set
            {
                _oldFullPath = value;
            }
        }

        /// <summary>
        /// Source path relative to the watched root for rename events.
        /// </summary>
        public string oldRelativePath
        {
            get
            {
                return _oldRelativePath;
            }
            set
            {
                _oldRelativePath = value;
            }
        }

        /// <summary>
        /// Original file or directory name for rename events.
        /// </summary>
        public string oldName
        {
            get
            {
                return _oldName;
            }
            set
            {
                _oldName = value;
            }
        }

        /// <summary>
        /// Debug string
        /// </summary>
        /// <returns>A short debug string</returns>
        public override string ToString()
        {
            // Non-rename events print the change name and destination, e.g. "Created a/b.txt".
            if (change != SOLNOTECFileChange.Renamed)
            {
                return string.Format("{0} {1}", change, relativePath);
            }
            // Renames show source and destination, e.g. "Renamed a.txt -> b.txt". A null path
            // prints as empty text.
            return string.Format("{0} {1} -> {2}", change, oldRelativePath, relativePath);
        }
    }

}
