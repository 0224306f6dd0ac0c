using System.Globalization;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation
{
    /// <summary>
    /// Checks a new or changed meter reading for plausibility before it is attributed to a period.
    /// </summary>
    /// <remarks>
    /// The counters must only grow along the time axis; otherwise a meter change has to be
    /// recorded first. Values are compared as effective values of the meter timeline.
    /// </remarks>
    public static class ReadingValidator
    {
        /// <summary>
        /// Validates a candidate reading against all existing readings and returns the error
        /// messages (empty when everything is plausible).
        /// </summary>
        /// <param name="candidate">
        /// The reading to validate. If its <see cref="Reading.Id"/> is set, the existing reading
        /// with this id is replaced in the check instead of being added twice.
        /// </param>
        /// <param name="existing">All existing readings of the installation.</param>
        /// <param name="meters">All meter changes of the installation, used to compute the effective counter values.</param>
        /// <param name="today">The current day – dates in the future are rejected.</param>
        public static List<string> Validate(
            Reading candidate,
            IEnumerable<Reading> existing,
            IEnumerable<Meter> meters,
            DateTime today)
        {
            var errors = new List<string>();
            // Dropping the reading with the candidate's id lets an edited reading pass the
            // duplicate-date check against its own stored version.
            var others = existing.Where(r => r.Id != candidate.Id).ToList();

            // Only the calendar day counts, so a reading taken later today is still accepted.
            if (candidate.Date.Date > today.Date)
            {
                errors.Add("Das Ablesedatum darf nicht in der Zukunft liegen.");
            }

            if (others.Any(r => r.Date.Date == candidate.Date.Date))
            {
                errors.Add($"Für den {Format(candidate.Date)} gibt es bereits eine Ablesung.");
            }

            if (candidate.GridImport < 0m || candidate.GridExport < 0m || candidate.Production < 0m)
            {
                errors.Add("Zählerstände dürfen nicht negativ sein.");
            }

            // The ordering and meter-timeline checks run only once the date and the signs are
            // valid.
            if (errors.Count > 0)
            {
                return errors;
            }

            var ordered = others.Append(candidate).OrderBy(r => r.Date).ToList();
            var timeline = MeterTimeline.Build(meters, ordered);

            var index = ordered.IndexOf(candidate);
            var previous = index > 0 ? ordered[index - 1] : null;
            var next = index < ordered.Count - 1 ? ordered[index + 1] : null;

            // Export is compared as effective timeline values so that a meter change does not look
            // like a drop. Production is compared as recorded.
            CheckOrder("Einspeisung", previous, candidate, next, timeline.EffectiveGridExport, errors);
            CheckOrder("Produktion", previous, candidate, next, r => r.Production, errors);

            // in every period the exported energy cannot exceed the produced energy
            if (errors.Count == 0)
            {
                // Both periods touching the candidate are checked. At the start or end of the
                // series one side has no neighbour and is skipped.
                foreach (var (before, after) in new[] { (previous, (Reading?)candidate), (candidate, next) })
                {
                    if (before is null || after is null)
                    {
                        continue;
                    }

                    // Example: if export rises by 12 kWh while production rises by 10 kWh in the
                    // same period, an error is reported.
                    var gridExport = timeline.EffectiveGridExport(after) - timeline.EffectiveGridExport(before);
                    var production = after.Production - before.Production;
                    if (gridExport > production)
                    {
                        errors.Add($"Zwischen {Format(before.Date)} und {Format(after.Date)} wäre die Einspeisung " +
                            $"({gridExport.ToString("N1", German)} kWh) größer als die Produktion " +
                            $"({production.ToString("N1", German)} kWh). Bitte die Zählerstände prüfen.");
                    }
                }
            }

            if (candidate.GridImport is not null)
            {
                // Import is optional, so the nearest readings that also carry an import value
                // serve as neighbours, and readings without one are skipped.
                var previousWithImport = ordered.Take(index).LastOrDefault(r => r.GridImport is not null);
                var nextWithImport = ordered.Skip(index + 1).FirstOrDefault(r => r.GridImport is not null);
                CheckOrder("Bezug", previousWithImport, candidate, nextWithImport,
                    r => timeline.EffectiveGridImport(r)!.Value, errors);
            }

            return errors;
        }

        private static void CheckOrder(
            string label,
            Reading? previous,
            Reading candidate,
            Reading? next,
            Func<Reading, decimal> value,
            List<string> errors)
        {
            var current = value(candidate);
            // Equal values are accepted. Only a strict decrease against the earlier reading or a
            // strict increase against the later one is reported.
            if (previous is not null && current < value(previous))
            {
                errors.Add($"{label} ist kleiner als bei der Ablesung vom {Format(previous.Date)}. " +
                    "Falls der Zähler getauscht wurde, bitte zuerst den Zählerwechsel erfassen.");
            }
            if (next is not null && current > value(next))
            {
                errors.Add($"{label} ist größer als bei der späteren Ablesung vom {Format(next.Date)}.");
            }
        }

        private static string Format(DateTime date) => date.ToString("dd.MM.yyyy", German);

        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
    }
}
