/*
 * Collects Violation objects for an operation. HasViolations becomes true as soon as any violation
 * is added, whatever its level. The AddViolation overloads construct a Violation, which logs
 * itself unless log is false, while the merge methods copy existing Violation instances from
 * elsewhere without logging them again. The collected violations can be read out as plain text, as
 * JSON, or shown in a message box through ViolationVisualizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrineLia.Common.Enum;
using BrineLia.Common.Helper;

namespace BrineLia.Common.ExtendedResult
{
    public class Result : IResult
    {
        /// <summary>
        /// Created once in the constructor; Violations exposes this same mutable list, so callers
        /// can change it directly.
        /// </summary>
        private readonly IList<Violation> violations;
        public IList<Violation> Violations => violations;

        /// <summary>
        /// Counts every level, so a single Message-level entry is enough to make this true.
        /// </summary>
        public bool HasViolations => Violations.Any();

        public Result()
        {
            violations = new List<Violation>();
        }

        public void AddViolation(Exception exception, bool log = true)
        {
            violations.Add(new Violation(exception, log));
        }

        public void AddViolation(string message, bool log = true)
        {
            violations.Add(new Violation(message, log));
        }

        public void AddViolation(string message, string code, bool log = true)
        {
            violations.Add(new Violation(message, code, log));
        }

        public void AddViolation(string message, ViolationLevel violationLevel, bool log = true)
        {
            violations.Add(new Violation(message, violationLevel, log));
        }

        public void AddViolation(string message, string code, ViolationLevel violationLevel, bool log = true)
        {
            violations.Add(new Violation(message, code, violationLevel, log));
        }

        public void AddViolation(Violation violation)
        {
            violations.Add(violation);
        }

        public void MergeViolations(IResult serviceResult)
        {
            // A null result is ignored and leaves this result unchanged.
            if (serviceResult == null) return;
            MergeViolations(serviceResult.Violations);
        }

        public void MergeViolations(IList<Violation> violationsToMerge)
        {
            foreach (var violation in violationsToMerge)
            {
                // Adds the same instances rather than copies, and they are not logged a second
                // time.
                AddViolation(violation);
            }
        }

        public void MergeViolations(IList<string> violationMessages)
        {
            foreach (var violation in violationMessages)
            {
                // Each string becomes a new Violation at the Unspecified level, which is logged as
                // a warning by default.
                AddViolation(violation);
            }
        }

        public string GetViolations()
        {
            var sb = new StringBuilder();
            foreach (var violation in violations)
                sb.AppendLine(violation.Message);
            return sb.ToString();
        }

        public string GetViolationsJson()
        {
            // Each violation is first turned into its own JSON string, so the wrapper holds a list
            // of strings rather than nested objects.
            return new
            {
                Violations = Violations.Select(v => v.ToJson()).ToList()
            }.ConvertToJson();
        }

        public void ShowViolations()
        {
            // Uses the visualizer's default managers; nothing is shown if no visualization manager
            // has been set.
            ViolationVisualizer.ShowErrors(violations);
        }
    }
}
