/*
 * One tracked operation: its sequential id, display name, last progress value and source.
 */
using TalvaBex.Interfaces;

#nullable disable
namespace TalvaBex.Process;

public class ProcessModel
{
    public int Id { get; set; }

    public string Name { get; set; }

    public int Value { get; set; }

    public IProgress Progress { get; set; }
}
