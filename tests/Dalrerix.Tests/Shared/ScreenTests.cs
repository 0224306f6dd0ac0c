/*
 * Screen tests with bUnit. Each test starts the shared test app, with or without demo data,
 * navigates, renders Routes, and then works the page by clicking buttons found by their text and
 * by firing change events on inputs. Open waits until no '.loading' element remains, and Sees
 * retries until a text appears, so no test depends on timing. Results are checked in the markup,
 * through core services from the same container, and through the saves and calls the Js runtime
 * records.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Dalrerix.Core.Demo;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;
using Dalrerix.Shared;
using App = Bunit.IRenderedComponent<Dalrerix.Shared.Routes>;

namespace Dalrerix.Tests.Shared;

/// <summary>Ein Test je Bildschirm: die App ab <see cref="Routes"/>, bedient wie von Hand.</summary>
public class ScreenTests : SharedApp
{
    /// <summary>
    /// Today's date in the German format, as the screens show it.
    /// </summary>
    private static readonly string Today = Format.Day(DateTime.Today);

    private NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Navigating before rendering makes Routes start at that address.
    /// </summary>
    private App Open(string url)
    {
        Nav.NavigateTo(url);
        var app = Render<Routes>();
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".loading")));
        return app;
    }

    /// <summary>
    /// When several elements match the selector and have the same trimmed text, the last one in the
    /// markup is clicked. A confirmation dialog that repeats a label is therefore hit instead of
    /// the page's own button.
    /// </summary>
    private static Task Click(App app, string text, string selector = "button") =>
        app.FindAll(selector).Last(e => e.TextContent.Trim() == text).ClickAsync(new MouseEventArgs());

    /// <summary>
    /// Fires one change event with the whole text, as when a user leaves the field.
    /// </summary>
    private static Task Type(App app, string selector, string value) =>
        app.Find(selector).ChangeAsync(new ChangeEventArgs { Value = value });

    /// <summary>
    /// Retries until the markup contains the text, because pages render again after their async
    /// loads.
    /// </summary>
    private static void Sees(App app, string text) => app.WaitForAssertion(() => Assert.Contains(text, app.Markup));

    [Fact]
    public async Task OverviewWelcomesFirstThenSumsUpTheData()
    {
        await StartAsync();
        var app = Open("/");
        // With an empty database the overview shows the welcome, and the start button leads to the
        // setup wizard.
        Sees(app, "Schön, dass du da bist.");
        await Click(app, "Einrichtung starten");
        Sees(app, "Dalrerix einrichten");

        // Die ersten Tage: noch kein Monat ist vollständig.
        var readings = Get<ReadingService>();
        // Two readings ten days apart give no complete month, so the overview shows the recorded
        // days instead of totals.
        await readings.SaveAsync(new Reading { Date = DateTime.Today.AddDays(-10), GridExport = 0, Production = 0 });
        await readings.SaveAsync(new Reading { Date = DateTime.Today, GridExport = 40, Production = 100 });
        Nav.NavigateTo("");
        Sees(app, "Tage erfasst");
        // The readings are deleted and the page left, so the demo data written next is all there
        // is, and the overview loads it afresh on return.
        foreach (var reading in await readings.GetAllAsync()) await readings.DeleteAsync(reading.Id);
        Nav.NavigateTo("setup");

        // Demo data is written straight into the database file. The expected numbers come from the
        // same CalculationService the page uses.
        await DemoData.WriteAsync(DatabasePath, DateTime.Today);
        var data = await Get<CalculationService>().GetDashboardAsync();
        Nav.NavigateTo("");
        Sees(app, "Seit Inbetriebnahme");
        Assert.Equal(Format.Euro(data.TotalBenefit), app.Find(".hero-value").TextContent);
        Assert.Equal(Format.Kwh(data.TotalProduction, 0), app.Find(".kpi-value").TextContent);
        Assert.Contains("Höchster Monatsertrag", app.Find(".records").TextContent);
        // Two charts render: the first legend contains the year of the last month, the second the
        // investment.
        Assert.Equal(2, app.FindAll(".chart-host .e-chart").Count);
        var legends = app.FindAll(".e-chart-legend").Select(l => l.TextContent).ToList();
        Assert.Contains(data.Months[^1].Year.ToString(), legends[0]);
        Assert.Contains("Investition", legends[1]);
    }

    [Fact]
    public async Task SetupWizardWritesEverythingAtTheEnd()
    {
        await StartAsync();
        var app = Open("/setup");
        // The wizard takes German input: a date a year back, '14.000' as fourteen thousand, a
        // subsidy of 1000, and the prices '32,9' and '8,2' in cents, later stored as 0.329 and
        // 0.082 euro per kWh.
        await Type(app, "#commissioning", Format.Day(DateTime.Today.AddYears(-1)));
        await Type(app, "#pv-cost", "14.000");
        await Type(app, "#subsidy", "1000");
        await Click(app, "Weiter");
        await Type(app, "#price", "32,9");
        await Type(app, "#feed-in", "8,2");
        await Click(app, "Weiter");
        Sees(app, "Dein Stromzähler");
        await Click(app, "Weiter");
        await Type(app, "#export", "4000");
        await Type(app, "#import", "1500");
        await Type(app, "#production", "9000");
        // Nothing is stored before the wizard's last step.
        Assert.Empty((await Get<SetupService>().GetStatusAsync()).Tariffs);
        await Click(app, "Weiter");
        Sees(app, "Vorschau");
        await Click(app, "Einrichtung abschließen");

        app.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));
        var status = await Get<SetupService>().GetStatusAsync();
        // Finishing returns to the overview and writes two readings, one tariff and one meter. The
        // investments net to 13000 from the 14000 cost and the 1000 subsidy.
        Assert.Equal(2, status.ReadingCount);
        Assert.Equal((0.329m, 0.082m), (status.Tariffs.Single().ElectricityPrice, status.Tariffs.Single().FeedInTariff));
        Assert.Single(status.Meters);
        Assert.Equal(13000m, status.Investments.Sum(i => i.Amount));
    }

    [Fact]
    public async Task ReadingsListsAndDeletesAfterConfirming()
    {
        await StartAsync(demo: true);
        var count = (await Get<ReadingService>().GetAllAsync()).Count;
        var app = Open("/readings");
        Sees(app, $"{count} Ablesungen seit");

        // The task of the delete click completes only after the confirmation is answered, so it is
        // started here and awaited after the confirm button is pressed.
        var deleting = app.FindAll("button[title=Löschen]")[0].ClickAsync(new MouseEventArgs());
        Sees(app, "Ablesung löschen?");
        await Click(app, "Löschen");
        await deleting;

        Sees(app, $"{count - 1} Ablesungen seit");
        Sees(app, "gelöscht.");
        // The service confirms that the list and the database each lost one reading.
        Assert.Equal(count - 1, (await Get<ReadingService>().GetAllAsync()).Count);
    }

    [Fact]
    public async Task ReadingFormRejectsWithGermanMessagesAndSavesAGoodOne()
    {
        await StartAsync(demo: true);
        var last = (await Get<ReadingService>().GetAllAsync())[^1];
        var app = Open("/readings/new");
        // Saving an empty form shows the message asking for at least export and production. The
        // form also names the date of the previous reading.
        await Click(app, "Speichern");
        Sees(app, "Bitte mindestens Einspeisung und Produktion eintragen.");

        Sees(app, "Vorherige Ablesung vom " + Format.Day(last.Date));
        // Values above the last reading (export + 50, production + 120) are still refused with a
        // German message when the date is tomorrow, and the newest reading stays the same.
        await Type(app, "#date", Format.Day(DateTime.Today.AddDays(1)));
        await Type(app, "#export", (last.GridExport + 50).ToString());
        await Type(app, "#production", (last.Production + 120).ToString());
        await Click(app, "Speichern");
        Sees(app, "Das Ablesedatum darf nicht in der Zukunft liegen.");
        Assert.Equal(last.Id, (await Get<ReadingService>().GetAllAsync())[^1].Id);

        // With today's date the same values save, the page returns to the list, and today's entry
        // is on top.
        await Type(app, "#date", Today);
        await Click(app, "Speichern");
        app.WaitForAssertion(() => Assert.Equal("http://localhost/readings", Nav.Uri));
        app.WaitForAssertion(() => Assert.Equal(Today, app.Find(".list-item .list-title").TextContent.Trim()));
        Assert.Equal(last.Production + 120, (await Get<ReadingService>().GetAllAsync())[^1].Production);
    }

    [Fact]
    public async Task AnalysisShowsTwelveMonthsOrAll()
    {
        await StartAsync(demo: true);
        var data = await Get<CalculationService>().GetDashboardAsync();
        // The label of the first month, as German 'MMM yy', is missing from the default
        // twelve-month view. It appears after choosing Gesamt, whose button then carries the
        // primary style.
        var first = data.Months[0].Start.ToString("MMM yy", Format.German);
        var app = Open("/analysis");
        Sees(app, "Energie je Monat");
        Sees(app, "Jahresvergleich");
        Assert.DoesNotContain(first, app.Markup);

        await Click(app, "Gesamt");
        Sees(app, first);
        Assert.Contains("e-primary", app.FindAll("button").Single(b => b.TextContent == "Gesamt").ClassName);
    }

    [Fact]
    public async Task InvestmentAddedInTheDialogIsListedAndCounted()
    {
        await StartAsync();
        var app = Open("/investments");
        Sees(app, "Noch keine Positionen");
        await Click(app, "Position hinzufügen");
        Sees(app, "Neue Position");
        // The dialog fields are found by placeholder, select and inputmode. Category value '2' is
        // expected to become Battery, and '1.299,50' is expected to become 1299.5.
        await Type(app, ".e-dialog input[placeholder^='z. B.']", "Wallbox");
        await app.Find(".e-dialog select").ChangeAsync(new ChangeEventArgs { Value = "2" });
        await Type(app, ".e-dialog input[inputmode=decimal]", "1.299,50");
        await Click(app, "Speichern");

        Sees(app, "„Wallbox“ gespeichert.");
        Assert.Equal("1.299,50 €", app.Find(".summary-total").TextContent);
        Assert.Contains("Wallbox", app.Find(".list").TextContent);
        var saved = (await Get<InvestmentService>().GetAllAsync()).Single();
        Assert.Equal((InvestmentCategory.Battery, 1299.5m), (saved.Category, saved.Amount));
    }

    [Fact]
    public async Task TariffsAreAddedAndDeleted()
    {
        await StartAsync();
        var app = Open("/settings");
        Sees(app, "Noch kein Tarif hinterlegt");
        await Click(app, "Neuer Tarif");
        // Inputs 1 to 3 take price, feed-in tariff and provider. Input 0 is left untouched, and
        // the listed tariff is expected to start today.
        var inputs = app.FindAll(".e-dialog input");
        await inputs[1].ChangeAsync(new ChangeEventArgs { Value = "0,329" });
        await app.FindAll(".e-dialog input")[2].ChangeAsync(new ChangeEventArgs { Value = "0,082" });
        await app.FindAll(".e-dialog input")[3].ChangeAsync(new ChangeEventArgs { Value = "Stadtwerke" });
        await Click(app, "Speichern");

        Sees(app, "aktuell");
        var item = app.Find(".list-item");
        Assert.Contains("ab " + Today, item.TextContent);
        Assert.Contains("0,329 €/kWh", item.TextContent);
        Assert.Contains("Vergütung 0,082 €/kWh · Stadtwerke", item.TextContent);

        // Clicking the item opens the editor. Its Löschen asks for confirmation, and the
        // confirmation's own Löschen is clicked before the first click's task is awaited.
        await item.ClickAsync(new MouseEventArgs());
        Sees(app, "Tarif bearbeiten");
        var deleting = Click(app, "Löschen");
        Sees(app, "Tarif löschen?");
        await Click(app, "Löschen");
        await deleting;
        Sees(app, "Noch kein Tarif hinterlegt");
        Assert.Empty(await Get<TariffService>().GetAllAsync());
    }

    [Fact]
    public async Task MeterChangeWizardAddsTheSecondMeterAndUndoRemovesIt()
    {
        // The demo data has one active meter. The three wizard steps keep their defaults except
        // the new meter's name.
        await StartAsync(demo: true);
        var app = Open("/settings?tab=zaehler");
        Sees(app, "aktiv");
        await Click(app, "Zählerwechsel erfassen");
        Sees(app, "Schritt 1 von 3");
        await Click(app, "Weiter");
        await Type(app, ".e-dialog input", "Neuer Zähler");
        await Click(app, "Weiter");
        Sees(app, "Bitte prüfen");
        await Click(app, "Zählerwechsel speichern");

        Sees(app, $"Zählerwechsel zum {Today} gespeichert.");
        var meters = await Get<MeterService>().GetAllAsync();
        Assert.Equal(["Zweirichtungszähler", "Neuer Zähler"], meters.Select(m => m.Name));
        // The new meter starts today, and the old meter's final export equals the grid export of
        // the newest reading.
        Assert.Equal((DateTime.Today, meters[0].FinalGridExport), (meters[1].InstalledDate, (await Get<ReadingService>().GetAllAsync())[^1].GridExport));
        await Click(app, "Zählerwechsel erfassen");
        // Reopening the wizard treats the newly added meter as the old one.
        app.WaitForAssertion(() => Assert.Equal("Alter Zähler: Neuer Zähler", app.Find(".e-dialog p.muted").TextContent.Trim()));

        // Undo asks for confirmation naming the meter it removes, and afterwards only one meter is
        // left.
        var undoing = Click(app, "Letzten Wechsel rückgängig");
        Sees(app, "Der Zähler „Neuer Zähler“ wird entfernt.");
        await Click(app, "Rückgängig");
        await undoing;
        Sees(app, "Zählerwechsel rückgängig gemacht.");
        Assert.Single(await Get<MeterService>().GetAllAsync());
    }

    [Fact]
    public async Task BackupIsSavedAndAPickedBackupReplacesTheData()
    {
        await StartAsync(demo: true);
        var app = Open("/settings?tab=daten");
        Assert.Equal("Datei auswählen …", app.Find(".e-upload label").TextContent.Trim());
        // Both exports go through the recorded JS save under names with today's date. The Excel
        // bytes are kept for the import.
        await Click(app, "Excel-Backup");
        var backup = Js.Saved[$"Dalrerix_{DateTime.Today:yyyy-MM-dd}.xlsx"];
        await Click(app, "CSV-Auswertung");
        Assert.Contains($"Dalrerix-Auswertung_{DateTime.Today:yyyy-MM-dd}.csv", Js.Saved.Keys);

        // One investment is deleted so the import has to bring it back. The reading count is
        // expected in the preview.
        var investments = await Get<InvestmentService>().GetAllAsync();
        await Get<InvestmentService>().DeleteAsync(investments[0].Id);
        var readings = (await Get<ReadingService>().GetAllAsync()).Count;

        // The saved backup is uploaded through the page's InputFile component.
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(backup, "Dalrerix.xlsx"));
        Sees(app, "Vorschau: ");
        Assert.Contains($"{readings} (", app.Find(".reference").TextContent);
        Sees(app, "Der Import ersetzt alle vorhandenen Daten.");
        await Click(app, "Daten ersetzen");

        // Replacing the data returns to the overview, with investments and readings as they were
        // in the backup.
        app.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));
        Assert.Equal(investments.Count, (await Get<InvestmentService>().GetAllAsync()).Count);
        Assert.Equal(readings, (await Get<ReadingService>().GetAllAsync()).Count);
    }

    [Fact]
    public async Task ChoosingDarkStoresItOnTheDevice()
    {
        await StartAsync();
        var app = Open("/settings?tab=darstellung");
        // Picking Dark calls dalrerixTheme.set with 'dark', stores it on the device and marks the
        // 'Dunkel' option as selected.
        await app.Find("input[value=Dark]").ChangeAsync(new ChangeEventArgs { Value = "Dark" });

        Assert.Contains(Js.Calls, c => c.Identifier == "dalrerixTheme.set" && (string?)c.Args[0] == "dark");
        Assert.Equal("dark", Js.Stored);
        Assert.Contains("Dunkel", app.Find(".theme-option.selected").TextContent);
    }

    [Theory]
    [InlineData("/gibt-es-nicht")]
    [InlineData("/not-found")]
    public async Task UnknownAddressesShowTheNotFoundPageInTheLayout(string url)
    {
        // Both an unknown path and the explicit not-found path show the not-found text inside the
        // normal layout, sidebar included.
        await StartAsync();
        var app = Open(url);
        Sees(app, "Seite nicht gefunden");
        Assert.NotNull(app.Find(".shell .sidebar"));
    }
}
