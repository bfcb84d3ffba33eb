/*
 * Drives the tray icon's left-click scheme menu through the test host: starting on battery, it
 * checks the listed entries and which scheme is marked, switches to the second scheme, reads back
 * the active, firmware and message records, then confirms that picking the current scheme again
 * changes nothing.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SchemeTests
{
    [Fact]
    public void LeftClickMenuListsAndSwitchesSchemes()
    {
        using (Host host = new Host())
        {
            host.Write("power", "ac=0\n");
            host.Setting("\\Scheme1", "DC60", 0);
            host.Start();
            ContextMenu menu = (ContextMenu)host.Field("contextMenu_PowerScheme");
            // MenuItems is read again on every call, so the texts reflect the menu as it is at
            // that moment.
            string[] Texts() => menu.MenuItems.Cast<MenuItem>().Select(i => i.Text).ToArray();

            host.Raise("notifyIconEx_TrayIcon_Click");
            host.Raise("notifyIconEx_TrayIcon_Click");
            Assert.Equal(new[] { "Home/Office Desk", "Portable/Laptop", "Presentation", "Always On",
                                 "Minimal Power Management", "Max Battery", "-",
                                 "Launch Alririo ePower Management", "Exit DMC" }, Texts());
            Assert.True(menu.MenuItems[0].Checked);

            host.Ui(() => menu.MenuItems[1].PerformClick());
            Assert.Equal("1", host.Read("active").Trim());
            Assert.Contains("60 0 0", host.Read("firmware"));
            Assert.Contains("65535 2304 1 1", host.Read("messages"));
            host.Raise("notifyIconEx_TrayIcon_Click");
            Assert.False(menu.MenuItems[0].Checked);
            Assert.True(menu.MenuItems[1].Checked);

            // The current scheme again: nothing is applied or told.
            string messages = host.Read("messages");
            host.Ui(() => menu.MenuItems[1].PerformClick());
            // The whole log is compared, not a substring, so any appended message fails the test.
            Assert.Equal(messages, host.Read("messages"));
        }
    }
}
