/*
 * Display names and finality of one state. IsFinal is true when the state is implicitly final or
 * explicitly marked true. An explicit false or null cannot override an implicit true, and the
 * getter never returns null.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class WorkflowStateMetadata
    {
        public WorkflowStateMetadata(string stateId, IEnumerable<Translation> nameTranslations, bool finalImplicit, bool? finalExplicit)
        {
            StateId = stateId;
            NameTranslations = nameTranslations;
            FinalImplicit = finalImplicit;
            FinalExplicit = finalExplicit;
        }

        public string StateId { get; private set; }

        public IEnumerable<Translation> NameTranslations { get; private set; }

        public bool FinalImplicit { get; private set; }

        public bool? FinalExplicit { get; private set; }

        public bool? IsFinal
        {
            get
            {
                return FinalImplicit || (FinalExplicit.HasValue && FinalExplicit.Value);
            }
        }
    }
}
