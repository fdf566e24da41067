using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using 运维初始化工具;

// Run under stubs/run, which puts the Windows stand-ins first on PATH and gives Mono a registry and a display.
public class Form1Tests : IDisposable
{
    private const string ExplorerPolicies = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
    private const string InternetExplorer = @"SOFTWARE\Microsoft\Internet Explorer";
    private static readonly string[] TerminalServer =
    {
        @"System\CurrentControlSet\Control\Terminal Server\Wds\rdpwd\Tds\tcp",
        @"System\CurrentControlSet\Control\Terminal Server\WinStations\RDP-tcp",
    };

    /// <summary>
    /// Form1's embedded resources, read to compare the released autopoweroff bytes and to check the
    /// header of the alarm sound.
    /// </summary>
    private static readonly ResourceManager Resources = new ResourceManager("运维初始化工具.Resource1", typeof(Form1).Assembly);

    private readonly string log = Path.GetTempFileName();
    /// <summary>
    /// Processes from StartAs; End removes each one, and Dispose kills whatever is left.
    /// </summary>
    private readonly List<Process> running = new List<Process>();
    /// <summary>
    /// Consumed one per dialog in order; once it is empty, dialogs get OK.
    /// </summary>
    private readonly Queue<DialogResult> answers = new Queue<DialogResult>();
    /// <summary>
    /// Title of every modal dialog answered, in the order they appeared.
    /// </summary>
    private readonly List<string> dialogs = new List<string>();
    /// <summary>
    /// Put into every TextBox of each answered dialog; it stays null unless a test sets it.
    /// </summary>
    private string typed;
    private Form1 form;
    private System.Windows.Forms.Timer answerer;

