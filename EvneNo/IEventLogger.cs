/*
 * Logging contract with overloads for errors and for messages at a chosen trace level, optionally
 * with an explicit timestamp. Context can be passed directly or as a delegate that returns it.
 * Scope overloads accept the same inputs and return a disposable scope that is itself a logger.
 * Enabled reports whether logging is on.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace EvneNo
{
  public interface IEventLogger
  {
    void LogError(string message, params object[] args);

    void LogErrorWithContext(string message, object context, params object[] args);

    void LogError(string message, Func<object> getContext, params object[] args);

    void Log(string message, params object[] args);

    void Log(string message, TraceEventType type = TraceEventType.Verbose, params object[] args);

    void Log(string message, Func<object> getContext, TraceEventType type = TraceEventType.Verbose, params object[] args);

    void Log(DateTime timestamp, string message, Func<object> getContext, TraceEventType type = TraceEventType.Verbose, params object[] args);


    void LogWithContext(string message, object context, TraceEventType type = TraceEventType.Verbose, params object[] args);

    IEventLoggerScope Scope(string message, object context, TraceEventType eventType = TraceEventType.Verbose, params object[] args);

    IEventLoggerScope Scope(string message, Func<object> getContext, TraceEventType eventType = TraceEventType.Verbose, params object[] args);

    IEventLoggerScope Scope(string message, TraceEventType eventType = TraceEventType.Verbose, params object[] args);

    bool Enabled { get; }
  }

  /// <summary>
  /// Being both a logger and disposable, a scope can log inside a using block and ends when
  /// disposed; LogExitingScopeMessage is settable on it.
  /// </summary>
  public interface IEventLoggerScope : IEventLogger, IDisposable
  {
    bool LogExitingScopeMessage { get; set; }
  }
}
