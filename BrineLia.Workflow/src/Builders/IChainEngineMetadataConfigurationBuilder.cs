/*
 * Declares a builder contract whose single Build method produces a
 * ChainEngineMetadataConfiguration.
 */
using BrineLia.Workflow.Metadata;

namespace BrineLia.Workflow.Builders
{
    public interface IChainEngineMetadataConfigurationBuilder
    {
        ChainEngineMetadataConfiguration Build();
    }
}
