/*
 * Logs messages through a background queue whose consumer appends each message to a log file and
 * then passes it to displayMessage. Nothing is queued until Start creates the queue, and Stop
 * disposes it, so Log before Start or after Stop drops the message. Reset enables file output only
 * when a file named "Logging" exists in the working directory, and it picks a fresh file name
 * stamped with the assembly name and the time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Concurrent;

namespace SOLNOTEC.Support {
    public class SOLNOTECLogger {
        public Action<string>       displayMessage;

        private readonly object         mutex    = new object();
        private PCQueue<string>         queue    = null;
        /// <summary>
        /// Volatile so the consumer thread can read it without the lock; null turns off file output
        /// but not displayMessage.
        /// </summary>
        private volatile FileInfo       info     = null;

        public SOLNOTECLogger() {
            Reset();
        }

        public void Log(string message) {
            queue?.TryEnqueue(message);
        }

        public void Start() {
            lock ( mutex ) {
                if ( queue != null ) {
                    return;
                }
                PCQueue<string> temp = new PCQueue<string>("SOLNOTECLogger",ThreadPriority.Lowest,100);
                temp.onDequeued    += new Action<string>(HandleMessage);
                queue               = temp;
            }
        }

        public void Stop() {
            lock ( mutex ) {
                PCQueue<string> temp = queue;
                queue                = null;
                if ( temp == null ) {
                    return;
                }
                temp.Dispose();
            }
        }

        /// <summary>
        /// Can be called again to start a new file, and relative paths resolve against the current
        /// working directory. Any failure, such as a folder that cannot be created, leaves file
        /// output off.
        /// </summary>
        public void Reset() {
            try {

                // Enable logging to file only if file exists...
                FileInfo exists = new FileInfo(@"Logging");
                if( exists.Exists == false ) {
                    info = null;
                    return;
                }

                // Prepare logging destination...
                Directory.CreateDirectory(@"User/log");

                // Initiate logging to file...
                string name = Assembly.GetExecutingAssembly().GetName().Name;
                info        = new FileInfo($@"User/log/{name}-{DateTime.Now:yyyyMMddHHmmss}.log");
            }
            catch ( Exception ) {
                info = null;
            }
        }

        private void HandleMessage(string message) {
            FileInfo instance = info;       // Don't want to block on locking log decisions...
            if ( instance != null ) {
                try {
                    // Opens, appends and closes the file for each message, so no handle stays open
                    // between messages. Write errors are swallowed, and the message still reaches
                    // displayMessage.
                    using ( StreamWriter output = instance.AppendText() ) {
                        output.WriteLine(message);
                    }
                }
                catch (Exception) {
                    // No logging if logging is failing...
                }
            }
            displayMessage?.Invoke(message);
        }
    }
}
