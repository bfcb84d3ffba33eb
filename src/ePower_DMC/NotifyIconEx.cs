using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ePM_Lib
{
    // A tray icon with a menu for each button: the left button raises Click and then shows
    // ContextMenu_Left, the right button raises RightClick and then shows ContextMenu, both at
    // the cursor, so a handler can rebuild its menu first.
    public class NotifyIconEx : Component
    {
        NotifyIcon trayIcon = new NotifyIcon();
        Control menuOwner = new Control();

        public ContextMenu ContextMenu;
        public ContextMenu ContextMenu_Left;
        public event EventHandler Click;
        public event EventHandler RightClick;
        public event EventHandler DoubleClick;

        public NotifyIconEx()
        {
            trayIcon.MouseUp += new MouseEventHandler(trayIcon_MouseUp);
            trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);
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
            ContextMenu menu;

            if( e.Button == MouseButtons.Left )
            {
                if( Click != null )
                    Click(this, e);
                menu = ContextMenu_Left;
            }
            else if( e.Button == MouseButtons.Right )
            {
                if( RightClick != null )
                    RightClick(this, e);
                menu = ContextMenu;
            }
            else
                return;

            if( menu != null )
            {
                IntPtr handle = menuOwner.Handle;
                menu.Show(menuOwner, menuOwner.PointToClient(Control.MousePosition));
            }
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            if( DoubleClick != null )
                DoubleClick(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                trayIcon.Dispose();
                menuOwner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