    // Every test starts from the values that a Windows install has before the tool runs.
    public Form1Tests()
    {
        File.Delete(log);
        Environment.SetEnvironmentVariable("STANDIN_LOG", log);
        // Version 9.11 with svcVersion 11.0 is what makes the report show IE 11.
        Set(Registry.LocalMachine, InternetExplorer, "Version", "9.11.19041.0");
        Set(Registry.LocalMachine, InternetExplorer, "svcVersion", "11.0.19041.0");
        foreach (string key in TerminalServer)
        {
            Set(Registry.LocalMachine, key, "PortNumber", 3389, RegistryValueKind.DWord);
        }
        // The autorun step must change 145 to 255.
        Set(Registry.CurrentUser, ExplorerPolicies, "NoDriveTypeAutoRun", 145, RegistryValueKind.DWord);
        using (RegistryKey desktop = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
        {
            desktop.SetValue("ScreenSaveActive", "0");
            desktop.SetValue("ScreenSaveTimeOut", "900");
            // The false argument makes a missing value no error.
            desktop.DeleteValue("ScreenSaverIsSecure", false);
            desktop.DeleteValue("SCRNSAVE.EXE", false);
        }
    }

    public void Dispose()
    {
        // Disposing the timer first stops its ticks before the form is disposed.
        answerer?.Dispose();
        form?.Dispose();
        // The loop iterates over a copy because End removes each process from running.
        foreach (Process process in running.ToList())
        {
            End(process);
        }
    }

    [Fact]
    public void StartReportReadsRegistryUserAndWmi()
    {
        // With no results given, every dialog raised while loading is answered OK.
        string report = Show().Controls["txtBox"].Text;

        Assert.Contains("当前IE浏览器版本：11，", report);
        Assert.Contains("当前系统用户名：" + Environment.UserName + "，", report);
        string memory = report.Split('\n').Single(l => l.StartsWith("---内存大小："));
        // Takes the number between the 8-character prefix and the first M, so a memory size of
        // zero or one that won't parse fails the test.
        Assert.True(double.Parse(memory.Substring(8, memory.IndexOf('M') - 8)) > 0, memory);
    }

    [Fact]
    public void CancelOnTheConfirmDialogRunsNoStep()
    {
        // The Cancel goes to the first dialog, the confirmation.
        Show(DialogResult.Cancel);
        string before = form.Controls["txtBox"].Text;

        ClickStart();

        Assert.Single(dialogs);
        Assert.Equal(before, form.Controls["txtBox"].Text);
        Assert.True(form.Controls["buttonStart"].Enabled);
        // Expecting 1, Calls waits the full 3 seconds for an entry that must never come.
        Assert.Empty(Calls(1));
    }

    [Fact]
    public void OkRunsEveryStepAndRestarts()
    {
        // One OK for the confirmation and one for the restart prompt; any other dialog also gets
        // OK once the queue is empty.
        Show(DialogResult.OK, DialogResult.OK);

        ClickStart();

        Assert.EndsWith("执行完成！", form.Controls["txtBox"].Text);
        Assert.False(form.Controls["buttonStart"].Enabled);
        Assert.Equal("重新启动", dialogs.Last());
        string[] calls = Calls(9);
        Assert.Equal(Enumerable.Repeat("netsh.exe", 6).Concat(new[] { "secedit.exe", "shutdown", "wmic.exe" }), calls.Select(c => c.Split(' ')[0]).OrderBy(c => c, StringComparer.Ordinal));
        Assert.Contains("shutdown -r -t 1", calls);
    }

    [Fact]
    public void SystemSettingsTurnOffAutorunAndWifiMoveRdpPortAndLockScreen()
    {
        Show();

        // Invoking a step directly skips the confirmation dialog.
        Step("disableAutoRun");
        Step("disableWifi");
        Step("modifyMstscPort");
        Step("autoLockScreen");

        // A DWord value reads back as an int, so 255 compares as an int.
        Assert.Equal(255, Registry.CurrentUser.OpenSubKey(ExplorerPolicies).GetValue("NoDriveTypeAutoRun"));
        foreach (string key in TerminalServer)
        {
            Assert.Equal(65001, Registry.LocalMachine.OpenSubKey(key).GetValue("PortNumber"));
        }
        RegistryKey desktop = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop");
        Assert.Equal("1", desktop.GetValue("ScreenSaveActive"));
        Assert.Equal("1", desktop.GetValue("ScreenSaverIsSecure"));
        Assert.Equal("300", desktop.GetValue("ScreenSaveTimeOut"));
        Assert.Equal(@"C:\windows\system32\scrnsave.scr", desktop.GetValue("SCRNSAVE.EXE"));
        string[] names = { "无线网络连接", "无线网络连接 2", "无线网络连接 3", "无线网络连接 4", "无线网络连接 5", "WLAN" };
        // Sorted on both sides because the six netsh calls can log in any order.
        Assert.Equal(names.Select(n => "netsh.exe interface set interface " + n + " disabled").OrderBy(c => c), Calls(6).OrderBy(c => c));
    }

    [Fact]
    public void ForbiddenRemoteDesktopSoftwareRaisesAWarning()
    {
        Show();
        // A copy of sleep named anydesk appears in the process list under that name.
        Process anydesk = StartAs("anydesk");

        Step("detectForbiddenSoft");
        Assert.Single(dialogs);

        End(anydesk);
        Step("detectForbiddenSoft");
        // After the process ends, the second check adds no dialog.
        Assert.Single(dialogs);
        Assert.EndsWith("---检测完成\n", form.Controls["txtBox"].Text);
    }

    [Fact]
    public void FtpListenerRaisesTheWarningAndPlaysTheAlarm()
    {
        Show();
        // The sound device is an ALSA file plugin: each alarm that reaches it opens one more file here.
        string alarms = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        File.WriteAllText(alarms + "/asound.conf", "pcm.!default { type file slave.pcm { type null } file \"" + alarms + "/alarm\" truncate false }");
        // Must be set before any alarm plays so the sound output reads this file instead of a real
        // device.
        Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", alarms + "/asound.conf");
        var ftp = new TcpListener(IPAddress.Any, 21);
        var web = new TcpListener(IPAddress.Any, 80);
        ftp.Start();
        try
        {
            Step("detectForbiddenPort");
            // With only port 21 listening, one warning is raised.
            Assert.Single(dialogs);
            web.Start();
            Step("detectForbiddenPort");
        }
        finally
        {
            ftp.Stop();
            web.Stop();
        }

        // The second check, with both 21 and 80 held, adds two more dialogs.
        Assert.Equal(3, dialogs.Count);
        // Polled because the alarms may reach the file after the step returns.
        Assert.Equal(3, Polled(3, () => Directory.GetFiles(alarms, "alarm*")).Length);
        Assert.EndsWith("---检测完成\n", form.Controls["txtBox"].Text);
        var alarm = new byte[4];
        Resources.GetStream("baojing").Read(alarm, 0, 4);
        // The alarm resource must start with a RIFF header.
        Assert.Equal("RIFF", Encoding.ASCII.GetString(alarm));
    }

    [Fact]
    public void AutoPoweroffToolIsReleasedOnce()
    {
        Show();
        string tool = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) + "\\autopoweroff.exe";
        // Deleted so the first step has to release the tool.
        File.Delete(tool);

        Step("autoPoweroff");
        Assert.Equal((byte[])Resources.GetObject("autopoweroff"), File.ReadAllBytes(tool));
        Assert.EndsWith("释放成功\n", form.Controls["txtBox"].Text);

        // A file that is already present must be left untouched by the second run.
        File.WriteAllText(tool, "placed by the user");
        Step("autoPoweroff");
        Assert.EndsWith("自动关机工具已存在\n", form.Controls["txtBox"].Text);
        Assert.Equal("placed by the user", File.ReadAllText(tool));
    }

