/*
 * Receives log entries from code that logs normally and forwards some of them to
 * ErrorReporter.Report. Each logger gets a minimum level from its category name, drops anything
 * below it, and keeps the formatted message unless that message is empty or just repeats the
 * exception text. It then maps the log level to a client level.
 */
using Microsoft.Extensions.Logging;
using Dalrerix.Core.Diagnostics;

namespace Dalrerix.Shared.Diagnostics;

/// <summary>
/// Passes warnings and errors from code that uses the logger normally to
/// <see cref="ErrorReporter"/>.
/// </summary>
public sealed class ErrorReportingLoggerProvider : ILoggerProvider
{
    private readonly ErrorReporter reporter;

    public ErrorReportingLoggerProvider(ErrorReporter reporter) => this.reporter = reporter;

    /// <summary>
    /// Each category gets a new logger, and every logger forwards to the one shared reporter.
    /// </summary>
    public ILogger CreateLogger(string categoryName) =>
        new ErrorReportingLogger(categoryName, reporter);

    public void Dispose()
    {
    }

    /// <summary>
    /// Prefixes are matched ordinally, so case counts. "System.Net.Http.HttpClient" gets None and
    /// sends nothing, "Dalrerix.Shared.Pages" gets Warning, and "Microsoft.AspNetCore" gets Error.
    /// </summary>
    internal static LogLevel MinimumLevel(string category) =>
        category.StartsWith("System.Net.Http", StringComparison.Ordinal)
            ? LogLevel.None
            : category.StartsWith("Dalrerix", StringComparison.Ordinal)
                ? LogLevel.Warning
                : LogLevel.Error;

    private sealed class ErrorReportingLogger(string category, ErrorReporter reporter) : ILogger
    {
        private readonly LogLevel _minimum = MinimumLevel(category);

        public IDisposable? BeginScope<TState>(TState state)
            where TState : notnull => null;

        /// <summary>
        /// Excluding None matters: with a None minimum, the level None would otherwise still pass
        /// the comparison.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) =>
            logLevel != LogLevel.None && logLevel >= _minimum;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
                                Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            string message = formatter(state, exception);
            // The reporter sends the exception's ToString as a separate field. Swapping in
            // exception.Message stops the stack trace from being sent twice.
            if (exception is not null && (string.IsNullOrWhiteSpace(message) ||
                                          message == exception.ToString()))
                message = exception.Message;

            // Only Warning, Error and Critical get past IsEnabled, so the fallback arm in practice
            // handles Error.
            ClientLogLevel level = logLevel switch
            {
                LogLevel.Warning => ClientLogLevel.Warning,
                LogLevel.Critical => ClientLogLevel.Critical,
                _ => ClientLogLevel.Error,
            };
            reporter.Report(level, category, message, exception);
        }
    }
}
