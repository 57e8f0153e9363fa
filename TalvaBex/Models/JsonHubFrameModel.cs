/*
 * Holds one frame's start time, timestamp and two-dimensional grid of unsigned values.
 */
namespace TalvaBex.Models;

public class JsonHubFrameModel
{
    public string? StartTime { get; set; }
    public float CurrentFrameTimestamp { get; set; }
    public uint[,] FrameData { get; set; }
}
