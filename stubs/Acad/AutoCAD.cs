// Stand-in for AutoCAD's .NET API: only what the plug-in and the host call. A drawing is a JSON file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.Runtime
{
  public class CommandMethodAttribute(string globalName) : Attribute { public string GlobalName { get; } = globalName; }
}

namespace Autodesk.AutoCAD.EditorInput
{
  public class Editor { }
}

namespace Autodesk.AutoCAD.Geometry
{
  /// <summary>
  /// Here X and Y are writable fields, whereas AutoCAD's Point2d exposes them as read-only
  /// properties.
  /// </summary>
  public struct Point2d(double x, double y) { public double X = x, Y = y; }
  public struct Point3d(double x, double y, double z) { public double X = x, Y = y, Z = z; }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
  public class Document { public DatabaseServices.Database Database { get; internal set; } }
  public class DocumentCollection { public Document MdiActiveDocument { get; internal set; } }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
  public static class Application { public static DocumentCollection DocumentManager { get; } = new(); }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
  public enum OpenMode { ForRead, ForWrite }
  public enum FileOpenMode { OpenForReadAndAllShare }
  public enum DwgVersion { AC1032 }

  public record struct Handle(long Value) { public override string ToString() => Value.ToString("X"); }

  public struct ObjectId { internal readonly DBObject Object; internal ObjectId(DBObject dbObject) => Object = dbObject; }

  public class DBObject
  {
    public Handle Handle;
    internal Database Database;
  }

  public class Entity : DBObject
  {
    public string Layer = "0";
    public bool Visible = true;
    public ResultBuffer XData;
    [JsonIgnore] public ObjectId LayerId => new(Database.Objects.OfType<LayerTableRecord>().First(l => l.Name == Layer));
  }

  public class LayerTableRecord : DBObject { public string Name; public bool IsFrozen, IsOff; }

  // Model space: every entity of the drawing.
  public class BlockTableRecord : DBObject, IEnumerable
  {
    public IEnumerator GetEnumerator() => Database.Objects.OfType<Entity>().Select(e => new ObjectId(e)).GetEnumerator();
    public ObjectId AppendEntity(Entity entity) => Database.Add(entity);
  }

  public class Polyline : Entity
  {
    public bool Closed;
    public List<Point2d> Vertices = new();
    public int NumberOfVertices => Vertices.Count;
    public Point2d GetPoint2dAt(int index) => Vertices[index];
  }

  public class Line : Entity { public Point3d StartPoint, EndPoint; }
  public class DBText : Entity { public string TextString; public Point3d Position; }
  public class MText : Entity { public string Text; public Point3d Location; }

  public struct TypedValue(short typeCode, object value) { public short TypeCode = typeCode; public object Value = value; }

  public class ResultBuffer(params TypedValue[] values) { public TypedValue[] Values = values; public TypedValue[] AsArray() => Values; }

  public class Xrecord : DBObject { public ResultBuffer Data; }

  public class DBDictionary : DBObject
  {
    public Dictionary<string, long> Entries = new();
    public bool Contains(string entryName) => Entries.ContainsKey(entryName);
    public ObjectId GetAt(string entryName) => Database.GetObjectId(false, new Handle(Entries[entryName]), 0);

    public ObjectId SetAt(string searchKey, DBObject newValue)
    {
      ObjectId id = Database.Add(newValue);
      Entries[searchKey] = newValue.Handle.Value;
      return id;
    }
  }

  public class DatabaseSummaryInfo
  {
    internal IDictionary Properties;
    public IDictionaryEnumerator CustomPropertyTable => Properties.GetEnumerator();
  }

  // Objects are edited in place, so a transaction only hands them out.
  public class Transaction : IDisposable
  {
    /// <summary>
    /// The open mode is ignored, so writing to an object opened ForRead does not throw as it does
    /// in AutoCAD.
    /// </summary>
    public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object;
    public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
    public void Commit() { }
    /// <summary>
    /// Disposing without Commit keeps every change here, whereas AutoCAD aborts an uncommitted
    /// transaction.
    /// </summary>
    public void Dispose() { }
  }

  public class TransactionManager { public Transaction StartTransaction() => new(); }

  public static class SymbolUtilityServices
  {
    /// <summary>
    /// Each call gives a new record that is not in the drawing, unlike AutoCAD, which returns the
    /// id of the drawing's single model space record.
    /// </summary>
    public static ObjectId GetBlockModelSpaceId(Database db) => new(new BlockTableRecord { Database = db });
  }

  public static class HostApplicationServices { public static Database WorkingDatabase { get; set; } }

  [JsonObject(MemberSerialization.OptIn)]
  public class Database : IDisposable
  {
    static readonly JsonSerializerSettings settings = new() { TypeNameHandling = TypeNameHandling.Auto };
    [JsonProperty] internal Dictionary<string, string> CustomProperties = new();
    [JsonProperty] internal List<DBObject> Objects = new();

    public Database(bool buildDefaultDrawing, bool noDocument) { }
    public string Filename { get; private set; }
    public TransactionManager TransactionManager { get; } = new();
    public DatabaseSummaryInfo SummaryInfo => new() { Properties = CustomProperties };
    /// <summary>
    /// The first dictionary in the object list is taken, whereas AutoCAD returns the database's own
    /// root dictionary.
    /// </summary>
    public ObjectId NamedObjectsDictionaryId => new(Objects.OfType<DBDictionary>().First());
    public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier) => new(Objects.First(o => o.Handle == objHandle));

    public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
    {
      JsonConvert.PopulateObject(File.ReadAllText(fileName), this, settings);
      Objects.ForEach(o => o.Database = this);
      Filename = Path.GetFullPath(fileName);
    }

    public void CloseInput(bool closeFile) { }
    public void SaveAs(string fileName, DwgVersion version) => File.WriteAllText(fileName, JsonConvert.SerializeObject(this, settings));
    public void Dispose() { }

    internal ObjectId Add(DBObject dbObject)
    {
      dbObject.Handle = new(Objects.Max(o => o.Handle.Value) + 1);
      dbObject.Database = this;
      Objects.Add(dbObject);
      return new ObjectId(dbObject);
    }
  }
}
