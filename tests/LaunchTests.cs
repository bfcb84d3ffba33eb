/*
 * These tests cover launching and keeping the machine awake. A double click and the launch item
 * each start the management program, and a missing program leaves the tray running. A focused
 * full-screen window from epm-host arms EnhanceTimer at half the standby time, and its tick sets
 * the execution state.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void DoubleClickStartsTheManagementProgram()
    {
        using (Host host = new Host())
        {
            host.Start();
            host.Raise("notifyIconEx_TrayIcon_DoubleClick");
            host.Raise("notifyIconEx_TrayIcon_Click");
            host.Ui(() => host.Item("menuItem_LaunchUI").PerformClick());
            // Two launches are logged, one from the double click and one from the menu item.
            Assert.True(Host.WaitFor(() => host.Read("launches") == "launched\nlaunched\n"));

            // Without the program the click does nothing, and the tray program goes on.
            string program = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ePM_UI.exe");
            // The finally block moves the executable back even if the handler throws.
            File.Move(program, program + ".away");
            try
            {
                host.Raise("notifyIconEx_TrayIcon_DoubleClick");
            }
            finally
            {
                File.Move(program + ".away", program);
            }
            Assert.False(host.Form.IsDisposed);
        }
    }

    [Fact]
    public void FullScreenWindowKeepsTheMachineAwake()
    {
        using (Host host = new Host())
        {
            host.Start();
            Timer enhance = (Timer)host.Field("EnhanceTimer");
            Process fullScreen = FullScreen();
            try
            {
                // Scheme 0's DC standby timer is 20 minutes: the timer runs at half of it.
                host.Raise("timer_TrapApp_Tick");
                Assert.True(enhance.Enabled);
                // Half of 20 minutes is 10 minutes, which is 600000 ms.
                Assert.Equal(600000, enhance.Interval);
                host.Raise("EnhanceTimer_Tick");
                Assert.Equal("0x00000001\n", host.Read("exec_state"));
            }
            finally
            {
                fullScreen.Kill();
                fullScreen.WaitForExit();
            }
            host.Raise("timer_TrapApp_Tick");
            Assert.False(enhance.Enabled);
            // Once the window is gone, the timer stops and bTrapDone is cleared.
            Assert.False((bool)host.Field("bTrapDone"));

            // Under 10 minutes no timer starts.
            host.SetPolicyWord(0, "power", 32, 300);
            fullScreen = FullScreen();
            try
            {
                host.Raise("timer_TrapApp_Tick");
                Assert.True((bool)host.Field("bFullScreen"));
                Assert.False(enhance.Enabled);
            }
            finally
            {
                fullScreen.Kill();
            }
        }
    }

    // The stand-in's focused window that covers the screen, once it is up.
    static Process FullScreen()
    {
        Process fullScreen = Process.Start(new ProcessStartInfo(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "epm-host"), "fullscreen") { UseShellExecute = false, RedirectStandardOutput = true });
        // Reading one line blocks until epm-host prints it, so no tick runs before the window
        // exists.
        fullScreen.StandardOutput.ReadLine();
        return fullScreen;
    }
}
