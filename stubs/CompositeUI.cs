// Stand-in for the application framework's work items (Microsoft.Practices.CompositeUI), which no
// registry serves. A work item builds its services through its Builder and keeps them in its locator.
using System;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.CompositeUI
{
    public class WorkItem
    {
        public ServiceCollection Services { get; private set; }

        // Only root work items exist here, so each one is its own root.
        public WorkItem RootWorkItem
        {
            get { return this; }
        }

        protected Builder InnerBuilder { get; private set; }
        protected IReadWriteLocator InnerLocator { get; private set; }

        protected void InitializeRootWorkItem(Builder builder)
        {
            InnerBuilder = builder;
            InnerLocator = new Locator();
            Services = new ServiceCollection(builder, InnerLocator);
        }
    }

    public class ServiceCollection
    {
        private readonly Builder _builder;
        private readonly IReadWriteLocator _locator;

        internal ServiceCollection(Builder builder, IReadWriteLocator locator)
        {
            _builder = builder;
            _locator = locator;
        }

        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs
        {
            var service = (TService)_builder.BuildUp(_locator, typeof(TService));
            _locator.Add(typeof(TRegisterAs), service);
            return service;
        }

        public TService Get<TService>()
        {
            return (TService)_locator.Get(typeof(TService));
        }

        public TService Get<TService>(bool ensureExists)
        {
            return Get<TService>();
        }
    }

    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute(Type registerAs)
        {
        }
    }
}

namespace Microsoft.Practices.CompositeUI.BuilderStrategies
{
    // Nothing here publishes events, handles commands or waits for built objects, so these hand
    // each object on unchanged.
    public class EventBrokerStrategy : BuilderStrategy
    {
    }

    public class CommandStrategy : BuilderStrategy
    {
    }

    public class ObjectBuiltNotificationStrategy : BuilderStrategy
    {
    }

    public class ObjectBuiltNotificationPolicy
    {
    }
}
