// Stand-in AutoCAD host: `Acad <plug-in.dll> <drawing.dwg> <COMMAND>` runs the plug-in's command.
using System;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

public static class Program
{
  public static int Main(string[] args)
  {
    var db = new Database(false, true);
    db.ReadDwgFile(args[1], FileOpenMode.OpenForReadAndAllShare, true, "");
    Application.DocumentManager.MdiActiveDocument = new Document { Database = db };
    HostApplicationServices.WorkingDatabase = db;
    MethodInfo command = Assembly.LoadFrom(args[0]).GetTypes().SelectMany(t => t.GetMethods()).FirstOrDefault(m =>
      m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName.ToUpper() == args[2].ToUpper());
    if (command == null) {
      Console.WriteLine($"Unknown command \"{args[2]}\".");
      return 1;
    }
    command.Invoke(Activator.CreateInstance(command.DeclaringType), null);
    return 0;
  }
}
