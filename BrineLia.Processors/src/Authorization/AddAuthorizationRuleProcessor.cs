using System;
using BrineLia.Auth;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace BrineLia.Processors.Authorization
{
    /// <summary>
    /// Adds one access rule to the current workflow item from configured values.
    /// </summary>
    public class AddAuthorizationRuleProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        /// Point to entity which has to be used.
        /// Type: string.
        /// </summary>
        [ConfigAttribute("Entity", required: false)]
        public string Entity { get; set; }

        /// <summary>
        /// Targeted operation.
        /// Type: string.
        /// </summary>
        [ConfigAttribute("Operation")]
        public string Operation { get; set; }

        /// <summary>
        /// User or role identifier. 
        /// Type: string.
        /// </summary>
        [ConfigAttribute("Identity")]
        public string Identity { get; set; }

        /// <summary>
        /// Result <see cref="Evaluation"/> of authorization process.
        /// Type: bool.
        /// </summary>
        [ConfigAttribute("AccessGranted")]
        public bool AccessGranted { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // A null Entity falls back to the workflow item's own id; an empty string does not,
            // since only null is replaced.
            var entityToUse = Entity ?? context.WfEntity.Id; //use base entity if there is none specified

            // Rules are only appended, so running the step twice adds a duplicate rule.
            context.WfEntity.AuthorizationRules.Add(new AuthorizationRule()
            {
                Entity = entityToUse,
                Operation = Operation,
                Identity = Identity,
                AccessGranted = AccessGranted
            });

            // Logs the resolved entity, not the configured one, so the fallback id shows in the
            // log.
            Logger.Debug(string.Format("[ADDED RULE] Entity={0}, Operation={1}, Identity={2}, AccessGranted={3}", entityToUse, Operation, Identity, AccessGranted));

            return result;
        }
    }
}
