/*
 * Gives every service an AppConfig, read at construction from the configuration manager that the
 * supplied dependency service resolves; the parameterless constructor supplies a
 * DependencyServiceWrapper for that lookup.
 */
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;

namespace Obrefen.Support.ConnectApp.Services
{
    public class BaseService
    {
        private readonly IDependencyService _dependencyService;
        public AppConfig AppConfig { get; set; }
        public BaseService() : this(new DependencyServiceWrapper())
        {

        }

        public BaseService(IDependencyService dependencyService)
        {
            _dependencyService = dependencyService;
            IConfigurationManager configurationManager = _dependencyService.Resolve<IConfigurationManager>();
            AppConfig = configurationManager.AppConfig;
        }
    }
}
