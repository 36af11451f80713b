/*
 * Builds a plain-text inspection report for the active drawing and writes it as key=value lines to
 * inspection.txt beside the drawing file. It collects stored custom data values, the certification
 * mode that is resolved automatically along with its reason, and a count of model-space entities
 * on the "Certification" layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

public class CertificationInspect
{
    [CommandMethod("INSPECTCERTIFICATION")]
    public void Run()
    {
        var db = Application.DocumentManager.MdiActiveDocument.Database;
        var lines = new List<string>();
        string[] keys = { "RegStatus", "AutoSrCertificationMode", "SurveyNo", "SurveyClassification", "OctNo", "TctNo", "DateApprovedMotherLot", "StdTitleBlock", "PlotScale", "midX", "midY" };
        foreach (var key in keys)
            lines.Add(key + "=" + SurveyCalc.CustomDataHelper.RetrieveCustomData(key));

        using (var cert = new SurveyCalc.Certification())
        {
            object[] args = new object[1];
            // The resolver is non-public, so it is reached through reflection; its one parameter
            // comes back through args[0], which is read as the reason.
            var mi = typeof(SurveyCalc.Certification).GetMethod("ResolveAutomaticCertificationMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var mode = mi.Invoke(cert, args);
            lines.Add("Resolved=" + mode);
            lines.Add("Reason=" + args[0]);
        }

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            // Each model-space object is opened, and non-entities cast to null so they are never
            // counted.
            lines.Add("Certification entities=" + ms.Cast<ObjectId>().Count(id => (tr.GetObject(id, OpenMode.ForRead) as Entity)?.Layer == "Certification"));
        }

        string folder = Path.GetDirectoryName(db.Filename);
        // WriteAllLines replaces any earlier report on each run.
        File.WriteAllLines(Path.Combine(folder, "inspection.txt"), lines);
    }
}
