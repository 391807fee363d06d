/*
 * Decides whether one driver assembly is licensed and keeps its entry file in kBin in step with
 * that decision. The constructor records the driver name, embedded version and MAC, starts a file
 * flag, a folder watcher and a grace timer, then evaluates. flag_changed re-evaluates on watcher
 * events, setID and Changed: it updates the debug state, checks development mode, matches the
 * stored key against derived keys or a site entry, and writes the entry through licenseChanged.
 * Without a key the driver counts as licensed until the timer fires; a found key stops the timer
 * for good.
 */
using System;
using System.Reflection;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public partial class LicenseKey : IDisposable
    {
        /// <summary>
        /// onLicensed and onDebugging fire only when their state actually changes, and always while
        /// mutex is held.
        /// </summary>
        public Action<String> onConsole = null;
        public Action<String, Exception> onException = null;
        public Action onLicensed = null;
        public Action onDebugging = null;
        public Action<String> onCommand = null;
        public Action onDispose = null;

        /// <summary>
        /// isShutdown makes Dispose run once and turns later evaluations into no-ops; gracePassed,
        /// systemWide and ignored decide whether a missing key is still accepted.
        /// </summary>
        private Boolean isShutdown = false;
        private Boolean gracePassed = false;
        private Boolean systemWide = false;
        private Boolean ignored = false;
        private Boolean debugState = false;

        private readonly String dll = null;
        private SOLNOTECFileWatcher changed = null;
        private SOLNOTECFileFlag debug = null;
        private SOLNOTECTimer grace = null;
        private String clzVersion = String.Empty;
        private String mac = String.Empty;
        private String key = String.Empty;
        private String id = String.Empty;
        /// <summary>
        /// Name of the entry file this instance currently owns in kBin, or empty when it owns none.
        /// </summary>
        private String flag = String.Empty;
        private readonly Object mutex = new Object();

        public LicenseKey(Assembly sender, int graceSeconds = 7200)
        {
            try
            {
                this.dll = sender.GetName().Name;
                this.clzVersion = SOLNOTECLicenseFiles.driverVersion(sender);
                this.mac = SOLNOTECLicenseKey.MAC();

                SOLNOTECLicenseFiles.ensureDirs();

                // This flag only sets isTesting through the one-argument flag_changed overload; it
                // never triggers a full evaluation.
                this.debug = new SOLNOTECFileFlag(kSitesVar, this.dll + SQD);
                this.debug.onConsole = new Action<String>(onConsole_);
                this.debug.onException = new Action<String, Exception>(onException_);
                this.debug.onChanged = new Action<bool>(flag_changed);
                this.debug.Start();

                this.changed = new SOLNOTECFileWatcher(kSitesVar, EXT, true);
                // The watcher's messages and exceptions are only forwarded, while a lost watch
                // runs a full evaluation.
                this.changed.onConsole = new Action<String>(flag_changed);
                this.changed.onException = new Action<String, Exception>(flag_changed);
                this.changed.onEvent = new Action<SOLNOTECFileEvent>(onEvent);
                this.changed.onLost = new Action(flag_changed);
                this.changed.Start();

                // A grace of zero or less counts as already passed, so without a key the first
                // evaluation reports unlicensed.
                this.gracePassed = (graceSeconds <= 0);
                this.grace = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(timeout), graceSeconds, false, false);

                // Evaluates at once, so the entry file and isLicensed reflect the files on disk
                // before the constructor returns.
                flag_changed();
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("LicenseKey.LicenseKey()", exc);
            }
        }


        public Boolean isLicensed
        {
            get
            {
                return this.isLicensed_;
            }
            set
            {
                this.isLicensed_ = value;
            }
        }
        public Boolean isDebugging
        {
            get
            {
                return this.isDebugging_;
            }
            set
            {
                this.isDebugging_ = value;
            }
        }
        public Boolean isTesting
        {
            get
            {
                return this.isTesting_;
            }
            set
            {
                this.isTesting_ = value;
            }
        }
        public Boolean noLicense
        {
            get
            {
                return this.noLicense_;
            }
            set
            {
                this.noLicense_ = value;
            }
        }

        /// <summary>
        /// Starts true, so a new instance reports licensed during the grace period without raising
        /// onLicensed.
        /// </summary>
        private Boolean isLicensed_ = true;
        private Boolean isDebugging_ = false;
        private Boolean isTesting_ = false;
        private Boolean noLicense_ = false;

        public void Dispose()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.Dispose() {" + this.dll);

            // Only the first call gets past the lock; onDispose runs before the watcher, flag and
            // timer are disposed.
            lock (this.mutex)
            {
                if (this.isShutdown)
                    return;
                this.isShutdown = true;
            }

            try
            {
                {
                    Action action = onDispose;
                    if (null != action)
                        action();
                }

                this.changed?.Dispose();
                this.debug?.Dispose();
                this.grace?.Dispose();

                // this.flag keeps its value after deletion, but isShutdown stops any later
                // evaluation from using it.
                if (!String.IsNullOrEmpty(this.flag))
                    SOLNOTECLicenseFiles.delete(kBin, this.flag);
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("LicenseKey.Dispose()", exc);
            }
        }

        public void setID(String id)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.setID() {id=" + id + ". dll=" + this.dll);

            lock (this.mutex)
            {
                // Normalised as in entry names; an unchanged result skips evaluation, while
                // Changed re-evaluates even for the same key.
                String _id = SOLNOTECLicenseFiles.fileId(id);

                if (_id == this.id)
                    return;

                this.id = _id;
            }
            flag_changed();
        }

        public void Changed(String key)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.Changed() {dll=" + this.dll);

            lock (this.mutex) {
                this.key = key ?? String.Empty;
            }
            flag_changed();
        }

        public void ignoreLicense()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.ignoreLicense() {dll=" + this.dll);

            lock (this.mutex)
            {
                // Ignoring is permanent: the timer stops, the owned entry file is deleted,
                // isLicensed becomes true, and later evaluations stop after the debug check.
                this.ignored = true;
                this.noLicense = true;

                this.grace?.Dispose();

                licenseChanged(false, String.Empty);
                isLicensedChanged(true);
            }
        }

        private void licenseChanged(Boolean isLicensed, String key)
        {
            Action<String> console = onConsole;
            if (null != console)
                console(String.Format("LicenseKey.licenseChanged() {{dll={0} isLicensed={1}", this.dll, isLicensed));

            // An unlicensed state or a shut-down instance maps to an empty name, which deletes the
            // owned file without writing a new one.
            String entry = !isLicensed || this.isShutdown ? String.Empty : SOLNOTECLicenseFiles.entryName(this.dll, key, this.id, this.clzVersion);

            // Nothing to do when the name is unchanged and the file is either unneeded or still
            // present; a deleted file with an unchanged name is rewritten below.
            if (entry == this.flag && (entry == String.Empty || SOLNOTECFile.Exists(kBin, entry)))
                return;

            if (!String.IsNullOrEmpty(this.flag) && this.flag != entry)
                SOLNOTECLicenseFiles.delete(kBin, this.flag);

            this.flag = entry;

            if (entry == String.Empty)
                return;

            SOLNOTECLicenseFiles.ensureDirs();
            SOLNOTECLicenseFiles.writeFlag(kBin, entry);
        }

        private void onEvent(SOLNOTECFileEvent evt)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.onEvent() {evt=" + evt);

            // Ignored only for a non-directory event in kSitesVar whose old and new names both
            // fail to parse as entries; any other event re-evaluates.
            if (!evt.isDirectory && evt.folder == kSitesVar && !isLicenseFile(evt.name) && !isLicenseFile(evt.oldName))
                return;

            flag_changed();
        }

        private Boolean isLicenseFile(String name)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.isLicenseFile() {name=" + name);

            return !String.IsNullOrEmpty(name) && SOLNOTECLicenseFiles.parse(name).isEntry;
        }

        private void timeout()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.timeout(): dll=" + this.dll);

            lock (this.mutex)
            {
                // An ignored, site-wide or shut-down instance keeps its state when the grace ends;
                // otherwise it becomes unlicensed.
                this.gracePassed = true;

                if (this.ignored || this.systemWide || this.isShutdown)
                    return;
                this.isLicensedChanged(false);
            }
        }

        //
        // Evaluate how licensedness should change.
        //
        private void flag_changed()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.flag_changed(): dll=" + this.dll);

            lock (this.mutex)
            {
                if (this.isShutdown)
                    return;

                try
                {
                    // Either a file named after the driver or the SQD file in kSites turns
                    // debugging on.
                    Boolean debugState = SOLNOTECLicenseFiles.flagExists(kSites, this.dll);

                    if (debugState != this.debugState)
                    {
                        this.debugState = debugState;
                        this.isDebugging = debugState;

                        Action action = onDebugging;
                        if (null != action)
                            action();
                    }

                    if (this.ignored)
                        return;

                    // In development mode with a flag for this driver in kVar, an entry with an
                    // empty key is written and the driver reports unlicensed.
                    if (SOLNOTECLicenseFiles.isDevelopment() && SOLNOTECLicenseFiles.flagExists(kVar, this.dll))
                    {
                        licenseChanged(true, String.Empty);
                        isLicensedChanged(false);
                        return;
                    }

                    // With no matching key, the entry is still written from the stored key, which
                    // fileKey may turn into BAD_KEY, and licensing then rests on the grace period.
                    String key = this.isMyKey() ? this.key : this.foundKey();

                    licenseChanged(true, String.IsNullOrEmpty(key) ? this.key : key);

                    if (!String.IsNullOrEmpty(key))
                        systemWideKeyFound();
                    else
                        isLicensedChanged(this.systemWide || !this.gracePassed);
                }
                catch (Exception exc)
                {
                    Action<String, Exception> exception = onException;
                    if (null != exception)
                        exception("LicenseKey.flag_changed()", exc);
                }
            }
        }

        private Boolean isMyKey()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.isMyKey() {dll=" + this.dll);

            if (String.IsNullOrEmpty(this.key))
                return false;

            // Accepts the key derived for this driver or for SITE, ignoring case because keys may
            // arrive upper-cased.
            if (String.Equals(SOLNOTECLicenseKey.getKey(this.dll, mac), this.key, StringComparison.OrdinalIgnoreCase))
                return true;

            return String.Equals(SOLNOTECLicenseKey.getKey(SITE, mac), this.key, StringComparison.OrdinalIgnoreCase);
        }

        private String foundKey()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.foundKey() {dll=" + this.dll);

            // Only a kBin entry whose sku is exactly SITE and whose key equals the site key for
            // this MAC counts; case is ignored because entry names hold upper-cased keys.
            String key = SOLNOTECLicenseKey.getKey(SITE, mac);

            foreach (SkuKey entry in SOLNOTECLicenseFiles.list(kBin))
            {
                if (entry.isEntry && String.Equals(entry.sku, SITE, StringComparison.Ordinal) && String.Equals(entry.key, key, StringComparison.OrdinalIgnoreCase))
                    return key;
            }

            return String.Empty;
        }

        private void systemWideKeyFound()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("LicenseKey.systemWideKeyFound() {dll=" + this.dll);

            // Any found key, the driver's own included, marks the instance site-wide, so the grace
            // timer stops and timeout leaves it licensed.
            this.systemWide = true;

            grace?.Dispose();
            isLicensedChanged(true);
        }

        private void isLicensedChanged(Boolean isLicensed)
        {
            Action<String> console = onConsole;
            if (null != console)
                console(String.Format("LicenseKey.isLicensedChanged() {{dll={0} isLicensed={1}", this.dll, isLicensed));

            // Repeated evaluations with the same result stay silent.
            if (this.isLicensed == isLicensed)
                return;

            this.isLicensed = isLicensed;

            {
                Action action = onLicensed;
                if (null != action)
                    action();
            }
        }

        private void onConsole_(String s)
        {
            {
                Action<String> action = onConsole;
                if (null != action)
                    action(s);
            }
        }
        private void onException_(String s, Exception exc)
        {
            {
                Action<String, Exception> action = onException;
                if (null != action)
                    action(s, exc);
            }
        }
        /// <summary>
        /// Receives the debug file flag's state and only sets isTesting.
        /// </summary>
        private void flag_changed(Boolean b)
        {
            this.isTesting = b;
        }
        private void flag_changed(String s)
        {
            Action<String> console = onConsole;
            if (null != console)
                console(s);
        }
        private void flag_changed(String s, Exception exc)
        {
            {
                Action<String, Exception> action = onException;
                if (null != action)
                    action(s, exc);
            }
        }
    }
}
