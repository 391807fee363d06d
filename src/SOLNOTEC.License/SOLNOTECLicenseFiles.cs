/*
 * Manages the small marker files the licensing code uses as flags and entries. It builds and
 * parses entry names of the form key~sku[~id[~version]], normalises each part, creates and deletes
 * flag files, lists entries in a folder and answers existence checks for development and debug
 * markers. Each method sends a trace line to onConsole and reports caught exceptions to
 * onException instead of throwing, so a failure shows up as an empty, false or no-op result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public static partial class SOLNOTECLicenseFiles
    {
        /// <summary>
        /// Static hooks shared by all callers; each method copies the delegate to a local before
        /// testing it, so a handler cleared on another thread between the test and the call cannot
        /// cause a null dereference.
        /// </summary>
        public static Action<String> onConsole = null;
        public static Action<String, Exception> onException = null;

        /// <summary>
        /// All three creations share one try, so if one throws, the later folders are skipped and
        /// the exception goes to onException.
        /// </summary>
        public static void ensureDirs()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.ensureDirs() {");

            try
            {
                SOLNOTECFile.EnsureDirectory(kBin);
                SOLNOTECFile.EnsureDirectory(kVar);
                SOLNOTECFile.EnsureDirectory(kSites);
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.ensureDirs() {", exc);
            }
        }

        public static void clearFolder(String folder)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.clearFolder() {folder=" + folder);

            try
            {
                // Each deletion reports its own failures inside delete, so only a failure to list
                // the folder reaches the catch below.
                foreach (String file in SOLNOTECFile.List(folder, EXT))
                    delete(folder, file);
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.clearFolder() {", exc);
            }
        }

        /// <summary>
        /// Key comes first, e.g. key "abcd" and sku "Sku" give "ABCD~Sku"; an id is added only when
        /// it or a version is present, and a version without an id leaves the id slot empty, as in
        /// "ABCD~Sku~~1.2", so parse still sees four parts.
        /// </summary>
        public static String entryName(String sku, String key, String id = "", String version = "")
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.entryName() {sku=" + sku + " id=" + id + " version=" + version);

            String file = String.Format("{0}{1}{2}", fileKey(key), '~', sku);
            String _id = fileId(id);
            String _version = fileVersion(version);

            if (_version != String.Empty)
                return String.Format("{0}{1}{2}{1}{3}", file, '~', _id, _version);

            if (_id != String.Empty)
                return String.Format("{0}{1}{2}", file, '~', _id);

            return file;
        }

        public static String fileVersion(String version)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.fileVersion() {");

            // Keeps only digits and dots and stops at 16 kept characters, e.g. " v1.2.3-rc4 "
            // gives "1.2.34"; a null input gives an empty string.
            String _version = String.Empty;
            String t = (null == version ? String.Empty : version.Trim());

            for (int i = 0; i < t.Length; i++)
            {
                Char c = t[i];

                if (_version.Length == 16)
                    break;
                else if (c == '.' || (c >= '0' && c <= '9'))
                    _version = _version + c.ToString();
            }

            return _version;
        }

        public static String fileId(String id)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.fileId() {");

            // Keeps ASCII letters and digits only, capped at 32 characters, so '~' cannot enter
            // the id part; e.g. "room-12 A" gives "room12A".
            String _id = String.Empty;
            String t = (null == id ? String.Empty : id.Trim());

            for (int i = 0; i < t.Length; i++)
            {
                Char c = t[i];

                if (_id.Length == 32)
                    break;

                else if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
                    _id = _id + c.ToString();
            }

            return _id;
        }

        public static String fileKey(String key)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.fileKey() {");

            // Upper-cased here, while generated keys are lower-case hex, which is why key
            // comparisons elsewhere ignore case.
            String _key = (null == key ? String.Empty : key.Trim()).ToUpper();

            // A key over 64 characters, or with any character other than '-', 0-9 or A-F, becomes
            // BAD_KEY; a null or empty key passes through as an empty string.
            if (_key.Length > 64)
                return BAD_KEY;

            foreach (Char c in _key)
                if (c != '-' && (c < '0' || c > '9') && (c < 'A' || c > 'F'))
                    return BAD_KEY;

            return _key;
        }

        public static String siteName(String key)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.siteName() {");

            return entryName(SITE, key);
        }

        public static void writeFlag(String folder, String name)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.writeFlag() {folder=" + folder + " name=" + name);

            writeFlag_(folder, name);
        }

        private static void writeFlag_(String folder, String name)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.writeFlag_() {folder=" + folder + " name=" + name);

            try
            {
                // An existing flag is left untouched, so repeated calls do not rewrite it;
                // otherwise an empty file is written atomically.
                if (SOLNOTECFile.Exists(folder, name))
                    return;

                SOLNOTECFile.WriteAtomic(folder, name, String.Empty);
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.writeFlag_()", exc);
            }
        }

        public static void delete(String folder, String name)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.delete() {folder=" + folder + " name=" + name);

            try
            {
                SOLNOTECFile.Delete(folder, name);
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.delete()", exc);
            }
        }

        public static SkuKey parse(String name)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.parse() {name=" + name);

            // Two to four parts make an entry, read as key, sku, id and version in that order;
            // e.g. "ABCD~Sku~~1.2" gives an empty id and version "1.2".
            String[] words = (null == name ? String.Empty : name).Split('~');

            Boolean metafile = (words.Length >= 2 && words.Length <= 4);

            // A name that is not an entry becomes the whole sku with isEntry false; a null name
            // splits as an empty string and yields an empty sku.
            return new SkuKey
            {
                sku = metafile ? words[1] : (null == name ? String.Empty : name),
                key = metafile ? words[0] : String.Empty,
                id = metafile && words.Length >= 3 ? words[2] : String.Empty,
                version = metafile && words.Length == 4 ? words[3] : String.Empty,
                isEntry = metafile
            };
        }

        public static List<SkuKey> list(String folder)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.list() {folder=" + folder);

            List<SkuKey> list = new List<SkuKey>();

            // If listing fails partway, the exception is reported and whatever was gathered before
            // it, possibly nothing, is returned.
            try
            {
                foreach (String file in SOLNOTECFile.List(folder, EXT))
                    list.Add(parse(file));
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.list()", exc);
            }

            return list;
        }

        public static String driverVersion(Assembly assembly)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.driverVersion() {");

            try
            {
                // Looks for an embedded resource whose name ends with the assembly name plus
                // ".clz" and returns the first AssemblyFileVersion value made of digits and dots
                // found in its text; with no such resource or attribute, or on any error, the
                // result is empty.
                String pattern = assembly.GetName().Name + ".clz";

                foreach (String n in assembly.GetManifestResourceNames())
                {
                    if (n.EndsWith(pattern, StringComparison.OrdinalIgnoreCase))
                    {
                        using (Stream stream = assembly.GetManifestResourceStream(n))
                            using (StreamReader reader = new StreamReader(stream))
                                {
                                    Match match = Regex.Match(reader.ReadToEnd(), "\\[assembly: AssemblyFileVersion\\(\\\"([0-9\\.]+)\\\"");
                                    if (match.Success)
                                        return match.Groups[1].Value;
                                }
                    }
                }
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.driverVersion() {", exc);
            }

            return String.Empty;
        }

        public static Boolean isDevelopment()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.isDevelopment() {");

            try
            {
                // Development mode depends only on the cDevelopment file existing in kSitesVar; an
                // error while checking counts as not in development.
                return SOLNOTECFile.Exists(kSitesVar, SOLNOTECLicensePaths.cDevelopment);
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.isDevelopment() {", exc);
            }

            return false;
        }

        public static Boolean flagExists(String folder, String sku)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseFiles.flagExists() {folder=" + folder + " sku=" + sku);

            try
            {
                // True if a file named after the sku or the SQD file is present, so the SQD file
                // acts as a flag for every sku in that folder.
                if (SOLNOTECFile.Exists(folder, sku))
                    return true;

                if (SOLNOTECFile.Exists(folder, SQD))
                    return true;
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseFiles.flagExists", exc);
            }

            return false;
        }
    }
}
