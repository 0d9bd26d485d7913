using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Taskbar;

using FH2Common;

namespace FH2Updater
{
    /// <summary>
    /// Immutable status message sent from the worker through ReportProgress and applied on the UI
    /// thread.
    /// </summary>
    public class UpdateStatus
    {
        public readonly string MainStatus;
        public readonly string SecondaryStatus;
        public readonly string TitlePrefix;

        public readonly bool EnablePlay;
        public readonly bool EnableStop;

        public UpdateStatus(
            string mainStatus,
            string secondaryStatus,
            string titlePrefix,
            bool enablePlay,
            bool enableStop)
        {
            MainStatus = mainStatus;
            SecondaryStatus = secondaryStatus;
            TitlePrefix = titlePrefix;
            EnablePlay = enablePlay;
            // Play and Stop are never both enabled, so if Play is requested Stop is forced off
            // whatever was passed.
            EnableStop = enableStop && (!EnablePlay);
        }
    }

    /// <summary>
    /// Asks the form to switch the bar to continuous mode with this range, resetting the value to
    /// MinValue.
    /// </summary>
    public class UpdateContinuousProgress
    {
        public int MinValue;
        public int MaxValue;

        public UpdateContinuousProgress(int minValue, int maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    /// <summary>
    /// Marker with no fields. Its type alone asks the form to switch the bar back to marquee mode.
    /// </summary>
    public class UpdateMarqueeProgress
    {
    }

    /// <summary>
    /// Marker with no fields. Its type alone asks the form to freeze the elapsed-time counter.
    /// </summary>
    public class UpdateStopElapsedTimer
    {
    }

    /// <summary>
    /// An empty designer category keeps the designer from opening this form; all controls are built
    /// in code.
    /// </summary>
    [DesignerCategory("")]
    public class MainForm : DialogBase
    {
        Label LabelMainStatus;
        ProgressBar ProgressBar;
        Label LabelSecondaryStatus;
        Label LabelElapsedTime;
        Button ButtonPlay;
        Button ButtonStop;

        BackgroundWorker Worker;
        TaskbarManager TaskBarManager;

        string DefaultTitle;

        Process CurrentProcess;
        Timer ElapsedTimer;
        Stopwatch ElapsedStopwatch;

        public MainForm()
        {
            DefaultTitle = Application.ProductName + " Updater";
            CurrentProcess = Process.GetCurrentProcess();

            // Control creation is bracketed by BeforeCreatingControls and AfterCreatingControls,
            // so every control must be added between them.
            BeforeCreatingControls();

            // Taskbar progress is only used from Windows 7 on; elsewhere TaskBarManager stays null
            // and TaskbarManagerIsValid gives false.
            if (OS.HostIsWin7OrNewer()) TaskBarManager = TaskbarManager.Instance;

            Worker = new BackgroundWorker();
            Worker.WorkerReportsProgress = true;
            Worker.WorkerSupportsCancellation = true;
            Worker.DoWork += new DoWorkEventHandler(Worker_OnDoWork);
            Worker.ProgressChanged += new ProgressChangedEventHandler(Worker_OnProgressChanged);
            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_OnCompleted);

            // Upper area with controls which need different background color
            PalePane paleArea = new PalePane();
            paleArea.Location = new Point(0, 0);
            Controls.Add(paleArea);

            LabelMainStatus = new Label();
            LabelMainStatus.Text = "Status...";
            LabelMainStatus.Location = new Point(10, 12);
            LabelMainStatus.AutoSize = true;
            paleArea.Controls.Add(LabelMainStatus);
            // Every label is measured with its sample text first and then fixed to that height,
            // which reserves room for the texts set later. The sample second status has two lines,
            // so two lines are reserved for it.
            FixLabelSize(LabelMainStatus, 479);

            ProgressBar = new ProgressBar();
            ProgressBar.Style = ProgressBarStyle.Marquee;
            ProgressBar.MarqueeAnimationSpeed = 30;
            ProgressBar.Location = new Point(12, LabelMainStatus.Bottom + 5);
            ProgressBar.Size = new Size(475, 21);
            paleArea.Controls.Add(ProgressBar);

            LabelSecondaryStatus = new Label();
            LabelSecondaryStatus.Text = "Secondary status 1\nSecondary status 2";
            LabelSecondaryStatus.Location = new Point(LabelMainStatus.Left, ProgressBar.Bottom + 5);
            LabelSecondaryStatus.AutoSize = true;
            paleArea.Controls.Add(LabelSecondaryStatus);
            FixLabelSize(LabelSecondaryStatus, LabelMainStatus.MaximumSize.Width);

            LabelElapsedTime = new Label();
            LabelElapsedTime.Text = "Elapsed time: 0 sec";
            LabelElapsedTime.Location = new Point(LabelMainStatus.Left, LabelSecondaryStatus.Bottom + 11);
            LabelElapsedTime.AutoSize = true;
            paleArea.Controls.Add(LabelElapsedTime);
            FixLabelSize(LabelElapsedTime, LabelMainStatus.MaximumSize.Width);

            // The pane height follows the last label, so it must be set after all labels are
            // placed.
            paleArea.Size = new Size(499, LabelElapsedTime.Bottom + 12);

            // Lower area with right-aligned buttons
            ButtonPlay = new Button();
            ButtonPlay.Text = "Play";
            ButtonPlay.AutoSize = true;
            ButtonPlay.AutoSizeMode = AutoSizeMode.GrowOnly;
            ButtonPlay.Enabled = false;
            Controls.Add(ButtonPlay);
            ButtonPlay.Click += new EventHandler(ButtonPlay_OnClick);
            AdjustButtonSize(ButtonPlay);

            ButtonStop = new Button();
            ButtonStop.Text = "Stop";
            ButtonStop.AutoSize = true;
            ButtonStop.AutoSizeMode = AutoSizeMode.GrowOnly;
            Controls.Add(ButtonStop);
            ButtonStop.Click += new EventHandler(ButtonStop_OnClick);
            AdjustButtonSize(ButtonStop);

            RightAlignButtons(new Button[] { ButtonPlay, ButtonStop }, paleArea.Right - 9, paleArea.Bottom + 12);

            // The client area is sized from the buttons' final positions, so RightAlignButtons
            // must run first.
            ClientSize = new Size(paleArea.Right, Math.Max(ButtonPlay.Bottom, ButtonStop.Bottom) + 9);

            Text = DefaultTitle;

            AfterCreatingControls();

            MinimizeBox = true;

            Load += new EventHandler(OnFormLoad);
            FormClosing += new FormClosingEventHandler(OnFormClosing);
        }

        void FixLabelSize(Label label, int maxWidth)
        {
            // The sample text has already set the height through AutoSize. Freezing it here keeps
            // later texts from resizing the label or moving the controls below it.
            label.MaximumSize = new Size(maxWidth, label.Height);
            label.AutoSize = false;
            label.Size = label.MaximumSize;

            label.Text = "";
        }

        void OnFormLoad(Object sender, EventArgs e)
        {
            StartElapsedTimer();
            // Refresh makes MainWindowHandle reflect the window that is now shown, which
            // TaskbarManagerIsValid depends on.
            CurrentProcess.Refresh();
            Worker.RunWorkerAsync();
        }

        void OnFormClosing(Object sender, FormClosingEventArgs e)
        {
            // Only a result set by the worker's completion lets the form close. Any other close,
            // including the title bar button, goes through StartStopping and is cancelled, so the
            // form stays open until the worker ends.
            if (DialogResult != DialogResult.OK && DialogResult != DialogResult.Abort)
            {
                StartStopping();
                e.Cancel = true;
            }
            else
            {
                StopElapsedTimer();
            }
        }

        void EnableButton(Button button, bool enable)
        {
            if (enable)
            {
                // Focus only moves to a button when it changes from disabled to enabled, so
                // repeated status reports do not keep taking focus.
                if (!button.Enabled)
                {
                    button.Enabled = true;
                    button.Select();
                }
            }
            else
            {
                if (button.Enabled) button.Enabled = false;
            }
        }

        void ButtonPlay_OnClick(Object sender, EventArgs e)
        {
            StartStopping();
        }

        void ButtonStop_OnClick(Object sender, EventArgs e)
        {
            StartStopping();
        }

        void StartStopping()
        {
            // When Play is enabled, cancelling needs no confirmation. While updating, the user
            // must confirm first. With both disabled, nothing happens.
            if (ButtonPlay.Enabled)
            {
                Worker.CancelAsync();
            }
            else if (ButtonStop.Enabled)
            {
                CustomMessageBox msgBox = new CustomMessageBox(this);
                msgBox.Text = string.Format("Do you want to stop the updating process?\n\nNote: {0} may become unplayable if updating is interrupted.", Application.ProductName);
                msgBox.IconType = CustomMessageBoxIcons.QUESTION;
                msgBox.AddButton("Stop", false, false);
                msgBox.AddButton("Don't Stop", true, false);
                // Index 0 is the first button added, "Stop".
                if (msgBox.Show() == CustomMessageBox.ButtonIndex.Btn0) Worker.CancelAsync();
            }
        }

        void Worker_OnDoWork(Object sender, DoWorkEventArgs e)
        {
            if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.Indeterminate);

            // This runs on a worker thread. Form controls must only be touched from the
            // ProgressChanged and RunWorkerCompleted handlers.
            e.Result = UpdateWorker.Do(sender as BackgroundWorker, e);
        }

