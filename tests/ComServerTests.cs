using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using LORREVEX.Framework.ComServer;
using LORREVEX.TELNET;
using Microsoft.Win32;
using Xunit;

namespace LORREVEX.Tests {
	/// <summary>
	/// The tests play the COM client: they start Telnet.exe's -Embedding server in this process
	/// and get its class factory from the stand-in of the COM runtime.
	/// </summary>
	public class ComServerTests {
		[DllImport("libcomruntime.so")]
		static extern int CoGetClassObject(ref Guid clsid, CLSCTX context, IntPtr serverInfo, ref Guid iid, out IntPtr classObject);

		static Guid classId = typeof(TelnetComServerInterface).GUID, factoryId = typeof(IClassFactory).GUID;

		static Thread StartServer(out IClassFactory factory) {
			var thread = new Thread(() => Telnet.Main(new[] { "-Embedding" }));
			thread.IsBackground = true;
			thread.Start();
			IntPtr pointer = IntPtr.Zero;
			Wait.Until(() => CoGetClassObject(ref classId, CLSCTX.LOCAL_SERVER, IntPtr.Zero, ref factoryId, out pointer) == 0, "the class factory");
			factory = (IClassFactory)Marshal.GetObjectForIUnknown(pointer);
			return thread;
		}

		/// <summary>
		/// Makes a server object and drops it, in a method of its own so that no reference to it
		/// stays on the caller's stack. (Mono's COM wrapper keeps an object alive after its last
		/// Release, so the object is made here without one.)
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void CreateAndRelease() {
			new TelnetComServerInterface();
		}

		/// <summary>
		/// One server runs at a time and the program it serves stays for the process, so the
		/// server's whole life is one test: first one that ends when its last object is released,
		/// then one that serves a program until Close.
		/// </summary>
		[Fact]
		public void EmbeddingServesOneProgramUntilCloseOrTheLastRelease() {
			IClassFactory factory;
			Thread thread = StartServer(out factory);
			Guid other = Guid.NewGuid();
			IntPtr pointer;
			Assert.Throws<InvalidCastException>(() => factory.CreateInstance(IntPtr.Zero, ref other, out pointer));
			CreateAndRelease();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.True(thread.Join(10000));

			using (var server = new TestTelnetServer("$ ")) {
				thread = StartServer(out factory);
				Guid unknown = new Guid(NativeMethod.IID_IUNKNOWN);
				Assert.Equal(0, factory.CreateInstance(IntPtr.Zero, ref unknown, out pointer));
				var com = (ITelnetComServerInterface)Marshal.GetObjectForIUnknown(pointer);
				Assert.Null(com.Interface);

				com.Init(true, false, true, false, true, false, string.Empty, "comserver");
				var telnet = (TelnetInterface)com.Interface;
				com.InitEx(true, false, true, false, true, false, string.Empty, "other", false, false, false, false, "host", string.Empty, string.Empty);
				Assert.Same(telnet, com.TelnetInterface);
				Assert.Equal("comserver", telnet.MainForm.Program.Instance);
				// A second client gets the same class factory, so it drives the same program.
				Assert.Equal(0, CoGetClassObject(ref classId, CLSCTX.LOCAL_SERVER, IntPtr.Zero, ref factoryId, out pointer));

				telnet.SetHostName(server.HostName);
				telnet.OpenSession();
				telnet.Send("ls");
				server.WaitFor("ls\r\n");
				Wait.Until(() => telnet.CheckHistoryEnd("$"), "the prompt");

				com.Close();
				Assert.True(thread.Join(10000));
				Assert.True(telnet.MainForm.IsDisposed);
			}
		}

		[Fact]
		public void RegisterAndUnregisterTheComClasses() {
			string classKey = @"CLSID\{" + typeof(TelnetComServerInterface).GUID + "}";
			Telnet.Main(new[] { "-r" });
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(classKey)) {
				Assert.Equal(typeof(TelnetComServerInterface).FullName, key.GetValue(string.Empty));
				Assert.Null(key.OpenSubKey("InprocServer32"));
				Assert.Equal(typeof(Telnet).Assembly.Location, key.OpenSubKey("LocalServer32").GetValue(string.Empty));
			}
			Telnet.Main(new[] { "-U" });
			Assert.Null(Registry.ClassesRoot.OpenSubKey(classKey));
		}
	}
}
