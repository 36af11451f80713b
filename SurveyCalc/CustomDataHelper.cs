using Autodesk.AutoCAD.DatabaseServices;

namespace SurveyCalc;

public static class CustomDataHelper
{
  // The working drawing's custom property, or null when it is not set.
  public static string RetrieveCustomData(string key)
  {
    var table = HostApplicationServices.WorkingDatabase.SummaryInfo.CustomPropertyTable;
    while (table.MoveNext())
      if ((string)table.Key == key)
        return (string)table.Value;
    return null;
  }
}
