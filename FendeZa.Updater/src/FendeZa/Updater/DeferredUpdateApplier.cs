/*
 * Copies an extracted update into the game folder from a separate PowerShell process, after both
 * the updater and the game have exited. Schedule writes the script from BuildScript into the work
 * folder. It then starts the script hidden, passing the updater's process ID, staging folder, game
 * folder, restart executable and log path as named parameters, and returns without waiting. The
 * script then does the waiting, copying, relaunch and cleanup on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace FendeZa.Updater
{
    /// <summary>
    /// 游戏运行中无法替换主 exe / dll；由 PowerShell 在主进程退出后执行文件覆盖。
    /// </summary>
    internal static class DeferredUpdateApplier
    {
        /// <summary>
        /// The updater process must exit within 120 seconds of this call, or the script's first
        /// wait times out and it shows an error dialog. stagingDir must already hold the extracted
        /// package.
        /// </summary>
        public static void Schedule(UpdateArgs args, string stagingDir, int updaterProcessId, string workRoot)
        {
            var scriptPath = Path.Combine(workRoot, "apply-update.ps1");
            var logPath = Path.Combine(workRoot, "apply-error.log");
            Directory.CreateDirectory(workRoot);
            // The byte-order mark matters because Windows PowerShell reads a script without one in
            // the system code page, which would garble the Chinese messages inside it.
            File.WriteAllText(scriptPath, BuildScript(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));

            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
            };
            // Each value is quoted as its own argument, so paths containing spaces arrive intact.
            var argumentList = new List<string>();
            // -NoProfile keeps user profile scripts out of the run, and -ExecutionPolicy Bypass
            // lets the freshly written, unsigned script run whatever the machine's policy is.
            argumentList.Add("-NoProfile");
            argumentList.Add("-ExecutionPolicy");
            argumentList.Add("Bypass");
            argumentList.Add("-WindowStyle");
            argumentList.Add("Hidden");
            argumentList.Add("-File");
            argumentList.Add(scriptPath);
            argumentList.Add("-UpdaterPid");
            argumentList.Add(updaterProcessId.ToString());
            argumentList.Add("-StagingDir");
            argumentList.Add(stagingDir);
            argumentList.Add("-GameDir");
            argumentList.Add(args.GameDir);
            argumentList.Add("-RestartExe");
            argumentList.Add(args.RestartExe);
            argumentList.Add("-LogPath");
            argumentList.Add(logPath);
            // Embedded double quotes become \" before wrapping, so C:\My Games is passed as "C:\My
            // Games" and process ID 4120 as "4120".
            psi.Arguments = string.Join(" ", argumentList.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));

            var process = Process.Start(psi);
            if (process is null)
            {
                throw new InvalidOperationException("无法启动更新安装脚本。");
            }
        }

        /// <summary>
        /// With ErrorActionPreference set to Stop, any cmdlet error jumps to the catch block. That
        /// block logs the message, shows an error dialog naming the log path and exits with code 1.
        /// The finally block always deletes the staging folder and the script file, even after a
        /// failure, so a retry must stage the package again.
        /// </summary>
        private static string BuildScript()
        {
            // The script first waits up to 120 s for the updater PID and throws on timeout. It
            // then waits up to 120 s for any process whose full path equals GameDir joined with
            // RestartExe, returning quietly on timeout. Next it copies each staged file to the
            // same relative path under GameDir, retrying up to 12 times 500 ms apart, but skips
            // settings.json and anything under Saves. For example, C:\T\staging\Saves\a.sav gives
            // Saves\a.sav, which normalizes to Saves/a.sav and is skipped. Zero copied files is an
            // error; otherwise it starts the game from GameDir.
            return """
param(
    [Parameter(Mandatory = $true)][int]$UpdaterPid,
    [Parameter(Mandatory = $true)][string]$StagingDir,
    [Parameter(Mandatory = $true)][string]$GameDir,
    [Parameter(Mandatory = $true)][string]$RestartExe,
    [Parameter(Mandatory = $true)][string]$LogPath
)

$ErrorActionPreference = 'Stop'
Add-Type -AssemblyName System.Windows.Forms
$settingsName = 'settings.json'
$savesName = 'Saves'

function Write-Log([string]$Message) {
    $line = "[$(Get-Date -Format 'yyyy-MM-dd HH:mm:ss')] $Message"
    Add-Content -LiteralPath $LogPath -Value $line -Encoding UTF8
}

function Wait-ProcessExit([int]$ProcessId, [int]$TimeoutSeconds) {
    $deadline = (Get-Date).AddSeconds($TimeoutSeconds)
    while ((Get-Date) -lt $deadline) {
        if (-not (Get-Process -Id $ProcessId -ErrorAction SilentlyContinue)) { return }
        Start-Sleep -Milliseconds 200
    }
    throw "等待进程 $ProcessId 退出超时。"
}

function Test-ProtectedRelative([string]$Relative) {
    $normalized = $Relative.Replace('\', '/')
    if ($normalized.Equals($settingsName, [System.StringComparison]::OrdinalIgnoreCase)) { return $true }
    if ($normalized.StartsWith("$savesName/", [System.StringComparison]::OrdinalIgnoreCase)) { return $true }
    if ($normalized.Equals($savesName, [System.StringComparison]::OrdinalIgnoreCase)) { return $true }
    return $false
}

function Wait-GameExit([string]$GameDir, [string]$RestartExe, [int]$TimeoutSeconds) {
    $gamePath = [IO.Path]::GetFullPath((Join-Path $GameDir $RestartExe))
    $gameName = [IO.Path]::GetFileNameWithoutExtension($gamePath)
    $deadline = (Get-Date).AddSeconds($TimeoutSeconds)
    while ((Get-Date) -lt $deadline) {
        $running = $false
        foreach ($proc in (Get-Process -Name $gameName -ErrorAction SilentlyContinue)) {
            try {
                if ($proc.Path -and ($proc.Path.Equals($gamePath, [System.StringComparison]::OrdinalIgnoreCase))) {
                    $running = $true
                }
            } catch {
                $running = $true
            } finally {
                $proc.Dispose()
            }
        }
        if (-not $running) { return }
        Start-Sleep -Milliseconds 250
    }
}

function Copy-WithRetry([string]$Source, [string]$Destination, [int]$Attempts = 12) {
    $destDir = Split-Path -Parent $Destination
    if ($destDir -and -not (Test-Path -LiteralPath $destDir)) {
        New-Item -ItemType Directory -Force -Path $destDir | Out-Null
    }
    for ($i = 0; $i -lt $Attempts; $i++) {
        try {
            Copy-Item -LiteralPath $Source -Destination $Destination -Force
            return
        } catch {
            if ($i -ge ($Attempts - 1)) { throw }
            Start-Sleep -Milliseconds 500
        }
    }
}

try {
    Write-Log "等待更新器进程 $UpdaterPid 退出…"
    Wait-ProcessExit -ProcessId $UpdaterPid -TimeoutSeconds 120
    Write-Log "等待游戏进程退出…"
    Wait-GameExit -GameDir $GameDir -RestartExe $RestartExe -TimeoutSeconds 120

    if (-not (Test-Path -LiteralPath $StagingDir)) {
        throw "找不到更新暂存目录: $StagingDir"
    }

    $copied = 0
    Get-ChildItem -LiteralPath $StagingDir -Recurse -File | ForEach-Object {
        $relative = $_.FullName.Substring($StagingDir.Length).TrimStart('\', '/')
        if (Test-ProtectedRelative $relative) { return }
        $dest = Join-Path $GameDir $relative
        Copy-WithRetry -Source $_.FullName -Destination $dest
        $copied++
    }

    if ($copied -le 0) {
        throw "未能写入任何更新文件。"
    }

    Write-Log "已覆盖 $copied 个文件，启动游戏…"
    $gameExe = Join-Path $GameDir $RestartExe
    if (-not (Test-Path -LiteralPath $gameExe)) {
        throw "找不到游戏程序: $gameExe"
    }

    Start-Process -FilePath $gameExe -WorkingDirectory $GameDir | Out-Null
    Write-Log "更新完成。"
} catch {
    Write-Log "更新失败: $($_.Exception.Message)"
    [System.Windows.Forms.MessageBox]::Show(
        "自动更新安装失败：`n$($_.Exception.Message)`n`n详细日志：`n$LogPath",
        "站点主管：收容协议 — 更新",
        [System.Windows.Forms.MessageBoxButtons]::OK,
        [System.Windows.Forms.MessageBoxIcon]::Error)
    exit 1
} finally {
    Remove-Item -LiteralPath $StagingDir -Recurse -Force -ErrorAction SilentlyContinue
    Remove-Item -LiteralPath $PSCommandPath -Force -ErrorAction SilentlyContinue
}
""";
        }
    }
}
