/*
 * Reply to a simulation submission, giving its id, name, creation time, notification channel and
 * the id of its model.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Responses;

public class SubmitSimulationResponse
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? NotificationChannel { get; set; }
    public ModelSimulationInfo? Model { get; set; }
}

public class ModelSimulationInfo
{
    public string? Id { get; set; }
}
