/*
 * Supplies the service endpoints and the assembly version through IConfig. The constructor sets
 * the three URL properties to built-in defaults, replaces them from the appSettings of the
 * configuration file beside the calling assembly when that file exists, and then sets Version from
 * the assembly's metadata.
 */
namespace Autodesk.TotalCarbonAnalysis.Helpers
{
    using System.Configuration;
    using System.Reflection;
    using Autodesk.TotalCarbonAnalysis.Abstractions;
    using Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers;
    using Autodesk.TotalCarbonAnalysis.Properties;

    public sealed class AppConfig : IConfig
    {
        private readonly IRevitWebServices _revitWebSrv;

        public string Version { get; private set; }

        public string InsightXUrl { get; private set; }

        public string ForgeApiUrl { get; private set; }

        public string InsightForgeApiBasePath { get; private set; }

        public AppConfig(IRevitWebServices revitWebServices)
        {
            _revitWebSrv = revitWebServices;
            ReadConfig();
            GetVersion();
        }

        private void GetVersion()
        {
            // use the `Version` attribute from the generated AssemblyInfo.cs
            var versionAttr = typeof(AppConfig).Assembly.GetName().Version;
            Version = versionAttr.ToString();
        }

        /// <summary>
        /// Read the configuration file and set defaults if necessary
        /// </summary>
        private void ReadConfig()
        {
            // Defaults that point to prod
            InsightXUrl = "https://forma-carbon-insights.autodesk.com/";
            ForgeApiUrl = "https://developer.api.autodesk.com";
            InsightForgeApiBasePath = "insight";

            // OpenExeConfiguration looks for the .config file belonging to this path. When there
            // is none, HasFile is false and the defaults stay.
            var configFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
            if (!configFile.HasFile)
            {
                return;
            }

            // Once a file exists, each property takes its value from the file. A key that is
            // absent yields null through ?. rather than keeping the default.
            InsightXUrl = configFile.AppSettings.Settings[Resources.StringConfigFileInsightUrlKey]?.Value;
            ForgeApiUrl = configFile.AppSettings.Settings[Resources.StringConfigFileForgeApiUrlKey]?.Value;
            InsightForgeApiBasePath = configFile.AppSettings.Settings[Resources.StringConfigFileForgeApiInsightBasePathKey]?.Value;
        }
    }
}
