/*
 * Keeps a static, shared list of running operations that report progress, fed by progress-start
 * events from storage conversion and from each MatrixClient passed to OnClientCreate. A start adds
 * an entry with the next id and hooks the sender's progress and finish events; progress updates
 * the entry's Value; finish unhooks the sender and removes the entry. Every change raises
 * ProcessChange while the list is locked, and exceptions in the handlers are swallowed.
 */
using TalvaBex.ConnectionHandling;
using TalvaBex.Helpers;
using TalvaBex.Interfaces;

#nullable disable
namespace TalvaBex.Process;

public class ProcessManager
{
    public static event ProcessChangeEventHandler ProcessChange;

    public static void OnClientCreate(MatrixClient client)
    {
        client.ProgressStarted += OnProgressStart;
    }

    private static int id = 1;

    public static List<ProcessModel> Processes { get; set; } = new();

    /// <summary>
    /// Runs before any static member is first used, so storage conversion starts are tracked once
    /// the class is touched.
    /// </summary>
    static ProcessManager()
    {
        StorageConverterHelper.ProgressStarted += OnProgressStart;
    }

    public static void OnProgressStart(IProgress sender)
    {
        try
        {
            if (sender is null)
            {
                return;
            }

            lock (Processes)
            {
                // A sender already in the list is ignored, so repeated start events add no
                // duplicate entries.
                if (Processes.Any(p => p.Progress == sender))
                {
                    return;
                }

                // Removing before adding leaves exactly one subscription of each handler even if
                // the sender was hooked earlier.
                sender.ProcessProgress -= Progress_OnProgress;
                sender.ProcessProgress += Progress_OnProgress;
                sender.ProcessFinished -= Progress_OnFinish;
                sender.ProcessFinished += Progress_OnFinish;

                Processes.Add(
                    new ProcessModel
                    {
                        Id = id++, Name = sender.ProcessName, Value = 0, Progress = sender
                    }
                );
                ProcessChange?.Invoke();
            }
        }
        catch
        {
        }
    }

    private static void Progress_OnProgress(IProgress sender, int progress)
    {
        try
        {
            if (sender is null)
            {
                return;
            }

            lock (Processes)
            {
                // First throws when no entry matches; the catch below swallows it, so progress
                // from an unknown sender is ignored.
                var item = Processes.First(x => x.Progress == sender);

                if (item is not null)
                {
                    item.Value = progress;
                }

                ProcessChange?.Invoke();
            }
        }
        catch
        {
        }
    }

    private static void Progress_OnFinish(IProgress sender)
    {
        try
        {
            if (sender is null)
            {
                return;
            }

            lock (Processes)
            {
                var item = Processes.First(x => x != null && x.Progress != null && x.Progress == sender);

                if (item is not null)
                {
                    var progress = item.Progress;

                    if (progress is not null)
                    {
                        progress.ProcessProgress -= Progress_OnProgress;
                        progress.ProcessFinished -= Progress_OnFinish;
                    }

                    Processes.Remove(item);
                }

                ProcessChange?.Invoke();
            }
        }
        catch
        {
        }
    }
}
