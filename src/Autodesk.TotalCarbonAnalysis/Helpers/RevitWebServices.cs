/*
 * Answers GetUserId with the host application's LoginUserId, read afresh from the injected
 * UIApplication on every call.
 */
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;

namespace Autodesk.TotalCarbonAnalysis.Helpers
{
    public sealed class RevitWebServices(UIApplication uiApp) : IRevitWebServices
    {
        public string GetUserId() => uiApp.Application.LoginUserId;
    }
}
