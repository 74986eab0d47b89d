/*
 * Tests the duct alignment code by loading a text model into a Document with Program.Load, running
 * HYDuctAlignment or its command, and checking lines of Program.Describe output. Console.In
 * supplies the points the code reads, and Answer works any window it opens from a background
 * thread. Both are process-wide, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using WelviVio.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelviVio.HVAC.Tests;

public class DuctAlignmentTests
{
    /// <summary>
    /// Shared model whose first two entries become the ducts fetched as ids 1 and 2; the asserted
    /// Describe lines name elements created afterwards by their ids.
    /// </summary>
    const string Model = "duct 0 0 0 20 0 0 1 1;duct 20 0 0 40 0 0 1 1;vent 1 5 0.5 0;vent 1 11 0.5 0;vent 1 15 0.5 0";

    static Document Load(string model) => Program.Load(model.Split(';'));

    /// <summary>
    /// The cast throws if the element at that id is not a Duct.
    /// </summary>
    static Duct Duct(Document doc, int id) => (Duct)doc.GetElement(new ElementId(id));

    // Waits for the dialog or message box the code under test shows, reads its text, lets act answer it.
    static Task<string> Answer(Action<Form> act) => Task.Run(() =>
    {
        // Polls up to 300 times at 50 ms, about 15 seconds, and then yields null. The sleep sits
        // in the iterator, so a 'continue' still waits before the next poll.
        for (int i = 0; i < 300; i++, Thread.Sleep(50))
        {
            // Skips forms that exist but are not shown yet, so it does not act before the dialog
            // is on screen.
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
            if (form == null) continue;
            // A message box keeps its text in the private field 'msgbox_text'; other forms fall
            // back to their title, which is what the command test compares.
            var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text;
            // Mono can take an answer while it still shows the box, before the modal loop waits; another then ends the loop.
            for (int j = 0; j < 100 && form.Modal; j++, Thread.Sleep(100)) form.BeginInvoke(act, form);
            return text;
        }
        return null;
    });

    static void Align(Document doc, int id1, XYZ xyz1, int id2, XYZ xyz2, double distance, double angle, string model, string input = "")
    {
        // An empty input makes any console read by the code under test see end of input.
        Console.SetIn(new StringReader(input));
        new HYDuctAlignment().NewPipePIANYI(Duct(doc, id1), xyz1, Duct(doc, id2), xyz2, distance, angle, model);
    }

    /// <summary>
    /// Checks only that every given line occurs in the Describe output, so unrelated elements do
    /// not fail the test.
    /// </summary>
    static void AssertHas(Document doc, params string[] lines) => Assert.Empty(lines.Except(Program.Describe(doc).Split('\n')));

    [Fact]
    public void CentreAlignRaisesThePartBetweenTheCutsOnAngledDuctsAndMovesTheVents()
    {
        Document doc = Load(Model);
        // At 45° the rising piece runs as far along x as it climbs, so a 2 rise goes from (10,0,0)
        // to (12,0,2).
        Align(doc, 1, new XYZ(10, 0.5, 0), 2, new XYZ(30, 0, 0), 1, Math.PI / 4, "中心齐");
        AssertHas(doc,
            "Duct 1: (0.00, 0.00, 0.00) (10.00, 0.00, 0.00) -> 3 10",
            "FamilyInstance 4: (11.00, 0.50, 2.00) -> 8",
            "Duct 6: (12.00, 0.00, 2.00) (20.00, 0.00, 2.00) -> 2 5 11",
            "Duct 8: (10.00, 0.00, 0.00) (12.00, 0.00, 2.00) -> 4 10 11",
            "Duct 9: (30.00, 0.00, 0.00) (28.00, 0.00, 2.00) -> 12 13");
    }

    [Fact]
    public void TopBottomAlignAtNinetyDegreesMovesByThePickedDistanceOnRisers()
    {
        Document doc = Load(Model);
        // The console line answers the point pick; at 90° the joining ducts 8 and 11 are vertical
        // risers at x=10 and x=30.
        Align(doc, 1, new XYZ(10, 0, 0), 2, new XYZ(30, 0, 0), 0, Math.PI / 2, "顶底齐", "20 0 3\n");
        AssertHas(doc,
            "Duct 6: (10.00, 0.00, 4.00) (20.00, 0.00, 4.00) -> 2 4 5 9",
            "Duct 8: (10.00, 0.00, 4.00) (10.00, 0.00, 0.00) -> 9 10",
            "Duct 11: (30.00, 0.00, 4.00) (30.00, 0.00, 0.00) -> 12 13");
    }

    [Fact]
    public void ElbowFittingForAngleJoinsTheFirstAndLastDuctOrFailsWhereTheOffsetOverruns()
    {
        // Ducts offset 4 in height at 45° need 4 of run, so duct 2 now starts at x=14. In the
        // second model duct 2 is only 2 long, and the call returns false.
        Document doc = Load("duct 0 0 0 10 0 0 1 1;duct 10 0 4 20 0 4 1 1");
        Assert.True(HYDuctAlignment.ConnectMepEblowFittingForAngle(new List<MEPCurve> { Duct(doc, 1), Duct(doc, 2) }, Math.PI / 4, doc));
        AssertHas(doc, "Duct 2: (14.00, 0.00, 4.00) (20.00, 0.00, 4.00) -> 4", "Duct 3: (14.00, 0.00, 4.00) (10.00, 0.00, 0.00) -> 4 5");

        doc = Load("duct 0 0 0 10 0 0 1 1;duct 10 0 4 12 0 4 1 1");
        Assert.False(HYDuctAlignment.ConnectMepEblowFittingForAngle(new List<MEPCurve> { Duct(doc, 1), Duct(doc, 2) }, Math.PI / 4, doc));
        // On failure nothing is added: only the two loaded ducts remain.
        Assert.Equal(2, doc.Elements.Count);
    }

    [Fact]
    public void NearPointConnectorIsTheNearestOfAllConnectorsAndNoneForNullInput()
    {
        Document doc = Load(Model);
        Connector conn = HYDuctAlignment.GetNearPointConnector(Duct(doc, 1), new XYZ(4, 1, 0), out double distance);
        Assert.Equal(ConnectorType.Curve, conn.ConnectorType);
        Assert.Equal(Math.Sqrt(2), distance, 9);
        // A null duct yields no connector and a distance of -1.
        Assert.Null(HYDuctAlignment.GetNearPointConnector(null, XYZ.Zero, out distance));
        Assert.Equal(-1, distance);
    }

    [Theory]
    [InlineData(Model, "顶底齐", 2, 30, 0, "", 45, "相邻矩风管对齐操作已取消")]
    [InlineData("duct 0 0 0 20 0 0 1 1;duct 20 0 0 20 20 0 1 1", "顶底齐", 2, 20, 10, "10 0 3\n", 45, "矩形风管不平行，同水平面仅能根据鸭蛋方式居中对齐")]
    [InlineData(Model, "中心齐", 1, 15, 0, "", 45, null)]
    [InlineData(Model, "中心齐", 2, 40, 0, "", 45, "The given point is not on the duct curve.")]
    [InlineData(Model, "顶底齐", 2, 30, 0, "20 0 0\n", 90, "风管弯头连接失败")]
    public async Task StoppedAlignmentShowsWhyAndLeavesTheModelAsItWas(string model, string mode, int id2, double x2, double y2, string input, int angle, string message)
    {
        Document doc = Load(model);
        string before = Program.Describe(doc);
        // With no expected message no window is answered, and shown is already complete with null.
        Task<string> shown = message == null ? Task.FromResult<string>(null) : Answer(form => form.Close());
        Align(doc, 1, new XYZ(10, 0, 0), id2, new XYZ(x2, y2, 0), 1, angle * Math.PI / 180, mode, input);
        Assert.Equal(message, await shown.ConfigureAwait(false));
        // The whole Describe text must match, so a stopped alignment may leave no partial edits.
        Assert.Equal(before, Program.Describe(doc));
    }

    [Fact]
    public async Task CommandTakesTheDialogAndPicksAndAlignsInsideItsTransaction()
    {
        Document doc = Load(Model);
        // Each line names a duct id and the point picked on it.
        Console.SetIn(new StringReader("1 10 0 0\n2 30 0 0\n"));
        // Sets the mode, a 30° angle and the offset, then presses the dialog's accept button.
        Task<string> title = Answer(form =>
        {
            var boxes = form.Controls.OfType<ComboBox>().ToList();
            boxes[0].SelectedItem = "中心齐";
            boxes[1].SelectedItem = 30;
            form.Controls.OfType<NumericUpDown>().Single().Value = -304.8m;
            ((Button)form.AcceptButton).PerformClick();
        });
        string message = "";
        Result result = new HYDuctAlignmentCmd().Execute(new ExternalCommandData(new UIApplication(new UIDocument(doc))), ref message, new ElementSet());
        Assert.Equal("相邻矩形风管对齐", await title.ConfigureAwait(false));
        Assert.Equal(Result.Succeeded, result);
        // With a 2 drop at 30° the run is 2/tan 30° ≈ 3.46, so the cut ends move to x=13.46 and
        // x=26.54.
        AssertHas(doc,
            "Duct 6: (13.46, 0.00, -2.00) (20.00, 0.00, -2.00) -> 2 5 11",
            "Duct 8: (10.00, 0.00, 0.00) (13.46, 0.00, -2.00) -> 4 10 11",
            "Duct 9: (30.00, 0.00, 0.00) (26.54, 0.00, -2.00) -> 12 13");
    }
}
