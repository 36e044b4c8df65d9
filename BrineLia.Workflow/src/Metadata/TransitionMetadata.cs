/*
 * One edge of a workflow: leaving the start state on the event leads to the default end state. All
 * three values are required; a null or empty string throws ArgumentNullException naming the
 * parameter.
 */
using System;

namespace BrineLia.Workflow.Metadata
{
    public class TransitionMetadata
    {
        public TransitionMetadata(string startState, string defaultEndState, string eventId)
        {
            if (string.IsNullOrEmpty(startState))
            {
                throw new ArgumentNullException("startState");
            }

            if (string.IsNullOrEmpty(defaultEndState))
            {
                throw new ArgumentNullException("defaultEndState");
            }

            if (string.IsNullOrEmpty(eventId))
            {
                throw new ArgumentNullException("eventId");
            }

            StartState = startState;
            DefaultEndState = defaultEndState;
            EventId = eventId;
        }

        public string StartState { get; private set; }

        public string DefaultEndState { get; private set; }

        public string EventId { get; private set; }
    }
}
