using System;

namespace SOLNOTEC.Support
{

    /// <summary>
    /// Maintains a boolean flag represented by the presence or absence of a file.
    /// Events are raised only when the flag state changes.
    /// </summary>
    public class SOLNOTECFileFlag : IDisposable
    {

        /// <summary>
        /// Console output
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Exception output
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Flag has been changed
        /// </summary>
        public Action<bool> onChanged;

        /// <summary>
        /// Protects the currently-observed flag state and related transitions.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Current observed flag
        /// </summary>
        private bool _isSet;

        /// <summary>
        /// Watched directory.
        /// </summary>
        private readonly string _directory;

        /// <summary>
        /// Watched file name.
        /// </summary>
        private readonly string _fileName;

        /// <summary>
        /// Underlying filesystem watcher.
        /// </summary>
        private SOLNOTECFileWatcher _watcher;

        /// <summary>
        /// True after shutdown has begun.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Initialises a flag backed by a single file in a directory.
        /// </summary>
        /// <param name="directory">Directory containing the flag file.</param>
        /// <param name="fileName">Name of the flag file.</param>
        public SOLNOTECFileFlag(string directory, string fileName)
        {
            _directory = directory;
            _fileName = fileName;
        }

        /// <summary>
        /// Current flag state.
        /// </summary>
        public bool isSet
        {
            get
            {
                return _isSet;
            }
        }

        /// <summary>
        /// Sets the flag quietly
        /// </summary>
        private void SetQuietly(bool b)
        {
            // Changes state without notifying; its only caller holds _sync.
            _isSet = b;
        }

        /// <summary>
        /// Stops the watcher and releases all observer references.
        /// This should normally be called when the associated feature is unloaded.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECFileFlag.Dispose " + _directory + _fileName);
            // Set first so watcher events still in flight are dropped by Set.
            _disposed = true;
            try
            {
                _watcher?.Dispose();
                _watcher = null;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECFileFlag.Dispose", e);
            }
        }

        /// <summary>
        /// Starts observing the flag file.
        /// </summary>
        public void Start()
        {
            onConsole?.Invoke("SOLNOTECFileFlag.Start " + _directory + _fileName);
            try
            {
                SOLNOTECFile.EnsureDirectory(_directory);

                // The file name is the watcher's filter, with no subdirectories, so '*' or '?' in
                // it act as wildcards and a ".tmp" name never matches. onLost re-reads the disk
                // because events may have been missed.
                _watcher = new SOLNOTECFileWatcher(_directory, _fileName, false)
                {
                    onConsole = (s) => { HandleConsole(s); },
                    onException = (s, e) => { HandleException(s, e); },
                    onCreated = Created,
                    onDeleted = Deleted,
                    onLost = () => Set()
                };
                // The watcher starts before the file is checked, so a create or delete between the
                // two steps is caught by either the event or the read.
                _watcher.Start();

                // Initialise state from the file's initial presence or absence.
                Set(SOLNOTECFile.Exists(_directory, _fileName));
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECFileFlag.Start", e);
            }
        }

        /// <summary>
        /// Sets the flag state and raises an event only if the state has changed.
        /// </summary>
        /// <param name="b">Desired flag state.</param>
        private void Set(bool b)
        {
            onConsole?.Invoke(
                string.Format(
                    "SOLNOTECFileFlag.Set {0}{1} => {2}",
                    _directory,
                    _fileName,
                    b
                )
            );
            // After Dispose, no change is recorded or raised.
            if (_disposed)
            {
                return;
            }

            lock (_sync)
            {
                // Repeated reports of the same state, such as a Created event plus the initial
                // Exists check, give only one notification.
                if (b == isSet)
                {
                    return;
                }
                SetQuietly(b);
                try
                {
                    onChanged?.Invoke(b);   // under the lock: notifications keep the order of the changes
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECFileFlag.Set", e);
                }
            }
        }

        private void HandleConsole(string s)
        {
            onConsole?.Invoke(s);
        }

        private void HandleException(string s, Exception e)
        {
            onException?.Invoke(s, e);
        }

        private void Created(SOLNOTECFileEvent f)
        {
            Set(true);
        }

        private void Deleted(SOLNOTECFileEvent f)
        {
            Set(false);
        }

        /// <summary>
        /// Updates the flag state from the file's presence or absence
        /// </summary>
        private void Set()
        {
            // Used after watcher errors, when the disk is the only reliable source.
            Set(SOLNOTECFile.Exists(_directory, _fileName));
        }

    }

}
