/*
 * Runs a tray-only power utility from a minimized form that is kept out of the taskbar. The tray
 * icon's image shows battery level and charging. Its right-click menu toggles devices and sets CPU
 * speed and screen brightness, and its left-click menu picks a power scheme, launches the
 * management program or exits. All state lives in one native ePower_DM record reached through pDM,
 * which DM_Native creates in the constructor and refreshes before each menu is built or the icon
 * is redrawn. Power status broadcasts redraw the icon and start a short battery polling timer,
 * while a ten-second timer watches for a full-screen foreground window and, while one is present,
 * keeps resetting the system idle timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Diagnostics;
using System.IO;


namespace ePower_DMC
{
    public unsafe partial class DMC_Form : System.Windows.Forms.Form
    {
        //
        // Extern & Data
        //
        unsafe ePower_DM* pDM;
        /// <summary>
        /// True from the trap tick that first sees a full-screen window until one that sees none,
        /// so EnhanceTimer is set up once per full-screen spell rather than on every ten-second
        /// tick.
        /// </summary>
        bool    bTrapDone;
        bool    bFullScreen;
        /// <summary>
        /// Counts ticks of Batt_Polling_Timer_ACDC; it goes back to 0 only when the timer stops, so
        /// a power change that arrives while polling is under way does not restart the count.
        /// </summary>
        int     Battery_Polling_Count_ACDC; 
        /// <summary>
        /// Looks up the localized menu texts for DMC_Form; GetString follows the current UI
        /// culture.
        /// </summary>
        ResourceManager pRM;

        private System.Windows.Forms.ContextMenu contextMenu_Device;
        private System.Windows.Forms.MenuItem menuItem_Wireless;
        private System.Windows.Forms.MenuItem menuItem_Bluetooth;
        private System.Windows.Forms.MenuItem menuItem_LAN;
        private System.Windows.Forms.MenuItem menuItem_Cardbus;
        private System.Windows.Forms.MenuItem menuItem_Firewire;
        private System.Windows.Forms.MenuItem menuItem_ODD;
        private System.Windows.Forms.MenuItem menuItem_CpuSpeed;
        private System.Windows.Forms.MenuItem menuItem_CPU_MAX;
        private System.Windows.Forms.MenuItem menuItem_CPU_HIGH;
        private System.Windows.Forms.MenuItem menuItem_CPU_MEDIUM;
        private System.Windows.Forms.MenuItem menuItem_CPU_LOW;
        private System.Windows.Forms.MenuItem menuItem_Brightness;
        private System.Windows.Forms.MenuItem menuItem_BRT_100;
        private System.Windows.Forms.MenuItem menuItem_BRT_80;
        private System.Windows.Forms.MenuItem menuItem_BRT_60;
        private System.Windows.Forms.MenuItem menuItem_BRT_40;
        private System.Windows.Forms.MenuItem menuItem_BRT_20;
        private System.Windows.Forms.MenuItem menuItem_BRT_0;
        private System.Windows.Forms.MenuItem menuItem_Device_Seperator;
        private System.Windows.Forms.ContextMenu contextMenu_PowerScheme;
        private System.Windows.Forms.MenuItem menuItem_PowerScheme_Seperator;
        private System.Windows.Forms.MenuItem menuItem_LaunchUI;
        /// <summary>
        /// ePM_Lib tray icon with two menus: ContextMenu (devices) for the right button and
        /// ContextMenu_Left (power schemes) for the left.
        /// </summary>
        private ePM_Lib.NotifyIconEx notifyIconEx_TrayIcon;
        private ImageList imageList_TrayIcons;
        /// <summary>
        /// One Icon per image in imageList_TrayIcons, in the same order; OnPowerChange picks
        /// entries 0 to 12 by index.
        /// </summary>
        Icon[] IconList; 
        /// <summary>
        /// Its Interval is set from GetAwayModeTimer each time a full-screen spell begins.
        /// </summary>
        private System.Windows.Forms.Timer EnhanceTimer;
        private System.Windows.Forms.MenuItem menuItem_ExitDMC;
        /// <summary>
        /// Ticks every 10 s from the end of the constructor for the life of the form.
        /// </summary>
        private System.Windows.Forms.Timer timer_TrapApp;

        /// <summary>
        /// Ticks every 5 s once started by a power status change, and stops itself after three
        /// refreshes.
        /// </summary>
        private System.Windows.Forms.Timer Batt_Polling_Timer_ACDC;
        
        private System.ComponentModel.IContainer components;

        public DMC_Form()
        {
            // Order matters: the menu items must exist before their texts are localized, IconList
            // must be filled and pDM created before OnPowerChange indexes and dereferences them,
            // and every handler later uses this same pDM.
            InitializeComponent();
            pRM = new ResourceManager(typeof(DMC_Form));
            Update_Control_Language();
            Init_IconList();
            pDM = DM_Native.create_dm();
            OnPowerChange();
            timer_TrapApp.Start();
        }

        [STAThread]
        static void Main()
        {
            // The form is minimized and out of the taskbar (set in InitializeComponent), so only
            // the tray icon is seen; closing the form ends the message loop and the program.
            Application.Run(new DMC_Form());
        }

        protected override void
        WndProc( ref Message m )
        {
            // WM_POWERBROADCAST with PBT_APMPOWERSTATUSCHANGE: show the new state now and poll the
            // battery three more times.
            if( m.Msg == 0x218 && (int)m.WParam == 0xA )
            {
                OnPowerChange();
                Batt_Polling_Timer_ACDC.Start();
            }
            base.WndProc( ref m );
        }

        protected override void
        Dispose( bool disposing )
        {
            // The components container covers the image list and the three timers, which were
            // created with it. The tray icon was not, so it is disposed on its own.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
                notifyIconEx_TrayIcon.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Each menu item's Index set here is what the click handlers switch on, so reordering
        /// items changes which control or level a click sets. The ODD and Exit texts are not
        /// replaced by Update_Control_Language, so they keep the text given here.
        /// </summary>
        private void 
        InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DMC_Form));
            this.contextMenu_Device = new System.Windows.Forms.ContextMenu();
            this.menuItem_Wireless = new System.Windows.Forms.MenuItem();
            this.menuItem_Bluetooth = new System.Windows.Forms.MenuItem();
            this.menuItem_LAN = new System.Windows.Forms.MenuItem();
            this.menuItem_Cardbus = new System.Windows.Forms.MenuItem();
            this.menuItem_Firewire = new System.Windows.Forms.MenuItem();
            this.menuItem_ODD = new System.Windows.Forms.MenuItem();
            this.menuItem_Device_Seperator = new System.Windows.Forms.MenuItem();
            this.menuItem_CpuSpeed = new System.Windows.Forms.MenuItem();
            this.menuItem_CPU_MAX = new System.Windows.Forms.MenuItem();
            this.menuItem_CPU_HIGH = new System.Windows.Forms.MenuItem();
            this.menuItem_CPU_MEDIUM = new System.Windows.Forms.MenuItem();
            this.menuItem_CPU_LOW = new System.Windows.Forms.MenuItem();
            this.menuItem_Brightness = new System.Windows.Forms.MenuItem();
            this.menuItem_BRT_100 = new System.Windows.Forms.MenuItem();
            this.menuItem_BRT_80 = new System.Windows.Forms.MenuItem();
            this.menuItem_BRT_60 = new System.Windows.Forms.MenuItem();
            this.menuItem_BRT_40 = new System.Windows.Forms.MenuItem();
            this.menuItem_BRT_20 = new System.Windows.Forms.MenuItem();
            this.menuItem_BRT_0 = new System.Windows.Forms.MenuItem();
            this.contextMenu_PowerScheme = new System.Windows.Forms.ContextMenu();
            this.menuItem_PowerScheme_Seperator = new System.Windows.Forms.MenuItem();
            this.menuItem_LaunchUI = new System.Windows.Forms.MenuItem();
            this.menuItem_ExitDMC = new System.Windows.Forms.MenuItem();
            this.notifyIconEx_TrayIcon = new ePM_Lib.NotifyIconEx();
            this.imageList_TrayIcons = new System.Windows.Forms.ImageList(this.components);
            this.timer_TrapApp = new System.Windows.Forms.Timer(this.components);
            this.EnhanceTimer = new System.Windows.Forms.Timer(this.components);
            this.Batt_Polling_Timer_ACDC = new System.Windows.Forms.Timer(this.components);
            // 
            // contextMenu_Device
            // 
            this.contextMenu_Device.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                               this.menuItem_Wireless,
                                                                                               this.menuItem_Bluetooth,
                                                                                               this.menuItem_LAN,
                                                                                               this.menuItem_Cardbus,
                                                                                               this.menuItem_Firewire,
                                                                                               this.menuItem_ODD,
                                                                                               this.menuItem_Device_Seperator,
                                                                                               this.menuItem_CpuSpeed,
                                                                                               this.menuItem_Brightness});
            // 
            // menuItem_Wireless
            // 
            this.menuItem_Wireless.Index = 0;
            this.menuItem_Wireless.Text = "Wireless";
            this.menuItem_Wireless.Click += new System.EventHandler(this.menuItem_DEVICE_GROUP_Click);
            // 
            // menuItem_Bluetooth
            // 
            this.menuItem_Bluetooth.Index = 1;
            this.menuItem_Bluetooth.Text = "Bluetooth";
            this.menuItem_Bluetooth.Click += new System.EventHandler(this.menuItem_DEVICE_GROUP_Click);
            // 
            // menuItem_LAN
            // 
            this.menuItem_LAN.Index = 2;
            this.menuItem_LAN.Text = "LAN";
            this.menuItem_LAN.Click += new System.EventHandler(this.menuItem_DEVICE_GROUP_Click);
            // 
            // menuItem_Cardbus
            // 
            this.menuItem_Cardbus.Index = 3;
            this.menuItem_Cardbus.Text = "Cardbus";
            this.menuItem_Cardbus.Click += new System.EventHandler(this.menuItem_DEVICE_GROUP_Click);
            // 
            // menuItem_Firewire
            // 
            this.menuItem_Firewire.Index = 4;
            this.menuItem_Firewire.Text = "Firewire(1394)";
            this.menuItem_Firewire.Click += new System.EventHandler(this.menuItem_DEVICE_GROUP_Click);
            // 
            // menuItem_ODD
            // 
            this.menuItem_ODD.Index = 5;
            this.menuItem_ODD.Text = "DVD/CD-ROM";
            this.menuItem_ODD.Click += new System.EventHandler(this.menuItem_DEVICE_GROUP_Click);
            // 
            // menuItem_Device_Seperator
            // 
            this.menuItem_Device_Seperator.Index = 6;
            this.menuItem_Device_Seperator.Text = "-";
            // 
            // menuItem_CpuSpeed
            // 
            this.menuItem_CpuSpeed.Index = 7;
            this.menuItem_CpuSpeed.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                               this.menuItem_CPU_MAX,
                                                                                               this.menuItem_CPU_HIGH,
                                                                                               this.menuItem_CPU_MEDIUM,
                                                                                               this.menuItem_CPU_LOW});
            this.menuItem_CpuSpeed.Text = "CPU Speed";
            // 
            // menuItem_CPU_MAX
            // 
            this.menuItem_CPU_MAX.Index = 0;
            this.menuItem_CPU_MAX.Text = "Max";
            this.menuItem_CPU_MAX.Click += new System.EventHandler(this.menuItem_CPU_GROUP_Click);
            // 
            // menuItem_CPU_HIGH
            // 
            this.menuItem_CPU_HIGH.Index = 1;
            this.menuItem_CPU_HIGH.Text = "High";
            this.menuItem_CPU_HIGH.Click += new System.EventHandler(this.menuItem_CPU_GROUP_Click);
            // 
            // menuItem_CPU_MEDIUM
            // 
            this.menuItem_CPU_MEDIUM.Index = 2;
            this.menuItem_CPU_MEDIUM.Text = "Medium";
            this.menuItem_CPU_MEDIUM.Click += new System.EventHandler(this.menuItem_CPU_GROUP_Click);
            // 
            // menuItem_CPU_LOW
            // 
            this.menuItem_CPU_LOW.Index = 3;
            this.menuItem_CPU_LOW.Text = "Low";
            this.menuItem_CPU_LOW.Click += new System.EventHandler(this.menuItem_CPU_GROUP_Click);
            // 
            // menuItem_Brightness
            // 
            this.menuItem_Brightness.Index = 8;
            this.menuItem_Brightness.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                 this.menuItem_BRT_100,
                                                                                                 this.menuItem_BRT_80,
                                                                                                 this.menuItem_BRT_60,
                                                                                                 this.menuItem_BRT_40,
                                                                                                 this.menuItem_BRT_20,
                                                                                                 this.menuItem_BRT_0});
            this.menuItem_Brightness.Text = "Brightness";
            // 
            // menuItem_BRT_100
            // 
            this.menuItem_BRT_100.Index = 0;
            this.menuItem_BRT_100.Text = "100%";
            this.menuItem_BRT_100.Click += new System.EventHandler(this.menuItem_BRIGHTNESS_GROUP_Click);
            // 
            // menuItem_BRT_80
            // 
            this.menuItem_BRT_80.Index = 1;
            this.menuItem_BRT_80.Text = "80%";
            this.menuItem_BRT_80.Click += new System.EventHandler(this.menuItem_BRIGHTNESS_GROUP_Click);
            // 
            // menuItem_BRT_60
            // 
            this.menuItem_BRT_60.Index = 2;
            this.menuItem_BRT_60.Text = "60%";
            this.menuItem_BRT_60.Click += new System.EventHandler(this.menuItem_BRIGHTNESS_GROUP_Click);
            // 
            // menuItem_BRT_40
            // 
            this.menuItem_BRT_40.Index = 3;
            this.menuItem_BRT_40.Text = "40%";
            this.menuItem_BRT_40.Click += new System.EventHandler(this.menuItem_BRIGHTNESS_GROUP_Click);
            // 
            // menuItem_BRT_20
            // 
            this.menuItem_BRT_20.Index = 4;
            this.menuItem_BRT_20.Text = "20%";
            this.menuItem_BRT_20.Click += new System.EventHandler(this.menuItem_BRIGHTNESS_GROUP_Click);
            // 
            // menuItem_BRT_0
            // 
            this.menuItem_BRT_0.Index = 5;
            this.menuItem_BRT_0.Text = "0%";
            this.menuItem_BRT_0.Click += new System.EventHandler(this.menuItem_BRIGHTNESS_GROUP_Click);
            // 
            // contextMenu_PowerScheme
            // 
            this.contextMenu_PowerScheme.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                     this.menuItem_PowerScheme_Seperator,
                                                                                                     this.menuItem_LaunchUI,
                                                                                                     this.menuItem_ExitDMC});
            // 
            // menuItem_PowerScheme_Seperator
            // 
            this.menuItem_PowerScheme_Seperator.Index = 0;
            this.menuItem_PowerScheme_Seperator.Text = "-";
            // 
            // menuItem_LaunchUI
            // 
            this.menuItem_LaunchUI.DefaultItem = true;
            this.menuItem_LaunchUI.Index = 1;
            this.menuItem_LaunchUI.Text = "Launch Alririo ePower Management";
            this.menuItem_LaunchUI.Click += new System.EventHandler(this.menuItem_POWERSCHEME_GROUP_Click);
            // 
            // menuItem_ExitDMC
            // 
            this.menuItem_ExitDMC.Index = 2;
            this.menuItem_ExitDMC.Text = "Exit DMC";
            this.menuItem_ExitDMC.Click += new System.EventHandler(this.menuItem_POWERSCHEME_GROUP_Click);
            // 
            // notifyIconEx_TrayIcon
            // 
            this.notifyIconEx_TrayIcon.ContextMenu = this.contextMenu_Device;
            this.notifyIconEx_TrayIcon.ContextMenu_Left = this.contextMenu_PowerScheme;
            this.notifyIconEx_TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconEx_TrayIcon.Icon")));
            this.notifyIconEx_TrayIcon.Text = "Alririo ePower Management";
            this.notifyIconEx_TrayIcon.Visible = true;
            this.notifyIconEx_TrayIcon.RightClick += new System.EventHandler(this.notifyIconEx_TrayIcon_RightClick);
            this.notifyIconEx_TrayIcon.Click += new System.EventHandler(this.notifyIconEx_TrayIcon_Click);
            this.notifyIconEx_TrayIcon.DoubleClick += new System.EventHandler(this.notifyIconEx_TrayIcon_DoubleClick);
            // 
            // imageList_TrayIcons
            // 
            this.imageList_TrayIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList_TrayIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList_TrayIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_TrayIcons.ImageStream")));
            this.imageList_TrayIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // timer_TrapApp
            // 
            this.timer_TrapApp.Interval = 10000;
            this.timer_TrapApp.Tick += new System.EventHandler(this.timer_TrapApp_Tick);
            // 
            // EnhanceTimer
            // 
            this.EnhanceTimer.Interval = 1000;
            this.EnhanceTimer.Tick += new System.EventHandler(this.EnhanceTimer_Tick);
            // 
            // Batt_Polling_Timer_ACDC
            // 
            this.Batt_Polling_Timer_ACDC.Interval = 5000;
            this.Batt_Polling_Timer_ACDC.Tick += new System.EventHandler(this.Batt_Polling_Timer_ACDC_Tick);
            // 
            // DMC_Form
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(176, 0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DMC_Form";
            this.ShowInTaskbar = false;
            this.Text = "ePower_DMC";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }
        #endregion        
        
        
        private unsafe void Init_IconList() 
        {
            int i;
            int IconNum;

            // The image order in the resource stream fixes each icon's meaning; the stream must
            // hold at least 13 images for OnPowerChange.
            IconNum = imageList_TrayIcons.Images.Count;
            IconList = new Icon[IconNum];
            for(i=0;i<IconNum;i++)
            {
                // Each 16x16 bitmap is turned into an icon handle, and Icon.FromHandle wraps that
                // handle.
                IntPtr pIcon = ((Bitmap)imageList_TrayIcons.Images[i]).GetHicon(); 
                IconList[i] = Icon.FromHandle(pIcon);
            }    
        }
        
        
        private void 
        Update_Control_Language()
        {
            // If a key is missing from every culture, GetString gives null.
            this.menuItem_Wireless.Text = this.pRM.GetString("Wireless");            
            this.menuItem_Bluetooth.Text = this.pRM.GetString("Bluetooth");
            this.menuItem_LAN.Text = this.pRM.GetString("LAN");
            this.menuItem_Cardbus.Text = this.pRM.GetString("CardBus");
            this.menuItem_Firewire.Text = this.pRM.GetString("Firewire");
            this.menuItem_CpuSpeed.Text = this.pRM.GetString("CpuSpeed");            
            this.menuItem_CPU_MAX.Text = this.pRM.GetString("CpuMax");
            this.menuItem_CPU_HIGH.Text = this.pRM.GetString("CpuHigh");
            this.menuItem_CPU_MEDIUM.Text = this.pRM.GetString("CpuMedium");
            this.menuItem_CPU_LOW.Text = this.pRM.GetString("CpuLow");
            this.menuItem_Brightness.Text = this.pRM.GetString("Brightness");            
            this.menuItem_BRT_100.Text = this.pRM.GetString("br_100");
            this.menuItem_BRT_80.Text = this.pRM.GetString("br_80");
            this.menuItem_BRT_60.Text = this.pRM.GetString("br_60");
            this.menuItem_BRT_40.Text = this.pRM.GetString("br_40");
            this.menuItem_BRT_20.Text = this.pRM.GetString("br_20");
            this.menuItem_BRT_0.Text = this.pRM.GetString("br_0");
            this.menuItem_LaunchUI.Text = this.pRM.GetString("LaunchUI");            
        }        
        
        private void 
        Reset_Device_Menu()
        {
            // All six device items are hidden and unchecked, so only the devices that pDM reports
            // present reappear in Update_Device_Menu; the separator and the CPU and brightness
            // submenus stay visible.
            this.menuItem_Bluetooth.Visible = false;
            this.menuItem_Bluetooth.Checked = false;
            this.menuItem_Wireless.Visible = false;
            this.menuItem_Wireless.Checked = false;
            this.menuItem_Cardbus.Visible = false;
            this.menuItem_Cardbus.Checked = false;
            this.menuItem_LAN.Visible = false;
            this.menuItem_LAN.Checked = false;
            this.menuItem_Firewire.Visible = false;
            this.menuItem_Firewire.Checked = false;
            this.menuItem_ODD.Visible = false;
            this.menuItem_ODD.Checked = false;
            int i;
            // Unchecks every CPU and brightness level, so at most one of each is checked after
            // Update_Device_Menu.
            for(i=0;i<this.menuItem_CpuSpeed.MenuItems.Count;i++) 
            {
                this.menuItem_CpuSpeed.MenuItems[i].Checked = false;
            }    
            for(i=0;i<this.menuItem_Brightness.MenuItems.Count;i++)
            {
                this.menuItem_Brightness.MenuItems[i].Checked = false;
            }        
        }
                    
        private void 
        OnPowerChange()
        {
            // Refreshes the device, battery and CPU fields of the native record before the icon is
            // chosen from them.
            DM_Native.update_devices_info(pDM);
            DM_Native.update_batteryinfo(pDM);
            DM_Native.update_cpuspeed_info(pDM);

            RmMsTrayIcon( );


            // When a battery is present, the charging icons 6 to 11 are used only when AC is
            // present and the power source flag is set; otherwise the battery icons 0 to 5 show
            // its level. Without a battery icon 12 is shown, so IconList must hold 13 entries.
            if( pDM->nBatteryInstalled != 0 )
            {
                if( pDM->nACInstalled != 0 && pDM->nPowerSource != 0 )
                {
                    // Each test is a lower bound taken from the top, so a rate of 75 on AC lands
                    // on icon 10 and on battery on icon 4. The uint cast turns a negative rate
                    // into a huge value, so it counts as 90 or more.
                    if( (uint)pDM->nBatt_Rate >= 90 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[11];
                    }                     
                    else
                    if( (uint)pDM->nBatt_Rate >= 70 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[10];
                    }                     
                    else
                    if( (uint)pDM->nBatt_Rate >= 50 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[9];
                    }                     
                    else
                    if( (uint)pDM->nBatt_Rate >= 30 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[8];
                    }                     
                    else
                    if( (uint)pDM->nBatt_Rate >= 10 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[7];
                    }    
                    else
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[6];
                    }
                }   
                else
                {
                    if( (uint)pDM->nBatt_Rate >= 90 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[5];
                    }
                    else if( (uint)pDM->nBatt_Rate >= 70 )
                    {
                        notifyIconEx_TrayIcon.Icon = this.IconList[4];
                    }
                    else if( (uint)pDM->nBatt_Rate >= 50 )
                    {
                        notifyIconEx_TrayIcon.Icon= this.IconList[3];
                    } 
                    else if( (uint)pDM->nBatt_Rate >= 30 )
                    {
                        notifyIconEx_TrayIcon.Icon= this.IconList[2];
                    } 
                    else if( (uint)pDM->nBatt_Rate >= 10 )
                    {
                        notifyIconEx_TrayIcon.Icon= this.IconList[1];
                    } 
                    else
                    {
                        notifyIconEx_TrayIcon.Icon= this.IconList[0];
                    } 
                }
            }
            else
            {
                notifyIconEx_TrayIcon.Icon = this.IconList[12];
            }
        }
                
        private void 
        menuItem_DEVICE_GROUP_Click(object sender, System.EventArgs e)
        {
            // Index 0 to 5 picks the device; the number passed to set_control selects it on the
            // native side. A checked (enabled) item sends 0 and an unchecked one sends 1, so each
            // click flips the state. Checked is not changed here; the next right click reads the
            // state anew.
            MenuItem mi = (MenuItem)sender;
            switch ( mi.Index )
            {
                case 0:
                    DM_Native.set_control(pDM, 60, mi.Checked==true ? 0u:1);//Wireless
                    break;
                case 1:
                    DM_Native.set_control(pDM, 70, mi.Checked==true ? 0u:1);//Bluetooth
                    break;
                case 2:
                    DM_Native.set_control(pDM, 61, mi.Checked==true ? 0u:1);//LAN
                    break;
                case 3:
                    DM_Native.set_control(pDM, 62, mi.Checked==true ? 0u:1);//Cardbus
                    break;
                case 4:
                    DM_Native.set_control(pDM, 63, mi.Checked==true ? 0u:1);//Firewire
                    break;
                case 5:
                    DM_Native.set_control(pDM, 67, mi.Checked==true ? 0u:1);//ODD
                    break;
            }    
        }

        private void 
        menuItem_CPU_GROUP_Click(object sender, System.EventArgs e)
        {
            // Items Max to Low send levels 4 down to 1, the mirror of the 4 - nCpuSpeed lookup in
            // Update_Device_Menu.
            switch( ((MenuItem)sender).Index )
            {
                case 0:
                    DM_Native.set_control(pDM, 90, 4u);
                    break;
                case 1:
                    DM_Native.set_control(pDM, 90, 3u);
                    break;
                case 2:
                    DM_Native.set_control(pDM, 90, 2u);
                    break;
                case 3:
                    DM_Native.set_control(pDM, 90, 1u);
                    break;
            }    
        }                    
          
        private void 
        menuItem_POWERSCHEME_GROUP_Click(object sender, System.EventArgs e)
        {
            int nIndex;

            // Shared by the scheme items, Launch and Exit. Scheme items are inserted at 0 to
            // nNumOfScheme-1 ahead of the separator, which pushes Launch and Exit down, so their
            // current Index is compared rather than a constant: with 3 schemes the separator is at
            // 3, Launch at 4, Exit at 5.
            nIndex = ((MenuItem)sender).Index;

            if( nIndex < pDM->nNumOfScheme )
            {
                DM_Native.set_powerscheme( pDM, nIndex );
            }
            
            if( nIndex == menuItem_LaunchUI.Index)
            {
                notifyIconEx_TrayIcon_DoubleClick(null, null);
            }
            if( nIndex == menuItem_ExitDMC.Index)
            {
                IntPtr WndHandle = this.Handle;
                // Posted rather than sent, so the form closes after this click handler returns;
                // closing the main form ends Application.Run.
                DM_Native.PostMessageA( (int)WndHandle, 16u, 0u, 0 );//WM_CLOSE
            }    
        }      
        
        private void 
        menuItem_BRIGHTNESS_GROUP_Click(object sender, System.EventArgs e)
        {
            int LCD_Range;
            int LCD_Min;

            // Each level is a fraction of the range above the minimum, truncated by integer
            // division. With min 0 and max 15: 80% gives 120/10 = 12, 60% gives 9, 40% gives 60/10
            // = 6 and 20% gives 30/10 = 3; the shifts by 3, 2 and 1 are multiplications by 8, 4
            // and 2.
            LCD_Range = pDM->nLCD_Max - pDM->nLCD_Min;
            LCD_Min = pDM->nLCD_Min;
                                    
            switch( ((MenuItem)sender).Index )
            {
                case 0:
                    DM_Native.set_control(pDM, 82, (uint)pDM->nLCD_Max);
                    break;
                case 1:
                    DM_Native.set_control(pDM, 82, (uint)((LCD_Range<<3)/10+LCD_Min));
                    break;
                case 2:
                    DM_Native.set_control(pDM, 82, (uint)(LCD_Range*6/10+LCD_Min));
                    break;
                case 3:
                    DM_Native.set_control(pDM, 82, (uint)((LCD_Range<<2)/10+LCD_Min));
                    break;
                case 4:
                    DM_Native.set_control(pDM, 82, (uint)((LCD_Range<<1)/10+LCD_Min));
                    break;
                case 5:
                    DM_Native.set_control(pDM, 82, (uint)pDM->nLCD_Min);
                    break;
                // Not reached with the six items above.
                default:
                    DM_Native.set_control(pDM, 82, (uint)pDM->nLCD_Max);
                    break;
            }    
        }                    
                                
        private void 
        notifyIconEx_TrayIcon_Click(object sender, System.EventArgs e)
        {
            // The power scheme menu is rebuilt from the native record on each left click.
            Update_PowerScheme_Menu();
        }

        private void 
        notifyIconEx_TrayIcon_RightClick(object sender, System.EventArgs e)
        {
            // The device menu is rebuilt from freshly read device and CPU info on each right
            // click.
            Update_Device_Menu();
        }  
                       
        private unsafe int 
        GetAwayModeTimer()
        {
            uint nSysTimer;
            uint nSysTimer_AC;
            uint nSysTimer_DC;
            int nPscPtr;
            
            
            // Loads the current scheme into DM_Native.pPowerSchemeCfg, which RmMsTrayIcon also
            // reads the global policy into, so the timers are read right after this load.
            nPscPtr = ( int )DM_Native.get_current_scheme( DM_Native.pPowerSchemeCfg );
            DM_Native.get_powerscheme( DM_Native.pPowerSchemeCfg, nPscPtr );            
            
            nSysTimer_DC = DM_Native.get_DCtimer(DM_Native.pPowerSchemeCfg);//systemtimer_dc
            nSysTimer_AC = DM_Native.get_ACtimer(DM_Native.pPowerSchemeCfg);//systemtimer_ac
            
            // The timers are in minutes by this arithmetic, and half of the timeout is returned in
            // milliseconds: DC 20 gives 20*60 = 1200 s, halved to 600 s, giving 600000 ms. DC is
            // used whenever it is at least 10; AC is used only when DC is 0. Any other case,
            // including values 1 to 9, gives 0, meaning no keep-awake.
            if ( nSysTimer_DC >= 10 )
            {
                nSysTimer = nSysTimer_DC * 60; 
                nSysTimer = (nSysTimer>>1) * 1000;  //millisecond / 2

                return (int)nSysTimer;
            }    

            if( nSysTimer_DC == 0 && nSysTimer_AC >= 10 )
            {
                nSysTimer = nSysTimer_AC*60;
                nSysTimer = (nSysTimer>>1) * 1000;    //millisecond / 2

                return (int)nSysTimer;
            }    
            
            return 0;
        }        


        private void
        RmMsTrayIcon()
        {
            // Windows' own battery meter would stand beside this icon: clear its flag in the
            // global power policy.
            PwrScheme* pScheme = DM_Native.pPowerSchemeCfg;

            // The meter flag is cleared and written back only when the read succeeds and the meter
            // is shown, so nothing is written otherwise.
            if( Module.PwrSchemeReadGlobal( pScheme ) && Module.PwrSchemeIsBatteryMeterShown( pScheme ) )
            {
                Module.PwrSchemeSetBatteryMeterShown( pScheme, 0 );
                Module.PwrSchemeWriteGlobal( pScheme );
            }
        }

        private void
        Update_Device_Menu()
        {
            MenuItem[] Devices = { menuItem_Wireless, menuItem_Bluetooth, menuItem_LAN,
                                   menuItem_Cardbus, menuItem_Firewire, menuItem_ODD };
            int i;
            int LCD_Range;

            // The native device and CPU info is refreshed after the reset, so the menu reflects
            // the state at the moment of the click.
            Reset_Device_Menu();
            DM_Native.update_devices_info(pDM);
            DM_Native.update_cpuspeed_info(pDM);

            // -1 is an absent device, 1 an enabled one.
            for(i=0;i<Devices.Length;i++)
            {
                Devices[i].Visible = pDM->nDevice[i] != -1;
                Devices[i].Checked = pDM->nDevice[i] == 1;
            }

            // CPU levels 4 (Max) to 1 (Low) are the items 0 to 3.
            if( pDM->nCpuSpeed >= 1 && pDM->nCpuSpeed <= 4 )
            {
                this.menuItem_CpuSpeed.MenuItems[4 - pDM->nCpuSpeed].Checked = true;
            }

            // The brightness item whose level, as menuItem_BRIGHTNESS_GROUP_Click computes it,
            // is the current one: item i is (100 - 20*i)% of the range.
            LCD_Range = pDM->nLCD_Max - pDM->nLCD_Min;
            // If the native level matches none of the six computed levels, for example a level set
            // outside this menu, no brightness item is checked. With min 0, max 15 and level 12,
            // item 1 (80%) is checked.
            for(i=0;i<this.menuItem_Brightness.MenuItems.Count;i++)
            {
                if( LCD_Range*(5-i)*2/10 + pDM->nLCD_Min == pDM->nLCD_Level )
                {
                    this.menuItem_Brightness.MenuItems[i].Checked = true;
                    break;
                }
            }
        }

        private void
        Update_PowerScheme_Menu()
        {
            int i;
            MenuItem mi;

            // The scheme items stand before the separator and are listed anew each time.
            while( this.contextMenu_PowerScheme.MenuItems[0] != this.menuItem_PowerScheme_Seperator )
            {
                this.contextMenu_PowerScheme.MenuItems.RemoveAt(0);
            }
            for(i=0;i<pDM->nNumOfScheme;i++)
            {
                // Each name is read as a null-terminated ANSI string at offset Name inside the
                // i-th record, each record being RecordSize bytes from the Schemes base. Inserting
                // at index i keeps the native order ahead of the separator.
                mi = new MenuItem(new string((sbyte*)pDM->Schemes + i*ePower_DM.RecordSize + ePower_DM.Name),
                                  new System.EventHandler(this.menuItem_POWERSCHEME_GROUP_Click));
                mi.RadioCheck = true;
                // Only the current scheme is checked, drawn as a radio mark.
                mi.Checked = i == pDM->nCurScheme;
                this.contextMenu_PowerScheme.MenuItems.Add(i, mi);
            }
        }

        private void
        notifyIconEx_TrayIcon_DoubleClick(object sender, System.EventArgs e)
        {
            // The management program stands beside this one. Without it the click does nothing.
            ProcessStartInfo Info = new ProcessStartInfo(Path.Combine(
                Path.GetDirectoryName(typeof(DMC_Form).Assembly.Location), "ePM_UI.exe"));
            // With UseShellExecute false the file is started directly as an executable, not
            // through the shell.
            Info.UseShellExecute = false;
            try
            {
                Process.Start(Info);
            }
            catch( Win32Exception )
            {
            }
        }

        private void
        timer_TrapApp_Tick(object sender, System.EventArgs e)
        {
            int[] Rect = new int[4];
            Rectangle Bounds = Screen.PrimaryScreen.Bounds;
            // GetWindowRect fills Rect as left, top, right and bottom.
            IntPtr hWnd = DM_Native.GetForegroundWindow();
            int nTimer;

            // A foreground window whose rectangle covers the whole screen is a full-screen one.
            bFullScreen = hWnd != IntPtr.Zero && DM_Native.GetWindowRect(hWnd, Rect) != 0
                          && Rect[0] <= Bounds.Left && Rect[1] <= Bounds.Top
                          && Rect[2] >= Bounds.Right && Rect[3] >= Bounds.Bottom;
            // Only transitions act: entering full screen starts keep-awake once, and leaving stops
            // it. Both are noticed up to 10 s late. If GetAwayModeTimer gives 0, bTrapDone is
            // still set, so nothing is retried until full screen ends.
            if( bFullScreen )
            {
                if( !bTrapDone )
                {
                    bTrapDone = true;
                    nTimer = GetAwayModeTimer();
                    if( nTimer > 0 )
                    {
                        // With DC 20 this is 600000 ms, so the idle timer is reset every 10
                        // minutes, half of its timeout.
                        EnhanceTimer.Interval = nTimer;
                        EnhanceTimer.Start();
                    }
                }
            }
            else if( bTrapDone )
            {
                EnhanceTimer.Stop();
                bTrapDone = false;
            }
        }

        private void
        EnhanceTimer_Tick(object sender, System.EventArgs e)
        {
            // ES_SYSTEM_REQUIRED resets the idle timer, so standby does not come.
            DM_Native.SetThreadExecutionState(1);
        }

        private void Batt_Polling_Timer_ACDC_Tick(object sender, System.EventArgs e)
        {
            // Post-increment: ticks seeing 0, 1 and 2 refresh the battery fields at 5, 10 and 15
            // s, and the fourth tick at 20 s stops the timer and rearms the count. Only the native
            // battery info is refreshed here; the icon is set only in OnPowerChange.
            int i = Battery_Polling_Count_ACDC++;

            if( i < 3 )
            {
                DM_Native.update_batteryinfo(pDM);
            }
            else
            {
                Batt_Polling_Timer_ACDC.Stop();
                Battery_Polling_Count_ACDC = 0;                
            }    
        }
    }
}
