/*
 * Decides from the working drawing's custom properties whether the survey is certified as
 * registered, and returns the reason text for that choice.
 */
namespace SurveyCalc;

public class Certification : System.ComponentModel.Component
{
  public enum CertificationMode { Registered, Unregistered }

  // A title number (TCT before OCT) makes the survey registered; without one, RegStatus decides.
  private CertificationMode ResolveAutomaticCertificationMode(out string reason)
  {
    string tct = CustomDataHelper.RetrieveCustomData("TctNo");
    string oct = CustomDataHelper.RetrieveCustomData("OctNo");
    string status = CustomDataHelper.RetrieveCustomData("RegStatus");
    // An empty number counts as absent. RegStatus is matched after upper-casing, so "registered"
    // also gives Registered.
    if (!string.IsNullOrEmpty(tct))
      reason = "TCT No. " + tct;
    else if (!string.IsNullOrEmpty(oct))
      reason = "OCT No. " + oct;
    else if (status?.ToUpperInvariant() == "REGISTERED")
      reason = "RegStatus is Registered, but no OCT or TCT number is given";
    else {
      reason = "No OCT or TCT number; RegStatus is " + (status ?? "not set");
      return CertificationMode.Unregistered;
    }
    return CertificationMode.Registered;
  }
}
