/*
 * Cuts the station range into sheets, centres each sheet on the alignment point halfway along its
 * stations, and builds the sheet's north arrow text and optional labelled grid lines. All entities
 * are built in memory first. A preview returns the crowding issues without changing the drawing,
 * while a real run appends every entity to model space in one transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace SurveyCalc.Alignment;

internal static class PlanProfileDrawingExport
{
  // Draws the sheets' north arrows and coordinate grids; returns the labels that crowd an arrow.
  internal static List<string> Create(Database database, string alignmentHandle, AlignmentDefinition alignment, RoadDesignProject project, PlanProfileSheetSet sheetSet, bool preview)
  {
    // Fitted to paper, a sheet is 400 mm of paper at the plot scale.
    double length = sheetSet.FitSheetLengthToPaper
      ? 0.4 * double.Parse(CustomDataHelper.RetrieveCustomData("PlotScale"))
      : sheetSet.EndStation - sheetSet.StartStation;
    double spacing = sheetSet.CoordinateGridSpacing;
    var issues = new List<string>();
    var entities = new List<Entity>();
    // Sheet k starts at StartStation+(k-1)·length and is added while that start is before
    // EndStation. With PlotScale 1000 a fitted sheet is 400, so stations 780 to 1600 give sheets
    // starting at 780, 1180 and 1580.
    for (int k = 1; sheetSet.StartStation + (k - 1) * length < sheetSet.EndStation; k++) {
      Point2d centre = alignment.PointAt(sheetSet.StartStation + (k - 0.5) * length);
      double left = centre.X - length / 2, right = centre.X + length / 2;
      // The window is one length wide and 5/8 of it high, so a 400 sheet is 400 by 250.
      double bottom = centre.Y - length * 5 / 16, top = centre.Y + length * 5 / 16;
      var arrow = new Point3d(right - length / 20, top - length / 20, 0);
      if (sheetSet.NorthArrowSymbol != null)
        entities.Add(new DBText { TextString = sheetSet.NorthArrowSymbol.Id, Position = arrow });

      void AddGridLine(Point3d start, Point3d end, string label)
      {
        entities.Add(new Line { StartPoint = start, EndPoint = end });
        entities.Add(new DBText { TextString = label, Position = end });
        if (sheetSet.NorthArrowSymbol != null && double.Hypot(end.X - arrow.X, end.Y - arrow.Y) < length / 10)
          issues.Add($"Sheet {k}: {label} label is within {length / 10} of the north arrow.");
      }

      if (!sheetSet.IncludeCoordinateGrid)
        continue;
      // The first line falls on the first multiple of the spacing at or past the left edge, so a
      // left edge of 950 with spacing 100 starts the grid at 1000.
      for (double i = Math.Ceiling(left / spacing); i * spacing <= right; i++)
        AddGridLine(new(i * spacing, bottom, 0), new(i * spacing, top, 0), "E " + i * spacing);
      for (double i = Math.Ceiling(bottom / spacing); i * spacing <= top; i++)
        AddGridLine(new(left, i * spacing, 0), new(right, i * spacing, 0), "N " + i * spacing);
    }

    if (preview)
      return issues;
    using (Transaction transaction = database.TransactionManager.StartTransaction()) {
      var modelSpace = (BlockTableRecord)transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), OpenMode.ForWrite);
      foreach (Entity entity in entities) {
        modelSpace.AppendEntity(entity);
        transaction.AddNewlyCreatedDBObject(entity, true);
      }
      transaction.Commit();
    }
    return issues;
  }
}
