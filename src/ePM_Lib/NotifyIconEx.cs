using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ePM_Lib
{
    // A tray icon with a menu for each button: the left button raises Click and then shows
    // ContextMenu_Left, the right button raises RightClick and then shows ContextMenu, both at
    // the cursor, so a handler can rebuild its menu first. The left menu waits for the
    // double-click time, so a double click raises DoubleClick alone.
    public class NotifyIconEx : Component
    {
        NotifyIcon trayIcon = new NotifyIcon();
        Control menuOwner = new Control();
        Timer leftClickTimer = new Timer();

        public ContextMenu ContextMenu;
        public ContextMenu ContextMenu_Left;
        public event EventHandler Click;
        public event EventHandler RightClick;
        public event EventHandler DoubleClick;

        public NotifyIconEx()
        {
            trayIcon.MouseUp += new MouseEventHandler(trayIcon_MouseUp);
            trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);
            leftClickTimer.Interval = SystemInformation.DoubleClickTime;
            leftClickTimer.Tick += new EventHandler(leftClickTimer_Tick);
        }

        public Icon Icon
        {
            get { return trayIcon.Icon; }
            set { trayIcon.Icon = value; }
        }

        public string Text
        {
            get { return trayIcon.Text; }
            set { trayIcon.Text = value; }
        }

        public bool Visible
        {
            get { return trayIcon.Visible; }
            set { trayIcon.Visible = value; }
        }

        private void trayIcon_MouseUp(object sender, MouseEventArgs e)
        {
            // The second button-up of a double click shows nothing.
            if( e.Button == MouseButtons.Left && e.Clicks == 1 )
            {
                leftClickTimer.Start();
            }
            else if( e.Button == MouseButtons.Right )
            {
                if( RightClick != null )
                    RightClick(this, e);
                ShowMenu(ContextMenu);
            }
        }

        private void leftClickTimer_Tick(object sender, EventArgs e)
        {
            leftClickTimer.Stop();
            if( Click != null )
                Click(this, e);
            ShowMenu(ContextMenu_Left);
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            leftClickTimer.Stop();
            if( DoubleClick != null )
                DoubleClick(this, e);
        }

        private void ShowMenu(ContextMenu menu)
        {
            if( menu != null )
            {
                // The menu is shown over its owner's window, made here the first time.
                IntPtr handle = menuOwner.Handle;
                menu.Show(menuOwner, menuOwner.PointToClient(Control.MousePosition));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                trayIcon.Dispose();
                menuOwner.Dispose();
                leftClickTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
