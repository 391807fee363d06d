using System;
using System.IO;

namespace SOLNOTEC.Support
{

    public class SOLNOTECFile
    {

        /// <summary>
        /// SOLNOTEC base directory
        /// </summary>
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";

        /// <summary>
        /// Default log directory 
        /// </summary>
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";

        /// <summary>
        /// Temporary file suffix for atomic writes and replacements
        /// </summary>
        public const string tempExtension = ".tmp";

        /// <summary>
        /// Console output
        /// </summary>
        public static Action<string> onConsole;

        /// <summary>
        /// Checks the SOLNOTEC directory exists
        /// </summary>
        public static void checkDirectory()
        {
            onConsole?.Invoke("SOLNOTECFile.checkDirectory");
            // Backslash form of the base path. If it already exists, nothing is created.
            var i = new DirectoryInfo(getSOLNOTECDirectory.Replace("/", "\\"));
            if (i.Exists)
            {
                return;
            }
            // The same path with "/user" replaced by "\nvram" is created first, before the user
            // path.
            var j = new DirectoryInfo(getSOLNOTECDirectory.Replace("/user", "\\nvram"));
            if (!j.Exists)
            {
                j.Create();
            }
            // Create does nothing for a directory that already exists, so repeating the check is
            // harmless.
            if (!i.Exists)
            {
                i.Create();
            }
        }

        /// <summary>
        /// Ensure the directory exists in SOLNOTEC\
        /// </summary>
        public static void EnsureDirectory(string directory)
        {
            onConsole?.Invoke(@"SOLNOTECFile.EnsureDirectory " + directory);

            // Check SOLNOTEC directory exists
            checkDirectory();

            // Create subdir
            if (!Directory.Exists(directory))
            {
                // CreateDirectory also creates any missing parents. The argument is not required
                // to lie under the base directory.
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Atomic writes to a file in the given directory
        /// </summary>
        public static void WriteAtomic(string directory, string fileName, string contents)
        {
            onConsole?.Invoke(@"SOLNOTECFile.WriteAtomic " + directory + fileName);

            // Check base directory
            EnsureDirectory(directory);

            // Filenames
            var tempPath = Path.Combine(directory, fileName + tempExtension);
            // The temp file sits beside the target, so the final Replace or Move stays within one
            // directory.
            var filePath = Path.Combine(directory, fileName);

            // Write a temporary file first
            File.WriteAllText(tempPath, contents);

            // If the current file exists, use an atomic replace.
            if (File.Exists(filePath))
            {
                try
                {
                    // The destination must not be locked during replacement.
                    File.Replace(tempPath, filePath, null);
                    return;
                }
                catch (FileNotFoundException)
                {
                    /* Fall through and move instead */
                }
                // Reached only if Replace reports a missing file, e.g. the destination vanished
                // after the Exists check. Move throws if the destination has reappeared.
                File.Move(tempPath, filePath);
            }
            // Otherwise, move the completed file into place.
            else
            {
                // Move throws if filePath was created after the Exists check, leaving the temp
                // file behind.
                File.Move(tempPath, filePath);
            }
        }

        /// <summary>
        /// Delete a file in the given directory
        /// </summary>
        public static void Delete(string directory, string fileName)
        {
            onConsole?.Invoke(@"SOLNOTECFile.Delete " + directory + fileName);
            var path = Path.Combine(directory, fileName);
            // A missing file is not an error, so deleting twice is allowed.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Boolean if a file exists in the given directory
        /// </summary>
        public static bool Exists(string directory, string fileName)
        {
            onConsole?.Invoke(@"SOLNOTECFile.Exists " + directory + fileName);
            return File.Exists(Path.Combine(directory, fileName));
        }

        /// <summary>
        /// Sets a flag file in the given directory
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileName"></param>
        /// <param name="on"></param>
        public static void SetFlag(string directory, string fileName, bool on)
        {
            onConsole?.Invoke(
                string.Format(
                    "SOLNOTECFile.SetFlag {0} {1} {2}",
                    directory,
                    fileName,
                    on
                )
            );
            if (on)
            {
                // Already set?
                if (Exists(directory, fileName))
                {
                    return;
                }

                // Set by writing an atomic file that might just be a timestamp
                WriteAtomic(directory, fileName, string.Format("{0}", DateTime.Now));
            }
            else
            {
                Delete(directory, fileName);
            }
        }

        /// <summary>
        /// List files in directory, ignoring temporary files
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static string[] List(string directory, string filter = "*")
        {
            onConsole?.Invoke(@"SOLNOTECFile.List " + directory + filter);
            if (!Directory.Exists(directory))
            {
                // A missing directory gives an empty array rather than an exception.
                return new string[0];
            }
            var paths = Directory.GetFiles(directory, filter);
            var count = 0;
            var result = new string[paths.Length];
            foreach (var path in paths)
            {
                // Leftover temp files from an unfinished WriteAtomic are hidden. The suffix match
                // ignores case.
                if (!path.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase))
                {
                    result[count++] = Path.GetFileName(path);
                }
            }
            // Drops the unused slots left by skipped temp files.
            Array.Resize(ref result, count);
            // Ordinal order is independent of culture, so results compare the same on every
            // system.
            Array.Sort(result, StringComparer.Ordinal);
            return result;
        }

    }

}
