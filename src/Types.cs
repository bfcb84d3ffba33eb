/*
 * The ePower_DM block is the state shared by DM_Native, the module and the form. Its header fields
 * come first, then up to sixteen fixed-size scheme records and eight 16-byte device nodes, placed
 * back to back. The other structs carry byte sizes so that pointers into native buffers step
 * correctly. The Win32 ones follow the 64-bit field widths. The module's own objects use the sizes
 * their factories allocate.
 */
using System;
using System.Runtime.InteropServices;

// The types Module.cs points at. Opaque ones are empty; the rest keep the Win32 layout the code
// reads by offset (64-bit process: ULONG_PTR fields take 8 bytes).

namespace std
{
	public struct _Lockit { }
	public struct _String_base { }
	public struct _Timevec { }
	public struct locale { }
	public struct logic_error { }
	public struct d { }
	/// <summary>
	/// The 28 bytes match the offsets the library code reads: text or its heap pointer from +4 to
	/// +19, the size at +20 and the capacity at +24, so 24 + 4 = 28.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	public struct basic_string { }
	public struct _String_val { }
	public struct allocator_char { }
	// The std::set<HWND> tree and its parts.
	public struct _Tree
	{
		/// <summary>
		/// Each iterator is one node pointer. The tree walks overwrite _Ptr in place, and Distance
		/// stops when two _Ptr values are equal.
		/// </summary>
		public unsafe struct iterator { public void* _Ptr; }
		public unsafe struct const_iterator { public void* _Ptr; }
	}
	public struct allocator_HWND { }
	public struct less { }
	public struct _Tree_nod
	{
		public struct _Node { }
	}
	public struct _Tree_val { }
	public struct allocator_Node { }
	public struct allocator_Nodeptr { }
	public struct _Tree_ptr { }
	public struct _Tset_traits { }
	public struct bidirectional_iterator_tag { }
}

namespace ATL
{
	public struct CAtlBaseModule { }
	public struct CAtlException { public int m_hr; }
	public struct CComBSTR { }
	public struct CComCriticalSection { }
	public struct CComVariant { }
	public struct CHandle { }
	public struct CRegKey { }
	public struct _ATL_WIN_MODULE70 { }
	public struct CTempBuffer { }
	public struct CSimpleArray { }
	public struct CW2AEX { }
	namespace _ATL_SAFE_ALLOCA_IMPL
	{
		public struct CAtlSafeAllocBufferManager
		{
			public struct CAtlSafeAllocBufferNode { }
		}
	}
}

public struct _bstr_t
{
	public struct Data_t { }
}
public struct _variant_t { }
public struct exception { }
public struct _s__ThrowInfo { }
public struct HWND__ { }
public struct HKEY__ { }
public struct HINSTANCE__ { }
public struct HICON__ { }
public struct HDC__ { }
public struct SC_HANDLE__ { }
public struct IUnknown { }
public struct IWbemClassObject { }
public struct IWbemObjectSink { }
public struct TRAYDATA { }
public struct _TBBUTTON { }
public struct _RTL_CRITICAL_SECTION { }
public struct _SECURITY_ATTRIBUTES { }
public struct _OVERLAPPED { }
public struct _OSVERSIONINFOA { }
public struct _NOTIFYICONDATAA { }
public struct _DISPLAY_DEVICEA { }
public struct _AppBarData { }
public struct _STARTUPINFOA { }
public struct _PROCESS_INFORMATION { }
public struct _SP_DEVINSTALL_PARAMS_A { }
public struct tagSOLE_AUTHENTICATION_SERVICE { }
[StructLayout(LayoutKind.Sequential, Size = 24)]
public struct tagVARIANT { }
/// <summary>
/// A GUID's four parts take 4 + 2 + 2 + 8 = 16 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _GUID { }
/// <summary>
/// Four status bytes and then two 32-bit lifetimes make 4 + 4 + 4 = 12 bytes, the Win32
/// SYSTEM_POWER_STATUS layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct _SYSTEM_POWER_STATUS
{
	public byte ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
	public uint BatteryLifeTime, BatteryFullLifeTime;
}
/// <summary>
/// SetupAPI checks a struct's cbSize against its real size. On 64-bit the trailing ULONG_PTR makes
/// both of these 4 + 16 + 4 + 8 = 32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
public struct _SP_DEVINFO_DATA { }
[StructLayout(LayoutKind.Sequential, Size = 32)]
public struct _SP_DEVICE_INTERFACE_DATA { }
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct _SP_DEVICE_INTERFACE_DETAIL_DATA_A { }
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct _SP_CLASSINSTALL_HEADER { }
[StructLayout(LayoutKind.Sequential, Size = 156)]
public struct _devicemodeA { }
[StructLayout(LayoutKind.Sequential, Size = 144)]
public struct _POWER_POLICY { }
[StructLayout(LayoutKind.Sequential, Size = 156)]
public struct _MACHINE_PROCESSOR_POWER_POLICY { }
[StructLayout(LayoutKind.Sequential, Size = 192)]
public struct _GLOBAL_POWER_POLICY { }

