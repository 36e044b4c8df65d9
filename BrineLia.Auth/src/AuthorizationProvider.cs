using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;

namespace BrineLia.Auth
{
    /// <summary>
    /// Provider for authorization decissions in BrineLia
    /// </summary>
    public class AuthorizationProvider
    {
        private readonly IList<AuthorizationRule> _authorizationRules;
        private readonly ILog _logger;

        /// <summary>
        /// Auhorization provider constructor
        /// </summary>
        /// <param name="authorizationRules">List of authorization rules that define the service</param>
        public AuthorizationProvider(IList<AuthorizationRule> authorizationRules)
        {
            // The list is stored by reference, not copied, so rules added here also appear in the
            // caller's list, and changes the caller makes show up in later decisions.
            _authorizationRules = authorizationRules;
            _logger = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Checks whether access shall be granted or denied for an username to perform
        /// a operation on a entity.
        /// </summary>
        /// <param name="identity">User identity, e.g. username</param>
        /// <param name="operation">Operation which access is tested for</param>
        /// <param name="entity">Entity operation is performed on</param>
        /// <returns>True if access is accepted, false otherwise</returns>
        public bool IsAccessGranted(string identity, string operation, string entity)
        {
            // Entity and operation are compared with ordinary string equality, so matching is
            // exact and case-sensitive. A null entity or operation matches only rules whose field
            // is also null.
            var matchingRules = (from ar in _authorizationRules where ar.Entity == entity && ar.Operation == operation select ar).ToList();

            // There need to exist at least one rule containing the operation
            // and the entity, otherwise we don't support that and per policy
            // need to DENY access
            if (!matchingRules.Any())
            {
                LogAccessDenied(identity, operation, entity, "No matching rule found for the Entity-Operation pair.");
                return false;
            }

            // First check if there is a matching pair regarding operation, entity
            // *and identity*
            AuthorizationRule directRule = matchingRules
                .FirstOrDefault(r => r.Identity == identity);

            // If there was a direct rule describing this account, we return since
            // we can't match anything more specific (wildcard match not allowed)
            if (directRule != null)
            {
                if (directRule.AccessGranted)
                    LogAccessGranted(identity, operation, entity, "Rule explicitly granting access for this identity found.");
                else
                    LogAccessDenied(identity, operation, entity, "Rule explicitly revoking access for this identity found.");
                // An identity rule decides on its own, so a deny for this identity wins over a "*"
                // rule that grants.
                return directRule.AccessGranted;
            }

            // If there is no direct match, we need to check for the wildcard character '*'
            AuthorizationRule wildCardRule = matchingRules
                .FirstOrDefault(r => r.Identity == "*");

            // The "*" rule applies only when no rule names this identity exactly. An identity that
            // is literally "*" is already decided by the direct rule check above.
            if (wildCardRule != null)
            {
                if (wildCardRule.AccessGranted)
                    LogAccessGranted(identity, operation, entity, "Access granted based on * wildcard.");
                else
                    LogAccessDenied(identity, operation, entity, "Access denied based on * wildcard.");
                // When several rules share the same entity, operation and identity, only the first
                // in list order counts.
                return wildCardRule.AccessGranted;
            }

            // If the code reaches this stages there is no rule matching, and 
            // we need to deny access
            return false;
        }

        /// <summary>
        /// Checks whether access shall be granted or denied for a list of username to perform
        /// a operation on a entity.
        /// </summary>
        /// <param name="identities">User identities, e.g. for username 'idamin', groups 'global\administrator' and 'global\users' access 
        /// would be expected if only 'global\administrator' holds the respective rights.</param>
        /// <param name="operation">Operation which access is tested for</param>
        /// <param name="entity">Entity operation is performed on</param>
        /// <returns>True if access is accepted, false otherwise</returns>
        public bool IsAccessGranted(IList<string> identities, string operation, string entity)
        {
            // Any stops at the first identity that is granted, so only earlier identities are
            // evaluated and logged; an empty list returns false without logging anything.
            return identities.Any(identity => IsAccessGranted(identity, operation, entity));
        }

        /// <summary>
        /// Adds another authorization rule to the internal list of authorization rules. If there is a conflicting rule,
        /// the existing rule is updated to use the new values. Otherwise the rule is added.
        /// </summary>
        /// <param name="identity">Identity expression for rule</param>
        /// <param name="operation">Operation expression for rule</param>
        /// <param name="entity">Entity expression for rule</param>
        /// <param name="accessAllowed">If true, allow access when the rule is matched, otherwise deny</param>
        public void AddAuthorizationRule(string identity, string operation, string entity, bool accessAllowed = true)
        {
            // Conflicting means the same identity, operation and entity. Matching that triple
            // keeps each triple to one rule when rules are added only through this method.
            AuthorizationRule rule = (from ar in _authorizationRules where ar.Operation == operation && ar.Identity == identity && ar.Entity == entity select ar).FirstOrDefault();
            if (rule != null)
            {
                // Updating the existing rule in place changes the decision for every later check,
                // and there is no separate remove operation.
                rule.AccessGranted = accessAllowed;
                return;
            }

            // Adding requires a list that is not read-only; an array passed in as an IList would
            // throw here.
            _authorizationRules.Add(new AuthorizationRule { Identity = identity, Operation = operation, Entity = entity, AccessGranted = accessAllowed});
        }

       /// <summary>
       /// Logs denial of access.
       /// </summary>
       /// <param name="identity">Identity expression to log</param>
       /// <param name="operation">Operation expression to log</param>
       /// <param name="entity">Entity expression to log</param>
       /// <param name="reason">Reason to log</param>
        private void LogAccessDenied(string identity, string operation, string entity, string reason)
        {
            var sb = new StringBuilder();
            sb.Append("[DENIED] Access denied for: ");
            sb.Append("Identity=" + identity + ", ");
            sb.Append("Operation=" + operation + ", ");
            sb.Append("Entity=" + entity + ", ");
            sb.Append("Reason=" + reason + ", ");
            // Denials are logged at Warn and grants at Info, so grants can be filtered out by log
            // level while denials are kept.
            _logger.Warn(sb.ToString());
        }

        /// <summary>
        /// Logs a grant of access.
        /// </summary>
        /// <param name="identity">Identity expression to log</param>
        /// <param name="operation">Operation expression to log</param>
        /// <param name="entity">Entity expression to log</param>
        /// <param name="reason">Reason to log</param>
        private void LogAccessGranted(string identity, string operation, string entity, string reason)
        {
            var sb = new StringBuilder();
            sb.Append("[GRANTED] Access granted for: ");
            sb.Append("Identity=" + identity + ", ");
            sb.Append("Operation=" + operation + ", ");
            sb.Append("Entity=" + entity + ", ");
            sb.Append("Reason=" + reason + ", ");
            _logger.Info(sb.ToString());
        }
    }
}
