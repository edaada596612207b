/*
 * Shows a fixed-size dialog that runs an UpdateEngine once the window appears and mirrors its
 * progress reports in labels and a progress bar. The Shown event and the retry button both go
 * through BeginUpdate, which resets the display, cancels any earlier run's token and starts
 * RunUpdateAsync without awaiting it. Progress callbacks and the continuations after each await
 * return to the UI thread, so controls are set directly. Success exits the application after a
 * short pause. Failure shows the exception message and the retry button.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FendeZa.Updater;

internal sealed class UpdateForm : Form
{
    private readonly UpdateArgs _args;
    private readonly UpdateEngine _engine;

    private readonly Label _titleLabel;
    private readonly Label _versionLabel;
    private readonly Label _stageLabel;
    private readonly Label _detailLabel;
    private readonly ProgressBar _progressBar;
    private readonly Button _retryButton;

    /// <summary>
    /// Token of the current run. BeginUpdate replaces it on each attempt, and closing the form
    /// cancels it.
    /// </summary>
    private CancellationTokenSource? _cts;

    public UpdateForm(UpdateArgs args)
    {
        _args = args;
        _engine = new UpdateEngine(args);

        Text = "站点主管：收容协议 — 更新";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(560, 260);
        BackColor = Color.FromArgb(0x0C, 0x0E, 0x14);
        ForeColor = Color.FromArgb(0xDC, 0xE0, 0xE8);

        _titleLabel = CreateLabel("站点主管：收容协议", 24, 20, 512, 28, new Font(Font.FontFamily, 14f, FontStyle.Bold));
        _versionLabel = CreateLabel("", 24, 56, 512, 22, Font);
        _stageLabel = CreateLabel("准备更新…", 24, 92, 512, 22, Font);
        _detailLabel = CreateLabel("", 24, 118, 512, 22, Font);

        _progressBar = new ProgressBar
        {
            Location = new Point(24, 156),
            Size = new Size(512, 24),
            Style = ProgressBarStyle.Continuous,
            Minimum = 0,
            Maximum = 100
        };

        _retryButton = new Button
        {
            Text = "重试",
            Location = new Point(456, 196),
            Size = new Size(80, 32),
            Visible = false,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(0x20, 0x24, 0x30),
            ForeColor = Color.FromArgb(0xDC, 0xE0, 0xE8)
        };
        _retryButton.FlatAppearance.BorderColor = Color.FromArgb(0x40, 0x48, 0x60);
        _retryButton.Click += (_, _) => BeginUpdate();

        Controls.AddRange(new Control[] { _titleLabel, _versionLabel, _stageLabel, _detailLabel, _progressBar, _retryButton });

        // Starting on Shown rather than in the constructor means the first progress report already
        // has visible controls to update.
        Shown += (_, _) => BeginUpdate();
        FormClosing += OnFormClosing;
    }

    private static Label CreateLabel(string text, int x, int y, int w, int h, Font font)
        => new()
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(w, h),
            Font = font,
            ForeColor = Color.FromArgb(0xDC, 0xE0, 0xE8)
        };

    private void BeginUpdate()
    {
        _retryButton.Visible = false;
        _progressBar.Value = 0;
        _versionLabel.Text = $"v{_args.CurrentVersion}  →  v{_args.TargetVersion}";

        // Cancels a run that may still be going. If it ends with OperationCanceledException, the
        // empty catch keeps it from writing a failure over the new run's labels.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        // The task is discarded because RunUpdateAsync catches every exception itself.
        _ = RunUpdateAsync(_cts.Token);
    }

    private async Task RunUpdateAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Progress is built here, on the UI thread, so it posts each report back to that
            // thread. The IsDisposed check drops reports that arrive after the form is gone.
            IProgress<UpdateProgressReport> progress = new Progress<UpdateProgressReport>(report =>
            {
                if (IsDisposed)
                    return;

                _stageLabel.Text = report.Stage;
                if (report.TotalBytes is > 0)
                {
                    // The clamp keeps the value inside the bar's 0–100 range. For example,
                    // 5,242,880 of 20,971,520 bytes gives 25.0, which becomes 25.
                    var pct = (int)Math.Max(0, Math.Min(100, report.BytesReceived * 100.0 / report.TotalBytes.Value));
                    _progressBar.Value = pct;
                    _detailLabel.Text = $"{FormatBytes(report.BytesReceived)} / {FormatBytes(report.TotalBytes.Value)} · {FormatBytes((long)report.BytesPerSecond)}/s · {pct}%";
                }
                else
                {
                    // With no known total, only the received bytes and speed are shown. Before any
                    // bytes arrive, the line is cleared.
                    _detailLabel.Text = report.BytesReceived > 0
                        ? $"{FormatBytes(report.BytesReceived)} · {FormatBytes((long)report.BytesPerSecond)}/s"
                        : "";
                }
            });

            await _engine.RunAsync(progress, cancellationToken).ConfigureAwait(true);

            _stageLabel.Text = "更新即将完成";
            _detailLabel.Text = "游戏即将启动…";
            _progressBar.Value = 100;
            // CancellationToken.None keeps closing the form from cutting the pause short.
            // Application.Exit then ends the message loop.
            await Task.Delay(600, CancellationToken.None).ConfigureAwait(true);
            Application.Exit();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // The form may have been disposed while the run failed, and writing to its controls
            // would then throw.
            if (IsDisposed)
                return;

            _stageLabel.Text = "更新失败";
            _detailLabel.Text = ex.Message;
            _retryButton.Visible = true;
        }
    }

    private void OnFormClosing(object? sender, FormClosingEventArgs e)
    {
        // A visible retry button means the last run already failed, so there is nothing to cancel.
        if (_retryButton.Visible)
            return;
        _cts?.Cancel();
    }

    /// <summary>
    /// Picks the largest binary unit the value reaches. For example, 1,572,864 gives "1.50 MB",
    /// 1536 gives "1.5 KB", and values under 1024 stay whole bytes.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        const double Gb = 1024.0 * 1024.0 * 1024.0;
        const double Mb = 1024.0 * 1024.0;
        if (bytes >= Gb)
            return $"{bytes / Gb:0.00} GB";
        if (bytes >= Mb)
            return $"{bytes / Mb:0.00} MB";
        if (bytes >= 1024)
            return $"{bytes / 1024.0:0.0} KB";
        return $"{bytes} B";
    }
}
