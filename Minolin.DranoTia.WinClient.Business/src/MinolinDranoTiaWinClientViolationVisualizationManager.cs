using BrineLia.Common.Enum;
using BrineLia.Common.ExtendedResult;

namespace Minolin.DranoTia.WinClient.Business;

/// <summary>
/// Shows the user only violations raised with a level (the signing device's alarms); technical
/// violations go to the log and to the caller.
/// </summary>
public class MinolinDranoTiaWinClientViolationVisualizationManager : IViolationVisualizationManager
{
    public bool IsPresentable(Violation violation)
    {
        return violation.ViolationLevel != ViolationLevel.Unspecified;
    }
}
