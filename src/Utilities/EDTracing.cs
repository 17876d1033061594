namespace CloudConnector.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    using CloudConnector.Domain;

    /// <summary>
    /// Helper class to trace the application.
    /// </summary>
    public static class EDTracing
    {
        private static TraceSource traceSource;

        private static string currentPath;

        private static TracingLevel currentLevel;

        private static string lastTraceFileName;

        /// <summary>
        /// Modifies the switch for the selected trace level at runtime. When the path or the level changes,
        /// a new trace source with a file listener for the selected level is created.
        /// </summary>
        /// <param name="path">Complete path to the trace file.</param>
        /// <param name="level"><see cref="TracingLevel"/> which specifies what should be logged.</param>        
        private static void ModifyTracingParameters(string path, TracingLevel level)
        {
            // If only the level changed for the same file, the switch is replaced and the open
            // file and listener are kept. Any change of path rebuilds the source and listener.
            if (traceSource != null && currentPath == path && level != currentLevel)
            {
                traceSource.Switch = new SourceSwitch("QuataRenSwitch", level.Level);
            }
            else if (level != currentLevel || currentPath != path)
            {
                if (traceSource != null)
                {
                    // The old source is closed before the new listener opens its file, so nothing
                    // holds the previous file while the new one is created.
                    traceSource.Close();
                }

                QuataRenTraceListenerForTraceSource listener = 
                     new QuataRenTraceListenerForTraceSource(path);
                // The level and path are stored only on success, so a later call with the failed
                // path tries again. Until then tracing is off because traceSource is null.
                if (listener.IsCorrectlyInitialized)
                {
                    currentLevel = level;
                    currentPath = path;
                    traceSource = new TraceSource(path);
                    traceSource.Listeners.Add(listener);
                    traceSource.Switch = new SourceSwitch("QuataRenSwitch", level.Level);
                }
                else
                {
                    traceSource = null;
                }
            }
        }

        /// <summary>
        /// Traces the event with the given level.
        /// </summary>
        /// <param name="eventLevel">The <see cref="TracingLevel"/> to trace.</param>
        /// <param name="toTrace">The message to trace.</param>
        /// <param name="args">The arguments for formatting.</param>
        private static void TraceEvent(TracingLevel eventLevel, object toTrace, params object[] args)
        {
            try
            {
                if (traceSource != null)
                {
                    try
                    {
                        // A message whose braces don't match the args throws FormatException and
                        // is written unformatted instead. All other failures, including a null
                        // message, are swallowed so tracing never throws into the caller.
                        traceSource.TraceEvent(eventLevel.TraceEventType, 1, string.Format(toTrace.ToString(), args));
                    }
                    catch (FormatException)
                    {
                        // if format error traces the original message
                        try
                        {
                            traceSource.TraceEvent(eventLevel.TraceEventType, 1, toTrace.ToString());
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Traces the event where only information is happening.
        /// </summary>
        /// <param name="message">The message to trace.</param>
        /// <param name="args">The arguments for formatting.</param>
        public static void TraceInformation(string message, params object[] args)
        {
            TraceEvent(TracingLevel.Information, message, args);
        }

        /// <summary>
        /// Traces a warning.
        /// </summary>
        /// <param name="message">The message to trace.</param>
        /// <param name="args">The arguments for formatting.</param>
        public static void TraceWarning(string message, params object[] args)
        {
            TraceEvent(TracingLevel.Warning, message, args);
        }

        /// <summary>
        /// Traces the event if something bad is happening.
        /// </summary>
        /// <param name="message">The message to trace.</param>
        /// <param name="args">The arguments for formatting.</param>
        public static void TraceError(string message, params object[] args)
        {
            TraceEvent(TracingLevel.Error, message, args);
        }

        /// <summary>
        /// Enables tracing to the given file in the given folder.
        /// </summary>
        public static void SetTracing(string traceFileName, string traceFolder)
        {
            try
            {
                // A null file name reuses the last name given. With no earlier name, a fixed
                // default name is used.
                if (traceFileName != null)
                {
                    lastTraceFileName = traceFileName;
                }
                else if (lastTraceFileName != null)
                {
                    traceFileName = lastTraceFileName;
                }
                else
                {
                    traceFileName = "UnkownBecauseTraceFileNameNotSet.txt";
                }

                // A null folder throws on Trim and is swallowed, leaving the current tracing setup
                // unchanged.
                string folder = traceFolder;
                folder = folder.Trim();
                folder = folder.Replace(' ', '_');
                if (!folder.EndsWith("\\"))
                {
                    folder = folder + "\\";
                }

                ModifyTracingParameters(folder + traceFileName, TracingLevel.Information);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Helper class which implements a text writer trace listener for the trace source.
        /// </summary>
        public class QuataRenTraceListenerForTraceSource : TextWriterTraceListener
        {           
            private static int TraceCounter = 0;

            /// <summary>
            /// Initializes a new instance of the <see cref="QuataRenTraceListenerForTraceSource"/> class.
            /// </summary>
            /// <param name="path">The path to the file to be created.</param>
            public QuataRenTraceListenerForTraceSource(string path)
                : base(path, "EDTrace")
            {
                // Without a StreamWriter the listener is flagged unusable and
                // ModifyTracingParameters discards it. AutoFlush puts each line on disk
                // immediately.
                StreamWriter streamWriter = this.Writer as StreamWriter;
                if (streamWriter != null)
                {
                    streamWriter.AutoFlush = true;
                    this.IsCorrectlyInitialized = true;
                }
                else
                {
                    this.IsCorrectlyInitialized = false;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is correctly initialized.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is correctly initialized; otherwise, <c>false</c>.
            /// </value>
            public bool IsCorrectlyInitialized { get; set; }

            /// <summary>
            /// Traces an event.
            /// </summary>
            /// <param name="eventCache">The context information provided by Trace.WriteLine(object, string, TraceEventType, int).</param>
            /// <param name="fullPathToTraceFile">The full path to the trace file.</param>
            /// <param name="eventType">The type of event to trace.</param>
            /// <param name="id">The trace identifier.</param>
            /// <param name="message">The message.</param>
            public override void TraceEvent(
              TraceEventCache eventCache,
              string fullPathToTraceFile,
              TraceEventType eventType,
              int id,
              string message)
            {
                var writer = this.Writer as StreamWriter;
                if (writer != null)
                {
                    // The source name passed in is the configured path, but the writer may be on a
                    // different file after ClearCurrentTraceFile falls back to a unique name.
                    // Taking the name from the open stream makes the size check and rotation
                    // follow the file actually being written.
                    fullPathToTraceFile = ((FileStream)writer.BaseStream).Name;
                }
                // The file size is checked only on the first event and then every 1000th, which
                // keeps the file lookup off most writes. The counter is static, so all listener
                // instances share it. After a rotation attempt the counter restarts, so if the
                // copy failed the file is kept and the next check comes 1000 events later.
                if (TraceCounter % 1000 == 0 && this.IsTraceFileToLarge(fullPathToTraceFile))
                {    
                    if (this.CopyFileToOldTraceFile(fullPathToTraceFile))
                    {
                        this.ClearCurrentTraceFile(fullPathToTraceFile);
                    }

                    TraceCounter = 0;
                }

                TraceCounter++;
                StackTrace stackTrace;
                string caller = string.Empty;
                string callerClass = string.Empty;

                // in release mode this is quite expensive
                // only in debug mode the information will be shown
                if (Debugger.IsAttached)
                {
                    // The true argument captures file names and line numbers for the caller
                    // columns.
                    stackTrace = new StackTrace(true);
                    callerClass = this.GetCallerClass(stackTrace);
                    caller = this.GetCallerName(stackTrace);
                }
                else
                {
                    stackTrace = new StackTrace();
                }

                // Each record is one comma-separated line: type, thread id, local time, class,
                // method, file, row, message. The caller columns stay empty without a debugger, so
                // the column count is always the same. Critical events are labelled "Trace".
                string eventTypeString = eventType == TraceEventType.Critical ? "Trace" : eventType.ToString();
                this.Write(eventTypeString);
                this.Write(",");
                this.Write(eventCache.ThreadId);
                this.Write(",");
                this.Write(eventCache.DateTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.CurrentCulture));
                this.Write(",");
                this.Write(callerClass);
                this.Write(",");
                this.Write(caller);
                this.Write(",");
                if (Debugger.IsAttached)
                {
                    var fileInfo = this.GetCallerFile(stackTrace);
                    this.Write(fileInfo);
                }

                this.Write(",");
                if (Debugger.IsAttached)
                {
                    var rowNumber = this.GetCallerRowNumber(stackTrace);
                    this.Write(rowNumber);
                }
               
                this.Write(",");
                this.Write(message);
                this.Write(Environment.NewLine);
            }

            private void ClearCurrentTraceFile(string fullPathToTraceFile)
            {
                try
                {
                    this.Writer.Close();
                    // Reopening with append set to false truncates the file, which empties it
                    // after the copy to the old file.
                    this.Writer = new StreamWriter(fullPathToTraceFile, false) { AutoFlush = true };
                }
                catch (Exception)
                {
                    // If the original file cannot be reopened, writing continues in a new file in
                    // the same folder, e.g. "trace.txt" becomes "<guid>_trace.txt".
                    this.Writer = new StreamWriter(this.GetUniqueTraceFileName(fullPathToTraceFile)) { AutoFlush = true };
                }
            }

            private string GetUniqueTraceFileName(string fullPathToTraceFile)
            {
                var uniqueFileName = string.Format("{0}_{1}", Guid.NewGuid(), Path.GetFileName(fullPathToTraceFile));
                return Path.Combine(Path.GetDirectoryName(fullPathToTraceFile), uniqueFileName);
            }

            private bool CopyFileToOldTraceFile(string fullPathToTraceFile)
            {
                try
                {
                    // "folder\trace.log" is copied to "folder\trace_old.txt". The extension is
                    // always .txt and only one old copy is kept.
                    var newFileName = string.Format("{0}_old.txt", Path.GetFileNameWithoutExtension(fullPathToTraceFile));
                    var oldTraceFullPath = Path.Combine(Path.GetDirectoryName(fullPathToTraceFile), newFileName);

                    // File.Copy without overwrite throws when the target exists, so the previous
                    // old copy is deleted first.
                    if (File.Exists(oldTraceFullPath))
                    {
                        File.Delete(oldTraceFullPath);
                    }

                    File.Copy(fullPathToTraceFile, oldTraceFullPath);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }

            private bool IsTraceFileToLarge(string fullPathToTraceFile)
            {
                var traceFileInfo = new FileInfo(fullPathToTraceFile);
                // The limit is 500,000,000 bytes.
                return traceFileInfo.Length > 500000000L;
            }

            private string GetCallerName(StackTrace trace)
            {
                string result = null;
                StackFrame frame = this.GetCallerStackFrame(trace);
                if (frame != null)
                {
                    MethodBase method = frame.GetMethod();
                    if (method != null)
                    {
                        result = method.Name;
                    }
                }

                return result;
            }

            private string GetCallerRowNumber(StackTrace trace)
            {
                var result = string.Empty;
                StackFrame frame = this.GetCallerStackFrame(trace);

                if (frame != null)
                {
                    result = frame.GetFileLineNumber().ToString(CultureInfo.InvariantCulture);
                }

                return result;
            }

            private string GetCallerClass(StackTrace trace)
            {
                string result = null;
                StackFrame frame = this.GetCallerStackFrame(trace);
                if (frame != null)
                {
                    MethodBase method = frame.GetMethod();
                    if (method != null && method.DeclaringType != null)
                    {
                        result = method.DeclaringType.Name;
                    }
                }

                return result;
            }

            private string GetCallerFile(StackTrace trace)
            {
                var result = string.Empty;
                StackFrame frame = this.GetCallerStackFrame(trace);

                if (frame != null)
                {
                    result = frame.GetFileName();
                }

                return result;
            }

            private StackFrame GetCallerStackFrame(StackTrace trace)
            {
                StackFrame stackFrame = null;
                // Frame indexes count from this listener's TraceEvent. Depth 4, the caller of the
                // public EDTracing method, is preferred, with a fallback to shallower frames on a
                // short stack. Returns null only if frames 1 to 4 are all missing.
                for (int i = 4; i >= 1; i--)
                {
                    if (trace.GetFrame(i) != null)
                    {
                        stackFrame = trace.GetFrame(i);
                        break;
                    }
                }               

                return stackFrame;
            }

            /// <summary>
            ///  Flushes and disposes the inherited writer.
            /// </summary>
            /// <param name="disposing">
            /// The disposing flag passed on to the base class.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // Pending text is flushed before the base class disposes the writer.
                this.Flush();
                base.Dispose(disposing);
            }
        }
    }
}
