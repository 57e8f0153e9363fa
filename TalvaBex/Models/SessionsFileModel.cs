namespace TalvaBex.Models;

/// <summary>
/// Database-friendly version of <see cref="TalvaBex.DeviceSession.SessionsFile"/>.
/// </summary>
public class SessionsFileModel
{
    /// <summary>
    /// Name of the session file.
    /// </summary>
    /// <example>some_file.sqlite</example>
    public string FileName { get; set; }
    /// <summary>
    /// Session model that that contains file name.
    /// </summary>
    public SessionInfoModel SessionModel { get; set; }
}
