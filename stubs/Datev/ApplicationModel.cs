// Stand-in for the DATEV application framework (application, work item, configuration profile),
// which is installed with the DATEV programs and can't be had here. Only the members that
// Support/DatevApplication.cs calls.
using System.Collections.Generic;
using System.Configuration;
using Datev.Framework.ConfigurationModel;
using Datev.Framework.Data;
using Datev.Framework.WorkItemModel;

namespace Datev.Framework.ApplicationModel
{
    /// <summary>
    /// Application settings given before <see cref="Application{TWorkItem}.Run"/>.
    /// </summary>
    public class ApplicationSetup
    {
        /// <summary>
        /// Name of the application; the connection manager reports it to the database server.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Base of a framework application: <see cref="Run"/> builds the root work item with its
    /// services, then calls the application's <see cref="Start"/>.
    /// </summary>
    public abstract class Application<TWorkItem> where TWorkItem : WorkItem, new()
    {
        protected Application()
        {
            Setup = new ApplicationSetup();
        }

        /// <summary>
        /// Settings of this application.
        /// </summary>
        public ApplicationSetup Setup { get; private set; }

        /// <summary>
        /// Where the application's settings are read from; the app config when not set.
        /// </summary>
        public AppConfigProfile ConfigurationProfile { get; set; }

        /// <summary>
        /// The work item built by <see cref="Run"/>; null before.
        /// </summary>
        public TWorkItem RootWorkItem { get; private set; }

        /// <summary>
        /// Builds the root work item, registers the connection manager and starts the application.
        /// </summary>
        public void Run()
        {
            AppConfigProfile profile = ConfigurationProfile ?? new AppConfigProfile();
            RootWorkItem = new TWorkItem();
            RootWorkItem.Services.Add<IConnectionManager>(new ConnectionManager(profile, Setup.Name));
            Start();
        }

        /// <summary>
        /// The application's own start, called by <see cref="Run"/>.
        /// </summary>
        protected abstract void Start();
    }
}

namespace Datev.Framework.WorkItemModel
{
    /// <summary>
    /// A unit of work and the services it offers.
    /// </summary>
    public class WorkItem
    {
        public WorkItem()
        {
            Services = new ServiceCollection();
        }

        public ServiceCollection Services { get; private set; }
    }

    /// <summary>
    /// Services of a work item, one per service type.
    /// </summary>
    public class ServiceCollection
    {
        private readonly Dictionary<System.Type, object> services = new Dictionary<System.Type, object>();

        public void Add<T>(T service) where T : class
        {
            services[typeof(T)] = service;
        }

        /// <summary>
        /// The service registered for <typeparamref name="T"/>, or null when there is none.
        /// </summary>
        public T Get<T>() where T : class
        {
            object service;
            return services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}

namespace Datev.Framework.ConfigurationModel
{
    /// <summary>
    /// Settings profile backed by the appSettings of the application's config file.
    /// </summary>
    public class AppConfigProfile
    {
        /// <summary>
        /// The value of the appSettings key, or null when the key is missing.
        /// </summary>
        public string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
