/*
 * These xUnit tests drive Service1 through reflection, calling its non-public OnStart and OnStop
 * and reading the Enabled flag of its private timer1 field. The licence test clears or overwrites
 * the connection key under HKLM before each start. The install test runs installutil under Mono
 * and reads the event log it writes. Parallel runs are turned off for the whole assembly, because
 * these tests and VCenterTests share that registry key and the files beside the executables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Timers;
using Microsoft.Win32;
using ResourcePoolService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServiceTests
{
    const string KeyPath = @"SOFTWARE\Selrinor\connection";
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Any exception thrown by the invoked method reaches the caller wrapped in
    /// TargetInvocationException, and VCenterTests asserts on that wrapper.
    /// </summary>
    internal static void Call(Service1 service, string method, params object[] args)
    {
        typeof(Service1).GetMethod(method, Hidden).Invoke(service, args);
    }

    static bool TimerOn(Service1 service)
    {
        return ((Timer)typeof(Service1).GetField("timer1", Hidden).GetValue(service)).Enabled;
    }

    [Fact]
    public void OnStartLeavesTimerOffWithoutAValidLicence()
    {
        Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
        Service1 service = new Service1();
        // OnStart takes a string[], so the array is wrapped in an object[]. Passed bare, new
        // string[0] would itself become args, and Invoke would get no arguments at all.
        Call(service, "OnStart", new object[] { new string[0] });
        Assert.False(TimerOn(service));

        Registry.LocalMachine.CreateSubKey(KeyPath).SetValue("License", "not a licence");
        service = new Service1();
        Call(service, "OnStart", new object[] { new string[0] });
        Assert.False(TimerOn(service));
    }

    [Fact]
    public void OnStopTurnsTimerOff()
    {
        Service1 service = new Service1();
        // The constructor already enables the timer, so this check makes OnStop's effect visible.
        Assert.True(TimerOn(service));
        Call(service, "OnStop");
        Assert.False(TimerOn(service));
    }

    [Fact]
    public void InstallLogsTheFailedStart()
    {
        string log = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe ResourcePoolService.exe");
        start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
        start.UseShellExecute = false;
        // With a local: event log type, Mono writes each entry as a file under this folder, in one
        // subfolder per log, so the Application folder holds the installer's entry. EntryType 1 is
        // Error.
        start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + log;
        using (Process installer = Process.Start(start))
            installer.WaitForExit();

        string entry = File.ReadAllText(Directory.GetFiles(Path.Combine(log, "Application"))[0]);
        Assert.Contains("EntryType: 1", entry);
        Assert.Contains("Source: SuperService Installer", entry);
        Assert.Contains("The service could not be started.", entry);
        Directory.Delete(log, true);
    }
}
