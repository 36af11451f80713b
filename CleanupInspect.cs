/*
 * Dumps every entity in the active drawing's model space to an indented JSON file named
 * entities.json, placed in the drawing's folder. One read-only transaction walks model space and
 * builds an anonymous record per entity, with its handle, type name, layer, visibility, simplified
 * 2D geometry and extended data. The list is serialized only after the transaction has closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

public class CleanupInspect
{
  [CommandMethod("INSPECTCLEANUP")]
  public void Run()
  {
    var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
    var db = doc.Database;
    // collect entities from model space:
    var results = new List<object>();
    using (var tr = db.TransactionManager.StartTransaction()) {
      var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
      foreach (ObjectId id in ms) {
        var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
        if (ent == null) continue;
        // The layer record is opened so the visibility flag can include the layer's frozen and off
        // state, not just the entity's own.
        var ltr = (LayerTableRecord)tr.GetObject(ent.LayerId, OpenMode.ForRead);
        // gather geometry description:
        object geom = null;
        // Only X and Y are kept, so elevation is lost. For example, a three-vertex polyline yields
        // pts with three [x, y] pairs. Any other entity type leaves geometry null.
        if (ent is Polyline p) geom = new { closed = p.Closed, pts = Enumerable.Range(0,p.NumberOfVertices).Select(i=>new[]{p.GetPoint2dAt(i).X,p.GetPoint2dAt(i).Y}).ToArray() };
        if (ent is Line l) geom = new { start=new[]{l.StartPoint.X,l.StartPoint.Y}, end=new[]{l.EndPoint.X,l.EndPoint.Y} };
if (ent is Autodesk.AutoCAD.DatabaseServices.DBText text)
    geom = new { text = text.TextString, pt = new [] { text.Position.X, text.Position.Y } };

if (ent is Autodesk.AutoCAD.DatabaseServices.MText mtext)
    geom = new { text = mtext.Text, pt = new [] { mtext.Location.X, mtext.Location.Y } };

        results.Add(new {
          handle = ent.Handle.ToString(),
          type = ent.GetType().Name,
          layer = ent.Layer,
          ghost = ltr.IsFrozen||ltr.IsOff||!ent.Visible,
          geometry = geom,
          xdata = ent.XData == null ? null : ent.XData.AsArray().Select(v=> new { code=v.TypeCode, value=Convert.ToString(v.Value) })
        });
      }
    }
    // Any existing entities.json in that folder is overwritten.
    File.WriteAllText(Path.Combine(Path.GetDirectoryName(db.Filename), "entities.json"), Newtonsoft.Json.JsonConvert.SerializeObject(results, Newtonsoft.Json.Formatting.Indented));
  }
}
