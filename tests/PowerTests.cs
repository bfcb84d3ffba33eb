using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class PowerTests
{
    [Fact]
    public void IconAndSchemeFollowThePowerSource()
    {
        using (Host host = new Host())
        {
            host.Write("power", "ac=0\npercent=45\n");
            host.Setting("", "ACScheme", 0);
            host.Setting("", "DCScheme", 1);
            host.Start();
            Icon[] icons = (Icon[])host.Field("IconList");
            Timer polling = (Timer)host.Field("Batt_Polling_Timer_ACDC");

            // On battery at 45%: icon 2, the DC scheme, and Windows' battery meter switched off.
            Assert.Same(icons[2], host.TrayIcon());
            Assert.Equal("1", host.Read("active").Trim());
            Assert.Equal(0, Host.Hex(host.Read("global"))[172] & 1);

            host.Ui(() => polling.Interval = 200);
            host.Command("power ac=1");

            // The broadcast WM_POWERBROADCAST: 45% on AC is icon 8, and the AC scheme is applied.
            Assert.True(Host.WaitFor(() => host.TrayIcon() == icons[8]));
            Assert.Equal("0", host.Read("active").Trim());
            Assert.True(Host.WaitFor(() => polling.Enabled));
            Assert.True(Host.WaitFor(() => !polling.Enabled));
            Assert.Equal(0, (int)host.Field("Battery_Polling_Count_ACDC"));
        }
    }

    [Fact]
    public void BatteryLevelsPickTheirIcons()
    {
        using (Host host = new Host())
        {
            host.Write("power", "ac=1\npercent=95\n");
            host.Start();
            Icon[] icons = (Icon[])host.Field("IconList");
            Assert.Same(icons[11], host.TrayIcon());

            // Without a battery the rate is unknown (255): icon 12 shows, not a battery level.
            host.Write("devices/Battery", "");
            host.Command("power percent=5");
            Assert.True(Host.WaitFor(() => host.TrayIcon() == icons[12]));
        }
    }
}
