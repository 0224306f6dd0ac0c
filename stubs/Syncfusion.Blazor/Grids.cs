// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Grids): SfGrid with columns, sorting and paging.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Grids;

/// <summary>
/// A table of the DataSource rows. A header with a Field sorts the rows when AllowSorting (ascending,
/// descending, unsorted); GridPageSettings.PageSize splits the rows into pages.
/// </summary>
public class SfGrid<TValue> : SfContainer
{
    private GridColumn? _sortColumn;
    private bool _descending;
    private int _page;

    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowResizing { get; set; }

    private void Sort(GridColumn column)
    {
        (_sortColumn, _descending) = _sortColumn != column ? (column, false) : _descending ? (null, false) : (column, true);
        _page = 0;
    }

    protected override void RenderView(RenderTreeBuilder builder)
    {
        List<GridColumn> columns = Child<GridColumns>()?.All<GridColumn>().ToList() ?? [];
        IEnumerable<TValue> rows = DataSource ?? [];
        if (_sortColumn is { Field: { } field } && columns.Contains(_sortColumn))
        {
            rows = _descending
                ? rows.OrderByDescending(row => Read(row, field), Comparer<object?>.Default)
                : rows.OrderBy(row => Read(row, field), Comparer<object?>.Default);
        }
        List<TValue> list = rows.ToList();
        // Paging applies whenever a GridPageSettings child gives a PageSize above zero; otherwise
        // all rows form one page. Syncfusion's grid pages only when AllowPaging is set, and this
        // stub has no such parameter.
        int pageSize = Child<GridPageSettings>()?.PageSize is > 0 and var size ? size : Math.Max(list.Count, 1);
        int pages = Math.Max(1, (list.Count + pageSize - 1) / pageSize);
        _page = Math.Clamp(_page, 0, pages - 1);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-grid");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "e-table");
        builder.OpenElement(4, "thead");
        builder.OpenElement(5, "tr");
        foreach (GridColumn column in columns)
        {
            bool sorted = column == _sortColumn;
            builder.OpenElement(6, "th");
            builder.AddAttribute(7, "class", "e-headercell");
            builder.AddAttribute(8, "style", $"{Width(column)}text-align:{Align(column)}");
            builder.AddAttribute(9, "aria-sort", sorted ? _descending ? "descending" : "ascending" : null);
            builder.OpenElement(10, "div");
            // Resizing is left to the browser's CSS resize handle on the header box, not
            // Syncfusion's drag gripper on the column edge.
            builder.AddAttribute(11, "style", AllowResizing ? "resize:horizontal;overflow:hidden" : null);
            if (AllowSorting && column.AllowSorting && column.Field is not null)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "e-headercelldiv");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sort(column)));
                builder.AddContent(16, column.HeaderText);
                builder.AddContent(17, sorted ? _descending ? " ▼" : " ▲" : null);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(18, column.HeaderText);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "tbody");
        if (list.Count == 0)
        {
            builder.OpenElement(20, "tr");
            builder.OpenElement(21, "td");
            builder.AddAttribute(22, "class", "e-emptyrow");
            builder.AddAttribute(23, "colspan", Math.Max(columns.Count, 1));
            builder.AddContent(24, Text("Grid_EmptyRecord"));
            builder.CloseElement();
            builder.CloseElement();
        }
        foreach (TValue row in list.Skip(_page * pageSize).Take(pageSize))
        {
            builder.OpenElement(25, "tr");
            builder.AddAttribute(26, "class", "e-row");
            foreach (GridColumn column in columns)
            {
                builder.OpenElement(27, "td");
                builder.AddAttribute(28, "class", "e-rowcell");
                builder.AddAttribute(29, "style", $"text-align:{Align(column)}");
                if (column.Template is not null) builder.AddContent(30, column.Template, row!);
                else builder.AddContent(31, Convert.ToString(Read(row, column.Field), CultureInfo.CurrentCulture));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (pages > 1)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "e-pager");
            builder.AddContent(34, PageButton("Pager_PreviousPageTooltip", "‹", _page - 1, _page > 0));
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "e-pagecountmsg");
            builder.AddContent(37, string.Format(CultureInfo.CurrentCulture, Text("Pager_CurrentPageInfo"), _page + 1, pages));
            builder.CloseElement();
            builder.AddContent(38, PageButton("Pager_NextPageTooltip", "›", _page + 1, _page < pages - 1));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private RenderFragment PageButton(string key, string symbol, int page, bool enabled) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "e-pager-btn");
        builder.AddAttribute(3, "title", Text(key));
        builder.AddAttribute(4, "aria-label", Text(key));
        builder.AddAttribute(5, "disabled", !enabled);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _page = page));
        builder.AddContent(7, symbol);
        builder.CloseElement();
    };

    private static string Width(GridColumn column) => column.Width switch
    {
        null or "" => "",
        var w when w.All(char.IsDigit) => $"width:{w}px;",
        var w => $"width:{w};"
    };

    private static string Align(GridColumn column) => column.TextAlign == TextAlign.Center ? "center" : "left";
}

public class GridColumns : SfPart
{
}

/// <summary>A column: the Template renders a cell from its row, otherwise the row's Field is shown.</summary>
public class GridColumn : SfPart
{
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? HeaderText { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public TextAlign TextAlign { get; set; }
    [Parameter] public bool AllowSorting { get; set; } = true;
    [Parameter] public RenderFragment<object>? Template { get; set; }
}

public class GridPageSettings : SfPart
{
    [Parameter] public int PageSize { get; set; }
}

/// <summary>
/// Only Left and Center are defined here, while Syncfusion's TextAlign also has Right and Justify.
/// </summary>
public enum TextAlign { Left, Center }
