/*
 * Edits a copy of a road drawing and then checks that the edit survived a save and reload.
 * Settings on the first plan sheet set are changed (stations, paper, contour grid, north arrow)
 * and written back through the library's non-public persistence methods. The saved copy is then
 * reopened, the arrow is checked, and sheets are exported from the reloaded alignment. The outcome
 * is written to a text file as PASS plus export issues, or as FAIL with the exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using SurveyCalc.Alignment;

public class ReviewActualRoad
{
    private const string directory = @"D:\C# Projects\SurveyCalc\tmp\plan-mm-contours";

    /// <summary>
    /// Resolved by name from the assembly that defines PlanProfileSheetSet, because the persistence
    /// type is reached only through reflection here.
    /// </summary>
    private static readonly Type persistence =
        typeof(PlanProfileSheetSet).Assembly.GetType("SurveyCalc.Alignment.AlignmentPersistence");

    /// <summary>
    /// Only static non-public methods are found. The args array is passed straight to Invoke, so
    /// out parameters are written back into it, which the alignment read relies on.
    /// </summary>
    private static object Call(Type type, string name, params object[] args) =>
        type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);

    [CommandMethod("REVIEWACTUALROAD")]
    public void Run()
    {
        Database previous = HostApplicationServices.WorkingDatabase;
        try
        {
            string dwg = Path.Combine(directory, "RoadReview.dwg");
            // Overwriting the copy each run means every review starts from the unchanged source
            // drawing, not from an earlier run's edits.
            File.Copy(@"C:\Users\surveyor\Documents\0000Alignment\RoadAligment.dwg", dwg, true);

            RoadDesignProject project;
            AlignmentDefinition alignment;
            PlanProfileSheetSet sheetSet;
            Type library;
            System.Collections.Generic.IReadOnlyList<PlanProfileNorthArrowSymbol> arrows;
            using (var database = new Database(false, true))
            {
                database.ReadDwgFile(dwg, FileOpenMode.OpenForReadAndAllShare, true, "");
                // Reading everything in and releasing the file lets SaveAs later write to the same
                // path.
                database.CloseInput(true);
                // Persistence and export run against the working database, so each opened copy is
                // made current before it is read, and the caller's again when its work is done.
                HostApplicationServices.WorkingDatabase = database;
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    project = (RoadDesignProject)Call(persistence, "ReadRoadDesign", database, transaction);
                    // First throws if every sheet set is profile-only, which lands in the FAIL
                    // result.
                    sheetSet = project.SheetSets.First(s => !s.ProfileOnly);
                    sheetSet.StartStation = 780;
                    sheetSet.EndStation = 1600;
                    sheetSet.FitSheetLengthToPaper = true;
                    sheetSet.PaperUnits = PlanProfilePaperUnits.Millimeters;
                    sheetSet.IncludeCoordinateGrid = true;
                    sheetSet.CoordinateGridStyle = PlanCoordinateGridStyle.Contours;
                    sheetSet.CoordinateGridSpacing = 100;
                    library = typeof(PlanProfileSheetSet).Assembly.GetType("SurveyCalc.Alignment.PlanProfileNorthArrowLibrary");
                    arrows = (System.Collections.Generic.IReadOnlyList<PlanProfileNorthArrowSymbol>)library.GetProperty("All", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                    // Single throws if no arrow, or more than one arrow, has this id.
                    sheetSet.NorthArrowSymbol = arrows.Single(s => s.Id == "north-05");
                    // The edited project must be written inside the transaction before Commit, and
                    // committed before SaveAs, or the changes would not reach the saved file.
                    Call(persistence, "WriteRoadDesign", database, transaction, project);
                    transaction.Commit();
                }
                database.SaveAs(dwg, DwgVersion.AC1032);
                HostApplicationServices.WorkingDatabase = previous;
            }

            // Opening the saved file again in a fresh database proves the settings came from disk
            // and not from memory.
            using (var database = new Database(false, true))
            {
                database.ReadDwgFile(dwg, FileOpenMode.OpenForReadAndAllShare, true, "");
                database.CloseInput(true);
                HostApplicationServices.WorkingDatabase = database;
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    project = (RoadDesignProject)Call(persistence, "ReadRoadDesign", database, transaction);
                    sheetSet = project.SheetSets.First(s => !s.ProfileOnly);
                    if (sheetSet.NorthArrowSymbol?.Id != "north-05")
                        throw new System.Exception("DWG reload lost selected north arrow");
                    // The stored handle is a hexadecimal string. For example, "2A3" parses to 675
                    // before it is looked up as an object id.
                    ObjectId alignmentId = database.GetObjectId(false,
                        new Handle(Convert.ToInt64(sheetSet.AlignmentHandle, 16)), 0);
                    // Slot 2 receives the alignment and slot 3 the failure text, both filled by
                    // the out parameters.
                    object[] args = { transaction.GetObject(alignmentId, OpenMode.ForRead), transaction, null, null };
                    if (!(bool)Call(persistence, "TryReadAlignment", args))
                        throw new System.Exception("Alignment read: " + args[3]);
                    alignment = (AlignmentDefinition)args[2];
                    transaction.Commit();
                }
                Type exportType = typeof(PlanProfileSheetSet).Assembly.GetType("SurveyCalc.Alignment.PlanProfileDrawingExport");
                object[] createArgs = { database, sheetSet.AlignmentHandle, alignment, project, sheetSet, false };
                var issues = (System.Collections.Generic.List<string>)Call(exportType, "Create", createArgs);
                // The PASS line comes first, followed by one line for each issue the export
                // returned.
                File.WriteAllLines(Path.Combine(directory, "actual-road-results.txt"),
                    new[] { "PASS: saved/reloaded north-05 in actual road project and exported coordinate-clearance review sheets." }
                        .Concat(issues));
                HostApplicationServices.WorkingDatabase = previous;
            }
        }
        catch (System.Exception ex)
        {
            // Any exception replaces the whole results file, so an earlier PASS never survives a
            // failing run.
            File.WriteAllText(Path.Combine(directory, "actual-road-results.txt"), "FAIL: " + ex);
        }
        finally
        {
            // Restores the caller's database even when an exception skipped the restores inside
            // the using blocks.
            HostApplicationServices.WorkingDatabase = previous;
        }
    }
}
