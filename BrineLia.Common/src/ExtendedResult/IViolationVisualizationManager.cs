/*
 * Declares a yes-or-no check on whether a given Violation is presentable.
 */
namespace BrineLia.Common.ExtendedResult
{
	public interface IViolationVisualizationManager
	{
		bool IsPresentable(Violation violation);
	}
}