// EnumPwrSchemes calls this for each scheme; returning 0 stops the listing.
public unsafe delegate byte PWRSCHEMESENUMPROC(uint uiIndex, uint dwName, sbyte* sName, uint dwDesc, sbyte* sDesc, _POWER_POLICY* pp, IntPtr lParam);

// The module's own objects, allocated with the sizes their factories use.
public struct CSetupDI { }
public struct CRegEdit { }
public struct EventSink { }
public struct SchemeSink { }
public struct RemoteBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 20)]
public struct Battery { }
[StructLayout(LayoutKind.Sequential, Size = 64)]
public struct WMI { }
[StructLayout(LayoutKind.Sequential, Size = 168)]
public struct VGA { }
[StructLayout(LayoutKind.Sequential, Size = 500)]
public struct PwrScheme { }

// +0 EPM object, +8 WMI device id (type 0) or setup class name (type 1), +12 type: 0 WMI,
// 1 SetupAPI, 2 CPU.
[StructLayout(LayoutKind.Explicit, Size = 16)]
public unsafe struct DEVICE_NODE
{
	/// <summary>
	/// Only the low two bytes at +0 are named. DM_Native builds each scheme's AC and DC registry
	/// value names from this number, for example AC60 and DC60.
	/// </summary>
	[FieldOffset(0)] public ushort EpmObject;
	[FieldOffset(8)] public int Id;
	[FieldOffset(12)] public int Type;
}

// The module reads this by byte offset, the form by field name.
[StructLayout(LayoutKind.Explicit)]
public unsafe struct ePower_DM
{
	/// <summary>
	/// With these counts the header ends at 144 and Schemes spans 16 × 528 = 8448 bytes, up to
	/// 8592. Nodes adds 8 × 16 = 128, so the block is 8720 bytes, and changing a count moves Nodes.
	/// </summary>
	public const int MaxScheme = 16, RecordSize = 528, NumOfNode = 8;
	// Record: +0 name, +128 description, +384 the per-device AC/DC settings, +524 object 111.
	public const int Name = 0, Desc = 128, Settings = 384;
	[FieldOffset(0)] public int nACInstalled;
	[FieldOffset(4)] public int nNumOfScheme;
	[FieldOffset(8)] public int nLCD_Min;
	[FieldOffset(12)] public int nLCD_Max;
	[FieldOffset(16)] public int nCpuSpeed;
	[FieldOffset(20)] public int nLCD_Level;
	[FieldOffset(32)] public int bDisplaySaving;
	[FieldOffset(36)] public int nPowerSource;
	[FieldOffset(48)] public int bCpuFollowsScheme;
	[FieldOffset(60)] public int bBusy;
	[FieldOffset(72)] public int nCurScheme;
	[FieldOffset(76)] public int nACScheme;
	[FieldOffset(80)] public int nDCScheme;
	[FieldOffset(96)] public int nBatt_FullLifeTime;
	[FieldOffset(100)] public int nBatt_Rate;
	[FieldOffset(104)] public int nBatt_LifeTime;
	[FieldOffset(108)] public int nBatt_Designed;
	[FieldOffset(112)] public int nBatt_FullCharged;
	[FieldOffset(116)] public int nBatteryInstalled;
	// Wireless, Bluetooth, LAN, Cardbus, Firewire, ODD: 1 on, 0 off, -1 absent.
	[FieldOffset(120)] public fixed int nDevice[6];
	/// <summary>
	/// The six device ints from 120 end exactly at 144. Record i starts at 144 + i × 528, and
	/// AddScheme caps its name at 127 and its description at 255 characters plus a terminator.
	/// </summary>
	[FieldOffset(144)] public fixed byte Schemes[MaxScheme * RecordSize];
	/// <summary>
	/// Node j sits at 8592 + j × 16 from the start of the block.
	/// </summary>
	[FieldOffset(144 + MaxScheme * RecordSize)] public fixed byte Nodes[NumOfNode * 16];
}