        void Worker_OnProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            // A report with no state only moves the value, and only while the bar is continuous. A
            // negative percentage is ignored.
            if (e.UserState == null)
            {
                if ((ProgressBar.Style == ProgressBarStyle.Continuous) && (e.ProgressPercentage >= 0))
                {
                    ProgressBar.Value = e.ProgressPercentage;
                    // The taskbar takes a value counted from zero, so both the value and the
                    // maximum are shifted by Minimum. For example, range 100..300 at 150 shows 50
                    // of 200.
                    if (TaskbarManagerIsValid()) TaskBarManager.SetProgressValue(e.ProgressPercentage - ProgressBar.Minimum, ProgressBar.Maximum - ProgressBar.Minimum);
                }

                return;
            }

            if (e.UserState is UpdateStatus)
            {
                UpdateStatus us = e.UserState as UpdateStatus;

                LabelMainStatus.Text = DialogBase.EscapeControlText(us.MainStatus);
                LabelSecondaryStatus.Text = DialogBase.EscapeControlText(us.SecondaryStatus);
                string title;
                if (string.IsNullOrEmpty(us.TitlePrefix))
                    title = DefaultTitle;
                else
                    title = string.Format("{0} - {1}", us.TitlePrefix, DefaultTitle);
                // The title is only assigned when it changes, which avoids needless repaints of
                // the window caption.
                if (title != Text) Text = title;
                EnableButton(ButtonPlay, us.EnablePlay);
                EnableButton(ButtonStop, us.EnableStop);

                if ((ProgressBar.Style == ProgressBarStyle.Continuous) && (e.ProgressPercentage >= 0))
                {
                    ProgressBar.Value = e.ProgressPercentage;
                    if (TaskbarManagerIsValid()) TaskBarManager.SetProgressValue(e.ProgressPercentage - ProgressBar.Minimum, ProgressBar.Maximum - ProgressBar.Minimum);
                }
            }
            else if (e.UserState is UpdateContinuousProgress)
            {
                UpdateContinuousProgress cp = e.UserState as UpdateContinuousProgress;

                if (ProgressBar.Style != ProgressBarStyle.Continuous)
                {
                    ProgressBar.Style = ProgressBarStyle.Continuous;
                    if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.Normal);
                }

