using Dalrerix.Core.Calculation;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Dalrerix.Core.Services;

/// <summary>
/// Der Plan, der am Ende der Ersteinrichtung in die Datenbank geschrieben wird.
/// Er wird als Ganzes gebaut, geprüft und im Zusammenhang gespeichert.
/// </summary>
public sealed record SetupPlan(
	IReadOnlyList<Investment> Investments,
	Tariff? Tariff,
	Meter? Meter,
	IReadOnlyList<Reading> Readings)
{
	/// <summary>
	/// Der erste Stand der Anlage.
	/// </summary>
	public Reading? StartReading =>
		Readings.Count == 2 ? Readings[0] : null;

	/// <summary>Der jüngste Stand zum Zeitpunkt der Einrichtung.</summary>
	public Reading? CurrentReading =>
		Readings.Count > 0 ? Readings[^1] : null;
}

/// <summary>
/// Prüfung und Vorschau der Ersteinrichtung. Gibt neben den Fehlern die laut Angaben berechneten
/// Kennzahlen zurück.
/// </summary>
public sealed record SetupEvaluation(SetupPlan Plan, IReadOnlyList<string> Errors, DashboardData Preview)
{
	public bool IsValid => Errors.Count == 0;
}

public sealed class SetupService(IDbContextFactory<AppDbContext> dbFactory, TimeProvider clock)
{
	/// <summary>
	/// Die Notiz auf dem ersten Stand. Daran erkennt die Prüfung ihn wieder.
	/// </summary>
	public const string StartReadingNote = "Inbetriebnahme";

	/// <summary>
	/// Ob Dalrerix schon eingerichtet ist. Existiert schon eine Ablesung, verweigert der
	/// Assistent die Einrichtung.
	/// </summary>
	public async Task<SetupStatus> GetStatusAsync()
	{
		await using var db = await dbFactory.CreateDbContextAsync();
		return await LoadStatusAsync(db);
	}

	/// <summary>Errechnet den Plan aus den Angaben der Oberfläche und prüft ihn.</summary>
	public async Task<SetupEvaluation> EvaluateAsync(SetupInput input)
	{
		await using var db = await dbFactory.CreateDbContextAsync();
		return Evaluate(input, await LoadStatusAsync(db), Today);
	}

	/// <summary>Prüft die Angaben der Ersteinrichtung und legt danach die Anlage an.</summary>
	public async Task<SaveResult> ApplyAsync(SetupInput input)
	{
		await using var db = await dbFactory.CreateDbContextAsync();
		var status = await LoadStatusAsync(db);
		var (plan, problems, _) = Evaluate(input, status, Today);

		if (problems.Count > 0)
		{
			return new SaveResult(problems);
		}

		db.Investments.AddRange(plan.Investments);

		if (plan.Tariff is { } tariff)
		{
			db.Tariffs.Add(tariff);
		}

		if (plan.Meter is { } meter)
		{
			// BuildPlan only yields a meter when at most one exists, so this branch always updates
			// that single meter by the id the plan reused.
			if (status.Meters.Count == 0)
			{
				db.Meters.Add(meter);
			}
			else
			{
				// Der Status wurde ohne Nachverfolgung gelesen: den vorhandenen Zähler über diesen
				// Kontext laden und seine Werte übernehmen.
				var existing = await db.Meters.FirstAsync(m => m.Id == meter.Id);
				existing.Name = meter.Name;
				existing.MeterNumber = meter.MeterNumber;
				existing.InstalledDate = meter.InstalledDate;
				existing.InitialGridImport = meter.InitialGridImport;
				existing.InitialGridExport = meter.InitialGridExport;
			}
		}

		db.Readings.AddRange(plan.Readings);
		// A single SaveChangesAsync stores investments, tariff, meter and readings together.
		await db.SaveChangesAsync();
		return SaveResult.Ok;
	}

