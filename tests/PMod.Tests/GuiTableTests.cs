/*
 * Tests GuiTable by hosting it in a MonoBehaviour whose OnGUI forwards to the table, feeding mouse
 * input through InputQueue and stepping EngineLoop frames. The constructor builds a 200 by 80 px
 * table with Name and Time columns and rows b/30, c/10, a/20. Clicks and hovers are aimed by
 * pixel: y 0–20 is the header, x 0–100 the Name column and x 100–200 the Time column. Results are
 * read from row order, the selection callbacks and the GUIRecorder draw records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PMod.UI;
using UnityEngine;
using Xunit;

public class GuiTableTests : IDisposable {
    private class TableHost : MonoBehaviour {
        public GuiTable table;
        private void OnGUI() => table.OnGUI();
    }

    /// <summary>
    /// Each row gets a fresh id. Time keeps its int next to its text, and the expected orders are
    /// numeric.
    /// </summary>
    private static TableRow Row(string name, int time) => new TableRow {
        id = Guid.NewGuid(),
        values = new[] { new TableValue { rendered = name, value = name }, new TableValue { rendered = time.ToString(), value = time } }
    };

    /// <summary>
    /// The field is static so Names can read it. Each test's constructor replaces it.
    /// </summary>
    private static GuiTable table;
    private readonly GameObject host = new GameObject("table");

    public GuiTableTests() {
        // Rows of 20 px from y = 0: the header row, then three data rows; columns of 100 px.
        table = new GuiTable(new Rect(0, 0, 200, 80), new Vector2(0, 0), new FixedAxis(20, 4), new FixedAxis(100, 2));
        table.SetColTitles(new[] { "Name", "Time" });
        table.SetRows(new[] { Row("b", 30), Row("c", 10), Row("a", 20) });
        host.AddComponent<TableHost>().table = table;
    }

    /// <summary>
    /// Destroying the host stops its OnGUI from drawing in later frames.
    /// </summary>
    public void Dispose() => UnityEngine.Object.Destroy(host);

    /// <summary>
    /// Moves the mouse and runs a frame first, so the table has the hover position before the click
    /// arrives.
    /// </summary>
    private static void ClickAt(float x, float y) {
        InputQueue.MoveMouse(x, y);
        EngineLoop.RunFrame();
        InputQueue.Click(x, y);
        EngineLoop.RunFrame();
    }

    private static string[] Names() => Enumerable.Range(0, 3).Select(i => table.GetRow(i).values[0].rendered).ToArray();

    [Fact]
    public void HeaderClicksSortAscendingThenDescending() {
        // (150, 10) is the Time header. The first click sorts ascending (10, 20, 30 gives c, a, b)
        // and the second reverses it. Clicking Name at x 50 sorts a, b, c and makes column 0 the
        // sorted column.
        ClickAt(150, 10);
        Assert.Equal(new[] { "c", "a", "b" }, Names());
        ClickAt(150, 10);
        Assert.Equal(new[] { "b", "a", "c" }, Names());
        ClickAt(50, 10);
        Assert.Equal(new[] { "a", "b", "c" }, Names());
        Assert.Equal(0, table.GetSortedColIdx());
    }

    [Fact]
    public void NewRowsKeepTheSortOnlyWhenAsked() {
        ClickAt(150, 10);
        // With applyExistingSort the time sort stays (1, 3, 5 gives y, z, x). Without it the rows
        // keep their given order and the sorted column resets to −1.
        table.SetRows(new[] { Row("x", 5), Row("y", 1), Row("z", 3) }, applyExistingSort: true);
        Assert.Equal(new[] { "y", "z", "x" }, Names());
        table.SetRows(new[] { Row("x", 5), Row("y", 1), Row("z", 3) });
        Assert.Equal(new[] { "x", "y", "z" }, Names());
        Assert.Equal(-1, table.GetSortedColIdx());
    }

    [Fact]
    public void ClickingARowSelectsIt() {
        TableRow selected = null;
        table.onRowSelect = row => selected = row;
        // y 50 falls in the second data row (40–60), which holds c.
        ClickAt(50, 50);
        Assert.Equal("c", selected.values[0].rendered);
        Assert.Same(selected, table.GetSelectedRow());
    }

    [Fact]
    public void FewerRowsAfterScrollingDownAreDrawnFromTheTop() {
        // Ten rows do not fit in the three visible rows, so the scroll moves down. After shrinking
        // to one row, the header and that row must still be drawn.
        table.SetRows(Enumerable.Range(0, 10).Select(i => Row("r" + i, i)));
        InputQueue.Scroll(50, 50, 1);
        EngineLoop.RunFrame();
        table.SetRows(new[] { Row("x", 5) });
        EngineLoop.RunFrame();
        Assert.Contains(GUIRecorder.Records, r => r.Text == "Name");
        Assert.Contains(GUIRecorder.Records, r => r.Text == "x");
    }

    [Fact]
    public void HoverReportsTheFirstCellEnteredFromOutside() {
        var hovered = new List<string>();
        table.onCellHover = (row, col, rect) => hovered.Add(row.values[col].rendered);
        table.onCellDehover = (row, col) => { };
        // The mouse starts outside the table, so the move to (150, 30) counts as an entry. That
        // point is the Time cell of the first data row, b's 30, and it is reported once.
        InputQueue.MoveMouse(500, 500);
        EngineLoop.RunFrame();
        InputQueue.MoveMouse(150, 30);
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "30" }, hovered);
    }
}
