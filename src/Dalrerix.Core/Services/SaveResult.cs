/*
 * Outcome of a service call: an empty error list means success, otherwise it holds the messages to
 * show.
 */
namespace Dalrerix.Core.Services;

/// <summary>Ergebnis einer Service-Operation mit optionalen Fehlermeldungen.</summary>
public sealed record SaveResult(IReadOnlyList<string> Errors)
{
    public static SaveResult Ok { get; } = new([]);

    public static SaveResult Fail(params string[] errors) => new(errors);

    public bool Success => Errors.Count == 0;
}