    [Fact]
    public void AntivirusIsNamedOrItsInstallIsAskedFor()
    {
        Show();
        Process antivirus = StartAs("360tray");

        Step("detectAntiVirusSoft");
        Assert.EndsWith("---检测到您已安装360安全软件\n", form.Controls["txtBox"].Text);

        End(antivirus);
        Step("detectAntiVirusSoft");
        Assert.EndsWith("---没有检测您安装了杀毒软件，请立即下载安装保持系统安全！\n", form.Controls["txtBox"].Text);
    }

    [Fact]
    public void WeakPasswordsAreRefusedBySecedit()
    {
        Show();
        // Deleted so the lines read below come from this step's write.
        File.Delete(@"c:\telvoviotmpgp.inf");

        Step("disableWeakPwd");

        string[] inf = File.ReadAllLines(@"c:\telvoviotmpgp.inf");
        Assert.Equal(new[] { "[version]", "signature=\"$CHICAGO$\"" }, inf.Take(2));
        Assert.Contains("MinimumPasswordLength = 8", inf);
        Assert.Contains("PasswordComplexity = 1", inf);
        // Assert.Single returns the one logged line, which is then checked.
        string secedit = Assert.Single(Calls(1));
        Assert.StartsWith("secedit.exe /configure ", secedit);
        Assert.Contains("telvoviotmpgp.inf", secedit);
    }

    [Fact]
    public void PasswordOfTheUserExpires()
    {
        Show();

        Step("pwd90DaysExpire");

        Assert.Equal("wmic.exe UserAccount where Name='" + Environment.UserName + "' set PasswordExpires=True", Assert.Single(Calls(1)));
    }

    [Fact]
    public void DefaultAdministratorAccountMustBeRenamed()
    {
        Show();
        // Setting the private field makes the check see Administrator without the machine's
        // account being renamed.
        FieldInfo userName = typeof(Form1).GetField("strSystemUserName", BindingFlags.NonPublic | BindingFlags.Instance);
        userName.SetValue(form, "Administrator");
        // This is the name entered into the rename prompt.
        typed = "zhangsan";

        Step("checkUsrName");

        Assert.Equal("修改用户名", Assert.Single(dialogs));
        Assert.Equal(new[]
        {
            "wmic.exe USERACCOUNT where name=Administrator set FullName=zhangsan",
            "wmic.exe USERACCOUNT where name=Administrator call Rename zhangsan",
        }.OrderBy(c => c), Calls(2).OrderBy(c => c));

        // Clearing the log makes the second part see only its own calls.
        File.Delete(log);
        userName.SetValue(form, "zhangsan");
        Step("checkUsrName");
        Assert.EndsWith("---系统用户名符合规则\n", form.Controls["txtBox"].Text);
        // Still only the first part's dialog, so a compliant name raises none.
        Assert.Single(dialogs);
        Assert.Empty(Calls(1));
    }

