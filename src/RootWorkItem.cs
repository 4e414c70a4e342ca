/*
 * Sets up a Composite UI Application Block root WorkItem that holds the services the Amelia data
 * module needs. The constructor configures an ObjectBuilder with event broker, command and
 * object-built notification strategies, initializes the work item with it and only then registers
 * the services, so the services are built with that builder.
 */
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataTables;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectLoaderPFS.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.BuilderStrategies;
using Microsoft.Practices.ObjectBuilder;
using System.Diagnostics;

namespace LANNOLOR.Services.Provider.Amelia
{
    public class RootWorkItem : WorkItem
    {
        public RootWorkItem()
        {
            InitializeRootWorkItem(CreateBuilder());
            StartServices();
        }

        public Builder Builder
        {
            get { return InnerBuilder; }
        }

        public IReadWriteLocator Locator
        {
            get { return InnerLocator; }
        }

        private Builder CreateBuilder()
        {
            var builder = new Builder();
            builder.Strategies.AddNew<EventBrokerStrategy>(BuilderStage.Initialization);
            builder.Strategies.AddNew<CommandStrategy>(BuilderStage.Initialization);
            builder.Strategies.AddNew<ObjectBuiltNotificationStrategy>(BuilderStage.PostInitialization);

            builder.Policies.SetDefault(new ObjectBuiltNotificationPolicy());
            // Objects built through this builder default to singletons, so a registered service is
            // reused on later lookups rather than rebuilt.
            builder.Policies.SetDefault<ISingletonPolicy>(new SingletonPolicy(true));
            return builder;
        }

        private void StartServices()
        {
            // Registered under their interfaces; AmeliaRepository.Open resolves
            // IProjectFileOperations and IDataTableContainer from here.
            RootWorkItem.Services.AddNew<ProjectFileOper, IProjectFileOperations>();
            RootWorkItem.Services.AddNew<LogService, ILogService>();
            RootWorkItem.Services.AddNew<AmlUndoRedoManager, IAmlUndoRedoManager>();
            RootWorkItem.Services.AddNew<DataTableContainer, IDataTableContainer>();
        }

        #region Services

        /// <summary>
        /// Writes log output to the console, with the severity or category put in front of the
        /// message when one is given.
        /// </summary>
        [Service(typeof(ILogService))]
        public class LogService : ILogService
        {
            public void AddToView(string msg, TraceEventType severity)
            {
                System.Console.WriteLine("{0}: {1}", severity, msg);
            }

            public void Write(string msg)
            {
                System.Console.WriteLine(msg);
            }

            public void Write(string msg, string category)
            {
                System.Console.WriteLine("{0}: {1}", category, msg);
            }
        }
        #endregion
    }
}
