/*
 * Wraps a FileSystemWatcher on one directory and turns its raw notifications into
 * SOLNOTECFileEvent objects for the public callbacks. Start builds the watcher with a match-all
 * filter. Each raw event then goes to a handler that applies the class's own wildcard filter,
 * checks whether the path is a directory, and passes a built event to Emit. Emit calls listeners
 * under a lock, first onEvent and then the callback for the event's change type. When a directory
 * appears, by creation or by a rename into view, its existing contents are walked recursively and
 * reported as Created events. Dispose sets a flag that makes Emit drop events, then stops the
 * watcher.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support {
    public class SOLNOTECFileWatcher : IDisposable {
        /// <summary>
        /// Receives trace text from most methods, and it is called outside the Emit lock.
        /// </summary>
        public Action<string>           onConsole;
        /// <summary>
        /// Receives context text and the exception for failures caught in Start, Stop and Emit, and
        /// for errors the watcher raises.
        /// </summary>
        public Action<string,Exception> onException;
        /// <summary>
        /// Gets every emitted event before the type-specific callback below runs for it.
        /// </summary>
        public Action<SOLNOTECFileEvent>   onEvent;
        public Action<SOLNOTECFileEvent>   onCreated;
        public Action<SOLNOTECFileEvent>   onChanged;
        public Action<SOLNOTECFileEvent>   onDeleted;
        public Action<SOLNOTECFileEvent>   onRenamed;
        /// <summary>
        /// Called after a watcher Error has been reported through onException; exceptions it throws
        /// are reported, not propagated.
        /// </summary>
        public Action                   onLost;

        private bool running = false;
        private readonly string     directoryPath;
        private readonly string     filterPattern;
        private readonly bool       watchSubdirectories;
        /// <summary>
        /// Recursion limit that the directory walk reads through maxDepth; 0 or less stops any of a
        /// new directory's contents from being reported.
        /// </summary>
        private          int        depthLimit = 16;
        private FileSystemWatcher   watcher  = null;
        private readonly object     mutex    = new object();
        /// <summary>
        /// Volatile because Emit reads it on watcher callback threads without taking the lock.
        /// </summary>
        private volatile bool       disposed = false;

        public SOLNOTECFileWatcher(string directory,string filter="*",bool includeSubdirectories=true) {
            // Trailing separators are trimmed so MakeRelativePath can strip the base as a prefix,
            // so "/data/" becomes "/data". A null or empty directory falls back to the default
            // path below, and a null or empty filter falls back to "*".
            string d          = (directory ?? string.Empty).TrimEnd('/','\\');
            this.directoryPath = ( d.Length == 0 ? "\\NVRAM\\User" : d );
            this.filterPattern = ( string.IsNullOrEmpty(filter)  ? "*" : filter );
            this.watchSubdirectories = includeSubdirectories;
        }

        public string   directory {get {return(directoryPath);}}

        public string   filter {get {return(filterPattern);}}

        public bool     includeSubdirectories {get {return(watchSubdirectories);}}

        public bool     isRunning {get {return(running);}}
        private void    SetRunning(bool value) {running = value;}

        public int  maxDepth {
            get {
                return(depthLimit);
            }
            set {
                depthLimit = value;
            }
        }

        public void Dispose() {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::Dispose <{directory}>...");
            disposed = true;
            Stop();
        }

        /// <summary>
        /// Returns false once disposed, and true with no side effects if already running. Otherwise
        /// it creates the directory if it is missing, then builds and enables the watcher. Any
        /// failure is reported, Stop tears down the partly built watcher, and false is returned.
        /// </summary>
        public bool Start() {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::Start <{directory}> '{filter}' with {(!includeSubdirectories ? "no " : string.Empty)}subdirectories?...");

            try {
                if ( disposed == true ) {
                    return(false);
                }
                else if ( isRunning == true ) {
                    return(true);
                }

                if ( Directory.Exists(directory) == false ) {
                    Directory.CreateDirectory(directory);
                }

                // The watcher gets "*" rather than the configured filter so that directory events
                // reach HandleCreated and HandleRenamed even when the directory's name does not
                // match, and recursion still runs; filtering happens per item in IsFilterMatch.
                watcher = new FileSystemWatcher(directory,"*");
                watcher.IncludeSubdirectories = includeSubdirectories;
                // A 64 KB internal buffer; when it overflows, the watcher raises Error, which
                // reaches HandleError and onLost.
                watcher.InternalBufferSize    = 65536;
                watcher.NotifyFilter          = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;

                watcher.Created += new  FileSystemEventHandler(HandleCreated);
                watcher.Changed += new  FileSystemEventHandler(HandleChanged);
                watcher.Deleted += new  FileSystemEventHandler(HandleDeleted);
                watcher.Renamed += new  RenamedEventHandler(   (o,e) => HandleRenamed(e));
                watcher.Error   += new  ErrorEventHandler(     (o,e) => HandleError(e));

                // Events start flowing only after this is set, so all handlers are attached first.
                watcher.EnableRaisingEvents = true;
                SetRunning(true);

                return(true);
            }
            catch ( Exception exception ) {
                onException?.Invoke($"SOLNOTECFileEventWatcher::Start !!",exception);
                Stop();
                return(false);
            }
        }

        /// <summary>
        /// Clears the running flag and swaps the field to null before disposing, so a second Stop,
        /// for example from Dispose after a failed Start, finds nothing to do.
        /// </summary>
        public void Stop() {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::Stop <{directory}>...");

            try {
                SetRunning(false);
                FileSystemWatcher instance = watcher;
                watcher = null;
                if ( instance == null ) {
                    return;
                }
                instance.EnableRaisingEvents = false;
                instance.Dispose();
            }
            catch ( Exception exception ) {
                onException?.Invoke($"SOLNOTECFileEventWatcher::Stop !!",exception);
            }
        }

        /// <summary>
        /// The directory test is made first and serves both the emitted event and the decision to
        /// recurse. Recursion runs even when the directory's own name fails the filter, so matching
        /// files inside it are still reported.
        /// </summary>
        private void HandleCreated(FileSystemEventArgs e) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::HandleCreated <fullPath:{e.FullPath}> <initiating>...");

            // Determine directory state before use...
            bool    isDirectory = Directory.Exists(e.FullPath);

            // Emit only if filter match...
            if ( IsFilterMatch(e.Name) == true ) {
                Emit(MakeEvent(SOLNOTECFileChange.Created,e.FullPath,isDirectory));
            }

            // If a directory was created and subdirectories are watched, initiate recursive creation check...
            if ( isDirectory == true && includeSubdirectories == true) {
                // Depth 0 means the new directory's own contents are scanned.
                HandleCreated(e.FullPath,0);
            }
        }

        /// <summary>
        /// Walks an existing tree and emits Created for each matching file and each matching
        /// subdirectory that is not a reparse point. It descends into every such subdirectory
        /// whether or not its name matched. With the default maxDepth of 16, depths 0 through 15
        /// are scanned and the call at depth 16 returns at once. A missing, busy or refused
        /// directory quietly ends that level, and events already emitted stand.
        /// </summary>
        private void HandleCreated(string directory,int depth) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::HandleDeleted <directory:{directory}>...");

            // Stop recursing if reached max depth...
            if ( depth >= maxDepth ) {
                return;
            }

            try {

                // Handle existing files in subdirectory...
                foreach (string file in Directory.GetFiles(directory) ) {
                    if ( IsFilterMatch(Path.GetFileName(file)) == true ) {
                        Emit(MakeEvent(SOLNOTECFileChange.Created,file,false));
                    }
                }

                // Recursively handle subdirectories...
                foreach (string file in Directory.GetDirectories(directory) ) {
                    DirectoryInfo info  = new DirectoryInfo(file);

                    // Ignore SymLink's...
                    if ( (info.Attributes & FileAttributes.ReparsePoint) != 0 ) {
                        // Reparse points are neither reported nor entered, which also keeps link
                        // loops from recursing.
                        continue;
                    }

                    // Emit subdirectory creation event...
                    if ( IsFilterMatch(info.Name) == true ) {
                        Emit(MakeEvent(SOLNOTECFileChange.Created,file,true));
                    }

                    // Creation event for existing contents of the new subdirectory...
                    HandleCreated(file,depth+1);
                }
            }
            catch ( DirectoryNotFoundException ) {
                // Deleted before we got a chance to look...
            }
            catch ( IOException ) {
                // In transition eg. other side of a NAS...
            }
            catch ( UnauthorizedAccessException ) {
                // Can't happen locally, but NAS might refuse...
            }

        }

        /// <summary>
        /// Drops names that fail the filter and any path that is currently a directory, so only
        /// file changes are emitted, always with isDirectory false.
        /// </summary>
        private void HandleChanged(FileSystemEventArgs e) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::HandleChanged <fullPath:{e.FullPath}>...");

            if ( IsFilterMatch(e.Name) == false ) {
                return;
            }

            if ( Directory.Exists(e.FullPath) == true ) {
                return;
            }

            Emit(MakeEvent(SOLNOTECFileChange.Changed,e.FullPath,false));
        }

        /// <summary>
        /// The path no longer exists, so it cannot be tested as a directory and isDirectory is
        /// always false.
        /// </summary>
        private void HandleDeleted(FileSystemEventArgs e) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::HandleDeleted <fullPath:{e.FullPath}>...");

            if ( IsFilterMatch(e.Name) == false ) {
                return;
            }
            Emit(MakeEvent(SOLNOTECFileChange.Deleted,e.FullPath,false));
        }

        /// <summary>
        /// Maps one rename to events by the filter result on each name. Both match gives a Renamed
        /// event with old and new paths; only the old name gives Deleted for the old path; only the
        /// new name gives Created; neither gives no event. With filter "*.txt", renaming "a.tmp" to
        /// "a.txt" yields Created for "a.txt".
        /// </summary>
        private void HandleRenamed(RenamedEventArgs e) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::HandleRenamed <oldFullPath:{e.OldFullPath}> <fullPath:{e.FullPath}>...");

            // Determine match state before use...
            bool    oldMatch = IsFilterMatch(e.OldName);
            bool    newMatch = IsFilterMatch(e.Name);
            // Tested on the new path, which exists after the rename; the Deleted event for the old
            // path is always sent with isDirectory false.
            bool    isDirectory = Directory.Exists(e.FullPath);

            // Cover configurable cases where rename could include/exclude...
            if ( oldMatch == true && newMatch == true ) {
                SOLNOTECFileEvent  fileEvent = MakeEvent(SOLNOTECFileChange.Renamed,e.FullPath,isDirectory);
                fileEvent.oldFullPath     = e.OldFullPath;
                fileEvent.oldRelativePath = MakeRelativePath(e.OldFullPath);
                fileEvent.oldName          = Path.GetFileName(e.OldFullPath);
                Emit(fileEvent);
                return;
            }
            if ( oldMatch == true ) {
                Emit(MakeEvent(SOLNOTECFileChange.Deleted,e.OldFullPath,false));
            }
            if ( newMatch == true ) {
                Emit(MakeEvent(SOLNOTECFileChange.Created,e.FullPath,isDirectory));
            }

            // Recursively handle rename into tree with subdirectories if old name didn't match...
            if ( isDirectory == true && includeSubdirectories == true && oldMatch == false ) {
                HandleCreated(e.FullPath,0);
            }
        }

        /// <summary>
        /// Reports the watcher's error and then calls onLost; this handler neither stops nor
        /// restarts the watcher.
        /// </summary>
        private void HandleError(ErrorEventArgs e) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::HandleError <directory:{directory}>...");

            // Whenever the buffer overflowed or connection with a remote directory was lost...
            onException?.Invoke($"SOLNOTECFileEventWatcher::HandleError !!",e.GetException());
            try {
                onLost?.Invoke();
            }
            catch ( Exception exception ) {
                onException?.Invoke("SOLNOTECFileEventWatcher::HandleError [onLost()] !!",exception);
            }
        }

        /// <summary>
        /// Drops events after Dispose. Otherwise it calls onEvent and then the callback for the
        /// change type while holding the lock, so listeners never run concurrently with each other.
        /// Both calls share one try, so an exception from onEvent skips the type-specific callback
        /// for that event.
        /// </summary>
        private void Emit(SOLNOTECFileEvent e) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::Emit <fileEvent:{e}>...");

            if ( disposed == true ) {
                return;
            }

            lock ( mutex ) {
                try {

                    onEvent?.Invoke(e);

                    switch ( e.change ) {
                        case SOLNOTECFileChange.Created :
                            onCreated?.Invoke(e);
                            break;

                        case SOLNOTECFileChange.Changed :
                            onChanged?.Invoke(e);
                            break;

                        case SOLNOTECFileChange.Deleted :
                            onDeleted?.Invoke(e);
                            break;

                        case SOLNOTECFileChange.Renamed :
                            onRenamed?.Invoke(e);
                            break;
                    }
                }
                catch ( Exception exception ) {
                    onException?.Invoke($"SOLNOTECFileEventWatcher::Emit <e:{e}> !!",exception);
                }
            }
        }

        /// <summary>
        /// Splits the relative path at its last forward slash to fill folder and name. For
        /// directory "/data" and full path "/data/a/b.txt", relativePath is "a/b.txt", folder is
        /// "/data/a" and name is "b.txt"; "/data/c.txt" gives folder "/data" and name "c.txt".
        /// </summary>
        private SOLNOTECFileEvent MakeEvent(SOLNOTECFileChange change,string fullPath,bool isDirectory) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::MakeEvent <change:{change}> <fullPath:{fullPath}>...");

            string relativePath = MakeRelativePath(fullPath);
            int    slash        = relativePath.LastIndexOf('/');

            return(new SOLNOTECFileEvent() {
                change           = change,
                fullPath         = fullPath,
                relativePath     = relativePath,
                folder           = ( slash < 0 ? directory : directory + "/" + relativePath.Substring(0,slash) ),
                name             = ( slash < 0 ? relativePath : relativePath.Substring(slash+1) ),
                isDirectory      = isDirectory
            });
        }

        /// <summary>
        /// Turns separators into forward slashes and removes the base directory as a case-sensitive
        /// prefix, then strips any leading slashes. A path outside the base comes back whole, minus
        /// its leading slashes; null becomes an empty string.
        /// </summary>
        private string MakeRelativePath(string fullPath) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::MakeRelativePath <source:{fullPath}>...");

            string      target = (fullPath ?? string.Empty).Replace('\\','/');
            string      base_  = directory.Replace('\\','/');
            if ( target.StartsWith(base_,StringComparison.Ordinal) == true ) {
                target = target.Substring(base_.Length);
            }
            return(target.TrimStart('/'));
        }

        /// <summary>
        /// Tests only the last path segment; null or empty names and any name ending in ".tmp", in
        /// any case, are rejected before the wildcard test.
        /// </summary>
        private bool IsFilterMatch(string name) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::IsFilterMatch <name:{name}> <filter:{filter}>...!");

            if ( string.IsNullOrEmpty(name) ) {
                return(false);
            }

            // Strip down to the file name...
            string natural = name.Replace('\\','/');
            int    slash   = natural.LastIndexOf('/');
            if ( slash >= 0 ) {
                natural = natural.Substring(slash+1);
            }

            // ie. all ".tmp" match to NEVER sync...
            if ( natural.EndsWith(".tmp",StringComparison.OrdinalIgnoreCase) == true ) {
                return(false);
            }

            // Support "*" and "?" wildcard match...
            return(IsPatternMatch(natural,filter));
        }

        /// <summary>
        /// Wildcard match where "?" takes one character and "*" any run, comparing characters
        /// case-sensitively. On a mismatch it goes back to the last "*" and lets it absorb one more
        /// character. For "a.txt" against "*.txt", the star first absorbs nothing and "a" fails
        /// against "."; the retry absorbs "a", and the rest matches to the end of the pattern,
        /// giving true.
        /// </summary>
        private bool IsPatternMatch(string value,string pattern) {
            onConsole?.Invoke($"SOLNOTECFileEventWatcher::IsPatternMatch <value:{value}> <pattern:{pattern}>...!");

            int v     = 0;
            int p     = 0;
            int starP = -1;
            int starV = 0;
            while ( v < value.Length ) {
                if ( p < pattern.Length ) {
                    if ( pattern[p] == '?' || pattern[p] == value[v] ) {
                        v++;
                        p++;
                        continue;
                    }
                }
                if ( p < pattern.Length && pattern[p] == '*' ) {
                    starP = p++;
                    starV = v;
                }
                else if ( starP >= 0 ) {
                    p = starP+1;
                    v = starV = starV+1;
                }
                else {
                    return(false);
                }
            }
            // Trailing stars can match nothing, so they are skipped before the whole pattern must
            // be used up.
            while ( p < pattern.Length && pattern[p] == '*' ) {
                p++;
            }
            return ( p == pattern.Length);
        }

        /// <summary>
        /// Start binds the Created, Changed and Deleted events to these sender-taking adapters,
        /// while Renamed and Error use lambdas instead.
        /// </summary>
        private void   HandleCreated(    object sender,FileSystemEventArgs          e) {                    HandleCreated(e); }
        private void   HandleChanged(    object sender,FileSystemEventArgs          e) {                    HandleChanged(e); }
        private void   HandleDeleted(    object sender,FileSystemEventArgs          e) {                    HandleDeleted(e); }
        private void   HandleRenamed(    object sender,RenamedEventArgs             e) {                    HandleRenamed(e); }
        private void   HandleError(      object sender,ErrorEventArgs               e) {                      HandleError(e); }
    }
}
