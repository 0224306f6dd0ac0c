using System;

namespace Dalrerix.Core.Diagnostics
{
    // One captured problem: timestamp, level, category and message, extended
    // with Exception, Page and Count.
    public sealed record ClientLogEntry(
        DateTimeOffset Timestamp,
        ClientLogLevel Level,
        string Category,
        string Message,
        string? ExceptionType = null,
        string? Exception = null,   // the head of ToString(), stack trace included
        string? Page = null,        // current navigation route, if any
        int Count = 1);             // how many identical captures this one stands for
}
