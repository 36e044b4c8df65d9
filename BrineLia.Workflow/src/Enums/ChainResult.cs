/*
 * Two-valued chain outcome; Accept is zero, so it is the default value.
 */
namespace BrineLia.Workflow.Enums
{
    public enum ChainResult
    {
        Accept = 0,
        Reject = 1
    }
}
