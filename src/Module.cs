/*
 * Manages power settings by calling Win32, C runtime, C++ runtime, OLE, SetupAPI and power-profile
 * functions through raw pointers. It rebuilds native object layouts (strings, red-black tree
 * nodes, BSTR wrappers, temporary buffers, Windows power policies) at fixed byte offsets that
 * assume 4-byte pointers. The Create functions fill the singletons pWmi, pBattery, pPwrScheme and
 * pVga, which several ePower_DM routines dereference directly, so those functions must run first.
 * ReadPowerStatus and ReadBatteryInfo refresh the source and battery fields. UpdatePowerSource
 * then picks the AC or DC scheme record, and ChangeScheme applies its device settings and Windows
 * power scheme.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

[System.Security.SuppressUnmanagedCodeSecurity]
internal partial class Module {
	/// <summary>
	/// Every native function here takes plain pointers and integers, so a structure pointer must
	/// already address memory laid out as the native structure; the bool returns are marshalled as
	/// one-byte values.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe void* memmove(void* p0, void* p1, uint p2);
	/// <summary>
	/// The ThisCall entries take the C++ object pointer as their first argument, and each
	/// EntryPoint string is the decorated C++ name of that member.
	/// </summary>
	[DllImport("MSVCP71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??1_Lockit@std@@QAE@XZ")]
	public static extern unsafe void LockitDestruct(std._Lockit* p0);
	[DllImport("MSVCP71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0_Lockit@std@@QAE@H@Z")]
	public static extern unsafe std._Lockit* LockitConstruct(std._Lockit* p0, int p1);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe void delete(void* p0);
	/// <summary>
	/// The C++ operator new, bound through its decorated name; the Create functions, BSTR data
	/// blocks and tree nodes get their raw memory from it, and delete frees it.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="??2@YAPAXI@Z")]
	public static extern unsafe void* @new(uint p0);
	[DllImport("MSVCP71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??1?$_String_base@DV?$allocator@D@std@@@std@@QAE@XZ")]
	public static extern unsafe void StringBaseRelease(std._String_base* p0);
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern int __CxxQueryExceptionSize();
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int __CxxDetectRethrow(void* p0);
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
	[DllImport("MSVCP71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??1?$_String_base@DV?$allocator@D@std@@@std@@QAE@XZ")]
	public static extern unsafe void StringBaseDispose(std._String_base* p0);
	[DllImport("Kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetSystemPowerStatus(_SYSTEM_POWER_STATUS* p0);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiDestroyDeviceInfoList(void* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* GlobalFree(void* p0);
	/// <summary>
	/// ReadBatteryInfo calls this twice: first with no buffer to learn the required size, then with
	/// a stack buffer of that size.
	/// </summary>
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiGetDeviceInterfaceDetailA(void* p0, _SP_DEVICE_INTERFACE_DATA* p1, _SP_DEVICE_INTERFACE_DETAIL_DATA_A* p2, uint p3, uint* p4, _SP_DEVINFO_DATA* p5);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiEnumDeviceInterfaces(void* p0, _SP_DEVINFO_DATA* p1, _GUID* p2, uint p3, _SP_DEVICE_INTERFACE_DATA* p4);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* GlobalAlloc(uint p0, uint p1);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* SetupDiGetClassDevsA(_GUID* p0, sbyte* p1, HWND__* p2, uint p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int DeviceIoControl(void* p0, uint p1, void* p2, uint p3, void* p4, uint p5, uint* p6, _OVERLAPPED* p7);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="??_V@YAXPAX@Z")]
	public static extern unsafe void DeleteArray(void* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* aou(uint p0);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CallNtPowerInformation(int p0, void* p1, uint p2, void* p3, uint p4);
	[DllImport("COMSUPP.lib", CallingConvention=CallingConvention.StdCall)]
	public static extern void _com_issue_error(int p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int InterlockedIncrement(int* p0);
	[DllImport("oleaut32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);
	[DllImport("oleaut32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void VariantInit(tagVARIANT* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int InterlockedExchange(int* p0, int p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint GetACP();
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetLocaleInfoA(uint p0, uint p1, sbyte* p2, int p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint GetThreadLocale();
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetVersionExA(_OSVERSIONINFOA* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void RaiseException(uint p0, uint p1, uint p2, uint* p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint SysStringByteLen(ushort* p0);
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe ushort* SysAllocStringByteLen(sbyte* p0, uint p1);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe sbyte* strstr(sbyte* p0, sbyte* p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetWindowTextA(HWND__* p0, sbyte* p1, int p2);
	[DllImport("SHELL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HINSTANCE__* ShellExecuteA(HWND__* p0, sbyte* p1, sbyte* p2, sbyte* p3, sbyte* p4, int p5);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int PostMessageA(HWND__* p0, uint p1, uint p2, int p3);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HWND__* FindWindowA(sbyte* p0, sbyte* p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CloseHandle(void* p0);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe int strcmp(sbyte* p0, sbyte* p1);
	[DllImport("PSAPI.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint GetModuleBaseNameA(void* p0, HINSTANCE__* p1, sbyte* p2, uint p3);
	[DllImport("PSAPI.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int EnumProcessModules(void* p0, HINSTANCE__** p1, uint p2, uint* p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* OpenProcess(uint p0, int p1, uint p2);
	[DllImport("ADVAPI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int RegCloseKey(HKEY__* p0);
	[DllImport("ADVAPI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int RegSetValueExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, byte* p4, uint p5);
	[DllImport("ADVAPI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int RegCreateKeyExA(HKEY__* p0, sbyte* p1, uint p2, sbyte* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);
	[DllImport("ADVAPI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);
	[DllImport("ADVAPI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SystemParametersInfoA(uint p0, uint p1, void* p2, uint p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe void free(void* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* VirtualAllocEx(void* p0, void* p1, uint p2, uint p3, uint p4);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint GetCurrentProcessId();
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int VirtualFreeEx(void* p0, void* p1, uint p2, uint p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int ReadProcessMemory(void* p0, void* p1, void* p2, uint p3, uint* p4);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void* LocalFree(void* p0);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int UnregisterClassA(sbyte* p0, HINSTANCE__* p1);
	[DllImport("SHELL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int Shell_NotifyIconA(uint p0, _NOTIFYICONDATAA* p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SendMessageA(HWND__* p0, uint p1, uint p2, int p3);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint GetWindowThreadProcessId(HWND__* p0, uint* p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetClassNameA(HWND__* p0, sbyte* p1, int p2);
	[DllImport("PSAPI.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int EnumProcesses(uint* p0, uint p1, uint* p2);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HWND__* GetForegroundWindow();
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int KillTimer(HWND__* p0, uint p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);
	[DllImport("SHELL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint SHAppBarMessage(uint p0, _AppBarData* p1);
	[DllImport("WTSAPI32.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int WTSRegisterSessionNotification(HWND__* p0, uint p1);
	[DllImport("ADVAPI32.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe SC_HANDLE__* OpenSCManagerA(sbyte* p0, sbyte* p1, uint p2);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern void aov();
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe uint strlen(sbyte* p0);
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern void CoUninitialize();
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CoCreateInstance(_GUID* p0, IUnknown* p1, uint p2, _GUID* p3, void** p4);
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CoInitializeEx(void* p0, uint p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern void Sleep(uint p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetExitCodeThread(void* p0, uint* p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetThreadPriority(void* p0, int p1);
	[DllImport("MSVCP71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??1exception@std@@UAE@XZ")]
	public static extern unsafe void ExceptionDestruct(exception* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[DllImport("msvcp71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??4exception@std@@QAEAAV01@ABV01@@Z")]
	public static extern unsafe exception* ExceptionAssign(exception* p0, exception* p1);
	[DllImport("msvcp71.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0exception@std@@QAE@XZ")]
	public static extern unsafe exception* ExceptionConstruct(exception* p0);
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool aoy(WMI* p0);
	/// <summary>
	/// The powrprof functions return a one-byte BOOLEAN; callers test it against 0 or 1, and
	/// several callers ignore it.
	/// </summary>
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte ReadProcessorPwrScheme(uint p0, _MACHINE_PROCESSOR_POWER_POLICY* p1);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte ReadPwrScheme(uint p0, _POWER_POLICY* p1);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte ReadGlobalPwrPolicy(_GLOBAL_POWER_POLICY* p0);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte GetActivePwrScheme(uint* p0);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte WriteProcessorPwrScheme(uint p0, _MACHINE_PROCESSOR_POWER_POLICY* p1);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte WritePwrScheme(uint* p0, sbyte* p1, sbyte* p2, _POWER_POLICY* p3);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern byte DeletePwrScheme(uint p0);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern byte IsPwrSuspendAllowed();
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern byte IsPwrHibernateAllowed();
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte SetActivePwrScheme(uint p0, _GLOBAL_POWER_POLICY* p1, _POWER_POLICY* p2);
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern byte CanUserWritePwrScheme();
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe byte WriteGlobalPwrPolicy(_GLOBAL_POWER_POLICY* p0);
	/// <summary>
	/// The callback delegate is marshalled as a function pointer and has to stay referenced while
	/// the enumeration runs.
	/// </summary>
	[DllImport("powrprof.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern byte EnumPwrSchemes(PWRSCHEMESENUMPROC p0, IntPtr p1);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe void* malloc(uint p0);
	[DllImport("KERNEL32.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern int _resetstkoflw();
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, ushort* p4, int p5);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int WideCharToMultiByte(uint p0, uint p1, ushort* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint GetLastError();
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint GetVersion();
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int lstrcmpiA(sbyte* p0, sbyte* p1);
	[DllImport("KERNEL32.DLL", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int lstrlenW(ushort* p0);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe ushort* wcscpy(ushort* p0, ushort* p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int lstrlenA(sbyte* p0);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe sbyte* CharLowerA(sbyte* p0);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe sbyte* CharUpperA(sbyte* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CompareStringA(uint p0, uint p1, sbyte* p2, int p3, sbyte* p4, int p5);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint GetEnvironmentVariableA(sbyte* p0, sbyte* p1, uint p2);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetStringTypeExA(uint p0, uint p1, sbyte* p2, int p3, ushort* p4);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern void aoz();
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiGetDeviceRegistryPropertyA(void* p0, _SP_DEVINFO_DATA* p1, uint p2, uint* p3, byte* p4, uint p5, uint* p6);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiEnumDeviceInfo(void* p0, uint p1, _SP_DEVINFO_DATA* p2);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiGetDeviceInstallParamsA(void* p0, _SP_DEVINFO_DATA* p1, _SP_DEVINSTALL_PARAMS_A* p2);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiCallClassInstaller(uint p0, void* p1, _SP_DEVINFO_DATA* p2);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiSetClassInstallParamsA(void* p0, _SP_DEVINFO_DATA* p1, _SP_CLASSINSTALL_HEADER* p2, uint p3);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HICON__* LoadCursorA(HINSTANCE__* p0, sbyte* p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HICON__* SetCursor(HICON__* p0);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint CM_Reenumerate_DevNode(uint p0, uint p1);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint CM_Locate_DevNodeA(uint* p0, sbyte* p1, uint p2);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int SetupDiClassGuidsFromNameA(sbyte* p0, _GUID* p1, uint p2, uint* p3);
	[DllImport("SETUPAPI.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint CM_Get_DevNode_Status(uint* p0, uint* p1, uint p2, uint p3);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe int _mbscmp(byte* p0, byte* p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe uint QueryDosDeviceA(sbyte* p0, sbyte* p1, uint p2);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HWND__* FindWindowExA(HWND__* p0, HWND__* p1, sbyte* p2, sbyte* p3);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int EnumDisplaySettingsA(sbyte* p0, uint p1, _devicemodeA* p2);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int ChangeDisplaySettingsA(_devicemodeA* p0, uint p1);
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CoInitialize(void* p0);
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CLSIDFromProgID(ushort* p0, _GUID* p1);
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe ushort* SysAllocString(ushort* p0);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe sbyte* lstrcpyA(sbyte* p0, sbyte* p1);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int stricmp(sbyte* p0, sbyte* p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int EnumDisplayDevicesA(sbyte* p0, uint p1, _DISPLAY_DEVICEA* p2, uint p3);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CreateProcessA(sbyte* p0, sbyte* p1, _SECURITY_ATTRIBUTES* p2, _SECURITY_ATTRIBUTES* p3, int p4, uint p5, void* p6, sbyte* p7, _STARTUPINFOA* p8, _PROCESS_INFORMATION* p9);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int ReleaseDC(HWND__* p0, HDC__* p1);
	[DllImport("GDI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetDeviceCaps(HDC__* p0, int p1);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe HDC__* GetDC(HWND__* p0);
	[DllImport("USER32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int ChangeDisplaySettingsExA(sbyte* p0, _devicemodeA* p1, HWND__* p2, uint p3, void* p4);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe int memcmp(void* p0, void* p1, uint p2);
	/// <summary>
	/// Bound by ordinal 2 of OLEAUT32, so the export name plays no part in the lookup.
	/// </summary>
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="#2")]
	public static extern unsafe ushort* ConvertStringToBSTR(sbyte* p0);
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe void SysFreeString(ushort* p0);
	[DllImport("oleaut32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int VariantClear(tagVARIANT* p0);
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="#3")]
	public static extern unsafe sbyte* ConvertBSTRToString(ushort* p0);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int InterlockedDecrement(int* p0);
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CoSetProxyBlanket(IUnknown* p0, uint p1, uint p2, ushort* p3, uint p4, uint p5, void* p6, uint p7);
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
	public static extern unsafe sbyte* strncat(sbyte* p0, sbyte* p1, uint p2);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetComputerNameA(sbyte* p0, uint* p1);
	[DllImport("ADVAPI32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int GetUserNameA(sbyte* p0, uint* p1);
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern unsafe int CoInitializeSecurity(void* p0, int p1, tagSOLE_AUTHENTICATION_SERVICE* p2, void* p3, uint p4, uint p5, void* p6, uint p7, void* p8);
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
	public static extern uint _WinMainCRTStartup();

	public static unsafe void CharTraitsAssign(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}
	/// <summary>
	/// Uses memmove, so the source and destination ranges may overlap; the count is in bytes
	/// because each element is one byte.
	/// </summary>
	public static unsafe sbyte* CharTraitsMove(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		return (sbyte*)(memmove(_First1, _First2, _Count));
	}
	public static unsafe std.d* StdDAssign(std.d* e, std.d* __unnamed000)
	{
		return (e);
	}
	/// <summary>
	/// Moves the 4-byte pointer at offset 0 and zeroes the source, so afterwards only the
	/// destination holds it.
	/// </summary>
	public static unsafe std._Timevec* TimevecMove(std._Timevec* e, std._Timevec* _Right)
	{
		*(int*)e = *(int*)_Right;
		*(int*)_Right = 0;
		return (e);
	}
	/// <summary>
	/// This assignment also behaves as a move: the right-hand side is zeroed after its pointer is
	/// taken.
	/// </summary>
	public static unsafe std._Timevec* TimevecAssign(std._Timevec* e, std._Timevec* _Right)
	{
		*(int*)e = *(int*)_Right;
		*(int*)_Right = 0;
		return (e);
	}
	/// <summary>
	/// Both locales end up holding the same 4-byte implementation handle, and LocaleIncref is
	/// called with that handle after the copy.
	/// </summary>
	public static unsafe std.locale* LocaleCopy(std.locale* e, std.locale* _Right)
	{
		int implementation = *(int*)_Right;
		*(int*)e = implementation;
		LocaleIncref(implementation);
		return (e);
	}
	/// <summary>
	/// The basic_string layout used throughout: +4 holds a 16-byte inline buffer, or a heap pointer
	/// when capacity is 16 or more; +20 is the length and +24 the capacity. Capacity 15, length 0
	/// and a zero first byte make the string empty on its inline buffer. StringAssign then copies
	/// all of _Right (offset 0, count uint.MaxValue).
	/// </summary>
	public static unsafe std.basic_string* StringConstruct(std.basic_string* e, std.basic_string* _Right)
	{
		*(int*)((byte*)e + 24) = 15;
		*(int*)((byte*)e + 20) = 0;
		*(sbyte*)((byte*)e + 4) = 0;
		StringAssign(e, _Right, 0, uint.MaxValue);
		return (e);
	}
	public static unsafe uint StringSize(std.basic_string* e)
	{
		return (uint)(*(int*)((byte*)e + 20));
	}
	/// <summary>
	/// Capacity decides where the characters live. With capacity 15 the inline buffer at +4 itself
	/// is returned; with capacity 31, +4 holds a heap pointer and that pointer is returned.
	/// </summary>
	public static unsafe sbyte* StringCStr(std.basic_string* e)
	{
		if (16u <= (uint)(*(int*)((byte*)e + 24)))
		{
			return *(sbyte**)((byte*)e + 4);
		}
		return (sbyte*)((byte*)e + 4);
	}
	public static unsafe std._String_val* StringValConstruct(std._String_val* e, std.allocator_char* _Al)
	{
		return (e);
	}
	public static unsafe std.allocator_char* AllocatorConstruct(std.allocator_char* e, std.allocator_char* __unnamed000)
	{
		return (e);
	}
	/// <summary>
	/// Same rule as StringCStr: the capacity at +24 chooses inline or heap storage.
	/// </summary>
	public static unsafe sbyte* StringData(std.basic_string* e)
	{
		if (16u <= (uint)(*(int*)((byte*)e + 24)))
		{
			return *(sbyte**)((byte*)e + 4);
		}
		return (sbyte*)((byte*)e + 4);
	}
	public static unsafe void AllocatorDeallocate(std.allocator_char* e, sbyte* _Ptr, uint __unnamed001)
	{
		delete(_Ptr);
	}
	public static unsafe uint StringMaxSize(std.basic_string* e)
	{
		return (0xfffffffe);
	}
	/// <summary>
	/// The byte count equals the element count because a char is one byte.
	/// </summary>
	public static unsafe sbyte* AllocatorAllocate(std.allocator_char* e, uint _Count)
	{
		return ((sbyte* )(@new(_Count)));
	}
	public static unsafe uint AllocatorMaxSize(std.allocator_char* e)
	{
		return (0xffffffff);
	}
	public static unsafe sbyte* CharAllocate(uint _Count, sbyte* __unnamed001)
	{
		return ((sbyte* )(@new(_Count)));
	}
	/// <summary>
	/// A Battery is 20 bytes (see CreateBattery): +0 holds the battery count, and +12 and +16 hold
	/// the designed and full-charged capacities. Both capacities start at -1 and read as unknown
	/// until ReadBatteryInfo stores real values.
	/// </summary>
	public static unsafe Battery* BatteryConstruct(Battery* e)
	{
		*(int*)((byte*)e + 12) = -1;
		*(int*)((byte*)e + 16) = -1;
		*(int*)e = (int)BatteryGetCount(e);
		return (e);
	}
	public static unsafe void BatteryDestruct(Battery* e)
	{
	}
	/// <summary>
	/// Access 0xC0000000 is read plus write, share mode 3 lets others read and write, and
	/// disposition 3 opens only an existing device. Failure returns INVALID_HANDLE_VALUE (-1),
	/// which ReadBatteryInfo tests for.
	/// </summary>
	public static unsafe void* BatteryOpenDevice(Battery* e, sbyte* pszDevicePath)
	{
		return (CreateFileA(pszDevicePath, 0xC0000000, 3, null,
				3, 0, null));
	}
	/// <summary>
	/// A negative HRESULT is a failure; zero and positive success codes pass silently.
	/// </summary>
	public static void CheckHResult(int hr)
	{
		if (0 > hr)
		{
			_com_issue_error(hr);
		}
	}
	/// <summary>
	/// Copy construction shares the Data_t block: both wrappers point at it, and its reference
	/// count at +8 rises by one atomically. A null source gives a null copy with no count change.
	/// </summary>
	public static unsafe _bstr_t* BstrConstruct(_bstr_t* e, _bstr_t* s)
	{
		byte* data = *(byte**)s;

		*(byte**)e = data;
		if (null != data)
		{
			InterlockedIncrement((int*)(data + 8));
		}
		return (e);
	}
	public static unsafe void BstrAddRef(_bstr_t* e)
	{
		byte* data = *(byte**)e;

		if (null != data)
		{
			InterlockedIncrement((int*)(data + 8));
		}
	}
	/// <summary>
	/// The return value is read from the counter after the atomic increment.
	/// </summary>
	public static unsafe uint BstrDataAddRef(_bstr_t.Data_t* e)
	{
		int* refCount = (int*)((byte*)e + 8);
		InterlockedIncrement(refCount);
		return ((uint)(*refCount));
	}
	/// <summary>
	/// VariantInit marks the destination empty first. VariantCopy clears its destination before
	/// copying and would otherwise act on leftover memory. A failed copy is raised through
	/// _com_issue_error.
	/// </summary>
	public static unsafe _variant_t* VariantCopyConstruct(_variant_t* e, _variant_t* varSrc)
	{
		VariantInit((tagVARIANT*)e);

		int hr = VariantCopy((tagVARIANT*)e, (tagVARIANT*)varSrc);

		if (hr < 0)
		{
			_com_issue_error(hr);
		}
		return (e);
	}
	/// <summary>
	/// Pointers are cast to int, which matches only 4-byte pointers, the same size the byte offsets
	/// in this class assume.
	/// </summary>
	public static unsafe void* InterlockedExchangePointer(void **pp, void *pNew)
	{
		return (void*)InterlockedExchange((int*)pp, (int)pNew);
	}
	/// <summary>
	/// Always returns 3, the value of CP_THREAD_ACP, so conversions use the current thread's ANSI
	/// code page.
	/// </summary>
	public static uint GetConversionACP()
	{
		return (3);
	}
	/// <summary>
	/// Raised with no exception arguments (count 0, null array).
	/// </summary>
	public static unsafe void AtlRaiseException(uint dwExceptionCode, uint dwExceptionFlags)
	{
		RaiseException(dwExceptionCode, dwExceptionFlags, 0, null);
	}
	public static unsafe ATL.CAtlException* AtlExceptionConstruct(ATL.CAtlException* e, int hr)
	{
		*(int*)e = hr;
		return (e);
	}
	/// <summary>
	/// InitializeCriticalSection can raise a structured exception instead of returning an error.
	/// Code -1073741801 (0xC0000017, out of memory) becomes E_OUTOFMEMORY (-2147024882), and any
	/// other code becomes E_FAIL (-2147467259). Success returns 0.
	/// </summary>
	public static unsafe int CriticalSectionInit(ATL.CComCriticalSection* e)
	{
		int hr = 0;

		try
		{
			InitializeCriticalSection((_RTL_CRITICAL_SECTION*)e);
		}
		catch
		{
			int exceptionCode = Marshal.GetExceptionCode();
			hr = ((exceptionCode == -1073741801) ? -2147024882 : -2147467259);
		}
		return hr;
	}
	/// <summary>
	/// Always reports 0, because DeleteCriticalSection has no result to pass on.
	/// </summary>
	public static unsafe int CriticalSectionTerm(ATL.CComCriticalSection* e)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)e);
		return 0;
	}
	public static unsafe HINSTANCE__* GetResourceInstance(ATL.CAtlBaseModule* e)
	{
		return *(HINSTANCE__**)((byte*)e + 4);
	}
	/// <summary>
	/// The copy uses the byte length, so embedded zero characters and odd byte counts survive. A
	/// null source gives a null copy without error. If the source is non-null but its copy could
	/// not be allocated, the null is stored and AtlThrow raises E_OUTOFMEMORY.
	/// </summary>
	public static unsafe ATL.CComBSTR* ComBstrCopy(ATL.CComBSTR* e, ATL.CComBSTR* src)
	{
		ushort* source = *(ushort**)src;
		ushort* copy =
			(null == source
				? null
				: SysAllocStringByteLen((sbyte*)source, SysStringByteLen(source)));

		*(ushort**)e = copy;
		if (*(ushort**)src != null && copy == null)
		{
			AtlThrow(-2147024882);
		}
		return (e);
	}
	/// <summary>
	/// Returns a new BSTR that the caller owns and must free with SysFreeString, or null for a null
	/// source.
	/// </summary>
	public static unsafe ushort* ComBstrCopyString(ATL.CComBSTR* e)
	{
		ushort* source = *(ushort**)e;
		return
			(null == source
				? null
				: SysAllocStringByteLen((sbyte*)source, SysStringByteLen(source)));
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool ComBstrIsEmpty(ATL.CComBSTR* e)
	{
		return *(ushort**)e == null;
	}
	/// <summary>
	/// vt is set to VT_EMPTY (0) first so VariantCopy has nothing to clear. On failure the variant
	/// becomes VT_ERROR (10) with the failing HRESULT as its scode at +8, so the error is kept in
	/// the value instead of thrown.
	/// </summary>
	public static unsafe ATL.CComVariant* ComVariantCopy(ATL.CComVariant* e, ATL.CComVariant* varSrc)
	{
		*(short*)e = 0;
		int hr = VariantCopy((tagVARIANT*)e, (tagVARIANT*)varSrc);
		if (hr < 0)
		{
			*(short*)e = 10;
			*(int*)((byte*)e + 8) = hr;
		}
		return (e);
	}
	public static unsafe int ComVariantCopyFrom(ATL.CComVariant* e, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)e, pSrc);
	}
	/// <summary>
	/// Unlike ComVariantCopy, vt is not reset first, so VariantCopy clears whatever the variant
	/// held before it copies.
	/// </summary>
	public static unsafe void ComVariantInternalCopy(ATL.CComVariant* e, tagVARIANT* pSrc)
	{
		int hr = VariantCopy((tagVARIANT*)e, pSrc);
		if (hr < 0)
		{
			*(short*)e = 10;
			*(int*)((byte*)e + 8) = hr;
		}
	}
	/// <summary>
	/// The destination is cleared, then takes the source handle, and the source is nulled, so
	/// afterwards exactly one CHandle holds the handle.
	/// </summary>
	public static unsafe ATL.CHandle* HandleMove(ATL.CHandle* e, ATL.CHandle* h)
	{
		*(void**)e = null;

		void* handle = *(void**)h;

		*(void**)h = null;
		*(void**)e = handle;
		return (e);
	}
	/// <summary>
	/// Overwrites the held handle without closing it; the caller must already have dealt with any
	/// previous one.
	/// </summary>
	public static unsafe void HandleAttach(ATL.CHandle* e, void* h)
	{
		*(void**)e = h;
	}
	public static unsafe void* HandleDetach(ATL.CHandle* e)
	{
		void* handle = *(void**)e;
		*(void**)e = null;
		return (handle);
	}
	/// <summary>
	/// The window table sits at +32 as a CSimpleArray: data pointer, then size at +36 and allocated
	/// count at +40. The block is freed with free, and both counts are zeroed even when the pointer
	/// was already null.
	/// </summary>
	public static unsafe void WinModuleClearWindowTable(ATL._ATL_WIN_MODULE70* e)
	{
		byte* table = (byte*)e + 32;
		void* data = *(void**)table;
		if (null != data)
		{
			free(data);
			*(void**)table = null;
		}
		*(int*)(table + 4) = 0;
		*(int*)(table + 8) = 0;
	}
	/// <summary>
	/// The same transfer as HandleMove, for an HKEY: the source is left null and no longer holds
	/// the key.
	/// </summary>
	public static unsafe ATL.CRegKey* RegKeyMove(ATL.CRegKey* e, ATL.CRegKey* key)
	{
		*(HKEY__**)e = null;
		HKEY__* hKey = *(HKEY__**)key;

		*(HKEY__**)key = null;
		*(HKEY__**)e = hKey;
		return (e);
	}
	/// <summary>
	/// Gives up the key without closing it: the key is returned and the wrapper is left null.
	/// </summary>
	public static unsafe HKEY__* RegKeyDetach(ATL.CRegKey* e)
	{
		HKEY__* hKey = *(HKEY__**)e;

		*(HKEY__**)e = null;
		return (hKey);
	}
	public static unsafe void RegKeyAttach(ATL.CRegKey* e, HKEY__* hKey)
	{
		*(HKEY__**)e = hKey;
	}
	/// <summary>
	/// The first field must hold 44, the structure's size; a null pointer or any other size returns
	/// E_INVALIDARG (-2147024809). Otherwise +28 is zeroed and the result is that of initializing
	/// the critical section at +4.
	/// </summary>
	public static unsafe int WinModuleInit(ATL._ATL_WIN_MODULE70* pWinModule)
	{
		if (null == pWinModule)
		{
			return -2147024809;
		}
		if (44 != *(int*)pWinModule)
		{
			return -2147024809;
		}
		*(int*)((byte*)pWinModule + 28) = 0;
		return (CriticalSectionInit((ATL.CComCriticalSection*)((byte*)pWinModule + 4)));
	}
	/// <summary>
	/// Layout: +0 element pointer, +4 element count, +8 allocated count; all three start empty.
	/// </summary>
	public static unsafe ATL.CSimpleArray* SimpleArrayConstruct(ATL.CSimpleArray* e)
	{
		*(void**)e = null;
		*(int*)((byte*)e + 4) = 0;
		*(int*)((byte*)e + 8) = 0;
		return (e);
	}
	/// <summary>
	/// Frees the element block with free and zeroes both counts; on an empty array it only zeroes
	/// the counts.
	/// </summary>
	public static unsafe void SimpleArrayRemoveAll(ATL.CSimpleArray* e)
	{
		void* data = *(void**)e;
		if (null != data)
		{
			free(data);
			*(void**)e = null;
		}
		*(int*)((byte*)e + 4) = 0;
		*(int*)((byte*)e + 8) = 0;
	}
	public static unsafe int SimpleArrayGetSize(ATL.CSimpleArray* e)
	{
		return (*(int*)((byte*)e + 4));
	}
	/// <summary>
	/// Releases storage exactly as SimpleArrayRemoveAll does.
	/// </summary>
	public static unsafe void SimpleArrayDestruct(ATL.CSimpleArray* e)
	{
		void* data = *(void**)e;
		if (null != data)
		{
			free(data);
			*(void**)e = null;
		}
		*(int*)((byte*)e + 4) = 0;
		*(int*)((byte*)e + 8) = 0;
	}
	/// <summary>
	/// Elements are 2 bytes wide here because the pointer arithmetic is on ushort*, so index 3
	/// lands 6 bytes past the data pointer. Indexes outside 0 to count-1 raise 0xC000008C (array
	/// bounds exceeded) as non-continuable (flag 1).
	/// </summary>
	public static unsafe ushort* SimpleArrayAt(ATL.CSimpleArray* e, int nIndex)
	{
		if ((nIndex >= 0) && (nIndex < *(int*)((byte*)e + 4)))
		{
			return *(ushort**)e + nIndex;
		}
		RaiseException(0xC000008C, 1, 0, null);
		return null;
	}
	/// <summary>
	/// RemoteBuffer layout: +0 is a process handle, +4 the address of a 20-byte (0x14) block
	/// allocated inside that process. A process id of 0 means the current process. When OpenProcess
	/// fails, +0 is null and +4 is left as it was, so the readers below test +0 before looking at
	/// +4.
	/// </summary>
	public static unsafe RemoteBuffer* RemoteBufferConstruct(RemoteBuffer* e, uint dwProcessId, uint dwDesiredAccess, uint flAllocationType, uint flProtect)
	{
		uint processId;
		if (dwProcessId != 0)
		{
			processId = dwProcessId;
		}
		else
		{
			processId = GetCurrentProcessId();
		}
		void *hProcess = OpenProcess(dwDesiredAccess, 0, processId);
		*(void**)e = hProcess;
		if (null != hProcess)
		{
			*(void**)((byte*)e + 4) = VirtualAllocEx(hProcess, null, 0x14, flAllocationType, flProtect);
		}
		return (e);
	}
	/// <summary>
	/// The remote block is released with MEM_RELEASE (0x8000), which needs size 0, before the
	/// process handle is closed. Nothing happens when no process was opened.
	/// </summary>
	public static unsafe void RemoteBufferDestruct(RemoteBuffer* e)
	{
		void* hProcess = *(void**)e;
		if (hProcess != null)
		{
			void* pData = *(void**)((byte*)e + 4);
			if (pData != null)
			{
				VirtualFreeEx(hProcess, pData, 0, 0x8000);
			}
			CloseHandle(*(void**)e);
		}
	}
	/// <summary>
	/// Copies the 20-byte remote block into data and returns ReadProcessMemory's result, or 0 when
	/// there is no process or no block.
	/// </summary>
	public static unsafe int RemoteBufferReadButton(RemoteBuffer* e, _TBBUTTON* data)
	{
		void* hProcess = *(void**)e;
		if (hProcess != null)
		{
			void* pData = *(void**)((byte*)e + 4);
			if (pData != null)
			{
				return ReadProcessMemory(hProcess, pData, data, 0x14, null);
			}
		}
		return 0;
	}
	/// <summary>
	/// Returns the block's address inside the target process, which cannot be dereferenced in this
	/// process; RemoteBufferReadButton reads its contents back.
	/// </summary>
	public static unsafe _TBBUTTON* RemoteBufferGetButton(RemoteBuffer* e)
	{
		if (null != *(void**)e)
		{
			void* pData = *(void**)((byte*)e + 4);
			if (pData != null)
			{
				return (_TBBUTTON*)pData;
			}
		}
		return null;
	}
	/// <summary>
	/// Reads 24 bytes (0x18) from an address the caller supplies in the target process, not from
	/// the block at +4.
	/// </summary>
	public static unsafe int RemoteBufferReadTrayData(RemoteBuffer* e, TRAYDATA* data, void* lpData)
	{
		void* hProcess = *(void**)e;
		int result;
		if (hProcess != null)
		{
			result = ReadProcessMemory(hProcess, lpData, data, 0x18, null);
		}
		else
		{
			result = 0;
		}
		return result;
	}
	/// <summary>
	/// The placement form: returns the given address without allocating; the matching delete below
	/// does nothing.
	/// </summary>
	public static unsafe void* @new(uint __unnamed000, void* _Where)
	{
		return _Where;
	}
	public static unsafe void delete(void* __unnamed000, void* __unnamed001)
	{
	}
	public static unsafe uint CharTraitsLength(sbyte* _First)
	{
		return strlen(_First);
	}
	/// <summary>
	/// The message is a basic_string stored at +12 of the exception object.
	/// </summary>
	public static unsafe sbyte* LogicErrorWhat(std.logic_error* e)
	{
		return StringCStr((std.basic_string*)((byte*)e + 12));
	}
	public static unsafe void CreateSetupDI()
	{
		CSetupDI* memory = (CSetupDI*)@new(1);
		bool constructed = false;
		CSetupDI* instance;

		try
		{
			if (memory != null)
			{
				instance = SetupDIConstruct(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		// If construction threw, the exception continues after the free and pSetupDI keeps its
		// earlier value.
		pSetupDI = instance;
	}
	public static unsafe void CreateRegEdit()
	{
		CRegEdit* memory = (CRegEdit*)@new(1);
		bool constructed = false;
		CRegEdit* instance;

		try
		{
			if (memory != null)
			{
				instance = RegEditConstruct(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		pRegEdit = instance;
	}
	/// <summary>
	/// WmiConstruct can leave both interface slots null when COM creation or the connection fails,
	/// and the object is still published.
	/// </summary>
	public static unsafe void CreateWmi()
	{
		WMI* memory = (WMI*)@new(64);
		bool constructed = false;
		WMI* instance;

		try
		{
			if (memory != null)
			{
				instance = WmiConstruct(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		pWmi = instance;
	}
	public static unsafe void CreateBattery()
	{
		// BatteryConstruct counts the batteries at once and uses no other singleton, so it can run
		// in any order.
		Battery* memory = (Battery*)@new(20);
		bool constructed = false;
		Battery* instance;

		try
		{
			if (memory != null)
			{
				instance = BatteryConstruct(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		pBattery = instance;
	}
	public static unsafe void CreatePwrScheme()
	{
		// PwrSchemeConstruct zeroes all 500 bytes and reads the Windows scheme active at that
		// moment.
		PwrScheme* memory = (PwrScheme*)@new(500);
		bool constructed = false;
		PwrScheme* instance;

		try
		{
			if (memory != null)
			{
				instance = PwrSchemeConstruct(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		pPwrScheme = instance;
	}
	public static unsafe void CreateVga()
	{
		// VgaConstruct records the current display mode so VgaSetLevel can return to it later.
		VGA* memory = (VGA*)@new(168);
		bool constructed = false;
		VGA* instance;

		try
		{
			if (memory != null)
			{
				instance = VgaConstruct(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		pVga = instance;
	}
	/// <summary>
	/// Always returns 1.
	/// </summary>
	public static unsafe int PowerManagerCheck(ePower_DM* e)
	{
		return 1;
	}
	/// <summary>
	/// The flag at +60 stays set while the switch runs and is cleared at the end. The index at +72
	/// is updated before ApplySchemeDevices and ApplySchemePolicy run, so they see the new scheme.
	/// </summary>
	public static unsafe int ChangeScheme(ePower_DM* e, int SchemeIndex)
	{
		*(int*)((byte*)e + 60) = 1;
		int curSchemeIndex = *(int*)((byte*)e + 72);
		*(int*)((byte*)e + 72) = SchemeIndex;
		// Asking for the scheme already in use skips the device, policy and display changes and
		// the broadcast; only the flag at +60 is set and cleared.
		if (curSchemeIndex != SchemeIndex)
		{
			ApplySchemeDevices(e, SchemeIndex);
			ApplySchemePolicy(e, SchemeIndex);
			*(int*)((byte*)e + 72) = SchemeIndex;
			// Display saving is applied only while the field at +32 is non-zero.
			if (*(int*)((byte*)e + 32) != 0)
			{
				// Only scheme 4 passes 2 to SetDisplaySaving. All others, including unknown indexes, pass 1.
				switch (SchemeIndex)
				{
					case 0:
						SetDisplaySaving(e, 1);
						break;
					case 1:
						SetDisplaySaving(e,  1);
						break;
					case 2:
						SetDisplaySaving(e,  1);
						break;
					case 3:
						SetDisplaySaving(e,  1);
						break;
					case 4:
						SetDisplaySaving(e,  2);
						break;
					default:
						SetDisplaySaving(e,  1);
						break;
				}
			}
			// Message 2304 is posted to all top-level windows with wParam 1 and the new index as
			// lParam; it is not posted when the scheme did not change.
			BroadcastMessage(e, 2304, 1, SchemeIndex);
		}
		*(int*)((byte*)e + 60) = 0;
		return 1;
	}
	public static unsafe int GetDeviceEnabled(ePower_DM* e, DEVICE_NODE* pDeviceNode, int* bEnabled, int SchemeIndex, int bOnAC)
	{
		// A SchemeIndex other than -1 handles the per-scheme setting. A SchemeIndex of -1 acts on
		// the device now. Type 1 goes through pSetupDI, type 0 goes through pWmi, and any other type
		// returns 0.
		if (null != pDeviceNode)
		{
			if (-1 != SchemeIndex)
			{
				return GetSchemeDeviceEnabled(e, pDeviceNode, bEnabled, SchemeIndex, bOnAC);
			}
			// DEVICE_NODE layout used here: +0 the object id (ushort), +8 an id passed on (a WMI
			// device id, or an index into SetupClassNames), +12 the type: 0 WMI, 1 SetupAPI, 2 CPU
			// speed. Type 2 has no on/off state and returns 0.
			int deviceType = *(int*)((byte*)pDeviceNode + 12);
			if (1 == deviceType)
			{
				return SetupDIGetDeviceEnabled(pSetupDI, pDeviceNode, bEnabled);
			}
			if (0 == deviceType)
			{
				return WmiGetDeviceEnabled(pWmi, *(int*)((byte*)pDeviceNode + 8), bEnabled) ? 1 : 0;
			}
		}
		return 0;
	}
	/// <summary>
	/// Mirrors GetDeviceEnabled. A SchemeIndex of -1 switches the device now; any other index only
	/// stores the setting in that scheme record, with no broadcast. A null node, or a type other
	/// than 0 or 1, returns 0.
	/// </summary>
	public static unsafe int SetDeviceEnabled(ePower_DM* e, DEVICE_NODE* pDeviceNode, int bEnabled, int SchemeIndex, int bOnAC)
	{
		if (null != pDeviceNode)
		{
			if (-1 != SchemeIndex)
			{
				return SetSchemeDeviceEnabled(e, pDeviceNode, bEnabled, SchemeIndex, bOnAC);
			}
			int deviceType = *(int*)((byte*)pDeviceNode + 12);
			if (1 == deviceType)
			{
				int result = SetupDISetDeviceEnabled(pSetupDI, pDeviceNode, bEnabled);
				// The change is reported and UpdateDevicesInfo is called only after a successful change.
				if (result != 0)
				{
					// Message 2305 carries the object id as wParam and the new state as lParam.
					BroadcastMessage(e, 2305, *(ushort*)pDeviceNode, bEnabled);
					UpdateDevicesInfo(e);
				}
				return result;
			}
			if (0 == deviceType)
			{
				int result = WmiSetDeviceEnabled(pWmi, *(int*)((byte*)pDeviceNode + 8), bEnabled) ? 1 : 0;
				if (result != 0)
				{
					BroadcastMessage(e, 2305, *(ushort*)pDeviceNode, bEnabled);
					UpdateDevicesInfo(e);
				}
				return result;
			}
		}
		return 0;
	}
	/// <summary>
	/// The same dispatch for values. A scheme index reads the stored setting. With -1, type 0 reads
	/// from WMI and type 2 returns the CPU speed level; type 1 has no value and returns 0.
	/// </summary>
	public static unsafe int GetDeviceValue(ePower_DM* e, DEVICE_NODE* pDeviceNode, uint* pValue, int SchemeIndex, int bOnAC)
	{
		if (null != pDeviceNode)
		{
			if (-1 != SchemeIndex)
			{
				return GetSchemeDeviceValue(e, pDeviceNode, pValue, SchemeIndex, bOnAC);
			}
			int deviceType = *(int*)((byte*)pDeviceNode + 12);
			if (0 == deviceType)
			{
				return WmiGetDeviceValue(pWmi, *(int*)((byte*)pDeviceNode + 8), pValue) ? 1 : 0;
			}
			if (2 == deviceType)
			{
				// When the flag at +48 is set, the level comes from the active power scheme.
				// Otherwise GetCpuSpeedLevel supplies it.
				if (*(int*)((byte*)e + 48) != 0)
				{
					// Reads the Windows active scheme into pPwrScheme, replacing what it held, and
					// translates its DynamicThrottle to a level. The level is written even when
					// the read fails; the result reports only the read.
					int curScheme = (int)PwrSchemeGetActive(pPwrScheme);
					bool read = PwrSchemeRead(pPwrScheme, curScheme);
					*(int*)pValue = PwrSchemeGetSpeedMode(pPwrScheme);
					return read ? 1 : 0;
				}
				return GetCpuSpeedLevel(e, pValue);
			}
		}
		return 0;
	}
	/// <summary>
	/// A scheme index only stores the value. With -1, type 0 goes to WMI, and type 2 changes the
	/// CPU speed, either through the Windows power scheme (flag at +48 set) or through
	/// SetCpuSpeedLevel. Each successful change is broadcast as 2305, the VGA level follows the CPU
	/// level, and device states are refreshed.
	/// </summary>
	public static unsafe int SetDeviceValue(ePower_DM* e, DEVICE_NODE* pDeviceNode, uint Value, int SchemeIndex, int bOnAC)
	{
		if (null != pDeviceNode)
		{
			if (-1 != SchemeIndex)
			{
				return SetSchemeDeviceValue(e, pDeviceNode, Value, SchemeIndex, bOnAC);
			}
			int deviceType = *(int*)((byte*)pDeviceNode + 12);
			if (0 == deviceType)
			{
				int result = WmiSetDeviceValue(pWmi, *(int*)((byte*)pDeviceNode + 8), Value) ? 1 : 0;
				if (result != 0)
				{
					BroadcastMessage(e, 2305, *(ushort*)pDeviceNode, (int)Value);
					UpdateDevicesInfo(e);
				}
				return result;
			}
			if (2 == deviceType)
			{
				if (*(int*)((byte*)e + 48) != 0)
				{
					// The ePower scheme index at +72 doubles as the Windows power scheme index.
					// The read's result is ignored; the new speed mode is written into that scheme
					// and the scheme is made active.
					PwrSchemeRead(pPwrScheme, *(int*)((byte*)e + 72));
					PwrSchemeSetSpeedMode(pPwrScheme, Value);
					int applied = PwrSchemeApply(pPwrScheme, true) ? 1 : 0;

					// Level 1 passes 6 to WmiSetCpuThrottle and every other level passes 0. This happens even
					// when applying the scheme failed.
					if (1 == Value)
					{
						WmiSetCpuThrottle(pWmi, 6);
					}
					else
					{
						WmiSetCpuThrottle(pWmi, 0);
					}

					if (applied != 0)
					{
						BroadcastMessage(e, 2305, *(ushort*)pDeviceNode, (int)Value);
						VgaSetLevel(pVga, (int)Value);
						UpdateDevicesInfo(e);
					}
					return applied;
				}
				int changed = SetCpuSpeedLevel(e, Value);
				if (changed != 0)
				{
					BroadcastMessage(e, 2305, *(ushort*)pDeviceNode, (int)Value);
					VgaSetLevel(pVga, (int)Value);
					UpdateDevicesInfo(e);
				}
				return changed;
			}
		}
		return 0;
	}
	public static unsafe int SetCpuSpeedLevel(ePower_DM* e, uint CpuSpeedLevel)
	{
		// Levels 1 to 4 pick the value passed to WmiSetCpuThrottle. Any other level passes 0 and returns 0 as a
		// failure.
		switch ((int)CpuSpeedLevel - 1)
		{
		case 0:
			WmiSetCpuThrottle(pWmi, 3);
			return 1;
		case 1:
			WmiSetCpuThrottle(pWmi, 4);
			return 1;
		case 2:
			WmiSetCpuThrottle(pWmi, 6);
			return 1;
		case 3:
			WmiSetCpuThrottle(pWmi, 0);
			return 1;
		default:
			WmiSetCpuThrottle(pWmi, 0);
			return 0;
		}
	}
	/// <summary>
	/// Returns the requested property, or -1. Properties 10, 11, 12, 14 and 15 are battery readings
	/// and return -1 while no battery is present; ReadBatteryInfo sets the presence flag at +116.
	/// </summary>
	public static unsafe int GetProperty(ePower_DM* e, ushort EpmProperty)
	{
		bool batteryPresent = *(int*)((byte*)e + 116) != 0;
		switch (EpmProperty)
		{
		case 1:
			// 1 is the current scheme index, 2 the AC scheme index, 3 the DC scheme index, and 4
			// the on-AC flag.
			return *(int*)((byte*)e + 72);
		case 2:
			return *(int*)((byte*)e + 76);
		case 3:
			return *(int*)((byte*)e + 80);
		case 4:
			return *(int*)((byte*)e + 36);
		case 7:
			return 98;
		case 10:
			if (batteryPresent)
			{
				// 10 is the charge percent, 11 the remaining seconds, 12 the full-charge seconds,
				// and 14 and 15 the designed and full-charged capacities, as ReadBatteryInfo
				// stores them.
				return *(int*)((byte*)e + 100);
			}
			return -1;
		case 11:
			if (batteryPresent)
			{
				return *(int*)((byte*)e + 104);
			}
			return -1;
		case 12:
			if (batteryPresent)
			{
				return *(int*)((byte*)e + 96);
			}
			return -1;
		case 14:
			if (batteryPresent)
			{
				return *(int*)((byte*)e + 108);
			}
			return -1;
		case 15:
			if (batteryPresent)
			{
				return *(int*)((byte*)e + 112);
			}
			return -1;
		}
		// Properties not listed, such as 5, 6, 8, 9 and 13, return -1.
		return -1;
	}
	/// <summary>
	/// Applies an object at once (scheme index -1, AC flag 0). Objects 60 to 63, 67 and 70 are
	/// on/off switches, 82 and 90 take values, and any other id does nothing. The return value is
	/// -1 on each path, so the effect shows in the device state and in the broadcasts made by
	/// SetDeviceEnabled or SetDeviceValue.
	/// </summary>
	public static unsafe int SetObject(ePower_DM* e, ushort EpmObject, uint ObjectValue)
	{
		switch (EpmObject)
		{
		case 60:
		case 61:
		case 62:
		case 63:
		case 67:
		case 70:
			if (SetDeviceEnabled(e, FindDeviceNode(e, EpmObject), (int)ObjectValue, -1, 0) == 0)
			{
				return -1;
			}
			break;
		case 82:
		case 90:
			if (SetDeviceValue(e, FindDeviceNode(e, EpmObject), ObjectValue, -1, 0) == 0)
			{
				return -1;
			}
			break;
		}
		return -1;
	}
	/// <summary>
	/// Stores an object into one scheme record without touching the device. Returns 0 on success,
	/// 31 when the store or check fails, and 55 for an unknown object id.
	/// </summary>
	public static unsafe int SetSchemeObject(ePower_DM* e, int SchemeIndex, int bOnAC, ushort EpmObject, uint ObjectValue)
	{
		switch (EpmObject)
		{
		case 60:
		case 61:
		case 62:
		case 63:
		case 67:
		case 70:
			if (SetDeviceEnabled(e, FindDeviceNode(e, EpmObject), (int)ObjectValue, SchemeIndex, bOnAC) == 0)
			{
				return 31;
			}
			break;
		case 82:
		case 90:
			if (SetDeviceValue(e, FindDeviceNode(e, EpmObject), ObjectValue, SchemeIndex, bOnAC) == 0)
			{
				return 31;
			}
			break;
		case 111:
			if (CheckSchemeObject(e, SchemeIndex, ObjectValue) == 0)
			{
				return 31;
			}
			*(int*)((byte*)e + SchemeIndex * ePower_DM.RecordSize + 668) = (int)ObjectValue;
			break;
		default:
			return 55;
		}
		return 0;
	}
	public static unsafe int UpdatePowerSource(ePower_DM* e)
	{
		// When ReadPowerStatus returns zero, nothing changes. Otherwise it returns 1 only when a scheme switch
		// happened.
		if (ReadPowerStatus(e) == 0)
		{
			return 0;
		}
		ReadBatteryInfo(e);
		int targetSchemeIndex;
		// Worked: on AC (+36 = 1), with AC scheme 0 at +76 and current scheme 2 at +72, the target
		// is 0, so ChangeScheme switches and 1 is returned. On battery, the DC scheme at +80 is
		// the target.
		if (*(int*)((byte*)e + 36) != 0)
		{
			targetSchemeIndex = *(int*)((byte*)e + 76);
		}
		else
		{
			targetSchemeIndex = *(int*)((byte*)e + 80);
		}
		if (*(int*)((byte*)e + 72) != targetSchemeIndex)
		{
			ChangeScheme(e, targetSchemeIndex);
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Unlike UpdatePowerSource, this skips ReadBatteryInfo and returns 1 whenever the power status
	/// could be read, whether or not the scheme changed.
	/// </summary>
	public static unsafe int ApplyCurrentScheme(ePower_DM* e)
	{
		if (ReadPowerStatus(e) == 0)
		{
			return 0;
		}
		if (*(int*)((byte*)e + 36) != 0)
		{
			ChangeScheme(e, *(int*)((byte*)e + 76));
		}
		else
		{
			ChangeScheme(e, *(int*)((byte*)e + 80));
		}
		if (*(int*)((byte*)e + 36) != 0)
		{
			int acSchemeIndex = *(int*)((byte*)e + 76);
			if (*(int*)((byte*)e + 72) != acSchemeIndex)
			{
				ChangeScheme(e, acSchemeIndex);
			}
		}
		else
		{
			int dcSchemeIndex = *(int*)((byte*)e + 80);
			if (*(int*)((byte*)e + 72) != dcSchemeIndex)
			{
				ChangeScheme(e, dcSchemeIndex);
			}
		}
		return 1;
	}
	public static unsafe uint MonitorThreadProc(void* pParam)
	{
		// This loop never ends. It calls UpdateDevicesInfo once a minute, so the thread only stops when the
		// process ends.
		for (;;)
		{
			UpdateDevicesInfo((ePower_DM*)pParam);
			// Waits 60000 ms between refreshes.
			Sleep(60000);
		}
	}
	/// <summary>
	/// Frees a heap buffer (capacity 16 or more) and returns the string to the empty inline state
	/// the constructors set up.
	/// </summary>
	public static unsafe void StringTidy(std.basic_string* e)
	{
		if (16u <= (uint)(*(int*)((byte*)e + 24)))
		{
			delete(*(void**)((byte*)e + 4));
		}
		*(int*)((byte*)e + 24) = 15;
		*(int*)((byte*)e + 20) = 0;
		*(sbyte*)((byte*)e + 4) = 0;
	}
	/// <summary>
	/// Tree layout: +4 holds the head node. The head's left link is the leftmost node, its parent
	/// link the root and its right link the rightmost node; end() is the head itself.
	/// </summary>
	public static unsafe std._Tree.iterator* TreeEnd(std._Tree* e, std._Tree.iterator* h)
	{
		*(void**)h = *(void**)((byte*)e + 4);
		return (h);
	}
	public static unsafe std._Tree.iterator* IteratorConstruct(std._Tree.iterator* e)
	{
		*(void**)e = null;
		return (e);
	}
	/// <summary>
	/// Nodes are 20 bytes: +0 left, +4 parent, +8 right, +12 the stored HWND, +16 colour, and +17 a
	/// flag that is non-zero on a nil node.
	/// </summary>
	public static unsafe HWND__** IteratorDeref(std._Tree.iterator* e)
	{
		return (HWND__**)(*(byte**)e + 12);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool ConstIteratorNotEqual(std._Tree.const_iterator* e, std._Tree.const_iterator* _Right)
	{
		return *(void**)e != *(void**)_Right;
	}
	public static unsafe std.basic_string* StringAssign(std.basic_string* e, sbyte* _Ptr)
	{
		uint _Count = strlen(_Ptr);
		return (StringAssign(e, _Ptr, _Count));
	}
	public static unsafe sbyte* NodeIsNil(std._Tree_nod._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 17);
	}
	public static unsafe HWND__** NodeValue(std._Tree_nod._Node* _Pnode)
	{
		return (HWND__**)((byte*)_Pnode + 12);
	}
	public static unsafe std._Tree_nod._Node** NodeLeft(std._Tree_nod._Node* _Pnode)
	{
		return ((std._Tree_nod._Node**)_Pnode);
	}
	public static unsafe std._Tree_nod._Node** NodeRight(std._Tree_nod._Node* _Pnode)
	{
		return (std._Tree_nod._Node**)((byte*)_Pnode + 8);
	}
	/// <summary>
	/// Erases a subtree without rebalancing. Each pass recursively erases the right subtree, steps
	/// to the left child, then frees the node it just left, and stops at a nil node. Recursion
	/// follows right links only; left links are walked in the loop. A nil root does nothing.
	/// </summary>
	public static unsafe void TreeErase(std._Tree* e, std._Tree_nod._Node* _Rootnode)
	{
		std._Tree_nod._Node* _Pnode = _Rootnode;
		if (*(sbyte*)((byte*)_Rootnode + 17) == 0)
		{
			do
			{
				TreeErase(e, *(std._Tree_nod._Node**)((byte*)_Pnode + 8));
				_Pnode = *(std._Tree_nod._Node**)_Pnode;
				delete(_Rootnode);
				_Rootnode = _Pnode;
			}
			while (*(sbyte*)((byte*)_Pnode + 17) == 0);
		}
	}
	public static unsafe std._Tree_nod._Node** TreeLeftmost(std._Tree* e)
	{
		return (std._Tree_nod._Node**)(*(byte**)((byte*)e + 4));
	}
	public static unsafe std._Tree_nod._Node** TreeRightmost(std._Tree* e)
	{
		return (std._Tree_nod._Node**)(*(byte**)((byte*)e + 4) + 8);
	}
	public static unsafe std._Tree_nod._Node** TreeRoot(std._Tree* e)
	{
		return (std._Tree_nod._Node**)(*(byte**)((byte*)e + 4) + 4);
	}
	public static unsafe HWND__** KeyOf(HWND__** _Val)
	{
		return (_Val);
	}
	public static unsafe std.allocator_HWND* NodeAllocatorConstruct(std.allocator_HWND* e)
	{
		return (e);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool HandleLess(std.less* e, HWND__** _Left, HWND__** _Right)
	{
		// Keys are ordered by the handle's 32-bit value compared unsigned, so 0x80000000 sorts
		// after 0x7FFFFFFF.
		return (uint)(*(int *)_Left) < (uint)(*(int *)_Right);
	}
	public static unsafe std._Tree.iterator* IteratorConstruct(std._Tree.iterator* e, std._Tree_nod._Node* _Pnode)
	{
		*(std._Tree_nod._Node**)e = _Pnode;
		return (e);
	}
	public static unsafe std._Tree.iterator* IteratorIncrement(std._Tree.iterator* e)
	{
		ConstIteratorInc((std._Tree.const_iterator *)e);
		return (e);
	}
	public static unsafe std._Tree.iterator* IteratorDecrement(std._Tree.iterator* e)
	{
		ConstIteratorDec((std._Tree.const_iterator *)e);
		return (e);
	}
	public static unsafe std._Tree.const_iterator* ConstIteratorConstruct(std._Tree.const_iterator* e)
	{
		*(void**)e = null;
		return (e);
	}
	public static unsafe HWND__** ConstIteratorDeref(std._Tree.const_iterator* e)
	{
		return (HWND__**)(*(byte**)e + 12);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool ConstIteratorEqual(std._Tree.const_iterator* e, std._Tree.const_iterator* _Right)
	{
		return *(void**)e == *(void**)_Right;
	}
	public static unsafe std._Tree_nod._Node* ConstIteratorNode(std._Tree.const_iterator* e)
	{
		return *(std._Tree_nod._Node**)e;
	}
	public static unsafe std.basic_string* StringConstruct(std.basic_string* e, sbyte* _Ptr)
	{
		*(int*)((byte*)e + 24) = 15;
		*(int*)((byte*)e + 20) = 0;
		*(sbyte*)((byte*)e + 4) = 0;
		uint _Count = strlen(_Ptr);
		StringAssign(e, _Ptr, _Count);
		return (e);
	}
	public static unsafe sbyte* NodeColor(std._Tree_nod._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 16);
	}
	public static unsafe std._Tree_nod._Node** NodeParent(std._Tree_nod._Node* _Pnode)
	{
		return (std._Tree_nod._Node**)((byte*)_Pnode + 4);
	}
	public static unsafe HWND__** NodeMyval(std._Tree_nod._Node* _Pnode)
	{
		return (HWND__**)((byte*)_Pnode + 12);
	}
	public static unsafe uint TreeMaxSize(std._Tree* e)
	{
		return (0x3fffffff);
	}
	/// <summary>
	/// Stores the node found by TreeLbound as the iterator's 4-byte node pointer.
	/// </summary>
	public static unsafe std._Tree.iterator* TreeLowerBound(std._Tree* e, std._Tree.iterator* h, HWND__** _Keyval)
	{
		*(int*)h = (int)TreeLbound(e, _Keyval);
		return (h);
	}
	public static unsafe std._Tree.iterator* TreeUpperBound(std._Tree* e, std._Tree.iterator* h, HWND__** _Keyval)
	{
		*(int*)h = (int)TreeUbound(e, _Keyval);
		return (h);
	}
	public static unsafe std._Tree_val* TreeValConstruct(std._Tree_val* e, std.less* _Parg, std.allocator_HWND* _Al)
	{
		return (e);
	}
	public static unsafe std.allocator_HWND* NodeAllocatorConstruct(std.allocator_HWND* e, std.allocator_HWND* __unnamed000)
	{
		return (e);
	}
	public static unsafe void NodeDeallocate(std.allocator_Node* e, std._Tree_nod._Node* _Ptr, uint __unnamed001)
	{
		delete(_Ptr);
	}
	public static unsafe void NodeDestroy(std.allocator_Node* e, std._Tree_nod._Node* _Ptr)
	{
	}
	public static unsafe void NodePtrDestroy(std.allocator_Nodeptr* e, std._Tree_nod._Node** _Ptr)
	{
	}
	public static unsafe std._Tree.const_iterator* ConstIteratorConstruct(std._Tree.const_iterator* e, std._Tree_nod._Node* _Pnode)
	{
		*(std._Tree_nod._Node**)e = _Pnode;
		return (e);
	}
	public static unsafe std._Tree.const_iterator* ConstIteratorIncrement(std._Tree.const_iterator* e)
	{
		ConstIteratorInc(e);
		return (e);
	}
	public static unsafe std._Tree.const_iterator* ConstIteratorDecrement(std._Tree.const_iterator* e)
	{
		ConstIteratorDec(e);
		return (e);
	}
	/// <summary>
	/// True when _Ptr points into the current characters, the half-open range from start to start +
	/// length. Worked: an inline string of length 5 covers e+4 to e+8, so e+9 is outside.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool StringInside(std.basic_string* e, sbyte* _Ptr)
	{
		byte* buffer = (byte*)e + 4;
		byte* start = 16u <= (uint)(*(int*)((byte*)e + 24))
			? *(byte**)buffer
			: buffer;
		if ((byte*)_Ptr < start)
		{
			return false;
		}
		if (start + *(int*)((byte*)e + 20) <= (byte*)_Ptr)
		{
			return false;
		}
		return true;
	}
	public static unsafe std.allocator_char* AllocatorConstruct(std.allocator_char* e)
	{
		return (e);
	}
	public static unsafe std._Tree_ptr* TreePtrConstruct(std._Tree_ptr* e, std.less* _Parg, std.allocator_HWND* _Al)
	{
		return (e);
	}
	public static unsafe uint NodeAllocatorMaxSize(std.allocator_HWND* e)
	{
		return (0x3fffffff);
	}
	public static unsafe std._Tree_nod._Node* NodeAllocate(std.allocator_Node* e, uint _Count)
	{
		return ((std._Tree_nod._Node* )(@new(_Count * 20)));
	}
	/// <summary>
	/// A new node is never nil (+17 = 0); the value copied in is the 4-byte handle from _Val.
	/// </summary>
	public static unsafe std._Tree_nod._Node* NodeConstruct(std._Tree_nod._Node* e, std._Tree_nod._Node* _Larg, std._Tree_nod._Node* _Parg, std._Tree_nod._Node* _Rarg, HWND__** _Val, sbyte _Carg)
	{
		*(std._Tree_nod._Node**)e = _Larg;
		*(std._Tree_nod._Node**)((byte*)e + 4) = _Parg;
		*(std._Tree_nod._Node**)((byte*)e + 8) = _Rarg;
		*(int*)((byte*)e + 12) = *(int*)_Val;
		*(sbyte*)((byte*)e + 16) = _Carg;
		*(sbyte*)((byte*)e + 17) = 0;
		return (e);
	}
	public static unsafe std._Tree_nod._Node** TreeRootRef(std._Tree* e)
	{
		return (std._Tree_nod._Node**)(*(byte**)((byte*)e + 4) + 4);
	}
	public static unsafe std._Tree_nod* TreeNodConstruct(std._Tree_nod* e, std.less* _Parg, std.allocator_HWND* _Al)
	{
		return (e);
	}
	/// <summary>
	/// Copies a 4-byte node pointer into place; a null destination is skipped.
	/// </summary>
	public static unsafe void NodePtrConstruct(std.allocator_Nodeptr* e, std._Tree_nod._Node** _Ptr, std._Tree_nod._Node** _Val)
	{
		if (null != _Ptr)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}
	public static unsafe std._Tset_traits* TreeTraitsConstruct(std._Tset_traits* e, std.less _Parg)
	{
		return (e);
	}
	/// <summary>
	/// Selects the bidirectional form of Distance through a default tag value.
	/// </summary>
	public static unsafe void IteratorDistance(std._Tree.iterator _First, std._Tree.iterator _Last, uint* _Off)
	{
		std.bidirectional_iterator_tag bidirectional_iterator_tag = default(std.bidirectional_iterator_tag);
		Distance(_First, _Last, _Off, bidirectional_iterator_tag);
	}
	public static unsafe void CharSwap(sbyte* _Left, sbyte* _Right)
	{
		sbyte _Tmp = *_Left;
		*_Left = *_Right;
		*_Right = _Tmp;
	}
	public static unsafe void DestroyNode(std._Tree_nod._Node* _Ptr)
	{
	}
	public static unsafe void DestroyNodePtr(std._Tree_nod._Node** _Ptr)
	{
	}
	public static unsafe std.allocator_Nodeptr* NodePtrAllocatorConstruct(std.allocator_Nodeptr* e, std.allocator_HWND* __unnamed000)
	{
		return (e);
	}
	public static unsafe std._Tree_nod._Node* AllocateNodes(uint _Count, std._Tree_nod._Node* __unnamed001)
	{
		return ((std._Tree_nod._Node* )(@new(_Count * 20)));
	}
	public static unsafe std.allocator_Node* NodeAllocatorCopy(std.allocator_Node* e, std.allocator_HWND* __unnamed000)
	{
		return (e);
	}
	public static unsafe void ConstructNodePtr(std._Tree_nod._Node** _Ptr, std._Tree_nod._Node** _Val)
	{
		if (null != _Ptr)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}
	public static unsafe std.bidirectional_iterator_tag* IteratorCategory(std.bidirectional_iterator_tag* e, std._Tree.iterator* __unnamed000)
	{
		return (e);
	}
	/// <summary>
	/// PwrScheme layout: +4 the Windows scheme index, +8 POWER_POLICY, +152
	/// MACHINE_PROCESSOR_POWER_POLICY, +308 GLOBAL_POWER_POLICY, 500 bytes in all. The result of
	/// the policy read is ignored; the return value is that of the processor policy read.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeRead(PwrScheme* e, int Index)
	{
		*(int*)((byte*)e + 4) = Index;
		ReadPwrScheme((uint)Index, (_POWER_POLICY*)((byte*)e + 8));
		return ReadProcessorPwrScheme((uint)(*(int*)((byte*)e + 4)), (_MACHINE_PROCESSOR_POWER_POLICY*)((byte*)e + 152)) != 0;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeReadGlobal(PwrScheme* e)
	{
		return ReadGlobalPwrPolicy((_GLOBAL_POWER_POLICY*)((byte*)e + 308)) != 0;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeWrite(PwrScheme* e, int Index, sbyte* szName, sbyte* szDesc)
	{
		// The index is stored first and passed by pointer because WritePwrScheme takes it by
		// reference. The true result does not reflect either write.
		uint* pIndex = (uint*)((byte*)e + 4);

		*pIndex = (uint)Index;
		WritePwrScheme(pIndex, szName, szDesc, (_POWER_POLICY*)((byte*)e + 8));
		WriteProcessorPwrScheme(*pIndex, (_MACHINE_PROCESSOR_POWER_POLICY*)((byte*)e + 152));
		return true;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeDelete(PwrScheme* e, int Index)
	{
		*(int*)((byte*)e + 4) = Index;
		// Returns true whatever DeletePwrScheme reports.
		DeletePwrScheme((uint)Index);
		return true;
	}
	/// <summary>
	/// Translates the AC DynamicThrottle byte (+160) to a level: 0 (none) gives 4, 1 (constant)
	/// gives 2, 2 (degrade) gives 1, 3 (adaptive) gives 3, and any other byte gives 0.
	/// </summary>
	public static unsafe int PwrSchemeGetSpeedMode(PwrScheme* e)
	{
		int result = 0;
		switch (*((byte*)e + 160))
		{
		case 0:
			result = 4;
			break;
		case 1:
			result = 2;
			break;
		case 2:
			result = 1;
			break;
		case 3:
			result = 3;
			break;
		}
		return result;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeSetSpeedMode(PwrScheme* e, uint SpeedMode)
	{
		// The inverse of PwrSchemeGetSpeedMode, written to both the AC (+160) and DC (+236)
		// DynamicThrottle bytes. Worked: level 1 stores 2 in both. Levels outside 1 to 4 change
		// nothing but still return true.
		switch ((int)SpeedMode - 1)
		{
		case 0:
			*((byte*)e + 160) = 2;
			*((byte*)e + 236) = 2;
			break;
		case 1:
			*((byte*)e + 160) = 1;
			*((byte*)e + 236) = 1;
			break;
		case 2:
			*((byte*)e + 160) = 3;
			*((byte*)e + 236) = 3;
			break;
		case 3:
			*((byte*)e + 160) = 0;
			*((byte*)e + 236) = 0;
			break;
		}
		return true;
	}
	public static unsafe int PwrSchemeGetThrottle(PwrScheme* e)
	{
		return *((byte*)e + 84);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeSetThrottle(PwrScheme* e, int Throttle)
	{
		// The same byte goes to +84 and +85, the AC and DC ForcedThrottle percentages; a value
		// above 255 keeps only its low byte.
		byte b = (byte)Throttle;
		*((byte*)e + 84) = b;
		*((byte*)e + 85) = b;
		return true;
	}
	public static unsafe uint PwrSchemeGetMonitorTimer(PwrScheme* e)
	{
		// The policy keeps seconds and the getter reports whole minutes of the AC video timeout,
		// so 330 seconds reads as 5.
		return (uint)(*(int*)((byte*)e + 64)) / 60u;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeSetMonitorTimer(PwrScheme* e, uint Timer)
	{
		// Minutes become seconds in both the AC (+64) and DC (+68) fields; 5 stores 300, and 0
		// stores 0.
		uint seconds = Timer * 60;
		*(int*)((byte*)e + 64) = (int)seconds;
		*(int*)((byte*)e + 68) = (int)seconds;
		return true;
	}
	public static unsafe uint PwrSchemeGetHardDiskTimer(PwrScheme* e)
	{
		// The AC disk spindown timeout, in whole minutes.
		return (uint)(*(int*)((byte*)e + 72)) / 60u;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeSetHardDiskTimer(PwrScheme* e, uint Timer)
	{
		// Writes the same seconds to the AC (+72) and DC (+76) spindown timeouts.
		uint seconds = Timer * 60;
		*(int*)((byte*)e + 72) = (int)seconds;
		*(int*)((byte*)e + 76) = (int)seconds;
		return true;
	}
	public static unsafe uint PwrSchemeGetStandbyTimer(PwrScheme* e)
	{
		// Standby time in minutes, from the AC idle timeout (+36) and the DozeS4 timeout (+116).
		// With an idle timeout and no DozeS4 time, idle counts as standby only when the AC idle
		// action (+12) is 2 (sleep); otherwise it reports 0. Worked: idle 600 s, DozeS4 0 and
		// action 2 give 10. In every other case the result is idle/60.
		uint idleTimeout = (uint)(*(int*)((byte*)e + 36));
		if (idleTimeout != 0 && *(int*)((byte*)e + 116) == 0)
		{
			return (*(int*)((byte*)e + 12) == 2) ? (idleTimeout / 60) : 0;
		}
		return idleTimeout / 60;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeSetStandbyTimer(PwrScheme* e, uint Timer)
	{
		bool result;
		uint seconds = Timer * 60;
		// Writes only when suspend is allowed: both idle timeouts take the seconds and both idle
		// actions become 2 (sleep). Otherwise nothing changes and false is returned.
		if (IsPwrSuspendAllowed() == 1)
		{
			*(int*)((byte*)e + 36) = (int)seconds;
			*(int*)((byte*)e + 12) = 2;
			*(int*)((byte*)e + 40) = (int)seconds;
			*(int*)((byte*)e + 24) = 2;
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}
	public static unsafe uint PwrSchemeGetHibernateTimer(PwrScheme* e)
	{
		// Hibernate time in minutes. With idle set and no DozeS4, idle goes straight to hibernate
		// unless its action is sleep (2), which gives idle/60 or 0. Otherwise hibernation follows
		// standby and the times add: idle 600 s and DozeS4 1200 s give 10 + 20 = 30.
		uint idleTimeout = (uint)(*(int*)((byte*)e + 36));
		if (idleTimeout != 0 && *(int*)((byte*)e + 116) == 0)
		{
			return (*(int*)((byte*)e + 12) == 2) ? 0 : idleTimeout / 60;
		}
		return (uint)(*(int*)((byte*)e + 116)) / 60u + idleTimeout / 60;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeSetHibernateTimer(PwrScheme* e, uint Timer)
	{
		// With no idle timeout, a non-zero Timer makes idle itself hibernate (action 3 on AC and
		// DC) after Timer minutes, and DozeS4 stays 0. With an idle timeout, DozeS4 becomes the
		// time after standby: idle 600 s and Timer 30 give (30 - 10) * 60 = 1200. Timer 0 clears
		// DozeS4. Only the DozeS4 write depends on IsPwrHibernateAllowed, so the idle fields may
		// already have changed when false is returned.
		uint idleTimeout = (uint)(*(int*)((byte*)e + 36));
		uint hibernateTimeout;
		if (idleTimeout == 0)
		{
			if (Timer != 0)
			{
				uint seconds = Timer * 60;
				*(int*)((byte*)e + 36) = (int)seconds;
				*(int*)((byte*)e + 12) = 3;
				*(int*)((byte*)e + 40) = (int)seconds;
				*(int*)((byte*)e + 24) = 3;
			}
			hibernateTimeout = 0;
		}
		else if (Timer == 0)
		{
			hibernateTimeout = 0;
		}
		else
		{
			hibernateTimeout = (Timer - idleTimeout / 60) * 60;
		}
		if (IsPwrHibernateAllowed() == 1)
		{
			*(int*)((byte*)e + 116) = (int)hibernateTimeout;
			*(int*)((byte*)e + 120) = (int)hibernateTimeout;
			return true;
		}
		return false;
	}
	/// <summary>
	/// The four discharge alarms are 24-byte SYSTEM_POWER_LEVEL entries starting at +384: Enable at
	/// +384 + Mode*24, BatteryLevel at +388, and the action at +392. (Mode + 16) * 24 equals 384 +
	/// Mode * 24, so Mode 1 writes +408.
	/// </summary>
	public static unsafe void PwrSchemeSetAlarmEnable(PwrScheme* e, [MarshalAs(UnmanagedType.U1)] bool Enable, int Mode)
	{
		*(bool*)((byte*)e + (Mode + 16) * 24) = Enable;
	}
	public static unsafe void PwrSchemeSetAlarmLevel(PwrScheme* e, uint Level, int Mode)
	{
		*(int*)((byte*)e + Mode * 24 + 388) = (int)Level;
	}
	/// <summary>
	/// Actions 0, 1, 2 and 3 store the POWER_ACTION values 0 (none), 2 (sleep), 3 (hibernate) and 6
	/// (shut down and power off); any other action leaves the entry alone.
	/// </summary>
	public static unsafe void PwrSchemeSetAlarmAction(PwrScheme* e, int Action, int Mode)
	{
		int* action = (int*)((byte*)e + Mode * 24 + 392);
		switch (Action)
		{
		case 0:
			*action = 0;
			return;
		case 1:
			*action = 2;
			return;
		case 2:
			*action = 3;
			return;
		case 3:
			*action = 6;
			return;
		default:
			return;
		}
	}
	/// <summary>
	/// The lid action goes to LidCloseAc (+360) and LidCloseDc (+372): 0 is none, 1 is sleep (2), 2
	/// is hibernate (3); other values change nothing.
	/// </summary>
	public static unsafe void PwrSchemeSetLidCloseAction(PwrScheme* e, int Action)
	{
		switch (Action)
		{
		case 0:
			*(int*)((byte*)e + 360) = 0;
			*(int*)((byte*)e + 372) = 0;
			break;
		case 1:
			*(int*)((byte*)e + 360) = 2;
			*(int*)((byte*)e + 372) = 2;
			break;
		case 2:
			*(int*)((byte*)e + 360) = 3;
			*(int*)((byte*)e + 372) = 3;
			break;
		}
	}
	/// <summary>
	/// The power button's AC action is at +312 and its DC action at +324, with their event codes at
	/// +320 and +332. Case 0 keeps the action at none, clears the 8 and 16 bits of the event code
	/// (-25 is all bits but those) and sets its top bit. Cases 1 and 4 also keep none but set the
	/// event code to 8 or 16. Cases 2 and 3 choose sleep or hibernate with event code 0.
	/// </summary>
	public static unsafe void PwrSchemeSetPowerButtonAction(PwrScheme* e, int Action)
	{
		switch (Action)
		{
		case 0:
			*(int*)((byte*)e + 312) = 0;
			*(int*)((byte*)e + 324) = 0;
			*(int*)((byte*)e + 320) = (*(int*)((byte*)e + 320) & -25) | int.MinValue;
			*(int*)((byte*)e + 332) = (*(int*)((byte*)e + 332) & -25) | int.MinValue;
			return;
		case 1:
			*(int*)((byte*)e + 312) = 0;
			*(int*)((byte*)e + 324) = 0;
			*(int*)((byte*)e + 320) = 8;
			*(int*)((byte*)e + 332) = 8;
			return;
		case 2:
			*(int*)((byte*)e + 312) = 2;
			*(int*)((byte*)e + 324) = 2;
			*(int*)((byte*)e + 320) = 0;
			*(int*)((byte*)e + 332) = 0;
			return;
		case 3:
			*(int*)((byte*)e + 312) = 3;
			*(int*)((byte*)e + 324) = 3;
			*(int*)((byte*)e + 320) = 0;
			*(int*)((byte*)e + 332) = 0;
			return;
		case 4:
			*(int*)((byte*)e + 312) = 0;
			*(int*)((byte*)e + 324) = 0;
			*(int*)((byte*)e + 320) = 16;
			*(int*)((byte*)e + 332) = 16;
			return;
		default:
			return;
		}
	}
	/// <summary>
	/// The same mapping for the sleep button: actions at +336 and +348, event codes at +344 and
	/// +356.
	/// </summary>
	public static unsafe void PwrSchemeSetSleepButtonAction(PwrScheme* e, int Action)
	{
		switch (Action)
		{
		case 0:
			*(int*)((byte*)e + 336) = 0;
			*(int*)((byte*)e + 348) = 0;
			*(int*)((byte*)e + 344) = (*(int*)((byte*)e + 344) & -25) | int.MinValue;
			*(int*)((byte*)e + 356) = (*(int*)((byte*)e + 356) & -25) | int.MinValue;
			return;
		case 1:
			*(int*)((byte*)e + 336) = 0;
			*(int*)((byte*)e + 348) = 0;
			*(int*)((byte*)e + 344) = 8;
			*(int*)((byte*)e + 356) = 8;
			return;
		case 2:
			*(int*)((byte*)e + 336) = 2;
			*(int*)((byte*)e + 348) = 2;
			*(int*)((byte*)e + 344) = 0;
			*(int*)((byte*)e + 356) = 0;
			return;
		case 3:
			*(int*)((byte*)e + 336) = 3;
			*(int*)((byte*)e + 348) = 3;
			*(int*)((byte*)e + 344) = 0;
			*(int*)((byte*)e + 356) = 0;
			return;
		case 4:
			*(int*)((byte*)e + 336) = 0;
			*(int*)((byte*)e + 348) = 0;
			*(int*)((byte*)e + 344) = 16;
			*(int*)((byte*)e + 356) = 16;
			return;
		default:
			return;
		}
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeIsPasswordLogon(PwrScheme* e)
	{
		// GlobalFlags is at +480: value 4 is password on resume and value 1 the tray battery
		// meter.
		return (*(int*)((byte*)e + 480) & 4) == 4;
	}
	public static unsafe void PwrSchemeSetPasswordLogon(PwrScheme* e, [MarshalAs(UnmanagedType.U1)] bool Enable)
	{
		// -5 has every bit set except the one worth 4, so disabling clears only that flag.
		if (Enable)
		{
			*(int*)((byte*)e + 480) = (*(int*)((byte*)e + 480) | 4);
		}
		else
		{
			*(int*)((byte*)e + 480) = (*(int*)((byte*)e + 480) & -5);
		}
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeIsBatteryMeterShown(PwrScheme* e)
	{
		return (*(int*)((byte*)e + 480) & 1) == 1;
	}
	public static unsafe void PwrSchemeSetBatteryMeterShown(PwrScheme* e, int Enable)
	{
		// -2 clears only the battery-meter bit worth 1.
		if (Enable != 0)
		{
			*(int*)((byte*)e + 480) = (*(int*)((byte*)e + 480) | 1);
			return;
		}
		*(int*)((byte*)e + 480) = (*(int*)((byte*)e + 480) & -2);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeApply(PwrScheme* e, [MarshalAs(UnmanagedType.U1)] bool Active)
	{
		bool result = false;
		uint* pIndex = (uint*)((byte*)e + 4);
		WriteProcessorPwrScheme(*pIndex, (_MACHINE_PROCESSOR_POWER_POLICY*)((byte*)e + 152));
		if (CanUserWritePwrScheme() == 1)
		{
			_POWER_POLICY* policy = (_POWER_POLICY*)((byte*)e + 8);
			if (WritePwrScheme(pIndex, CurPolInUse_sName, CurPolInUse_sDesc, policy) != 0)
			{
				if (Active)
				{
					result = SetActivePwrScheme(*pIndex, null, policy) != 0;
				}
				else
				{
					result = true;
				}
			}
			else
			{
				result = false;
			}
		}
		return result;
	}
	/// <summary>
	/// A plain heap allocation, paired with AllocaFree.
	/// </summary>
	public static unsafe void* AllocaMalloc(uint nBytes)
	{
		return malloc(nBytes);
	}
	public static unsafe void AllocaFree(void* p)
	{
		free(p);
	}
	public static void AtlThrowLastWin32()
	{
		// HRESULT_FROM_WIN32: a code that is 0 or already negative passes unchanged; any other
		// code keeps its low 16 bits under 0x80070000, so 5 becomes 0x80070005.
		uint lastError = GetLastError();
		uint hr = ((int)lastError <= 0) ? lastError : ((lastError & 0xFFFF) | 0x80070000);
		AtlThrow((int)hr);
	}
	public static unsafe void InitWin9xThunk(void** ppThunk, void* pfnWin9x, void* pfnNT)
	{
		// The OS check runs once and its result is cached in bWin9x. The high bit of GetVersion is set
		// on Win9x.
		if (0 == (nWin9xChecked & 1))
		{
			nWin9xChecked |= 1;
			bWin9x = (GetVersion() & 0x80000000) != 0;
		}
		void* value;
		if (bWin9x)
		{
			value = pfnWin9x;
		}
		else
		{
			value = pfnNT;
		}
		// The chosen function pointer is stored with an atomic exchange, so no reader sees a
		// half-written value.
		InterlockedExchange((int*)ppThunk, (int)value);
	}
	public static unsafe CRegEdit* RegEditConstruct(CRegEdit* e)
	{
		return (e);
	}
	public static unsafe void RegEditDestruct(CRegEdit* e)
	{
	}
	/// <summary>
	/// -2147483647 is HKEY_CURRENT_USER (0x80000001); every other root reads HKEY_LOCAL_MACHINE.
	/// The value is turned into text and then parsed, so a DWORD of 5 and a string "5" both give 5.
	/// A missing subkey returns 0 and leaves pdwData untouched.
	/// </summary>
	public static unsafe int RegEditReadDword(CRegEdit* e, HKEY__* hKeyRoot, sbyte* szSubKey, sbyte* szValueName, uint* pdwData)
	{
		RegistryKey regKey;
		if ((int)hKeyRoot == -2147483647)
		{
			regKey = Registry.CurrentUser.OpenSubKey(new string(szSubKey));
		}
		else
		{
			regKey = Registry.LocalMachine.OpenSubKey(new string(szSubKey));
		}
		if (regKey != null)
		{
			int nResult;
			// A missing value (NullReferenceException), or one that is not a number that fits an
			// int (FormatException, OverflowException), returns 0.
			try
			{
				*(int*)pdwData = Convert.ToInt32(
					regKey.GetValue(new string(szValueName)).ToString());
				// The key is closed both on success and on the handled-exception path.
				regKey.Close();
				nResult = 1;
			}
			catch (Exception ex) when (ex is NullReferenceException || ex is FormatException || ex is OverflowException)
			{
				Console.WriteLine(ex.Message.ToString());
				regKey.Close();
				nResult = 0;
			}
			return nResult;
		}
		return 0;
	}
	public static unsafe ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* SafeAllocaManagerConstruct(ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* e)
	{
		*(void**)e = null;
		return (e);
	}
	/// <summary>
	/// Each block gets an 8-byte header whose first field links the previous block, and +0 of the
	/// manager becomes the newest block, which forms a list. Worked: a request for 100 bytes
	/// allocates 108 and returns node + 8. A failed malloc returns null and leaves the list
	/// unchanged.
	/// </summary>
	public static unsafe void* SafeAllocaAllocate(ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* e, uint nRequestedSize)
	{
		byte* node = (byte*)malloc(nRequestedSize + 8);
		if (null == node)
		{
			return null;
		}
		*(void**)node = *(void**)e;
		*(void**)e = node;
		return node + 8;
	}
	/// <summary>
	/// CTempBuffer layout: +0 the buffer in use, +4 an inline buffer for requests up to 128.
	/// </summary>
	public static unsafe ATL.CTempBuffer* TempBufferConstruct(ATL.CTempBuffer* e)
	{
		*(void**)e = null;
		return (e);
	}
	/// <summary>
	/// Frees only heap storage; the inline buffer at +4 is part of the object.
	/// </summary>
	public static unsafe void TempBufferDestruct(ATL.CTempBuffer* e)
	{
		if (*(byte**)e != (byte*)e + 4)
		{
			TempBufferFreeHeap(e);
		}
	}
	public static unsafe sbyte* TempBufferGet(ATL.CTempBuffer* e)
	{
		return *(sbyte**)e;
	}
	/// <summary>
	/// Requests over 128 go to the heap and throw E_OUTOFMEMORY when malloc fails; requests up to
	/// 128 use the inline buffer. Elements are bytes here, so the count is also the byte size.
	/// </summary>
	public static unsafe sbyte* TempBufferAllocate(ATL.CTempBuffer* e, uint nElements)
	{
		if (nElements > 128)
		{
			TempBufferAllocateHeap(e, nElements);
		}
		else
		{
			*(sbyte**)e = (sbyte*)((byte*)e + 4);
		}
		return *(sbyte**)e;
	}
	public static unsafe void ConversionBufferDestruct(ATL.CW2AEX* e)
	{
		sbyte* pBuffer = *(sbyte**)e;

		// Frees the buffer unless it is the inline one at +4.
		if (pBuffer != (sbyte*)((byte*)e + 4))
		{
			free(pBuffer);
		}
	}
	public static unsafe sbyte* ConversionBufferGet(ATL.CW2AEX* e)
	{
		return *(sbyte**)e;
	}
	public static unsafe sbyte* TempBufferAllocateBytes(ATL.CTempBuffer* e, uint nBytes)
	{
		if (nBytes > 128)
		{
			TempBufferAllocateHeap(e, nBytes);
		}
		else
		{
			*(sbyte**)e = (sbyte*)((byte*)e + 4);
		}
		return *(sbyte**)e;
	}
	public static unsafe void TempBufferFreeHeap(ATL.CTempBuffer* e)
	{
		free(*(void**)e);
	}
	/// <summary>
	/// Converts a UTF-16 string into the code page. The byte budget is twice the character count
	/// including the terminator: "hello" needs 12 bytes and fits inline, while 70 characters need
	/// 142 and go to the heap. When the text fits, the pointer already at +0 is the destination, so
	/// it must point at the inline buffer at +4 beforehand. A null input gives a null buffer; a
	/// failed conversion throws the last Win32 error as an HRESULT.
	/// </summary>
	public static unsafe void ConversionBufferInit(ATL.CW2AEX* e, ushort* psz, uint nCodePage)
	{
		if (null == psz)
		{
			*(sbyte**)e = null;
			return;
		}
		int nLength = lstrlenW(psz) + 1;
		int nBytes = nLength * 2;
		if (nBytes > 128)
		{
			sbyte* buffer = (sbyte*)malloc((uint)nBytes);
			*(sbyte**)e = buffer;
			if (null == buffer)
			{
				AtlThrow(-2147024882);
			}
		}
		if (WideCharToMultiByte(nCodePage, 0, psz, nLength, *(sbyte**)e, nBytes, null, null) == 0)
		{
			AtlThrowLastWin32();
		}
	}
	public static unsafe void* BufferNodeGetData(ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode* e)
	{
		// Skips the 8-byte header that SafeAllocaAllocate writes.
		return (byte*)e + 8;
	}
	public static unsafe void TempBufferAllocateHeap(ATL.CTempBuffer* e, uint nBytes)
	{
		sbyte* buffer = (sbyte*)malloc(nBytes);
		if (null == buffer)
		{
			AtlThrow(-2147024882);
		}
		*(sbyte**)e = buffer;
	}
	public static unsafe CSetupDI* SetupDIConstruct(CSetupDI* e)
	{
		return (e);
	}
	public static unsafe void SetupDIDestruct(CSetupDI* e)
	{
	}
	public static unsafe int _tcscmp(sbyte* _s1, sbyte* _s2)
	{
	    // Compares as multibyte strings, so double-byte characters are kept whole.
	    return _mbscmp((byte*)_s1, (byte*)_s2);
	}
	/// <summary>
	/// Both comparisons check all 16 bytes and return 1 for equal, 0 otherwise.
	/// </summary>
	public static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		return memcmp(rguid1, rguid2, 16) == 0 ? 1 : 0;
	}
	public static unsafe int GuidEquals(_GUID* guidOne, _GUID* guidOther)
	{
		return memcmp(guidOne, guidOther, 16) == 0 ? 1 : 0;
	}
	public static unsafe _bstr_t* BstrConstruct(_bstr_t* e, sbyte* s)
	{
		// Data_t layout: +0 the BSTR, +4 a narrow string pointer (starts null), +8 the reference
		// count (starts at 1). A failed allocation stores null and raises E_OUTOFMEMORY through
		// _com_issue_error; an exception during construction frees the block first.
		_bstr_t.Data_t* memory = (_bstr_t.Data_t*)@new(12);
		bool constructed = false;
		_bstr_t.Data_t* data;

		try
		{
			if (memory != null)
			{
				*(int*)((byte*)memory + 4) = 0;
				*(int*)((byte*)memory + 8) = 1;
				*(ushort**)memory = ConvertStringToBSTR(s);
				data = memory;
			}
			else
			{
				data = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		*(_bstr_t.Data_t**)e = data;
		if (null == data)
		{
			_com_issue_error(-2147024882);
		}
		return (e);
	}
	public static unsafe void BstrRelease(_bstr_t* e)
	{
		// Drops this wrapper's reference and nulls the wrapper; the shared data is freed only when
		// its count reaches zero.
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)e;
		if (null != data)
		{
			BstrDataRelease(data);
			*(void**)e = null;
		}
	}
	public static unsafe void BstrDestruct(_bstr_t* e)
	{
		// Releases the reference exactly as BstrRelease does.
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)e;
		if (null != data)
		{
			BstrDataRelease(data);
			*(void**)e = null;
		}
	}
	public static unsafe _bstr_t.Data_t* BstrDataConstruct(_bstr_t.Data_t* e, sbyte* s)
	{
		*(int*)((byte*)e + 4) = 0;
		*(int*)((byte*)e + 8) = 1;
		*(ushort**)e = ConvertStringToBSTR(s);
		return (e);
	}
	public static unsafe uint BstrDataRelease(_bstr_t.Data_t* e)
	{
		// An atomic decrement. At zero, the BSTR, the narrow array and the block itself are freed
		// and 0 is returned; otherwise the remaining count, read after the decrement, is returned.
		int* refCount = (int*)((byte*)e + 8);
		if (InterlockedDecrement(refCount) == 0)
		{
			if (null != e)
			{
				ushort* wstr = *(ushort**)e;
				if (null != wstr)
				{
					SysFreeString(wstr);
				}
				void* str = *(void**)((byte*)e + 4);
				if (null != str)
				{
					DeleteArray(str);
				}
				delete(e);
			}
			return 0;
		}
		return (uint)(*refCount);
	}
	public static unsafe void* BstrDataScalarDelete(_bstr_t.Data_t* e, uint h)
	{
		// Frees both strings, then frees the block only when the low bit of h is set; the pointer
		// is returned either way.
		ushort* wstr = *(ushort**)e;
		if (null != wstr)
		{
			SysFreeString(wstr);
		}
		void* str = *(void**)((byte*)e + 4);
		if (null != str)
		{
			DeleteArray(str);
		}
		if ((h & 1) != 0)
		{
			delete(e);
		}
		return e;
	}
	public static unsafe ushort** BstrDataWide(_bstr_t.Data_t* e)
	{
		return ((ushort** )e);
	}
	public static unsafe void* BstrDataNew(uint sz)
	{
		return @new(sz);
	}
	public static unsafe void BstrDataFree(_bstr_t.Data_t* e)
	{
		// Frees both strings but not the Data_t block; BstrDataDestruct does the same.
		ushort* wstr = *(ushort**)e;

		if (null != wstr)
		{
			SysFreeString(wstr);
		}
		void* str = *(void**)((byte*)e + 4);
		if (null != str)
		{
			DeleteArray(str);
		}
	}
	public static unsafe void BstrDataDestruct(_bstr_t.Data_t* e)
	{
		ushort* wstr = *(ushort**)e;

		if (null != wstr)
		{
			SysFreeString(wstr);
		}
		void* str = *(void**)((byte*)e + 4);
		if (null != str)
		{
			DeleteArray(str);
		}
	}
	public static unsafe IWbemObjectSink* ObjectSinkConstruct(IWbemObjectSink* e)
	{
		return (e);
	}
	public static unsafe IUnknown* UnknownConstruct(IUnknown* e)
	{
		return (e);
	}
	public static unsafe uint EventSinkAddRef(EventSink* e)
	{
		// The reference count is at +4; the incremented value is returned.
		return (uint)(InterlockedIncrement((int*)((byte*)e + 4)));
	}
	public static unsafe int EventSinkSetStatus(EventSink* e, int lFlags, int hResult, ushort* strParam, IWbemClassObject* pObjParam)
	{
		// Status callbacks are accepted and ignored with S_OK.
		return 0;
	}
	public static unsafe uint SchemeSinkAddRef(SchemeSink* e)
	{
		return (uint)(InterlockedIncrement((int*)((byte*)e + 4)));
	}
	public static unsafe int SchemeSinkSetStatus(SchemeSink* e, int lFlags, int hResult, ushort* strParam, IWbemClassObject* pObjParam)
	{
		return 0;
	}
	/// <summary>
	/// Singletons filled by the Create functions; each is null until its function runs, or after a
	/// failed allocation.
	/// </summary>
	public static unsafe CSetupDI* pSetupDI;
	public static unsafe CRegEdit* pRegEdit;
	public static unsafe WMI* pWmi;
	public static unsafe Battery* pBattery;
	public static unsafe PwrScheme* pPwrScheme;
	public static unsafe VGA* pVga;
	/// <summary>
	/// bWin9x caches the OS family; the lowest bit of nWin9xChecked marks it as computed.
	/// </summary>
	public static bool bWin9x;
	public static int nWin9xChecked;
	/// <summary>
	/// Pointers into the current scheme record, set by ApplySchemePolicy and read by PwrSchemeApply
	/// when it writes the Windows scheme.
	/// </summary>
	public static unsafe sbyte* CurPolInUse_sName;
	public static unsafe sbyte* CurPolInUse_sDesc;
	// Setup classes of the type 1 device nodes; +8 of the node indexes this list.
	public static readonly string[] SetupClassNames = { "Net", "PCMCIA", "1394", "CDROM" };
	public static unsafe int ReadPowerStatus(ePower_DM* e)
	{
		_SYSTEM_POWER_STATUS status;
		int result = GetSystemPowerStatus(&status);
		if (result != 0)
		{
			// ACLineStatus: 0 off line, 1 on line, 255 unknown. +0 tells that an AC line is
			// reported at all.
			*(int*)((byte*)e + 36) = status.ACLineStatus == 1 ? 1 : 0;
			*(int*)e = status.ACLineStatus != 255 ? 1 : 0;
		}
		// A zero result leaves the stored flags as they were.
		return result;
	}
	public static unsafe int ReadBatteryInfo(ePower_DM* e)
	{
		_SYSTEM_POWER_STATUS status;
		if (GetSystemPowerStatus(&status) == 0)
		{
			return 0;
		}
		// BatteryFlag 128 means no system battery. Unknown times read as -1.
		*(int*)((byte*)e + 116) = (status.BatteryFlag & 128) == 0 ? 1 : 0;
		*(int*)((byte*)e + 100) = status.BatteryLifePercent;
		*(int*)((byte*)e + 104) = (int)status.BatteryLifeTime;
		*(int*)((byte*)e + 96) = (int)status.BatteryFullLifeTime;
		if (*(int*)pBattery != 0)
		{
			// The capacities of the first battery: its device path, then the battery tag, then
			// BatteryInformation (designed capacity at +12, full-charged capacity at +16).
			Guid battery = new Guid("72631e54-78a4-11d0-bcf7-00aa00b7b32a");
			void* hDevInfo = SetupDiGetClassDevsA((_GUID*)&battery, null, null, 0x12);
			_SP_DEVICE_INTERFACE_DATA interfaceData;
			uint size = 0;
			*(uint*)&interfaceData = 32;
			if (SetupDiEnumDeviceInterfaces(hDevInfo, null, (_GUID*)&battery, 0, &interfaceData) != 0)
			{
				// The first call passes no buffer only to learn the required size, so its failure
				// is ignored.
				SetupDiGetDeviceInterfaceDetailA(hDevInfo, &interfaceData, null, 0, &size, null);
				byte* detail = stackalloc byte[(int)size + 8];
				*(uint*)detail = 8;
				if (SetupDiGetDeviceInterfaceDetailA(hDevInfo, &interfaceData, (_SP_DEVICE_INTERFACE_DETAIL_DATA_A*)detail, size, &size, null) != 0)
				{
					void* hBattery = BatteryOpenDevice(pBattery, (sbyte*)detail + 4);
					if (hBattery != (void*)-1)
					{
						uint wait = 0;
						uint returned;
						uint* query = stackalloc uint[3] { 0, 0, 0 };
						byte* info = stackalloc byte[36];
						// The first IOCTL (battery tag query, wait 0) writes the tag into
						// query[0]. The second then sends that tag with information level 0 and
						// rate 0 and asks for the 36-byte information block.
						if (DeviceIoControl(hBattery, 0x294040, &wait, 4, query, 4, &returned, null) != 0
							&& DeviceIoControl(hBattery, 0x294044, query, 12, info, 36, &returned, null) != 0)
						{
							*(int*)((byte*)pBattery + 12) = *(int*)(info + 12);
							*(int*)((byte*)pBattery + 16) = *(int*)(info + 16);
						}
						CloseHandle(hBattery);
					}
				}
			}
			SetupDiDestroyDeviceInfoList(hDevInfo);
		}
		*(int*)((byte*)e + 108) = *(int*)((byte*)pBattery + 12);
		*(int*)((byte*)e + 112) = *(int*)((byte*)pBattery + 16);
		return 1;
	}
	public static unsafe uint BatteryGetCount(Battery* e)
	{
		// The batteries are the device interfaces of the battery class (DIGCF_PRESENT |
		// DIGCF_DEVICEINTERFACE).
		Guid battery = new Guid("72631e54-78a4-11d0-bcf7-00aa00b7b32a");
		void* hDevInfo = SetupDiGetClassDevsA((_GUID*)&battery, null, null, 0x12);
		_SP_DEVICE_INTERFACE_DATA interfaceData;
		uint count = 0;
		*(uint*)&interfaceData = 32;
		// Indexes run from 0 until enumeration fails, so three batteries succeed at 0, 1 and 2,
		// fail at 3 and give a count of 3. An invalid device-info handle fails at once and counts
		// 0.
		while (SetupDiEnumDeviceInterfaces(hDevInfo, null, (_GUID*)&battery, count, &interfaceData) != 0)
		{
			count++;
		}
		SetupDiDestroyDeviceInfoList(hDevInfo);
		return count;
	}
	public static unsafe int UpdateDevicesInfo(ePower_DM* e)
	{
		// Wireless, Bluetooth, LAN, Cardbus, Firewire and ODD go to +120 on, each 1 on, 0 off and
		// -1 absent. The LCD level goes to +20.
		ushort* objects = stackalloc ushort[6] { 60, 70, 61, 62, 63, 67 };
		for (int i = 0; i < 6; i++)
		{
			int bEnabled;
			// Worked: objects[2] is 61, so its state lands at +120 + 8 = +128. A failed read also
			// stores -1.
			if (GetDeviceEnabled(e, FindDeviceNode(e, objects[i]), &bEnabled, -1, 0) == 0)
			{
				bEnabled = -1;
			}
			*(int*)((byte*)e + 120 + i * 4) = bEnabled;
		}
		uint level;
		*(int*)((byte*)e + 20) = GetDeviceValue(e, FindDeviceNode(e, 82), &level, -1, 0) != 0 ? (int)level : -1;
		return 1;
	}
	public static unsafe DEVICE_NODE* FindDeviceNode(ePower_DM* e, ushort EpmObject)
	{
		// The device table: 8 nodes of 16 bytes after the 16 scheme records, at +8592.
		for (int i = 0; i < ePower_DM.NumOfNode; i++)
		{
			DEVICE_NODE* pDeviceNode = (DEVICE_NODE*)((byte*)e + 8592 + i * 16);
			// A linear scan: the first node whose id matches wins, and no match returns null,
			// which the Get and Set device routines treat as failure.
			if (*(ushort*)pDeviceNode == EpmObject)
			{
				return pDeviceNode;
			}
		}
		return null;
	}
	public static unsafe void* SetupDIGetClassDevs(DEVICE_NODE* pDeviceNode)
	{
		// The present devices of the node's setup class, or INVALID_HANDLE_VALUE.
		_GUID guid;
		uint required;
		// An index at +8 above 3 falls outside SetupClassNames and throws
		// IndexOutOfRangeException. Only the first class GUID for the name is used (buffer of 1).
		byte[] name = System.Text.Encoding.ASCII.GetBytes(SetupClassNames[*(int*)((byte*)pDeviceNode + 8)] + "\0");
		fixed (byte* className = name)
		{
			if (SetupDiClassGuidsFromNameA((sbyte*)className, &guid, 1, &required) == 0)
			{
				return (void*)-1;
			}
		}
		// Flag 2 is DIGCF_PRESENT.
		return SetupDiGetClassDevsA(&guid, null, null, 2);
	}
	public static unsafe int SetupDIGetDeviceEnabled(CSetupDI* e, DEVICE_NODE* pDeviceNode, int* bEnabled)
	{
		// Enabled when every device of the class is started. No device returns 0.
		void* hDevInfo = SetupDIGetClassDevs(pDeviceNode);
		if (hDevInfo == (void*)-1)
		{
			return 0;
		}
		_SP_DEVINFO_DATA devInfo;
		uint i, status, problem;
		*(uint*)&devInfo = 32;
		*bEnabled = 1;
		for (i = 0; SetupDiEnumDeviceInfo(hDevInfo, i, &devInfo) != 0; i++)
		{
			// DevInst is at +20. DN_STARTED is 0x8.
			if (CM_Get_DevNode_Status(&status, &problem, *(uint*)((byte*)&devInfo + 20), 0) != 0 || (status & 8) == 0)
			{
				*bEnabled = 0;
			}
		}
		SetupDiDestroyDeviceInfoList(hDevInfo);
		// i counts the devices enumerated. Two devices with one not started give bEnabled 0 and a
		// return of 1; no devices give a return of 0 with bEnabled left at 1.
		return i != 0 ? 1 : 0;
	}
	public static unsafe int SetupDISetDeviceEnabled(CSetupDI* e, DEVICE_NODE* pDeviceNode, int bEnabled)
	{
		void* hDevInfo = SetupDIGetClassDevs(pDeviceNode);
		if (hDevInfo == (void*)-1)
		{
			return 0;
		}
		_SP_DEVINFO_DATA devInfo;
		*(uint*)&devInfo = 32;
		// SP_PROPCHANGE_PARAMS: the header (size 8, DIF_PROPERTYCHANGE), DICS_ENABLE 1 or
		// DICS_DISABLE 2, DICS_FLAG_GLOBAL, profile 0.
		uint* param = stackalloc uint[5] { 8, 0x12, bEnabled != 0 ? 1u : 2u, 1, 0 };
		int result = 0;
		// Every device of the class is switched. The result is 1 when at least one device accepted
		// the change, so a partial success also reports 1.
		for (uint i = 0; SetupDiEnumDeviceInfo(hDevInfo, i, &devInfo) != 0; i++)
		{
			if (SetupDiSetClassInstallParamsA(hDevInfo, &devInfo, (_SP_CLASSINSTALL_HEADER*)param, 20) != 0
				&& SetupDiCallClassInstaller(0x12, hDevInfo, &devInfo) != 0)
			{
				result = 1;
			}
		}
		SetupDiDestroyDeviceInfoList(hDevInfo);
		return result;
	}
	public static unsafe WMI* WmiConstruct(WMI* e)
	{
		// +0 the IWbemLocator, +8 the IWbemServices of ROOT\WMI (null when there is none).
		*(void**)e = null;
		*(void**)((byte*)e + 8) = null;
		// COINIT_MULTITHREADED (0); the result is ignored.
		CoInitializeEx(null, 0);
		Guid clsid = new Guid("4590f811-1d3a-11d0-891f-00aa004b2e24");
		Guid iid = new Guid("dc12a687-737f-11cf-884d-00aa004b2e24");
		void* pLocator;
		// Created in-process (CLSCTX 1). On failure both slots stay null and every later WMI get
		// or put returns false.
		if (CoCreateInstance((_GUID*)&clsid, null, 1, (_GUID*)&iid, &pLocator) < 0)
		{
			return (e);
		}
		*(void**)e = pLocator;
		void* pServices;
		int hr;
		fixed (char* ns = "ROOT\\WMI")
		{
			ushort* bstr = SysAllocString((ushort*)ns);
			// IWbemLocator::ConnectServer is slot 3.
			hr = ((delegate* unmanaged[Stdcall]<void*, ushort*, ushort*, ushort*, ushort*, int, ushort*, void*, void**, int>)(*(void***)pLocator)[3])(pLocator, bstr, null, null, null, 0, null, null, &pServices);
			SysFreeString(bstr);
		}
		// The services pointer is kept only when ConnectServer succeeds; the locator is kept
		// either way.
		if (hr >= 0)
		{
			// RPC_C_AUTHN_WINNT, RPC_C_AUTHZ_NONE, RPC_C_AUTHN_LEVEL_CALL, RPC_C_IMP_LEVEL_IMPERSONATE.
			CoSetProxyBlanket((IUnknown*)pServices, 10, 0, null, 3, 3, null, 0);
			*(void**)((byte*)e + 8) = pServices;
		}
		return (e);
	}
	public static unsafe IWbemClassObject* WmiGetDevice(WMI* e, int DeviceId)
	{
		// The firmware object EPM_Device.Id=<id> (IWbemServices::GetObject, slot 6), or null.
		void* pServices = *(void**)((byte*)e + 8);
		void* pObject = null;
		if (pServices == null)
		{
			return null;
		}
		fixed (char* path = "EPM_Device.Id=" + DeviceId)
		{
			ushort* bstr = SysAllocString((ushort*)path);
			int hr = ((delegate* unmanaged[Stdcall]<void*, ushort*, int, void*, void**, void**, int>)(*(void***)pServices)[6])(pServices, bstr, 0, null, &pObject, null);
			SysFreeString(bstr);
			// The returned object belongs to the caller, which must Release it; WmiGet and WmiPut
			// do so through slot 2.
			return hr < 0 ? null : (IWbemClassObject*)pObject;
		}
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiGet(WMI* e, int DeviceId, string Property, int* pValue)
	{
		IWbemClassObject* pObject = WmiGetDevice(e, DeviceId);
		if (pObject == null)
		{
			return false;
		}
		tagVARIANT value;
		int hr;
		VariantInit(&value);
		fixed (char* name = Property)
		{
			// IWbemClassObject::Get is slot 4. The VT_I4 value is at +8.
			hr = ((delegate* unmanaged[Stdcall]<void*, char*, int, tagVARIANT*, int*, int*, int>)(*(void***)pObject)[4])(pObject, name, 0, &value, null, null);
		}
		// The value is taken as a 32-bit integer at +8 without checking its type; pValue is left
		// alone on failure.
		if (hr >= 0)
		{
			*pValue = *(int*)((byte*)&value + 8);
		}
		VariantClear(&value);
		((delegate* unmanaged[Stdcall]<void*, uint>)(*(void***)pObject)[2])(pObject);
		return hr >= 0;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiPut(WMI* e, int DeviceId, string Property, int Value)
	{
		IWbemClassObject* pObject = WmiGetDevice(e, DeviceId);
		if (pObject == null)
		{
			return false;
		}
		void* pServices = *(void**)((byte*)e + 8);
		tagVARIANT value;
		int hr;
		VariantInit(&value);
		*(short*)&value = 3;
		*(int*)((byte*)&value + 8) = Value;
		fixed (char* name = Property)
		{
			// IWbemClassObject::Put is slot 5, then IWbemServices::PutInstance (slot 14) stores it.
			hr = ((delegate* unmanaged[Stdcall]<void*, char*, int, tagVARIANT*, int, int>)(*(void***)pObject)[5])(pObject, name, 0, &value, 0);
		}
		if (hr >= 0)
		{
			hr = ((delegate* unmanaged[Stdcall]<void*, void*, int, void*, void**, int>)(*(void***)pServices)[14])(pServices, pObject, 0, null, null);
		}
		((delegate* unmanaged[Stdcall]<void*, uint>)(*(void***)pObject)[2])(pObject);
		// True only when both Put and PutInstance succeeded; the object is released either way.
		return hr >= 0;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiGetDeviceEnabled(WMI* e, int DeviceId, int* bEnabled)
	{
		return WmiGet(e, DeviceId, "Enabled", bEnabled);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiSetDeviceEnabled(WMI* e, int DeviceId, int bEnabled)
	{
		return WmiPut(e, DeviceId, "Enabled", bEnabled);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiGetDeviceValue(WMI* e, int DeviceId, uint* pValue)
	{
		return WmiGet(e, DeviceId, "Value", (int*)pValue);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiSetDeviceValue(WMI* e, int DeviceId, uint Value)
	{
		return WmiPut(e, DeviceId, "Value", (int)Value);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool WmiSetCpuThrottle(WMI* e, int Throttle)
	{
		// The CPU throttle is the value of firmware device 90.
		return WmiPut(e, 90, "Value", Throttle);
	}
	public static unsafe int GetCpuSpeedLevel(ePower_DM* e, uint* pValue)
	{
		// The inverse of SetCpuSpeedLevel's table: throttle 3, 4, 6 and 0 are levels 1 to 4.
		uint throttle;
		if (!WmiGetDeviceValue(pWmi, 90, &throttle))
		{
			return 0;
		}
		// Worked: throttle 4 gives level 2. A throttle not in the table returns 0 and leaves
		// pValue untouched.
		switch (throttle)
		{
		case 3:
			*pValue = 1;
			return 1;
		case 4:
			*pValue = 2;
			return 1;
		case 6:
			*pValue = 3;
			return 1;
		case 0:
			*pValue = 4;
			return 1;
		}
		return 0;
	}
	public static unsafe PwrScheme* PwrSchemeConstruct(PwrScheme* e)
	{
		// All 500 bytes are cleared before the read, so fields the read does not fill start at
		// zero.
		for (int i = 0; i < 500; i++)
		{
			*((byte*)e + i) = 0;
		}
		PwrSchemeRead(e, (int)PwrSchemeGetActive(e));
		return (e);
	}
	public static unsafe uint PwrSchemeGetActive(PwrScheme* e)
	{
		uint index = 0;
		// The result of GetActivePwrScheme is ignored; on failure the index stays 0.
		GetActivePwrScheme(&index);
		return index;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool PwrSchemeWriteGlobal(PwrScheme* e)
	{
		return WriteGlobalPwrPolicy((_GLOBAL_POWER_POLICY*)((byte*)e + 308)) != 0;
	}
	public static unsafe VGA* VgaConstruct(VGA* e)
	{
		// The current display mode is kept at +0 (a DEVMODEA); +156 is set when it was read.
		*(ushort*)((byte*)e + 36) = 156;
		*(int*)((byte*)e + 156) = EnumDisplaySettingsA(null, 0xFFFFFFFF, (_devicemodeA*)e);
		return (e);
	}
	public static unsafe int VgaSetLevel(VGA* e, int Level)
	{
		if (*(int*)((byte*)e + 156) == 0)
		{
			return 0;
		}
		if (Level != 1)
		{
			// Any level except 1 restores the mode kept at construction. ChangeDisplaySettingsA
			// returns 0 (DISP_CHANGE_SUCCESSFUL) on success, hence the inverted test.
			return ChangeDisplaySettingsA((_devicemodeA*)e, 0) == 0 ? 1 : 0;
		}
		// Level 1: the lowest refresh rate (+120) of the kept size and depth (+104 to +112).
		byte* mode = stackalloc byte[156];
		byte* lowest = stackalloc byte[156];
		uint lowestRate = uint.MaxValue;
		*(ushort*)(mode + 36) = 156;
		for (uint i = 0; EnumDisplaySettingsA(null, i, (_devicemodeA*)mode) != 0; i++)
		{
			// Matches dmBitsPerPel, dmPelsWidth and dmPelsHeight (12 bytes from +104) against the
			// kept mode and tracks the lowest dmDisplayFrequency. Worked: modes at 60, 75 and 85
			// Hz for the same size pick 60. No match returns 0.
			if (memcmp(mode + 104, (byte*)e + 104, 12) == 0 && *(uint*)(mode + 120) < lowestRate)
			{
				lowestRate = *(uint*)(mode + 120);
				memmove(lowest, mode, 156);
			}
		}
		if (lowestRate == uint.MaxValue)
		{
			return 0;
		}
		return ChangeDisplaySettingsA((_devicemodeA*)lowest, 0) == 0 ? 1 : 0;
	}
	public static unsafe int SetDisplaySaving(ePower_DM* e, int Mode)
	{
		// Mode 2 saves power with the lowest refresh rate; 1 goes back to the normal mode.
		return VgaSetLevel(pVga, Mode == 2 ? 1 : 4);
	}
	public static unsafe int ApplySchemeDevices(ePower_DM* e, int SchemeIndex)
	{
		// Every device setting of the scheme for the present source; unset ones are skipped.
		int bOnAC = *(int*)((byte*)e + 36);
		// The AC flag at +36 decides whether the AC or DC settings apply. Each stored setting goes
		// through SetObject, which switches the device now; SetObject skips ids it does not
		// handle, and its -1 result is ignored.
		for (int i = 0; i < ePower_DM.NumOfNode; i++)
		{
			DEVICE_NODE* pDeviceNode = (DEVICE_NODE*)((byte*)e + 8592 + i * 16);
			uint value;
			if (GetSchemeDeviceValue(e, pDeviceNode, &value, SchemeIndex, bOnAC) != 0)
			{
				SetObject(e, *(ushort*)pDeviceNode, value);
			}
		}
		return 1;
	}
	public static unsafe int ApplySchemePolicy(ePower_DM* e, int SchemeIndex)
	{
		// The Windows scheme is written under the record's name (+0) and description (+128).
		byte* record = (byte*)e + 144 + SchemeIndex * ePower_DM.RecordSize;
		// Set before PwrSchemeApply because it reads these globals; they keep pointing into this
		// record afterwards.
		CurPolInUse_sName = (sbyte*)record;
		CurPolInUse_sDesc = (sbyte*)(record + ePower_DM.Desc);
		// The same index names the Windows power scheme that is read and applied.
		PwrSchemeRead(pPwrScheme, SchemeIndex);
		return PwrSchemeApply(pPwrScheme, true) ? 1 : 0;
	}
	public static unsafe int* SchemeSetting(ePower_DM* e, DEVICE_NODE* pDeviceNode, int SchemeIndex, int bOnAC)
	{
		// A record keeps 8 bytes a device node from +384: AC, then DC. -1 means unset.
		int node = (int)((byte*)pDeviceNode - ((byte*)e + 8592)) / 16;
		return (int*)((byte*)e + 144 + SchemeIndex * ePower_DM.RecordSize + ePower_DM.Settings + node * 8 + (bOnAC != 0 ? 0 : 4));
	}
	public static unsafe int GetSchemeDeviceEnabled(ePower_DM* e, DEVICE_NODE* pDeviceNode, int* bEnabled, int SchemeIndex, int bOnAC)
	{
		int setting = *SchemeSetting(e, pDeviceNode, SchemeIndex, bOnAC);
		if (setting == -1)
		{
			return 0;
		}
		*bEnabled = setting;
		return 1;
	}
	public static unsafe int SetSchemeDeviceEnabled(ePower_DM* e, DEVICE_NODE* pDeviceNode, int bEnabled, int SchemeIndex, int bOnAC)
	{
		*SchemeSetting(e, pDeviceNode, SchemeIndex, bOnAC) = bEnabled;
		return 1;
	}
	public static unsafe int GetSchemeDeviceValue(ePower_DM* e, DEVICE_NODE* pDeviceNode, uint* pValue, int SchemeIndex, int bOnAC)
	{
		// Values share the slot used for on/off states, so each node has one stored number per
		// scheme and source.
		return GetSchemeDeviceEnabled(e, pDeviceNode, (int*)pValue, SchemeIndex, bOnAC);
	}
	public static unsafe int SetSchemeDeviceValue(ePower_DM* e, DEVICE_NODE* pDeviceNode, uint Value, int SchemeIndex, int bOnAC)
	{
		return SetSchemeDeviceEnabled(e, pDeviceNode, (int)Value, SchemeIndex, bOnAC);
	}
	public static unsafe int CheckSchemeObject(ePower_DM* e, int SchemeIndex, uint ObjectValue)
	{
		// Object 111 is kept only for a listed scheme (+4 counts them).
		return SchemeIndex >= 0 && SchemeIndex < *(int*)((byte*)e + 4) ? 1 : 0;
	}
	public static unsafe int BroadcastMessage(ePower_DM* e, uint Msg, uint wParam, int lParam)
	{
		// Tells the other programs, HWND_BROADCAST.
		return PostMessageA((HWND__*)0xFFFF, Msg, wParam, lParam);
	}
}