	/// <summary>
	/// Errechnet aus den Angaben den Plan. Liegt die Inbetriebnahme vor der Ablesung oder gibt es
	/// keine Ablesung, wird am Tag der Inbetriebnahme ein erster Stand mit den Anfangswerten geschrieben.
	/// </summary>
	public static SetupPlan BuildPlan(SetupInput input, SetupStatus status, DateTime today)
	{
		// With no commissioning date, the first day is the reading date if there is a reading,
		// otherwise today. For example, no commissioning date and a reading on 10.03. gives 10.03.
		DateTime? commissioned = input.CommissioningDate?.Date;
		var asOf = (input.ReadingDate ?? today).Date;
		var first = commissioned ?? (input.HasReading ? asOf : today.Date);

		var investments = new List<Investment>();
		var setupCostDate = commissioned ?? today.Date;

		if (input.PvSystemCost is > 0)
		{
			investments.Add(new Investment { Name = "PV-Anlage", Amount = input.PvSystemCost.Value, Date = setupCostDate, Category = InvestmentCategory.PvSystem });
		}
		if (input.BatteryCost is > 0)
		{
			investments.Add(new Investment { Name = "Batteriespeicher", Amount = input.BatteryCost.Value, Date = setupCostDate, Category = InvestmentCategory.Battery });
		}
		if (input.Subsidy is > 0)
		{
			// Stored as a negative amount so that summing the investments deducts the subsidy.
			investments.Add(new Investment { Name = "Förderung", Amount = -input.Subsidy.Value, Date = setupCostDate, Category = InvestmentCategory.Subsidy });
		}

		Tariff? tariff = null;
		if (input.HasTariff)
		{
			tariff = new Tariff
			{
				ValidFrom = first,
				ElectricityPrice = input.ElectricityPrice ?? 0,
				FeedInTariff = input.FeedInTariff ?? 0,
				ProviderName = string.IsNullOrWhiteSpace(input.ProviderName) ? null : input.ProviderName.Trim(),
			};
		}

		var readings = new List<Reading>();
		// Reused for the meter's initial export so that the start reading and the meter agree.
		var export = input.InitialGridExport ?? 0;

		// Der erste Stand der Anlage am Tag der Inbetriebnahme.
		if (commissioned is { } started && (!input.HasReading || started < asOf))
		{
			readings.Add(new Reading
			{
				Date = started,
				GridImport = input.InitialGridImport,
				GridExport = export,
				Production = 0,
				Notes = StartReadingNote,
			});
		}

		if (input.HasReading)
		{
			readings.Add(new Reading
			{
				Date = asOf,
				GridImport = input.GridImport,
				GridExport = input.GridExport ?? 0,
				Production = input.Production ?? 0,
			});
		}

		Meter? meter = null;

		// With two or more existing meters the plan holds no meter, and validation checks against
		// all stored meters instead.
		if (status.Meters.Count <= 1)
		{
			var existing = status.Meters.FirstOrDefault();

			meter = new Meter
			{
				Id = existing?.Id ?? Guid.NewGuid(),
				Name = !string.IsNullOrWhiteSpace(input.MeterName)
					? input.MeterName.Trim()
					: existing?.Name ?? "Zweirichtungszähler",
				MeterNumber = string.IsNullOrWhiteSpace(input.MeterNumber)
					? existing?.MeterNumber
					: input.MeterNumber.Trim(),
				InstalledDate = readings.Count > 0 ? readings[0].Date : existing?.InstalledDate ?? first,
				// Mit Inbetriebnahme gelten die angegebenen Anfangswerte, sonst die des vorhandenen Zählers.
				InitialGridImport = commissioned.HasValue ? input.InitialGridImport ?? 0 : existing?.InitialGridImport ?? 0,
				InitialGridExport = commissioned.HasValue ? export : existing?.InitialGridExport ?? 0,
			};
		}

		return new SetupPlan(investments, tariff, meter, readings);
	}

	/// <summary>
	/// Errechnet den Plan, prüft die Angaben und berechnet die Vorschau.
	/// </summary>
	public static SetupEvaluation Evaluate(SetupInput input, SetupStatus status, DateTime today)
	{
		var plan = BuildPlan(input, status, today);
		var errors = Validate(input, plan, status, today);

		// Der bearbeitete Zähler tritt an die Stelle seines Originals – die Vorschau zählt mit,
		// was wir schreiben wollen.
		var meters = plan.Meter is { } edited
			? status.Meters.Where(m => m.Id != edited.Id).Append(edited).ToList()
			: [.. status.Meters];

		// Der vorgesehene erste Tarif kommt dazu, sofern wir einen anlegen würden.
		var tariffs = plan.Tariff is { } proposed
			? status.Tariffs.Append(proposed).ToList()
			: [.. status.Tariffs];

		var preview = DashboardCalculator.Build(
			PvCalculator.Calculate(plan.Readings, meters, tariffs),
			status.Investments.Concat(plan.Investments));

		return new SetupEvaluation(plan, errors, preview);
	}

