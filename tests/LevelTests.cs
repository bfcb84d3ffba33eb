/*
 * These tests check the brightness and CPU menu items. Each click writes a firmware value, and the
 * next right-click menu checks the chosen item. The CPU items also change the display's refresh
 * figure, or write the scheme's processor policy when the CPU follows the scheme.
 */
using Xunit;

public class LevelTests
{
    [Fact]
    public void BrightnessItemsSetTheLevelInTheRange()
    {
        using (Host host = new Host())
        {
            host.Setting("", "LCD_Min", 10);
            host.Setting("", "LCD_Max", 110);
            host.Start();

            host.Ui(() => host.Item("menuItem_BRT_80").PerformClick());
            // With a range of 10 to 110, the 80 item maps to 10 + 0.8 × 100 = 90.
            Assert.Contains("82 1 90", host.Read("firmware"));
            host.Raise("notifyIconEx_TrayIcon_RightClick");
            Assert.True(host.Item("menuItem_BRT_80").Checked);

            host.Ui(() => host.Item("menuItem_BRT_0").PerformClick());
            // The 0 item gives the minimum, 10.
            Assert.Contains("82 1 10", host.Read("firmware"));
            host.Raise("notifyIconEx_TrayIcon_RightClick");
            Assert.True(host.Item("menuItem_BRT_0").Checked);
            Assert.False(host.Item("menuItem_BRT_80").Checked);
        }
    }

    [Fact]
    public void CpuItemsThrottleTheFirmwareAndLowerTheRefreshRate()
    {
        using (Host host = new Host())
        {
            host.Start();

            host.Ui(() => host.Item("menuItem_CPU_LOW").PerformClick());
            Assert.Contains("90 1 3", host.Read("firmware"));
            // The low item leaves 60 as the display's last figure, and max restores 85.
            Assert.Equal("1024 768 32 60", host.Read("display").Trim());
            host.Raise("notifyIconEx_TrayIcon_RightClick");
            Assert.True(host.Item("menuItem_CPU_LOW").Checked);

            host.Ui(() => host.Item("menuItem_CPU_MAX").PerformClick());
            Assert.Contains("90 1 0", host.Read("firmware"));
            Assert.Equal("1024 768 32 85", host.Read("display").Trim());
            host.Raise("notifyIconEx_TrayIcon_RightClick");
            Assert.True(host.Item("menuItem_CPU_MAX").Checked);
        }
    }

    [Fact]
    public void CpuFollowingTheSchemeWritesItsProcessorPolicy()
    {
        using (Host host = new Host())
        {
            host.Setting("", "CpuFollowsScheme", 1);
            host.Start();

            host.Ui(() => host.Item("menuItem_CPU_LOW").PerformClick());
            byte[] processor = host.Policy(0, "processor");
            // Bytes 8 and 84 of scheme 0's stored processor policy both become 2.
            Assert.Equal(2, processor[8]);
            Assert.Equal(2, processor[84]);
            host.Raise("notifyIconEx_TrayIcon_RightClick");
            Assert.True(host.Item("menuItem_CPU_LOW").Checked);
        }
    }
}
