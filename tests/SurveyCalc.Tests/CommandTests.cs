/*
 * Runs plug-in commands end to end through the host program on the sample drawing, then checks
 * what they write: the cleanup entity listing, the certification report and the road review
 * results. The export test instead calls the exporter directly on a loaded database and counts the
 * arrow texts it adds.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Newtonsoft.Json.Linq;
using SurveyCalc.Alignment;
using Xunit;

// One class: the review changes the current directory, so these tests must not run in parallel.
public class CommandTests
{
  const string Output = @"D:\C# Projects\SurveyCalc\tmp\plan-mm-contours", Results = Output + "/actual-road-results.txt";
  /// <summary>
  /// The sample drawing is read once as JSON text, so each test can edit it with string
  /// replacements before a run.
  /// </summary>
  static readonly string Sample = File.ReadAllText(AppContext.BaseDirectory + "Road.dwg");

  // Runs the command through the host in a fresh folder.
  static string[] Run(string command, string result, string drawing)
  {
    // Each run makes a new temporary folder current, so the relative drawing and result names
    // resolve inside it.
    Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
    Directory.CreateDirectory(Output);
    File.WriteAllText("Road.dwg", drawing);
    File.Copy("Road.dwg", @"C:\Users\surveyor\Documents\0000Alignment\RoadAligment.dwg");
    Program.Main(new[] { typeof(CleanupInspect).Assembly.Location, "Road.dwg", command });
    return File.ReadAllLines(result);
  }

  [Fact]
  public void InspectCleanupListsEveryEntity()
  {
    var entities = JArray.Parse(string.Concat(Run("INSPECTCLEANUP", "entities.json", Sample)));
    Assert.Equal("A Polyline 0 False|B Line Certification False|C DBText Certification False|D MText Old True",
      string.Join("|", entities.Select(e => $"{e["handle"]} {e["type"]} {e["layer"]} {e["ghost"]}")));
    Assert.Equal("1000 100 Lot 1 boundary", string.Join(" ", entities[0]["geometry"]["pts"][2][1], entities[1]["geometry"]["end"][0],
      entities[2]["geometry"]["text"], entities[1]["xdata"][1]["value"]));
  }

  [Theory]
  [InlineData("\"TctNo\":\"T-1\",\"OctNo\":\"O-1\"", "Registered", "TCT No. T-1")]
  [InlineData("\"TctNo\":\"\",\"OctNo\":\"O-1\"", "Registered", "OCT No. O-1")]
  [InlineData("\"RegStatus\":\"REGISTERED\"", "Registered", "RegStatus is Registered, but no OCT or TCT number is given")]
  [InlineData("\"OctNo\":\"\"", "Unregistered", "No OCT or TCT number; RegStatus is not set")]
  public void InspectCertificationTakesTitleNumbersThenRegStatus(string properties, string mode, string reason)
  {
    string[] lines = Run("INSPECTCERTIFICATION", "inspection.txt",
      Sample.Replace("\"RegStatus\":\"Registered\",\"TctNo\":\"T-4521\"", properties));
    // The first eight lines are skipped, and the midpoint values are expected to be empty.
    Assert.Equal(new[] { "PlotScale=1000", "midX=", "midY=", "Resolved=" + mode, "Reason=" + reason, "Certification entities=2" }, lines[8..]);
  }

  [Fact]
  public void ReviewActualRoadKeepsTheArrowAndReportsCrowdedLabels()
  {
    string[] lines = Run("REVIEWACTUALROAD", Results, Sample);
    Assert.StartsWith("PASS: ", lines[0]);
    // 40 is a tenth of the 400 sheet length that PlotScale 1000 gives.
    Assert.Equal("Sheet 1: E 1100 label is within 40 of the north arrow.", lines[1]);
  }

  [Fact]
  public void ReviewActualRoadFailsWhenTheAlignmentIsNoPolyline()
  {
    // The handle sits in JSON that is stored inside a JSON string, hence the escaped quotes. B is
    // the sample's Line.
    string[] lines = Run("REVIEWACTUALROAD", Results, Sample.Replace("\\\"A\\\"", "\\\"B\\\""));
    Assert.Equal("FAIL: System.Exception: Alignment read: B is not a polyline of two or more vertices", lines[0]);
  }

  [Fact]
  public void ExportMakesPaperLengthSheetsOrOneAndPreviewAddsNothing()
  {
    var db = new Database(false, true);
    db.ReadDwgFile(AppContext.BaseDirectory + "Road.dwg", FileOpenMode.OpenForReadAndAllShare, true, "");
    HostApplicationServices.WorkingDatabase = db;
    var alignment = new AlignmentDefinition { Vertices = { new(0, 0), new(900, 0), new(900, 1000) } };
    var sheetSet = new PlanProfileSheetSet { StartStation = 780, EndStation = 1600, NorthArrowSymbol = new() { Id = "north-05" } };
    // Counts add up on the one database: the preview adds none, the three fitted sheets add three,
    // and the single unfitted sheet over 780 to 1600 adds a fourth.
    foreach (var (fit, preview, arrows) in new[] { (true, true, 0), (true, false, 3), (false, false, 4) }) {
      sheetSet.FitSheetLengthToPaper = fit;
      PlanProfileDrawingExport.Create(db, "A", alignment, null, sheetSet, preview);
      Assert.Equal(arrows, db.Objects.OfType<DBText>().Count(t => t.TextString == "north-05"));
    }
  }
}
