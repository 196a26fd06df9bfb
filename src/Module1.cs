/*
 * Declares process-wide static fields and the native Windows entry points for SetupAPI device
 * enumeration, HID queries, Raw Input, device notifications, window messages, performance-counter
 * timing and INI reads. Every import takes raw pointers, so callers need an unsafe context and
 * must keep each buffer pinned or natively allocated during the call. Enumeration runs in a fixed
 * order: get a device set, walk it by index, query details, then destroy the set. HID capability
 * reads also run in order: obtain preparsed data, read capabilities, then free that data.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps this static field at one address for its lifetime, so a native
	/// pointer to it stays valid when the garbage collector moves objects; every field in this
	/// class carries the same attribute.
	/// </summary>
	[FixedAddressValueType]
	internal static int globalValue1;

	[FixedAddressValueType]
	internal static b.Progress.State progressState1;

	[FixedAddressValueType]
	internal static bool globalFlag;

	[FixedAddressValueType]
	internal static b.Progress.State progressState2;

	[FixedAddressValueType]
	internal static int globalValue2;

	[FixedAddressValueType]
	internal static b.Progress.State progressState3;

	[FixedAddressValueType]
	internal static b.Progress.State progressState4;

	/// <summary>
	/// With CharSet.Unicode and ExactSpelling false the runtime binds the wide-character W export,
	/// so text properties arrive as UTF-16. A first call with a null buffer and size 0 fails but
	/// writes the needed byte count to RequiredSize, which then sizes a second call.
	/// </summary>
	[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryProperty", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int SetupDiGetDeviceRegistryPropertyUM(void* DeviceInfoSet, _SP_DEVINFO_DATA* DeviceInfoData, uint Property, uint* PropertyRegDataType, byte* PropertyBuffer, uint PropertyBufferSize, uint* RequiredSize);

	/// <summary>
	/// BufferLength counts bytes, not characters, and a nonzero byte result means success.
	/// </summary>
	[DllImport("hid.dll", EntryPoint = "HidD_GetManufacturerString", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern byte HidD_GetManufacturerString(void* HidDeviceObject, void* Buffer, uint BufferLength);

	[DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern void* RegisterDeviceNotificationUM(void* hRecipient, void* NotificationFilter, uint Flags);

	/// <summary>
	/// A null pData makes the call write the needed size to pcbSize and return 0, so callers query
	/// the size first and then allocate.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "GetRawInputDeviceInfo", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern uint GetRawInputDeviceInfoUM(void* hDevice, uint uiCommand, void* pData, uint* pcbSize);

	/// <summary>
	/// The first buffer byte is the report ID, and the length normally matches the feature report
	/// length from HidP_GetCapsUM.
	/// </summary>
	[DllImport("hid.dll", EntryPoint = "HidD_SetFeature", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern byte HidD_SetFeature(void* HidDeviceObject, void* ReportBuffer, uint ReportBufferLength);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiOpenDevRegKey", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern HKEY__* SetupDiOpenDevRegKeyUM(void* DeviceInfoSet, _SP_DEVINFO_DATA* DeviceInfoData, uint Scope, uint HwProfile, uint KeyType, uint samDesired);

	[DllImport("user32.dll", EntryPoint = "RegisterRawInputDevices", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern byte RegisterRawInputDevicesUM(tagRAWINPUTDEVICE* pRawInputDevices, uint uiNumDevices, uint cbSize);

	/// <summary>
	/// Preparsed data from a successful call feeds HidP_GetCapsUM and must then be released with
	/// HidD_FreePreparsedData.
	/// </summary>
	[DllImport("hid.dll", EntryPoint = "HidD_GetPreparsedData", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int HidD_GetPreparsedDataUM(void* HidDeviceObject, uint** PreparsedData);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int SetupDiDestroyDeviceInfoListUM(void* DeviceInfoSet);

	[DllImport("user32.dll", EntryPoint = "GetRegisteredRawInputDevices", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern uint GetRegisteredRawInputDevicesUM(tagRAWINPUTDEVICE* pRawInputDevices, uint* puiNumDevices, uint cbSize);

	/// <summary>
	/// Callers start MemberIndex at 0 and add one per call until the call returns 0, which ends the
	/// set; DeviceInfoData.cbSize must be set first.
	/// </summary>
	[DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int SetupDiEnumDeviceInfoUM(void* DeviceInfoSet, uint MemberIndex, _SP_DEVINFO_DATA* DeviceInfoData);

	/// <summary>
	/// Failure returns INVALID_HANDLE_VALUE rather than null, and any set returned must later go to
	/// SetupDiDestroyDeviceInfoListUM.
	/// </summary>
	[DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevs", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern void* SetupDiGetClassDevsUM(_GUID* ClassGuid, char* Enumerator, HWND__* hwndParent, uint Flags);

	[DllImport("hid.dll", EntryPoint = "HidD_FreePreparsedData", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern byte HidD_FreePreparsedData(uint* PreparsedData);

	[DllImport("hid.dll", EntryPoint = "HidD_GetFeature", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern byte HidD_GetFeature(void* HidDeviceObject, void* ReportBuffer, uint ReportBufferLength);

	/// <summary>
	/// cbSizeHeader must be the size of RAWINPUTHEADER; a null pData returns the required size
	/// through pcbSize.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "GetRawInputData", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern uint GetRawInputDataUM(HRAWINPUT__* hRawInput, uint uiCommand, void* pData, uint* pcbSize, uint cbSizeHeader);

	/// <summary>
	/// The result is a CONFIGRET code where 0 means success, and only then are the status and
	/// problem values meaningful.
	/// </summary>
	[DllImport("Cfgmgr32.dll", EntryPoint = "CM_Get_DevNode_Status", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern uint CM_Get_DevNode_StatusUM(uint* pulStatus, uint* pulProblemNumber, uint dnDevInst, uint ulFlags);

	/// <summary>
	/// Uses the same two-call pattern: a null detail buffer with size 0 reports the required size.
	/// </summary>
	[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetail", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int SetupDiGetDeviceInterfaceDetailUM(void* DeviceInfoSet, _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData, _SP_DEVICE_INTERFACE_DETAIL_DATA_W* DeviceInterfaceDetailData, uint DeviceInterfaceDetailDataSize, uint* RequiredSize, _SP_DEVINFO_DATA* DeviceInfoData);

	[DllImport("hid.dll", EntryPoint = "HidD_GetProductString", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern byte HidD_GetProductString(void* HidDeviceObject, void* Buffer, uint BufferLength);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInterfaces", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int SetupDiEnumDeviceInterfacesUM(void* DeviceInfoSet, _SP_DEVINFO_DATA* DeviceInfoData, _GUID* InterfaceClassGuid, uint MemberIndex, _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData);

	/// <summary>
	/// The NTSTATUS result fills capabilities that include the report lengths used to size buffers
	/// for HidD_GetFeature and HidD_SetFeature.
	/// </summary>
	[DllImport("hid.dll", EntryPoint = "HidP_GetCaps", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int HidP_GetCapsUM(uint* PreparsedData, UsbHid.HIDP_CAPS* Capabilities);

	[DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int MyPostMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam);

	[DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern HWND__* MyFindWindow(char* lpClassName, char* lpWindowName);

	[DllImport("user32.dll", EntryPoint = "GetSystemMetrics", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public static extern int GetSystemMetrics(int nIndex);

	/// <summary>
	/// Elapsed time is the difference of two readings divided by the frequency: 30,000 ticks at
	/// 10,000,000 per second gives 3 ms.
	/// </summary>
	[DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int MyQueryPerformanceCounter(_LARGE_INTEGER* lpPerformanceCount);

	[DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int MyQueryPerformanceFrequency(_LARGE_INTEGER* lpFrequency);

	/// <summary>
	/// nSize counts characters; the return is the number copied without the terminator, and
	/// lpDefault is copied when the key is missing.
	/// </summary>
	[DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern uint MyGetPrivateProfileString(char* lpAppName, char* lpKeyName, char* lpDefault, char* lpReturnedString, uint nSize, char* lpFileName);
}
