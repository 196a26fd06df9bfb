using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Non-zero when the host asked DotNetDll.Init for dialogs. Message boxes are only shown then.
	/// </summary>
	internal static int g_showDlg;

	/// <summary>
	/// Performance-counter ticks per millisecond, measured by GetCpuSpeed and used by AdvSleep.
	/// </summary>
	private static long m_TicksPerMs;

	private static readonly Stopwatch m_Clock = Stopwatch.StartNew();

	internal static void Sleep(int ms)
	{
		System.Threading.Thread.Sleep(ms);
	}

	/// <summary>
	/// Milliseconds since the library was loaded, so that begin + 2000 cannot wrap for weeks.
	/// </summary>
	internal static int clock()
	{
		return (int)m_Clock.ElapsedMilliseconds;
	}

	/// <summary>
	/// A native buffer that must be released with free.
	/// </summary>
	internal unsafe static void* malloc(uint size)
	{
		return Marshal.AllocHGlobal((int)size).ToPointer();
	}

	internal unsafe static void free(void* buffer)
	{
		Marshal.FreeHGlobal((IntPtr)buffer);
	}

	/// <summary>
	/// Reads the performance-counter frequency that AdvSleep counts with.
	/// </summary>
	internal unsafe static void GetCpuSpeed()
	{
		_LARGE_INTEGER frequency;
		if (MyQueryPerformanceFrequency(&frequency) != 0)
		{
			m_TicksPerMs = frequency.QuadPart / 1000;
		}
	}

	/// <summary>
	/// Waits time + AddMore milliseconds on the performance counter, more precisely than Sleep.
	/// GetCpuSpeed must have been called first; until then it falls back to Sleep.
	/// </summary>
	internal unsafe static void AdvSleep(uint time, int AddMore)
	{
		_LARGE_INTEGER start;
		_LARGE_INTEGER now;
		long wait = (long)time + AddMore;
		if (wait <= 0)
		{
			return;
		}
		if (m_TicksPerMs == 0 || MyQueryPerformanceCounter(&start) == 0)
		{
			Sleep((int)wait);
			return;
		}
		do
		{
			MyQueryPerformanceCounter(&now);
		}
		while (now.QuadPart - start.QuadPart < wait * m_TicksPerMs);
	}

	[DllImport("Kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern void* MyCreateFile(char* lpFileName, uint dwDesiredAccess, uint dwShareMode, void* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void* hTemplateFile);

	/// <summary>
	/// A HID handle gives one whole input report a call; the buffer must hold InputReportByteLength.
	/// </summary>
	[DllImport("Kernel32.dll", EntryPoint = "ReadFile", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int MyReadFile(void* hFile, void* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, void* lpOverlapped);

	[DllImport("Kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
	public unsafe static extern int MyCloseHandle(void* hObject);
}

/// <summary>
/// The Win32 types that Module1's imports name, laid out as Windows defines them.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public fixed byte Data4[8];
}

[StructLayout(LayoutKind.Sequential)]
internal struct _SP_DEVINFO_DATA
{
	public uint cbSize;
	public _GUID ClassGuid;
	public uint DevInst;
	public UIntPtr Reserved;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _SP_DEVICE_INTERFACE_DATA
{
	public uint cbSize;
	public _GUID InterfaceClassGuid;
	public uint Flags;
	public UIntPtr Reserved;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SP_DEVICE_INTERFACE_DETAIL_DATA_W
{
	public uint cbSize;
	public fixed char DevicePath[1];
}

internal struct HWND__
{
	public int unused;
}

internal struct HKEY__
{
	public int unused;
}

internal struct HRAWINPUT__
{
	public int unused;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagRAWINPUTDEVICE
{
	public ushort usUsagePage;
	public ushort usUsage;
	public uint dwFlags;
	public HWND__* hwndTarget;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _LARGE_INTEGER
{
	public long QuadPart;
}

namespace b
{
	internal class Progress
	{
		/// <summary>
		/// The state that Module1's progress fields hold; nothing sets them yet.
		/// </summary>
		internal enum State
		{
			Idle
		}
	}
}
