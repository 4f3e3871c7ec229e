/*
 * Wraps a System.Diagnostics TraceSource so callers can log at five severities with format
 * arguments, exception details and, at verbose level, the calling method's name. Each Log call is
 * filtered by the source switch, built into one string by ConstructLogEntry, written to the trace
 * listeners, flushed, and mirrored to an optional LogConsole window. Listeners and the level can
 * come from the application configuration, from user or machine environment variables named after
 * the source, from AddListener, or from EnableConsoleListener. If the TraceSource cannot be set
 * up, the instance stays invalid and every logging member does nothing. CommonLogger is a lazily
 * created instance shared across the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;

using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// Maintains logging infrastructure for all ADF DI components.
  /// </summary>
  /// <remarks>
  /// Used event IDs are:
  /// 1 - critical event
  /// 2 - error event
  /// 3 - warning event
  /// 4 - information event
  /// 5 - verbose event
  /// </remarks>
  public sealed class Logger
  {
    /// <summary>
    /// Well-known name of the common ADF DI logger.
    /// </summary>
    private const String CommonLoggerName = "adfdi-common";

    /// <summary>
    /// Environment variable suffix for logging level. For common logger it is 'adfdi-common-level'.
    /// </summary>
    private const String EnvLoggerLevelSuffix = "-level";
    /// <summary>
    /// Environment variable suffix for logging file. For common logger it is 'adfdi-common-file'.
    /// </summary>
    private const String EnvLoggerFileSuffix = "-file";

    private const int EventIdCritical = 1;
    private const int EventIdError = 2;
    private const int EventIdWarning = 3;
    private const int EventIdInfo = 4;
    private const int EventIdVerbose = 5;

    // types of temp listeners
    internal const string XmlTempListenerType = "XML";
    internal const string TextTempListenerType = "Text";

    /// <summary>
    /// Returns common ADF DI logger.
    /// </summary>
    public static Logger CommonLogger
    {
      get
      {
        // This is double-checked locking. The inner check keeps two threads that both saw null
        // from each creating a logger, and the volatile field makes the published instance visible
        // to other threads.
        if (null == s_commonLogger)
        {
          lock (s_commonLoggerLock)
          {
            if (null == s_commonLogger)
            {
              s_commonLogger = new Logger(CommonLoggerName);
            }
          }
        }
        return s_commonLogger;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Logger"/> class.
    /// </summary>
    /// <param name="sourceName">logger source name</param>
    public Logger(String sourceName)
    {
      // The constructor does not throw when trace setup fails. InitTraceSource leaves
      // m_traceSource null, and IsValid then turns every member into a no-op.
      InitTraceSource(sourceName);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Logger"/> class.
    /// </summary>
    /// <param name="type">type for which to create a logger</param>
    [Obsolete("use Logger (string sourceName) instead", false)]
    public Logger(Type type) :
      this(type.FullName)
    {
    }

    /// <summary>
    /// Name of the source used for the logger. If none was provided - empty string is returned.
    /// </summary>
    public String Name
    {
      get
      {
        if (!IsValid)
        {
          return String.Empty;
        }
        return m_traceSource.Name;
      }
    }

    /// <summary>
    /// Logs critical event.
    /// </summary>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogCritical(String msgText, params Object[] args)
    {
      LogCritical(null, msgText, args);
    }

    /// <summary>
    /// Logs critical event.
    /// </summary>
    /// <param name="ex">excepton, can be null</param>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogCritical(Exception ex, String msgText, params Object[] args)
    {
      Log(TraceEventType.Critical, EventIdCritical, ex, msgText, true, args);
    }

    /// <summary>
    /// Logs error event.
    /// </summary>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogError(String msgText, params Object[] args)
    {
      LogError(null, msgText, args);
    }

    /// <summary>
    /// Logs error event.
    /// </summary>
    /// <param name="ex">excepton, can be null</param>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogError(Exception ex, String msgText, params Object[] args)
    {
      Log(TraceEventType.Error, EventIdError, ex, msgText, true, args);
    }

    /// <summary>
    /// Logs warning event.
    /// </summary>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogWarning(String msgText, params Object[] args)
    {
      LogWarning(null, msgText, args);
    }

    /// <summary>
    /// Logs warning event.
    /// </summary>
    /// <param name="ex">excepton, can be null</param>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogWarning(Exception ex, String msgText, params Object[] args)
    {
      // Warning and information entries pass false for showStack, so they include exception stacks
      // only when the logger is verbose. Critical, error and verbose entries always include them.
      Log(TraceEventType.Warning, EventIdWarning, ex, msgText, false, args);
    }

    /// <summary>
    /// Logs info event.
    /// </summary>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogInfo(String msgText, params Object[] args)
    {
      LogInfo(null, msgText, args);
    }

    /// <summary>
    /// Logs info event.
    /// </summary>
    /// <param name="ex">excepton, can be null</param>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogInfo(Exception ex, String msgText, params Object[] args)
    {
      Log(TraceEventType.Information, EventIdInfo, ex, msgText, false, args);
    }

    /// <summary>
    /// Logs verbose event.
    /// </summary>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogVerbose(String msgText, params Object[] args)
    {
      LogVerbose(null, msgText, args);
    }

    /// <summary>
    /// Logs verbose event.
    /// </summary>
    /// <param name="ex">excepton, can be null</param>
    /// <param name="msgText">message to log</param>
    /// <param name="args">message arguments</param>
    public void LogVerbose(Exception ex, String msgText, params Object[] args)
    {
      Log(TraceEventType.Verbose, EventIdVerbose, ex, msgText, true, args);
    }

    /// <summary>
    /// Enable shows logging output in a Console window.
    /// </summary>
    public void EnableConsoleListener()
    {
      if (!IsValid)
      {
        return;
      }
      // The console is only enabled when logging is already on or when at most one listener
      // exists. A source that is Off but has several listeners is left as it is.
      if (m_traceSource.Switch.Level == SourceLevels.Off && m_traceSource.Listeners.Count > 1)
      {
        // console is not used.
        return;
      }

      // ensure logging level allows us to show the output
      if (m_traceSource.Switch.Level == SourceLevels.Off)
      {
        // Off is the level a TraceSource gets when nothing configures it. Raising it to
        // Information lets information and higher events reach the console, while any level
        // already set, even Critical, is kept.
        m_traceSource.Switch.Level = SourceLevels.Information;
      }

      // add new undecorated console listener
      UndecoratedConsoleTraceListener consoleListener = new UndecoratedConsoleTraceListener();
      m_traceSource.Listeners.Add(consoleListener);
    }

    /// <summary>
    /// Returns true if logger would log a message at 'LogError' level.
    /// </summary>
    public bool IsError
    {
      get
      {
        // ShouldTrace compares the event type with the switch level. For example, at level
        // Warning, IsError and IsWarning are true and IsInfo is false, so callers can skip
        // building arguments that would be dropped.
        return IsValid && m_traceSource.Switch.ShouldTrace(TraceEventType.Error);
      }
    }

    /// <summary>
    /// Returns true if logger would log a message at 'LogWarning' level.
    /// </summary>
    public bool IsWarning
    {
      get
      {
        return IsValid && m_traceSource.Switch.ShouldTrace(TraceEventType.Warning);
      }
    }

    /// <summary>
    /// Returns true if logger would log a message at 'LogInfo' level.
    /// </summary>
    public bool IsInfo
    {
      get
      {
        return IsValid && m_traceSource.Switch.ShouldTrace(TraceEventType.Information);
      }
    }

    /// <summary>
    /// Returns true if logger would log a message at 'LogVerbose' level.
    /// </summary>
    public bool IsVerbose
    {
      get
      {
        return IsValid && m_traceSource.Switch.ShouldTrace(TraceEventType.Verbose);
      }
    }

    /// <summary>
    /// Returns string representation of logger (its name).
    /// </summary>
    /// <returns>logger name</returns>
    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Builds user readable exception output.
    /// </summary>
    /// <param name="ex">exception</param>
    /// <returns>exception text</returns>
    public static String UnwindException(Exception ex)
    {
      return UnwindException(ex, true);
    }

    /// <summary>
    /// Builds user readable exception output.
    /// </summary>
    /// <param name="ex">exception</param>
    /// <param name="showStack">shows the stack trace when true</param>
    /// <returns>exception text</returns>
    public static String UnwindException(Exception ex, bool showStack)
    {
      // Two builders keep the plain messages separate from the type, source and stack details. The
      // details are only appended, after a separator line, when showStack is true.
      StringBuilder resultSb = new StringBuilder();
      StringBuilder stackSb = new StringBuilder();

      while (ex != null)
      {
        resultSb.AppendLine(ex.Message);

        stackSb.Append(ex.GetType().Name + ": ");
        stackSb.AppendLine(ex.Message);
        if (!String.IsNullOrEmpty(ex.Source))
        {
          stackSb.Append("Source: ").AppendLine(ex.Source);
        }
        stackSb.AppendLine("Stack: ");
        stackSb.AppendLine(ex.StackTrace);

        // The loop walks the inner-exception chain from the outermost exception inward. For an
        // exception A wrapping B, the result lists A's message, then B's, then the details of A
        // and B separated by "Inner:".
        ex = ex.InnerException;
        if (ex != null)
        {
          stackSb.AppendLine("Inner:");
        }
      }

      if (showStack)
      {
        resultSb.AppendLine();
        resultSb.AppendLine("~~~~~~~~~~");
        resultSb.AppendLine(stackSb.ToString());
      }

      return resultSb.ToString();
    }

    #region Private methods
    /// <summary>
    /// Logs message.
    /// </summary>
    /// <param name="eventType">event type</param>
    /// <param name="eventId">event id, should be unique across whole application</param>
    /// <param name="ex">exception, can be null</param>
    /// <param name="message">message to log</param>
    /// <param name="showStack">true if exception stack, when available, is to be shown</param>
    /// <param name="messageArgs">arguments to the message</param>
    private void Log(TraceEventType eventType, int eventId, Exception ex, String message, bool showStack, params Object[] messageArgs)
    {
      if (!IsValid)
      {
        return;
      }
      if (!m_traceSource.Switch.ShouldTrace(eventType))
      {
        return;
      }

      // Verbose mode forces stacks and adds the caller prefix. For example, LogWarning(ex, "Failed
      // {0}", 3) gives "Failed 3" plus the exception messages at Warning level. At Verbose level
      // it gives "Ns.Type.Method: Failed 3" plus the messages and stacks.
      String logMessage = ConstructLogEntry(message, messageArgs, ex, (showStack || IsVerbose), IsVerbose);
      Log(eventType, eventId, logMessage);
    }

    /// <summary>
    /// Constructs log entry string
    /// </summary>
    /// <param name="message">message to log</param>
    /// <param name="messageArgs">arguments to the message</param>
    /// <param name="ex">exception, can be null</param>
    /// <param name="showStack">true if exception stack, when available, is to be shown</param>
    /// <param name="showCaller">true if log was called externally, if true - method name that triggered this logging
    /// will be discovered</param>
    /// <returns>log entry text</returns>
    private static String ConstructLogEntry(String message, Object[] messageArgs, Exception ex, bool showStack, bool showCaller)
    {
      StringBuilder resultSb = new StringBuilder();
      if (showCaller)
      {
        resultSb.Append(GetFullMethodNameForCaller()).Append(": ");
      }
      if (!String.IsNullOrEmpty(message))
      {
        // Arguments are only formatted when some are supplied, so a message with literal braces
        // and no arguments is appended as it stands.
        if (messageArgs != null && messageArgs.Length > 0)
        {
          resultSb.Append(StringHelper.SafeFormat(message, messageArgs));
        }
        else
        {
          resultSb.Append(message);
        }
      }
      if (ex != null)
      {
        // The newline only separates the exception text from a message or caller prefix written
        // before it.
        if (resultSb.Length > 0)
        {
          resultSb.AppendLine();
        }
        resultSb.AppendLine(UnwindException(ex, showStack));
      }
      return resultSb.ToString();
    }

    /// <summary>
    /// Logs given text.
    /// </summary>
    /// <param name="eventType">event type</param>
    /// <param name="eventId">event id, should be unique across whole application</param>
    /// <param name="message">message to log</param>
    private void Log(TraceEventType eventType, int eventId, String message)
    {
      // Flushing after every event pushes each entry out to the listeners' files immediately, at
      // the cost of one flush per event.
      m_traceSource.TraceEvent(eventType, eventId, message);
      m_traceSource.Flush();
      // The console window receives the same text, and only for events that already passed the
      // switch check in the caller.
      LogToConsole(eventType, eventId, message);
    }

    /// <summary>
    /// Initializes trace source
    /// </summary>
    /// <param name="sourceName">trace source name</param>
    private void InitTraceSource(String sourceName)
    {
      try
      {
        m_traceSource = new TraceSource(sourceName);

        // 'fault' the m_traceSource.Switch accessor to create the switch now so that InitializeEnvAddition can find it
        SourceSwitch traceSwitch = m_traceSource.Switch;

        InitializeEnvAddition(m_traceSource);
      }
      catch (Exception)
      {
        // Any failure while creating the source or its switch leaves the logger invalid instead of
        // throwing out of the constructor.
        m_traceSource = null;
        return;
      }
    }

    /// <summary>
    /// Initializes environment variable additions to the TraceSource
    /// </summary>
    /// <param name="ts">trace source to configure</param>
    private static void InitializeEnvAddition(TraceSource ts)
    {
      try
      {
        String logName = ts.Name;

        // The file variable is checked first, and nothing is configured from the environment
        // unless it names a file.
        String fileName = GetEnvVar(logName + EnvLoggerFileSuffix);
        if (!String.IsNullOrEmpty(fileName))
        {
          XmlWriterTraceListener traceListener = new XmlWriterTraceListener(fileName);
          ts.Listeners.Add(traceListener);

          // check for level only if file was spec'ed
          String level = GetEnvVar(logName + EnvLoggerLevelSuffix);
          // A missing or unknown level variable makes SetSwitchLevel choose Information, which
          // replaces any level the configuration had set.
          SetSwitchLevel(ts, level);
        }
      }
      catch (Exception)
      {
        // will go quiet if we can't write to the log for some reason
      }
    }

    /// <summary>
    /// Gets a value indicating the level at which this logger is to trace events.
    /// </summary>
    internal SourceLevels LogLevel
    {
      get
      {
        if (!IsValid)
        {
          return SourceLevels.Off;
        }
        return m_traceSource.Switch.Level;
      }
      set
      {
        // Setting the level on an invalid logger is silently ignored.
        if (IsValid)
        {
          m_traceSource.Switch.Level = value;
        }
      }
    }

    /// <summary>
    /// Sets trace switch level
    /// </summary>
    /// <param name="ts">trace source</param>
    /// <param name="level">level to set</param>
    private static void SetSwitchLevel(TraceSource ts, String level)
    {
      if (!String.IsNullOrEmpty(level))
      {
        // Names are matched case-insensitively against the SourceLevels names. For example,
        // "warning" gives Warning, while "debug" or an empty value falls back to Information.
        if (level.Equals(SourceLevels.Critical.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.Critical;
        }
        else if (level.Equals(SourceLevels.Error.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.Error;
        }
        else if (level.Equals(SourceLevels.Warning.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.Warning;
        }
        else if (level.Equals(SourceLevels.Information.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.Information;
        }
        else if (level.Equals(SourceLevels.Verbose.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.Verbose;
        }
        else if (level.Equals(SourceLevels.All.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.All;
        }
        else if (level.Equals(SourceLevels.Off.ToString(), StringComparison.OrdinalIgnoreCase))
        {
          ts.Switch.Level = SourceLevels.Off;
        }
        else
        {
          ts.Switch.Level = SourceLevels.Information;
        }
      }
      else
      {
        ts.Switch.Level = SourceLevels.Information;
      }
    }

    /// <summary>
    /// Finds full method name thanks to stack trace
    /// </summary>
    /// <returns>method name or "unavailable" string if none was found</returns>
    private static String GetFullMethodNameForCaller()
    {
      try
      {
        // must use 'true' to request file name details
        StackTrace stackTrace = new StackTrace(true);

        // Frames run from the innermost outward. The first frames belong to Logger itself and are
        // skipped, so the first foreign frame names the code that called the logger, for example
        // "Ns.RegistryUtils.GetRegistryValue".
        StackFrame[] stackFrames = stackTrace.GetFrames();
        foreach (StackFrame sf in stackFrames)
        {
          MethodBase method = sf.GetMethod();
          String declaringType = method.DeclaringType.FullName;

          // skip the logging wrapper types
          if (!IgnoreTypesList.Contains(declaringType))
          {
            return declaringType + '.' + method.Name;
          }
        }
      }
      catch
      {
        // swallow whatever; this is only for logging
      }

      // This fallback is also returned when every frame belongs to an ignored type or an exception
      // occurs while reading the stack.
      return "Method name not available";
    }
    #endregion // Private methods

    #region Private helper methods
    /// <summary>
    /// Gets environment variable from User or Machine levels.
    /// </summary>
    /// <param name="varName">variable name</param>
    /// <returns>value of the variable or null</returns>
    private static String GetEnvVar(String varName)
    {
      // The user value wins, and an empty user value counts as unset. On Windows, process-only
      // variables are never read, because only the User and Machine targets are queried.
      if (Environment.OSVersion.Platform == PlatformID.Unix)
      {
        // Mono keeps no user or machine environment on Unix; the process environment that the
        // user's session hands on stands for both.
        return Environment.GetEnvironmentVariable(varName);
      }
      String value = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);
      if (!String.IsNullOrEmpty(value))
      {
        return value;
      }

      return Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine);
    }
    #endregion // Private helper methods

    #region Trace listener setup
    /// <summary>
    /// Adds a temporary listener
    /// </summary>
    /// <param name="logType">the log type (currently supports "XML" or "Text")</param>
    /// <param name="logPath">the path to the log file where the log type will be written</param>
    internal void AddListener(String logType, String logPath)
    {
      // The arguments are checked before IsValid, so null arguments throw even on an invalid
      // logger.
      if (logType == null)
      {
        throw new ArgumentNullException("logType");
      }
      if (logPath == null)
      {
        throw new ArgumentNullException("logPath");
      }

      if (!IsValid)
      {
        return;
      }

      // The type is matched case-insensitively, and any unrecognised type gets a delimited text
      // listener.
      if (XmlTempListenerType.Equals(logType, StringComparison.OrdinalIgnoreCase))
      {
        XmlWriterTraceListener listener = new XmlWriterTraceListener(logPath);
        m_traceSource.Listeners.Add(listener);
      }
      else if (TextTempListenerType.Equals(logType, StringComparison.OrdinalIgnoreCase))
      {
        DelimitedListTraceListener listener = new DelimitedListTraceListener(logPath);
        m_traceSource.Listeners.Add(listener);
      }
      else
      {
        // default is Text
        DelimitedListTraceListener listener = new DelimitedListTraceListener(logPath);
        m_traceSource.Listeners.Add(listener);
      }
    }

    /// <summary>
    /// Adds a listener that receives the events of the given level and above. The source's
    /// switch is raised to that level if it is lower, and kept if it is higher.
    /// </summary>
    public void AddListener(TraceListener listener, SourceLevels level)
    {
      if (listener == null)
      {
        throw new ArgumentNullException("listener");
      }
      if (!IsValid)
      {
        return;
      }
      listener.Filter = new EventTypeFilter(level);
      m_traceSource.Listeners.Add(listener);
      m_traceSource.Switch.Level |= level;
    }
    #endregion Trace listener setup

    #region GUI Console setup
    /// <summary>
    /// Show or hide the logging console
    /// </summary>
    public void ToggleConsole()
    {
      bool lockTaken = false;
      try
      {
        // Monitor.Enter sets lockTaken only once the lock is held, so the finally block releases
        // only a lock that was actually acquired.
        System.Threading.Monitor.Enter(this, ref lockTaken);

        if (m_console == null)
        {
          ShowConsole();
        }
        else
        {
          // A toggle closes the form through Close. A window the user closes is torn down through
          // HandleFormClosed, which disposes it instead.
          CloseConsole(true);
        }
      }
      finally
      {
        if (lockTaken)
        {
          System.Threading.Monitor.Exit(this);
        }
      }
    }

    /// <summary>
    /// Close the log window
    /// </summary>
    /// <param name="closeForm">true - Call the close method on the window, false - just Dispose()</param>
    private void CloseConsole(bool closeForm)
    {
      if (m_console == null)
      {
        return;
      }

      if (closeForm)
      {
        m_console.Close();
      }
      else
      {
        m_console.Dispose();
      }

      // Clearing the field makes the next ToggleConsole call show a new window and stops
      // LogToConsole from writing to the old one.
      m_console = null;
      RaiseConsoleDisplayEvent(new LogConsoleDisplayEventArg(false));
    }

    /// <summary>
    /// Show the console window
    /// </summary>
    private void ShowConsole()
    {
      if (m_console != null)
      {
        CloseConsole(true);
      }

      m_console = new LogConsole(this);
      // Subscribing here means a window the user closes also clears m_console and raises the
      // closed event.
      m_console.FormClosed += new System.Windows.Forms.FormClosedEventHandler(HandleFormClosed);
      m_console.Show();
      RaiseConsoleDisplayEvent(new LogConsoleDisplayEventArg(true));
    }

    /// <summary>
    /// Console window has been closed so handle teardown
    /// </summary>
    private void HandleFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      SafeEventHandler.Invoke(() => { CloseConsole(false); });
    }

    /// <summary>
    /// Add a log event to the console window, if it is open
    /// </summary>
    /// <param name="eventType">event type</param>
    /// <param name="eventId">event id</param>
    /// <param name="message">message to show</param>
    private void LogToConsole(TraceEventType eventType, int eventId, String message)
    {
      if (m_console == null)
      {
        return;
      }
      m_console.WriteEvent(eventType, eventId, message);
    }
    #endregion GUI Console setup

    /// <summary>
    /// Scans the active listener collection and attempts to capture the full file path of file text trace listeners.
    /// </summary>
    /// <returns>a list of file full paths</returns>
    public List<String> GetActiveLogOutputFilePaths() {
      List<String> paths = new List<String>();
      if (!IsValid) {
        return paths;
      }
      foreach (TraceListener listener in m_traceSource.Listeners) {
        String path = null;
        // XmlWriterTraceListener and DelimitedListTraceListener derive from
        // TextWriterTraceListener. File listeners added from the environment or by AddListener are
        // therefore found through their StreamWriter's FileStream name.
        if (listener is TextWriterTraceListener) {
            TextWriterTraceListener writerListener = (TextWriterTraceListener) listener;
            TextWriter writer = writerListener.Writer;
            if (writer is StreamWriter) {
                StreamWriter streamWriter = (StreamWriter) writer;
                Stream stream = streamWriter.BaseStream;
                if (stream is FileStream) {
                    FileStream fileStream = (FileStream) stream;
                    path = fileStream.Name;
                    if (!String.IsNullOrWhiteSpace(path)) {
                        paths.Add(path);
                    }
                }
            }
        }
        // Every listener is reported at verbose level, with a null path for listeners that do not
        // write to a file.
        LogVerbose("Found TraceListener: Name={0}, Type={1}, Path={2}", listener.Name, listener.GetType(), path);
      }
      return paths;
    }

    [Conditional(CompilationSymbols.Debug)]
    private static void LogToDebug(String message, Object[] messageArgs, Exception ex)
    {
    }
      
    #region Static fields
    // Common ADF DI logger.
    private static volatile Logger s_commonLogger;
    /// <summary>
    /// This lock only guards the one-time creation of s_commonLogger.
    /// </summary>
    private static readonly Object s_commonLoggerLock = new Object();

    // list of types to ignore - these are basically context method wrappers that we don't want.
    private static readonly List<String> IgnoreTypesList = new List<String>
    {
      typeof(Logger).FullName,
      typeof(MsgUtils).FullName
    };
    #endregion
    #region Private fields
    /// <summary>
    /// This is null when the trace source could not be created. IsValid tests exactly that.
    /// </summary>
    private TraceSource m_traceSource;
    private LogConsole m_console;
    private Boolean IsValid { get { return (m_traceSource != null); } }
    #endregion // Private fields

    #region ConsoleDisplayEvent
    /// <summary>
    /// Raised when the log console is shown or closed.
    /// </summary>
    public event EventHandler<LogConsoleDisplayEventArg> ConsoleDisplayEvent;

    /// <summary>
    /// Raises the ConsoleDisplayEvent.
    /// The handler is copied first so that a concurrent unsubscription cannot null it out.
    /// </summary>
    private void RaiseConsoleDisplayEvent(LogConsoleDisplayEventArg e)
    {
      EventHandler<LogConsoleDisplayEventArg> consoleDisplayEvent = ConsoleDisplayEvent;
      if (consoleDisplayEvent != null)
      {
        consoleDisplayEvent(this, e);
      }
    }
    #endregion ConsoleDisplayEvent
  }
}
