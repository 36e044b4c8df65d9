using System.Linq;
using BrineLia.Signing.Wacom.Dto;

namespace Minolin.DranoTia.WinClient.Business;

/// <summary>
/// Approves a captured signature when it holds at least the minimal count of drawn points.
/// </summary>
public class SignatureQualityAuditor
{
    private readonly int _minimalCountOfSignaturePoints;

    public SignatureQualityAuditor(int minimalCountOfSignaturePoints)
    {
        _minimalCountOfSignaturePoints = minimalCountOfSignaturePoints;
    }

    public bool SignatureQualityApproved(ConfirmSignatureResult result)
    {
        var drawnPoints = result?.Signature?.Count(p => !p.IsEmpty && p.IsVisible) ?? 0;
        return drawnPoints >= _minimalCountOfSignaturePoints;
    }
}
