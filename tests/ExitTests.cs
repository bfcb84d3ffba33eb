/*
 * This test checks that the exit item, reached after a left click, closes the form and ends its UI
 * thread within 15 seconds.
 */
using Xunit;

public class ExitTests
{
    [Fact]
    public void ExitDmcEndsTheMessageLoop()
    {
        using (Host host = new Host())
        {
            host.Start();
            Assert.Equal("CPU Speed", host.Item("menuItem_CpuSpeed").Text);
            Assert.Equal("Launch Alririo ePower Management", host.Item("menuItem_LaunchUI").Text);

            host.Raise("notifyIconEx_TrayIcon_Click");
            host.Ui(() => host.Item("menuItem_ExitDMC").PerformClick());

            // WM_CLOSE comes back through the stand-in's PostMessageA and the X server.
            Assert.True(host.UiThread.Join(15000));
            Assert.True(host.Form.IsDisposed);
            // The posted close is recorded in the messages file.
            Assert.Contains(" 16 0 0", host.Read("messages"));
        }
    }
}
