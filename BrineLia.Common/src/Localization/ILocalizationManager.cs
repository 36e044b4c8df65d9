/*
 * Declares converting a Violation into a string, with an optional culture that defaults to null.
 */
using System.Globalization;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Common.Localization
{
	public interface ILocalizationManager
	{
		string LocalizeViolation(Violation violation, CultureInfo culture = null);
	}
}