                // Minimum is set before Maximum, then Value is reset to Minimum so it stays inside
                // the new range.
                ProgressBar.Minimum = cp.MinValue;
                ProgressBar.Step = 1;
                ProgressBar.Maximum = cp.MaxValue;
                ProgressBar.Value = ProgressBar.Minimum;
                if (TaskbarManagerIsValid()) TaskBarManager.SetProgressValue(0, ProgressBar.Maximum - ProgressBar.Minimum);
            }
            else if (e.UserState is UpdateMarqueeProgress)
            {
                if (ProgressBar.Style != ProgressBarStyle.Marquee)
                {
                    ProgressBar.Style = ProgressBarStyle.Marquee;
                    if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.Indeterminate);
                }
            }
            else if (e.UserState is UpdateStopElapsedTimer)
            {
                StopElapsedTimer();
            }
        }

        void Worker_OnCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation ends with Abort, so the launcher is not restarted.
            if (e.Cancelled)
            {
                if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.NoProgress);
                DialogResult = DialogResult.Abort;
            }
            else if (e.Error != null)
            {
                StopElapsedTimer();
                if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.Error);
                string errorMessage = StrUtils.FormatError("updating " + Application.ProductName, e.Error.Message);
                if (e.Error.InnerException != null)
                    errorMessage += "\n" + e.Error.InnerException.Message;
                Program.Report(this, errorMessage, CustomMessageBoxIcons.ERROR);
                DialogResult = DialogResult.Abort;
            }
            else if ((bool)e.Result)
            {
                if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.NoProgress);
                DialogResult = DialogResult.OK;
            }
            else
            {
                if (TaskbarManagerIsValid()) TaskBarManager.SetProgressState(TaskbarProgressBarState.NoProgress);
                DialogResult = DialogResult.Abort;
            }
        }

        void StartElapsedTimer()
        {
            // A new stopwatch is started each time, so the counter always begins at zero when the
            // form loads.
            ElapsedStopwatch = new Stopwatch();
            ElapsedStopwatch.Start();
            UpdateElapsedTime();

            ElapsedTimer = new Timer();
            ElapsedTimer.Interval = 1000;
            ElapsedTimer.Tick += (s, e) => UpdateElapsedTime();
            ElapsedTimer.Start();
        }

        void StopElapsedTimer()
        {
            if (ElapsedTimer != null)
            {
                ElapsedTimer.Stop();
                ElapsedTimer.Dispose();
                ElapsedTimer = null;
            }

            // The stopwatch is kept after it stops, so the label keeps showing the final time with
            // "(Finished)".
            if (ElapsedStopwatch != null)
            {
                if (ElapsedStopwatch.IsRunning)
                {
                    ElapsedStopwatch.Stop();
                    UpdateElapsedTime();
                }
            }
        }

        // Why we can't just use DateTime.Now for elapsed time, but we have to use and update a stopwatch?
        // DateTime.Now jumps ±1 seconds during a day depending on NTP-synchronization. This ruins the counter,
        // which can jump ±1 seconds but shall not, just like a true stopwatch.
        void UpdateElapsedTime()
        {
            TimeSpan ts = ElapsedStopwatch.Elapsed;
            // Hours use TotalHours and are not wrapped at a day. For example, 26 hours 5 minutes 3
            // seconds shows as 26:05:03.
            string elapsedTime = string.Format("Total elapsed time: {0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            if (!ElapsedStopwatch.IsRunning) elapsedTime += " (Finished)";
            LabelElapsedTime.Text = elapsedTime;
        }

        bool TaskbarManagerIsValid()
        {
            // Taskbar calls need a shown main window. Before it exists, or on older systems, they
            // are skipped.
            return (TaskBarManager != null) && (CurrentProcess.MainWindowHandle != IntPtr.Zero);
        }
    }
}
