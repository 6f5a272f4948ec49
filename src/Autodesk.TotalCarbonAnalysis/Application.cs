/*
 * Serves as the Revit add-in entry point. On startup it gets the Revit application and refuses to
 * load in a Vasari product. It then stores the UI application in the static DI manager, resolves
 * the ribbon manager, and reports success only if that manager builds the ribbon. Shutdown has
 * nothing to release.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.TotalCarbonAnalysis.DI;

namespace Autodesk.TotalCarbonAnalysis
{
    public class Application : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            Autodesk.Revit.ApplicationServices.Application? revitApplication = application?.getUIApplication()?.Application;
            // Note: connect to Revit failed.
            if (revitApplication is null)
            {
                return Result.Failed;
            }

            if( revitApplication.Product == ProductType.Vasari) {
                return Result.Failed;
            }
            // This is set before the first DiServicesManager.Instance lookup below, so it is
            // available while services are resolved.
            DiServicesManager.RevitUIApp = application!;

            if (DiServicesManager.Instance.TryGetService<IRibbonManager>(out var ribbonManager))
            {
                if (ribbonManager.GenerateRibbon())
                {
                    return Result.Succeeded;
                }
            }

            // Reached when no IRibbonManager is registered or when GenerateRibbon returns false.
            return Result.Failed;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
