/*
 * create_dm builds the ePower_DM block that the form and the module share. It zeroes the block and
 * creates the module objects. It records eight device nodes, then lets EnumPwrSchemes fill the
 * scheme records through AddScheme and overlays saved registry settings. Last, it applies the
 * current scheme and starts a background monitor on the same block. The other public methods
 * mostly hand e or a PwrScheme pointer to a module call, and the timer getters read whichever
 * scheme get_powerscheme loaded last.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ePower_DMC
{
    // The form's door to the power-management module.
    public static unsafe class DM_Native
    {
        // Settings are DWORDs under HKEY_CURRENT_USER\Software\ePower_DMC; a scheme's device
        // settings under Scheme<index>, named AC<object> and DC<object>.
        const string SettingsKey = "Software\\ePower_DMC";
        /// <summary>
        /// The delegate is kept in a static field so that it stays reachable while native code
        /// calls it back.
        /// </summary>
        static PWRSCHEMESENUMPROC AddSchemeProc = new PWRSCHEMESENUMPROC(AddScheme);

        [DllImport("user32.dll")]
        public static extern int PostMessageA(int hWnd, uint Msg, uint wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        public static extern int GetWindowRect(IntPtr hWnd, int[] lpRect);
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);

        public static ePower_DM* create_dm()
        {
            ePower_DM* e = (ePower_DM*)Module.@new((uint)sizeof(ePower_DM));
            // Zeroing leaves nNumOfScheme at 0 before the listing and gives strncat
            // zero-terminated targets to append to.
            for (int i = 0; i < sizeof(ePower_DM); i++)
                ((byte*)e)[i] = 0;
            // These run before EnumPwrSchemes and the registry reads below, which pass
            // Module.pPwrScheme and Module.pRegEdit.
            Module.CreateSetupDI();
            Module.CreateRegEdit();
            Module.CreateWmi();
            Module.CreateBattery();
            Module.CreatePwrScheme();
            Module.CreateVga();

            // Type 0 nodes carry the firmware device id, type 1 the setup class, type 2 the CPU.
            AddNode(e, 0, 60, 60, 0);
            AddNode(e, 1, 70, 70, 0);
            AddNode(e, 2, 61, 0, 1);
            AddNode(e, 3, 62, 1, 1);
            AddNode(e, 4, 63, 2, 1);
            AddNode(e, 5, 67, 3, 1);
            AddNode(e, 6, 82, 82, 0);
            AddNode(e, 7, 90, 0, 2);

            // AddScheme raises nNumOfScheme to one past the highest index listed, and that count
            // bounds the settings loop below.
            Module.EnumPwrSchemes(AddSchemeProc, (IntPtr)e);
            e->nCurScheme = (int)Module.PwrSchemeGetActive(Module.pPwrScheme);
            e->bDisplaySaving = (int)ReadSetting("", "DisplaySaving", 0);
            e->bCpuFollowsScheme = (int)ReadSetting("", "CpuFollowsScheme", 0);
            // With no saved choice, both the AC and the DC scheme default to the scheme active
            // now.
            e->nACScheme = (int)ReadSetting("", "ACScheme", (uint)e->nCurScheme);
            e->nDCScheme = (int)ReadSetting("", "DCScheme", (uint)e->nCurScheme);
            e->nLCD_Min = (int)ReadSetting("", "LCD_Min", 0);
            e->nLCD_Max = (int)ReadSetting("", "LCD_Max", 100);
            for (int i = 0; i < e->nNumOfScheme; i++)
            {
                int* setting = (int*)(e->Schemes + i * ePower_DM.RecordSize + ePower_DM.Settings);
                for (int j = 0; j < ePower_DM.NumOfNode; j++)
                {
                    ushort obj = ((DEVICE_NODE*)e->Nodes)[j].EpmObject;
                    // A missing value reads as uint.MaxValue and is stored as -1. For scheme 2 and
                    // node 0 (object 60), the names are AC60 and DC60 under
                    // Software\ePower_DMC\Scheme2.
                    setting[j * 2] = (int)ReadSetting("\\Scheme" + i, "AC" + obj, uint.MaxValue);
                    setting[j * 2 + 1] = (int)ReadSetting("\\Scheme" + i, "DC" + obj, uint.MaxValue);
                }
            }

            // This runs after all the registry reads, so it sees the saved scheme choices and
            // device settings in e.
            Module.ApplyCurrentScheme(e);
            IntPtr pParam = (IntPtr)e;
            Thread monitor = new Thread(() => Module.MonitorThreadProc((void*)pParam));
            monitor.IsBackground = true;
            monitor.Start();
            return e;
        }

        static void AddNode(ePower_DM* e, int i, ushort obj, int id, int type)
        {
            // Pointer arithmetic on DEVICE_NODE* steps 16 bytes, so node i lies at Nodes + 16 × i.
            DEVICE_NODE* node = (DEVICE_NODE*)e->Nodes + i;
            node->EpmObject = obj;
            node->Id = id;
            node->Type = type;
        }

        // Name and description of each Windows scheme go to the record of its index.
        static byte AddScheme(uint uiIndex, uint dwName, sbyte* sName, uint dwDesc, sbyte* sDesc, _POWER_POLICY* pp, IntPtr lParam)
        {
            ePower_DM* e = (ePower_DM*)lParam;
            // Indexes 16 and above are skipped, but the listing goes on because the callback still
            // returns 1.
            if (uiIndex < ePower_DM.MaxScheme)
            {
                byte* record = e->Schemes + uiIndex * ePower_DM.RecordSize;
                Module.strncat((sbyte*)record + ePower_DM.Name, sName, ePower_DM.Desc - ePower_DM.Name - 1);
                Module.strncat((sbyte*)record + ePower_DM.Desc, sDesc, ePower_DM.Settings - ePower_DM.Desc - 1);
                // The count is a maximum rather than a tally, so indexes 0 and 2 listed in any
                // order give 3.
                e->nNumOfScheme = Math.Max(e->nNumOfScheme, (int)uiIndex + 1);
            }
            return 1;
        }

        static uint ReadSetting(string SubKey, string Name, uint Default)
        {
            uint value;
            // Both names are pinned as zero-terminated ASCII. The value is returned only when
            // RegEditReadDword returns nonzero.
            fixed (byte* key = Encoding.ASCII.GetBytes(SettingsKey + SubKey + "\0"))
            fixed (byte* name = Encoding.ASCII.GetBytes(Name + "\0"))
            {
                // 0x80000001 is HKEY_CURRENT_USER.
                if (Module.RegEditReadDword(Module.pRegEdit, (HKEY__*)0x80000001, (sbyte*)key, (sbyte*)name, &value) != 0)
                    return value;
            }
            return Default;
        }

        public static int update_devices_info(ePower_DM* e)
        {
            return Module.UpdateDevicesInfo(e);
        }

        public static int update_batteryinfo(ePower_DM* e)
        {
            return Module.UpdatePowerSource(e);
        }

        public static int update_cpuspeed_info(ePower_DM* e)
        {
            uint level;
            // The CPU node is found by object 90, the one node create_dm gives type 2.
            int result = Module.GetDeviceValue(e, Module.FindDeviceNode(e, 90), &level, -1, 0);
            // A failed read leaves nCpuSpeed at 0 rather than at an unset level.
            e->nCpuSpeed = result != 0 ? (int)level : 0;
            return result;
        }

        public static int set_control(ePower_DM* e, ushort EpmObject, uint ObjectValue)
        {
            return Module.SetObject(e, EpmObject, ObjectValue);
        }

        public static int set_powerscheme(ePower_DM* e, int SchemeIndex)
        {
            return Module.ChangeScheme(e, SchemeIndex);
        }

        public static PwrScheme* pPowerSchemeCfg
        {
            get { return Module.pPwrScheme; }
        }

        public static uint get_current_scheme(PwrScheme* p)
        {
            return Module.PwrSchemeGetActive(p);
        }

        public static bool get_powerscheme(PwrScheme* p, int Index)
        {
            return Module.PwrSchemeRead(p, Index);
        }

        // The standby (idle) timeouts of the scheme read last, in minutes.
        public static uint get_ACtimer(PwrScheme* p)
        {
            // Integer division by 60 turns 1200 into 20 and truncates, so 90 gives 1.
            return *(uint*)((byte*)p + 36) / 60;
        }

        public static uint get_DCtimer(PwrScheme* p)
        {
            return *(uint*)((byte*)p + 40) / 60;
        }
    }
}