	/// <summary>
	/// Die geschriebenen Zählerstände durchlaufen dieselbe Plausibilitätsprüfung wie bei der
	/// Datenerfassung.
	/// </summary>
	private static List<string> Validate(SetupInput input, SetupPlan plan, SetupStatus status, DateTime today)
	{
		var problems = new List<string>();

		// Once readings exist, no other check runs and only this message is returned.
		if (status.HasReadings)
		{
			problems.Add("Dalrerix ist bereits eingerichtet – es gibt schon Ablesungen. Neue Werte erfasst du unter Ablesungen und Einstellungen.");
			return problems;
		}

		// A missing date compares as false here, so it passes this check.
		if (input.CommissioningDate?.Date > today.Date)
		{
			problems.Add("Die Inbetriebnahme darf nicht in der Zukunft liegen.");
		}

		// Empty amounts compare as false and are not reported.
		if (input.PvSystemCost < 0 || input.BatteryCost < 0 || input.Subsidy < 0)
		{
			problems.Add("Beträge bitte ohne Minuszeichen eintragen – die Förderung wird automatisch abgezogen.");
		}

		if (plan.Tariff is { } tariff)
		{
			if (tariff.ElectricityPrice < 0 || tariff.FeedInTariff < 0)
			{
				problems.Add("Preise dürfen nicht negativ sein.");
			}
			// Ein Rohpreis wie 0,33 liegt unter diesem Wert – anders als ein Preis in Cent.
			else if (tariff.ElectricityPrice > 5 || tariff.FeedInTariff > 5)
			{
				problems.Add("Strompreis und Vergütung bitte in Cent pro kWh eintragen (z. B. 32,9 ct).");
			}

			// Only the calendar day is compared, because two tariffs on the same day would
			// collide.
			if (status.Tariffs.Any(t => t.ValidFrom.Date == tariff.ValidFrom.Date))
			{
				problems.Add($"Für den {Format(tariff.ValidFrom)} ist bereits ein Tarif hinterlegt.");
			}
		}

		if (input.HasReading)
		{
			if (input.GridExport is null || input.Production is null)
			{
				problems.Add("Bitte bei der Ablesung mindestens Einspeisung (2.8.0) und Produktion eintragen.");
			}

			if (input.CommissioningDate is { } started && input.ReadingDate is { } asOf
				&& asOf.Date < started.Date)
			{
				problems.Add($"Die Ablesung muss am oder nach der Inbetriebnahme ({Format(started)}) liegen.");
			}
		}

		if (input.InitialGridImport < 0 || input.InitialGridExport < 0)
		{
			problems.Add("Zählerstände dürfen nicht negativ sein.");
		}

		// The plausibility check below only runs once the basic inputs are sound.
		if (problems.Count > 0)
		{
			return problems;
		}

		List<Meter> meters =
			plan.Meter is { } selected ? [selected] : [.. status.Meters];

		var prepared = new List<Reading>();

		// Each reading is checked against the ones before it, so the actual reading is validated
		// against the start reading.
		foreach (var reading in plan.Readings)
		{
			// Den ersten Stand der Anlage erkennen wir an seiner Notiz wieder.
			var asFirst = reading.Notes == StartReadingNote;

			foreach (var problem in ReadingValidator.Validate(reading, prepared, meters, today))
			{
				problems.Add(asFirst ? $"Stand bei Inbetriebnahme: {problem}" : problem);
			}

			prepared.Add(reading);
		}

		// The same problem can be reported for both readings; it is listed only once.
		return problems.Distinct().ToList();
	}

	private static async Task<SetupStatus> LoadStatusAsync(AppDbContext db)
	{
		// Only the count is needed to tell whether setup has already happened.
		var readings = await db.Readings.CountAsync();
		// These lists are read without tracking; ApplyAsync reloads the meter before changing it.
		var tariffs = await db.Tariffs.AsNoTracking().OrderBy(t => t.ValidFrom).ToListAsync();
		var meters = await db.Meters.AsNoTracking().OrderBy(m => m.InstalledDate).ToListAsync();
		var investments = await db.Investments.AsNoTracking().OrderBy(i => i.Date).ToListAsync();

		return new SetupStatus(readings, tariffs, meters, investments);
	}

	/// <summary>
	/// This comes from the injected TimeProvider, so "today" can be fixed from outside.
	/// </summary>
	private DateTime Today => clock.GetLocalNow().Date;

	private static readonly System.Globalization.CultureInfo German = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
	private static string Format(DateTime date) => date.ToString("dd.MM.yyyy", German);
}