    [Fact]
    public void IeVersionComesFromVersionOrForIe9AndLaterSvcVersion()
    {
        // Each case gives Version, svcVersion and the expected major: 8 with no svcVersion gives
        // 8, 9.11 with svcVersion 11.0 gives 11, and 9.0 with svcVersion 9.0 gives 9.
        var cases = new[] { Tuple.Create("8.0.7601.17514", "", "8"), Tuple.Create("9.11.19041.0", "11.0.19041.0", "11"), Tuple.Create("9.0.8112.16421", "9.0.8112.16421", "9") };
        foreach (var ie in cases)
        {
            Set(Registry.LocalMachine, InternetExplorer, "Version", ie.Item1);
            Set(Registry.LocalMachine, InternetExplorer, "svcVersion", ie.Item2);
            // A new form is needed because the report is built only when the form loads.
            form?.Dispose();

            Assert.Contains("当前IE浏览器版本：" + ie.Item3 + "，", Show().Controls["txtBox"].Text);
        }
    }

    [Fact]
    public void PortInUseOnlyWhileAListenerHoldsIt()
    {
        // Port 0 lets the OS choose a free port, which is read back from the endpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;

        Assert.True(Form1.PortInUse(port));
        listener.Stop();
        Assert.False(Form1.PortInUse(port));
    }

    private static void Set(RegistryKey root, string key, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
    {
        using (RegistryKey opened = root.CreateSubKey(key))
        {
            opened.SetValue(name, value, kind);
        }
    }

    // Shows Form1 as the program does (its Load runs getInfo). The dialogs it raises are answered in turn with
    // the given results, OK where none is left, from a WinForms timer as a user would; the InputBox gets typed.
    private Form1 Show(params DialogResult[] results)
    {
        foreach (DialogResult result in results)
        {
            answers.Enqueue(result);
        }
        // The timer is created once per test; later Show calls only add answers to the queue.
        if (answerer == null)
        {
            answerer = new System.Windows.Forms.Timer { Interval = 100 };
            answerer.Tick += (sender, e) =>
            {
                // The None filter skips a dialog that has been answered but not yet closed. ToList
                // copies the forms first, because answering closes dialogs.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                {
                    dialogs.Add(dialog.Text);
                    foreach (TextBox input in dialog.Controls.OfType<TextBox>())
                    {
                        input.Text = typed;
                    }
                    // Setting DialogResult on a modal form closes it, and ShowDialog returns that
                    // value.
                    dialog.DialogResult = answers.Count > 0 ? answers.Dequeue() : DialogResult.OK;
                }
            };
            answerer.Start();
        }
        form = new Form1();
        form.Show();
        // Processes pending messages so that the form's first events have run before the test
        // reads it.
        Application.DoEvents();
        return form;
    }

    // The start button can reach the restart, so the shutdown it would start must be the stand-in.
    private void ClickStart()
    {
        string shutdown = Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, "shutdown")).First(File.Exists);
        Assert.StartsWith("#!/bin/sh\n# Stand-in", File.ReadAllText(shutdown));
        ((Button)form.Controls["buttonStart"]).PerformClick();
    }

    private void Step(string name)
    {
        // Invoke wraps any exception from the step in a TargetInvocationException.
        typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
    }

    // The stand-in calls logged so far, once as many as expected are there or after 3 seconds.
    private string[] Calls(int expected)
    {
        // A missing log counts as zero calls.
        return Polled(expected, () => File.Exists(log) ? File.ReadAllLines(log) : new string[0]);
    }

    // What read returns once it holds as many entries as expected, or after 3 seconds.
    private static string[] Polled(int expected, Func<string[]> read)
    {
        var wait = Stopwatch.StartNew();
        string[] found;
        // If the wait ends short, the last read is returned. For example, expecting 1 with nothing
        // logged returns an empty array after about 3 seconds, which is how tests assert that
        // nothing was called.
        while ((found = read()).Length < expected && wait.ElapsedMilliseconds < 3000)
        {
            Thread.Sleep(100);
        }
        return found;
    }

    // Starts a copy of sleep under the given name, as a product's running process.
    private Process StartAs(string name)
    {
        string copy = Path.Combine(Path.GetTempPath(), name);
        // Overwrite is true, so a copy left by an earlier test is replaced.
        File.Copy("/bin/sleep", copy, true);
        // The copy sleeps 60 seconds unless End or Dispose kills it first.
        Process process = Process.Start(new ProcessStartInfo(copy, "60") { UseShellExecute = false });
        running.Add(process);
        return process;
    }

    private void End(Process process)
    {
        process.Kill();
        // Waiting makes sure the process is gone before the next step lists processes.
        process.WaitForExit();
        running.Remove(process);
    }
}
