using System.Globalization;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Localization;

namespace Minolin.DranoTia.WinClient.Business;

/// <summary>
/// Localizes a violation by its code through the WinClient resources; a code without a text keeps
/// the violation's own message.
/// </summary>
public class MinolinDranoTiaWinLocalizationManager : ILocalizationManager
{
    private CultureInfo _defaultCulture = CultureInfo.CurrentUICulture;

    public void SetDefaultCulture(CultureInfo culture)
    {
        _defaultCulture = culture;
    }

    public string LocalizeViolation(Violation violation, CultureInfo culture = null)
    {
        var text = string.IsNullOrEmpty(violation.Code) ? null : Resources.Resources.ResourceManager.GetString(violation.Code, culture ?? _defaultCulture);
        return text ?? violation.Message;
    }
}
