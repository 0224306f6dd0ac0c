/*
 * Severity levels a client can report, serialized as their names.
 */
using System.Text.Json.Serialization;

namespace Dalrerix.Core.Diagnostics;

[JsonConverter(typeof(JsonStringEnumConverter<ClientLogLevel>))]
public enum ClientLogLevel
{
    Warning,
    Error,
    Critical
}
