// Stand-in for Microsoft.WindowsAPICodePack.Taskbar, which no package registry serves: the Windows
// taskbar's progress display. There is no Windows taskbar here, so the calls change nothing.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8,
    }

    public class TaskbarManager
    {
        static readonly TaskbarManager instance = new TaskbarManager();

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        public void SetProgressState(TaskbarProgressBarState state)
        {
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
        }
    }
}
