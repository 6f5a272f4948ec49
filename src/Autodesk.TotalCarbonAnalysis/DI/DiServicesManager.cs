using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers;
using Autodesk.TotalCarbonAnalysis.Helpers;
using Autodesk.TotalCarbonAnalysis.Logic;
using Autodesk.TotalCarbonAnalysis.UI;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.TotalCarbonAnalysis.DI
{
    /// <summary>
    /// The add-in's service container. The host's objects are taken from <see cref="RevitUIApp"/> each time
    /// a service is resolved, so it must be set before the first lookup.
    /// </summary>
    public sealed class DiServicesManager
    {
        private readonly ServiceProvider _serviceProvider;

        private DiServicesManager()
        {
            var services = new ServiceCollection();
            services.AddTransient(_ => RevitUIApp);
            services.AddTransient(_ => RevitUIApp.getUIApplication());
            services.AddTransient<IRibbonManager, RibbonManager>();
            services.AddTransient<IConfig, AppConfig>();
            services.AddSingleton<ILogger, Logger>();
            services.AddTransient<IInsightsHttpClient, InsightsHttpClient>();
            services.AddTransient<IRevitWebServices, RevitWebServices>();
            services.AddTransient<IRevitApiHelper, RevitApiHelper>();
            services.AddTransient<ITaskDialogWrapper, TaskDialogWrapper>();
            services.AddTransient<ShowTotalCarbonAnalysis>();
            services.AddTransient<GenerateInsightX>();
            // One instance, so that the group GenerateInsightX leaves open is the one its command ends.
            services.AddSingleton<RevitTransactionManager>();
            _serviceProvider = services.BuildServiceProvider();
        }

        public static UIControlledApplication RevitUIApp { get; set; } = null!;

        public static DiServicesManager Instance { get; } = new DiServicesManager();

        /// <returns>False when no service of that type is registered.</returns>
        public bool TryGetService<T>([MaybeNullWhen(false)] out T service)
        {
            service = _serviceProvider.GetService<T>();
            return service is not null;
        }
    }
}
