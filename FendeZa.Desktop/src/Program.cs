/*
 * Desktop entry point. It installs the platform services, allows a single running instance through
 * a named mutex and registers the auth URI scheme. It then sets DPI awareness, prepares audio,
 * runs the update check and starts the game. Startup failures become a native alert, or a crash
 * log if alerting throws. The achievement bootstrap is shut down once the try block exits.
 */
using Microsoft.Xna.Framework;
using FendeZa;
using FendeZa.Audio;
using FendeZa.Desktop;
using FendeZa.Platform;
using FendeZa.Platform.Account;
using FendeZa.Updates;
using System.Runtime.InteropServices;

internal class Program
{
    // 声明 DPI 感知函数
    [DllImport("user32.dll")]
    internal static extern bool SetProcessDpiAwarenessContext(int dpiContext);

    private static async Task Main(string[] args)
    {
        // Platform services are set first so later GamePlatform calls, including the alert in
        // ShowFatalError, have an implementation.
        GamePlatform.Initialize(new DesktopPlatformServices());

        using var singleInstance = new Mutex(true, @"Global\FendeZa.Game.SingleInstance", out var createdNew);
        if (!createdNew)
        {
            // A second instance only hands its command-line arguments to the running instance,
            // then exits without starting a game.
            AuthCallbackRelay.ForwardFromCommandLine(args);
            return;
        }

        FendeZa.Desktop.AuthUriSchemeRegistrar.RegisterIfNeeded();
        FendeZa.Desktop.AuthUriSchemeRegistrar.CaptureLaunchUri(args);

        try
        {
            SetDpi();
            AudioBootstrap.PrepareEnvironment();

            // False means the updater was launched or a manual update was offered, so this process
            // ends without running the game.
            if (!await UpdateBootstrap.EnsureUpToDateOrLaunchUpdaterAsync())
                return;

            using var game = new FendeZaGame();
            game.Run();
        }
        catch (Microsoft.Xna.Framework.Audio.NoAudioHardwareException audioEx)
        {
            ShowFatalError(
                "游戏无法初始化音频设备（OpenAL / XAudio）。\n\n"
                + "常见原因：未连接扬声器/耳机、系统播放设备被禁用，或声卡驱动异常。\n\n"
                + "请尝试：\n"
                + "1. 在 Windows 设置 → 系统 → 声音 中启用默认输出设备；\n"
                + "2. 重新插拔耳机或重启电脑；\n"
                + "3. 确认未将 SDL_AUDIODRIVER 设为 dummy / dsound 等过时值。\n\n"
                + "技术详情："
                + audioEx.Message,
                audioEx);
        }
        catch (Exception ex)
        {
            var message = "游戏启动失败：" + ex.Message;
            if (ex.InnerException is not null)
            {
                message += "\n\n" + ex.InnerException.Message;
            }

            // Missing native libraries or entry points get a hint to keep the executable beside
            // the release files; other Windows failures get a reinstall hint.
            if (ex is DllNotFoundException or EntryPointNotFoundException)
            {
                message += "\n\n请确认 站点主管-收容协议 启动游戏.exe 与发布包内文件位于同一文件夹。";
            }
            else if (OperatingSystem.IsWindows())
            {
                message += "\n\n若从旧版本升级，请重新运行安装包或等待游戏内自动更新完成。";
            }

            ShowFatalError(message, ex);
        }
        finally
        {
            DesktopPlatformBootstrap.Shutdown();
        }
    }

    internal static void ShowFatalError(string message, Exception ex)
    {
        try
        {
            GamePlatform.ShowAlert(message, "站点主管：收容协议");
        }
        catch
        {
            // 平台未初始化时写入日志
            File.WriteAllText(
                Path.Combine(AppContext.BaseDirectory, "FendeZa-crash.log"),
                ex.ToString());
        }
    }

    internal static void SetDpi()
    {
        // 仅在 Windows 系统执行该操作
        if (!OperatingSystem.IsWindows())
            return;

        // 调用 SetProcessDpiAwarenessContext
        // -3：每监视器感知
        // -4：V2 增强型每监视器感知（效果最好、最清晰）
        SetProcessDpiAwarenessContext(-4);
    }
}
