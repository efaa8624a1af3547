/*
 * Declares the Windows calls, flags, message struct and IClassFactory interface that a COM local
 * server uses. With them a server can register its factory under LOCAL_SERVER, keep the cookie for
 * CoRevokeClassObject, and pump messages until WM_QUIT is posted to its thread id. ComHelper
 * points the class's registry entry at the assembly so COM starts it as a process.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LORREVEX.Framework.ComServer
{
	// The Windows functions of a COM local server, declared as Windows has them.

	[Flags]
	public enum CLSCTX : uint
	{
		INPROC_SERVER = 0x1,
		INPROC_HANDLER = 0x2,
		LOCAL_SERVER = 0x4,
		REMOTE_SERVER = 0x10
	}

	/// <summary>
	/// Values combine bitwise, except SINGLEUSE, which is 0 and so only means that no other bit is
	/// set.
	/// </summary>
	[Flags]
	public enum REGCLS : uint
	{
		SINGLEUSE = 0,
		MULTIPLEUSE = 1,
		MULTI_SEPARATE = 2,
		SUSPENDED = 4,
		SURROGATE = 8
	}

	public static class ComNative
	{
		[DllImport("ole32.dll")]
		public static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk, CLSCTX dwClsContext, REGCLS flags, out uint lpdwRegister);

		[DllImport("ole32.dll")]
		public static extern int CoResumeClassObjects();

		[DllImport("ole32.dll")]
		public static extern int CoRevokeClassObject(uint dwRegister);
	}

	/// <summary>
	/// Sequential layout in the field order of the Win32 MSG structure, so that GetMessage fills it
	/// correctly; reordering the fields breaks that.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Msg
	{
		public IntPtr hWnd;
		public uint message;
		public UIntPtr wParam;
		public IntPtr lParam;
		public uint time;
		public int ptX;
		public int ptY;
	}

	public static class NativeMethod
	{
		public const uint WM_QUIT = 0x0012;
		public const string IID_IUNKNOWN = "00000000-0000-0000-C000-000000000046";
		public const string IID_IDISPATCH = "00020400-0000-0000-C000-000000000046";
		/// <summary>
		/// unchecked is needed because 0x80004002 exceeds int.MaxValue, so the HRESULT is stored as
		/// a negative int.
		/// </summary>
		public const int E_NOINTERFACE = unchecked((int)0x80004002);

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentThreadId();

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetMessage(out Msg lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool TranslateMessage(ref Msg lpMsg);

		[DllImport("user32.dll")]
		public static extern IntPtr DispatchMessage(ref Msg lpMsg);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostThreadMessage(uint idThread, uint msg, UIntPtr wParam, IntPtr lParam);
	}

	/// <summary>
	/// The vtable follows IUnknown's three methods, so CreateInstance and LockServer must keep this
	/// order; PreserveSig returns their HRESULT instead of throwing.
	/// </summary>
	[ComImport, ComVisible(false), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000001-0000-0000-C000-000000000046")]
	public interface IClassFactory
	{
		[PreserveSig]
		int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

		[PreserveSig]
		int LockServer(bool fLock);
	}

	/// <summary>
	/// Turns a class registered as in-process into a local server: LocalServer32 names the
	/// program, which COM starts with -Embedding.
	/// </summary>
	public static class ComHelper
	{
		public static void RegasmRegisterLocalServer(Type t)
		{
			using (RegistryKey classKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + t.GUID + "}"))
			{
				// false makes a missing InprocServer32 key no error, so registering twice works.
				classKey.DeleteSubKeyTree("InprocServer32", false);
				using (RegistryKey serverKey = classKey.CreateSubKey("LocalServer32"))
				{
					serverKey.SetValue(string.Empty, t.Assembly.Location);
				}
			}
		}

		public static void RegasmUnregisterLocalServer(Type t)
		{
			using (RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + t.GUID + "}", true))
			{
				if (classKey != null) classKey.DeleteSubKeyTree("LocalServer32", false);
			}
		}
	}
}
