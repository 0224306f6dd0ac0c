/*
 * Tests of the shared UI rules: the German formatting helpers, the Trend component rendered with
 * bUnit, and ThemeService over FakeJs, which records calls and the stored mode. The Trend tests
 * read the span's text and CSS classes. The theme tests count Changed events to see when the shade
 * really switches.
 */
using Bunit;
using Dalrerix.Shared;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;

namespace Dalrerix.Tests.Shared;

public class FormatTests
{
    [Fact]
    public void WritesGermanAndShowsUnknownAsDash()
    {
        var day = new DateTime(2025, 5, 6);
        // Dates are day.month.year, thousands are grouped with dots, decimals use a comma, and a
        // half rounds up: 1234.5 with no decimals gives 1.235. Units follow after a space.
        Assert.Equal("06.05.2025", Format.Day(day));
        Assert.Equal("01.04.2025 – 06.05.2025", Format.DayRange(new DateTime(2025, 4, 1), day));
        // A range without a start shows only the end day.
        Assert.Equal("06.05.2025", Format.DayRange(null, day));
        Assert.Equal("Mai 2025", Format.MonthYear(day));
        Assert.Equal("12.345,7", Format.Number(12345.67m, 1));
        Assert.Equal("1.235 kWh", Format.Kwh(1234.5m, 0));
        Assert.Equal("-1.000,50 €", Format.Euro(-1000.5m));
        Assert.Equal("25,6 %", Format.Percent(0.256m, 1));
        // Rates show two or three decimals: 0.329 keeps three, and 0.3 shows as 0,30.
        Assert.Equal("0,329 €/kWh", Format.Rate(0.329m));
        Assert.Equal("0,30 €/kWh", Format.Rate(0.3m));
        // Every helper shows a missing value as an en dash.
        Assert.All(new[] { Format.Day(null), Format.MonthYear(null), Format.Number(null, 0), Format.Kwh(null, 1),
            Format.Euro(null), Format.Percent(null, 1), Format.Rate(null) }, text => Assert.Equal("–", text));
    }
}

public class TrendTests : BunitContext
{
    /// <summary>
    /// Without Points the change is a whole percent of the previous value. With Points it is the
    /// difference in percentage points, with one decimal: 0.55 − 0.5 gives +5,0. The class is up or
    /// down depending on whether the change is good under HigherIsBetter, and flat when it rounds
    /// to zero. A tiny rise shows '+0 %', a tie shows '±0 %', and a fall uses the true minus sign.
    /// </summary>
    [Theory]
    [InlineData(110, 100, false, true, "+10 %", "up")]
    [InlineData(90, 100, false, true, "−10 %", "down")]
    [InlineData(110, 100, false, false, "+10 %", "down")]
    [InlineData(100.2, 100, false, true, "+0 %", "flat")]
    [InlineData(100, 100, false, true, "±0 %", "flat")]
    [InlineData(0.55, 0.5, true, true, "+5,0 Pkt.", "up")]
    [InlineData(0.4, 0.5, true, true, "−10,0 Pkt.", "down")]
    public void ShowsChangeAndWhetherItIsGood(double current, double previous, bool points, bool higherIsBetter, string text, string css)
    {
        var cut = Render<Trend>(p => p.Add(t => t.Current, (decimal)current).Add(t => t.Previous, (decimal)previous)
            .Add(t => t.Points, points).Add(t => t.HigherIsBetter, higherIsBetter));

        var span = cut.Find("span.trend");
        Assert.Equal(text, span.TextContent.Trim());
        Assert.Contains(css, span.ClassList);
    }

    /// <summary>
    /// Nothing renders when either value is missing, or when the previous value is zero and Points
    /// is not set.
    /// </summary>
    [Theory]
    [InlineData(5, null)]
    [InlineData(null, 5)]
    [InlineData(5, 0)]
    public void ShowsNothingWithoutComparison(int? current, int? previous)
    {
        var cut = Render<Trend>(p => p.Add(t => t.Current, current).Add(t => t.Previous, previous));
        Assert.Empty(cut.Markup.Trim());
    }

    [Fact]
    public void PointsCompareAgainstZero()
    {
        // With Points a previous value of zero still compares: 0.1 against 0 gives +10,0 points.
        var cut = Render<Trend>(p => p.Add(t => t.Current, 0.1m).Add(t => t.Previous, 0m).Add(t => t.Points, true));
        Assert.Equal("+10,0 Pkt.", cut.Find("span.trend").TextContent.Trim());
    }
}

public class ThemeServiceTests
{
    private readonly FakeJs _js = new();
    private readonly ThemeService _theme;
    private int _changed;

    public ThemeServiceTests()
    {
        _theme = new ThemeService(_js);
        // Changed is counted from construction on, so every count below is absolute.
        _theme.Changed += () => _changed++;
    }

    [Fact]
    public async Task StartsWithTheDeviceModeAndWatchesTheSystem()
    {
        // InitializeAsync reads the mode stored on the device and registers a watch on the system
        // theme through dalrerixTheme.watch.
        _js.Stored = "dark";
        await _theme.InitializeAsync();

        Assert.Equal(ThemeMode.Dark, _theme.Mode);
        Assert.True(_theme.Current.IsDark);
        Assert.Contains(_js.Calls, c => c.Identifier == "dalrerixTheme.watch");
    }

    [Fact]
    public async Task ChoosingAModeStoresItAndReportsOnlyAChangeOfShade()
    {
        await _theme.InitializeAsync();
        // Light raises no Changed, since the shade was already light. Dark then stores 'dark'
        // through dalrerixTheme.set, picks the dark chart theme and raises Changed once.
        await _theme.SetModeAsync(ThemeMode.Light);
        Assert.Equal(0, _changed);

        await _theme.SetModeAsync(ThemeMode.Dark);
        Assert.Equal(("dalrerixTheme.set", "dark"), (_js.Calls[^1].Identifier, _js.Calls[^1].Args[0]));
        Assert.Equal(ThemeMode.Dark, _theme.Mode);
        Assert.Equal(Syncfusion.Blazor.Theme.Fluent2Dark, _theme.Current.ChartTheme);
        Assert.Equal(1, _changed);

        // Back in System, 'system' is stored. With no dark system report yet the shade turns light
        // again, and Changed rises to 2.
        await _theme.SetModeAsync(ThemeMode.System);
        Assert.Equal("system", _js.Stored);
        Assert.False(_theme.Current.IsDark);
        Assert.Equal(2, _changed);
    }

    [Fact]
    public async Task FollowsTheSystemOnlyInSystemMode()
    {
        await _theme.InitializeAsync();
        // In System mode a dark report switches the shade once, and the same report again changes
        // nothing. In Light mode a report is ignored, and the count of 2 comes from the switch to
        // Light itself.
        _theme.OnSystemThemeChanged(true);
        Assert.True(_theme.Current.IsDark);
        _theme.OnSystemThemeChanged(true);
        Assert.Equal(1, _changed);

        await _theme.SetModeAsync(ThemeMode.Light);
        _theme.OnSystemThemeChanged(true);
        Assert.False(_theme.Current.IsDark);
        Assert.Equal(2, _changed);
    }
}
