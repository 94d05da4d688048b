using System;
using Newtonsoft.Json;

namespace Obberio.Models;

/// <summary>
/// This is the class of the json file containing define date
/// </summary>
public class Holiday
{

    /// <summary>
    /// The name of the folder in which the holiday is called
    /// </summary>
    [JsonProperty(Order = 1)]
    public string? FolderName { get; set; }
    /// <summary>
    /// Month of the start day
    /// </summary>
    [JsonProperty(Order = 2)]
    public int StartDateMonth { get; set; }

    /// <summary>
    /// Day of the start day
    /// </summary>
    [JsonProperty(Order = 3)]
    public int StartDateDay { get; set; }
    /// <summary>
    /// Month of the end day
    /// </summary>
    [JsonProperty(Order = 4)]
    public int EndDateMonth { get; set; }

    /// <summary>
    /// Day of the end day 
    /// </summary>
    [JsonProperty(Order = 5)]
    public int EndDateDay { get; set; }
    /// <summary>
    /// Slack Message that will be called in the slack where the events are in case of multiple problems (All company has problem etc)
    /// </summary>
    [JsonProperty(Order = 6)]
    public string? SlackMessage { get; set; }
    /// <summary>
    /// Start date in all year based on the month and day given
    /// </summary>
    public DateTime StartDate { get; set; }
    /// <summary>
    /// End Date in all year based on the month and day given
    /// </summary>
    public DateTime EndDate { get; set; }

}
