/*
 * This test checks the right-click device menu against the device and firmware files in the host
 * folder. Items show only for present devices, and their check marks follow each device's state. A
 * click writes the new state back and posts a message, while clicks on absent devices are ignored.
 */
using System.Windows.Forms;
using Xunit;

public class DeviceTests
{
    [Fact]
    public void RightClickMenuShowsAndSwitchesPresentDevices()
    {
        using (Host host = new Host())
        {
            host.Write("devices/Net", "0 Ethernet\n");
            host.Write("devices/PCMCIA", "1 CardBus Controller\n");
            host.Write("devices/1394", "");
            host.Write("devices/CDROM", "1 DVD-ROM\n");
            host.Write("devices/Battery", "1 Battery\n");
            host.Write("firmware", "60 1 0\n82 1 100\n90 1 0\n");
            host.Start();

            host.Raise("notifyIconEx_TrayIcon_RightClick");
            string[] names = { "menuItem_Wireless", "menuItem_Bluetooth", "menuItem_LAN", "menuItem_Cardbus", "menuItem_Firewire", "menuItem_ODD" };
            // Bluetooth and Firewire stay hidden because no file lists a Bluetooth device and
            // devices/1394 is empty.
            Assert.Equal(new[] { true, false, true, true, false, true }, System.Array.ConvertAll(names, n => host.Item(n).Visible));
            // Ethernet is listed with a leading 0, so LAN is present but starts unchecked.
            Assert.Equal(new[] { true, false, false, true, false, true }, System.Array.ConvertAll(names, n => host.Item(n).Checked));

            host.Ui(() => host.Item("menuItem_Wireless").PerformClick());
            host.Ui(() => host.Item("menuItem_LAN").PerformClick());
            // The Wireless click lands in the firmware line, while the LAN click rewrites the Net
            // device file from 0 to 1.
            Assert.Contains("60 0 0", host.Read("firmware"));
            Assert.Equal("1 Ethernet\n", host.Read("devices/Net"));
            Assert.Contains("65535 2305 60 0", host.Read("messages"));

            host.Raise("notifyIconEx_TrayIcon_RightClick");
            Assert.False(host.Item("menuItem_Wireless").Checked);
            Assert.True(host.Item("menuItem_LAN").Checked);

            // An absent device, its hidden item clicked all the same, changes nothing and tells nobody.
            string messages = host.Read("messages");
            host.Ui(() => host.Item("menuItem_Bluetooth").PerformClick());
            host.Ui(() => host.Item("menuItem_Firewire").PerformClick());
            Assert.Equal(messages, host.Read("messages"));
            Assert.Equal("", host.Read("devices/1394"));
        }
    }
}
