/*
 * Declares the contract for a result object that collects Violation entries. They can be added one
 * at a time from an exception, a message, a code or a level, or merged in from another result or
 * from lists. The collected entries can be returned as text or as JSON.
 */
using System;
using System.Collections.Generic;
using BrineLia.Common.Enum;
using Newtonsoft.Json;

namespace BrineLia.Common.ExtendedResult
{
	public interface IResult
	{
		bool HasViolations { get; }
		IList<Violation> Violations { get; }

		/// <summary>
		/// Every AddViolation overload except the one taking a Violation has a log flag that
		/// defaults to true.
		/// </summary>
		void AddViolation(Exception exception, bool log = true);
		void AddViolation(string message, bool log = true);
		void AddViolation(string message, string code, bool log = true);
		void AddViolation(string message, ViolationLevel violationLevel, bool log = true);
		void AddViolation(Violation violation);
		void MergeViolations(IResult serviceResult);
		void MergeViolations(IList<Violation> violationsToMerge);
		void MergeViolations(IList<string> violationMessages);
		string GetViolations();
		string GetViolationsJson();
	}
}
