/*
 * Autofac module that wires three services: one transition factory per lifetime scope, a new disk
 * persistence service on each resolve, and a single timeout manager shared by the whole container.
 */
using Autofac;
using BrineLia.Storage;
using BrineLia.Workflow.TransitionFactory;
using BrineLia.Workflow.TimeoutManager;

namespace BrineLia.Workflow.IoC
{
    public class BrineLiaWorkflowAutoFacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {                  
            builder.RegisterType<AutoFacTransitionFactory>().As<ITransitionFactory>().InstancePerLifetimeScope();

            builder.RegisterType<DiskSecurePersistenceService>().As<ISecurePersistenceService>();

            builder.RegisterType<TimeoutManager.TimeoutManager>().As<ITimeoutManager>().SingleInstance();
        }
    }
}
