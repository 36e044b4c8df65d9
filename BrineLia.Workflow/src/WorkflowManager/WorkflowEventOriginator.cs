/*
 * Pairs an identity with a role. When converted to a string, it prints each of them on its own
 * line.
 */
using System.Text;

namespace BrineLia.Workflow.WorkflowManager
{
	/// <summary>
	/// Represents event/transaction originator
	/// </summary>
	public class WorkflowEventOriginator
	{
		public string Identity { get; set; }
		public string Role { get; set; }
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Format("Identity:{0}", Identity));
			sb.AppendLine(string.Format("Role:{0}", Role));
			return sb.ToString();
		}
	}
}
