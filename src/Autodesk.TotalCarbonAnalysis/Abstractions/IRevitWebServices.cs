namespace Autodesk.TotalCarbonAnalysis.Abstractions
{
    public interface IRevitWebServices
    {
        /// <summary>
        /// The id of the user signed in to the host.
        /// </summary>
        string GetUserId();
    }
}
