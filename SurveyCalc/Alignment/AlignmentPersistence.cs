/*
 * Reads and writes the road design project through a transaction the caller has opened, and turns
 * a polyline entity into an alignment's vertex list. A drawing without the record reads as an
 * empty project. Each write points the fixed key at a newly created Xrecord.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Newtonsoft.Json;

namespace SurveyCalc.Alignment;

// The road design project is kept as JSON in an Xrecord of the named objects dictionary.
internal static class AlignmentPersistence
{
  private const string RecordName = "SurveyCalc.RoadDesign";

  internal static RoadDesignProject ReadRoadDesign(Database database, Transaction transaction)
  {
    var dictionary = (DBDictionary)transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead);
    if (!dictionary.Contains(RecordName))
      return new RoadDesignProject();
    var record = (Xrecord)transaction.GetObject(dictionary.GetAt(RecordName), OpenMode.ForRead);
    // Only the first value is read, and it is expected to be the JSON string that WriteRoadDesign
    // stores there.
    return JsonConvert.DeserializeObject<RoadDesignProject>((string)record.Data.AsArray()[0].Value);
  }

  internal static void WriteRoadDesign(Database database, Transaction transaction, RoadDesignProject project)
  {
    var dictionary = (DBDictionary)transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForWrite);
    // Type code 1 is the DXF group code for text.
    var record = new Xrecord { Data = new ResultBuffer(new TypedValue(1, JsonConvert.SerializeObject(project))) };
    dictionary.SetAt(RecordName, record);
    transaction.AddNewlyCreatedDBObject(record, true);
  }

  internal static bool TryReadAlignment(DBObject entity, Transaction transaction, out AlignmentDefinition alignment, out string error)
  {
    alignment = null;
    error = null;
    if (!(entity is Polyline polyline) || polyline.NumberOfVertices < 2) {
      // The error names the entity by its handle, for example "B is not a polyline of two or more
      // vertices".
      error = entity.Handle + " is not a polyline of two or more vertices";
      return false;
    }
    alignment = new AlignmentDefinition();
    for (int i = 0; i < polyline.NumberOfVertices; i++)
      alignment.Vertices.Add(polyline.GetPoint2dAt(i));
    return true;
  }
}
