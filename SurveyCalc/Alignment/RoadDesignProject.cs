/*
 * Holds the road design project that the persistence code stores whole as JSON, a fixed library of
 * north arrow symbols, and the alignment geometry that maps a station to a plan point by walking
 * its vertex chain.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace SurveyCalc.Alignment;

public class RoadDesignProject
{
  public List<PlanProfileSheetSet> SheetSets = new();
}

public class PlanProfileSheetSet
{
  public string AlignmentHandle;
  public bool ProfileOnly;
  public double StartStation;
  public double EndStation;
  public bool FitSheetLengthToPaper;
  public PlanProfilePaperUnits PaperUnits;
  public bool IncludeCoordinateGrid;
  public PlanCoordinateGridStyle CoordinateGridStyle;
  public double CoordinateGridSpacing;
  public PlanProfileNorthArrowSymbol NorthArrowSymbol;
}

public enum PlanProfilePaperUnits { Millimeters }

public enum PlanCoordinateGridStyle { Contours }

public class PlanProfileNorthArrowSymbol
{
  public string Id;
}

internal static class PlanProfileNorthArrowLibrary
{
  /// <summary>
  /// Five symbols, with ids north-01 to north-05.
  /// </summary>
  internal static IReadOnlyList<PlanProfileNorthArrowSymbol> All { get; } =
    Enumerable.Range(1, 5).Select(i => new PlanProfileNorthArrowSymbol { Id = $"north-{i:00}" }).ToList();
}

public class AlignmentDefinition
{
  public List<Point2d> Vertices = new();

  // Stations run along the vertices from the first; one past the end gives the last vertex.
  internal Point2d PointAt(double station)
  {
    for (int i = 1; i < Vertices.Count; i++) {
      Point2d a = Vertices[i - 1], b = Vertices[i];
      double length = double.Hypot(b.X - a.X, b.Y - a.Y);
      // With vertices (0,0), (900,0), (900,1000), station 980 passes the first segment of length
      // 900, leaving 80, and gives (900, 80) on the second segment.
      if (station < length)
        return new Point2d(a.X + (b.X - a.X) * station / length, a.Y + (b.Y - a.Y) * station / length);
      station -= length;
    }
    return Vertices[Vertices.Count - 1];
  }
}
