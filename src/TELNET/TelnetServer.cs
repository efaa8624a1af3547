/*
 * Runs the program as an out-of-process COM local server. TelnetComServer.Run registers a class
 * factory, pumps messages until WM_QUIT, then revokes the factory and closes the program. Each
 * TelnetComServerInterface made by the factory raises a shared lock count through its
 * ReferenceCountedObject base and lowers it in its finalizer, and the count reaching zero posts
 * WM_QUIT. All clients share one static TelnetInterface, created by whichever of Init, InitEx or
 * the TelnetInterface getter runs first.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using LORREVEX.Framework.ComServer;
using LORREVEX.Framework.Interface;
using LORREVEX;

namespace LORREVEX.TELNET {
    #region COM-server interface

    #region .NET interface

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(TelnetComServerInterface.ClassId)]
    public class TelnetComServerInterface : ReferenceCountedObject, ITelnetComServerInterface {
        /// <summary>
        /// CLSID given to the Guid attribute and to CoRegisterClassObject; the class factory also
        /// accepts it as a requested interface id.
        /// </summary>
        internal const string ClassId = "70691aa7-2358-4f44-b911-8a8a21efdef9";
        internal const string InterfaceId = "5ee8894f-c55e-4ac0-bc35-ca9896b88a11";

        /// <summary>
        /// ComRegisterFunction makes COM registration call this, which hands the type to ComHelper.
        /// Errors are printed and then rethrown so that registration still fails, and Unregister
        /// mirrors this handling.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        public static void Register(Type t) {
            try {
                ComHelper.RegasmRegisterLocalServer(t);
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        public static void Unregister(Type t) {
            try {
                ComHelper.RegasmUnregisterLocalServer(t);
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Starts the program on first access with closing, hiding, the taskbar entry and the tool
        /// window off and the splash screen on. If an initializer already ran, its settings stay,
        /// because Init does nothing once the shared interface exists.
        /// </summary>
        public TelnetInterface TelnetInterface {
            get {
                Init(false, false, false, false, false, true, string.Empty, string.Empty);
                return TelnetComServer.TelnetInterface;
            }
        }

        /// <summary>
        /// Unlike the TelnetInterface getter, this starts nothing, so it returns null until an
        /// initializer has run.
        /// </summary>
        public LORREVEX.Framework.Interface.Interface Interface {
            get {
                return TelnetComServer.TelnetInterface;
            }
        }

        /// <summary>
        /// Works like Init but adds window-position, topmost, test manager, hardware and host
        /// system settings, and hardwareDisabled is inverted into HardwareActive. Only the first
        /// initializing call from any client has any effect.
        /// </summary>
        public void InitEx(bool canClose, bool hideOnExit, bool showInTaskBar, bool toolWindow, bool hideOnStartup, bool showSplashScreen, string setup, string instance, bool keepWindowPositions, bool topMost, bool testManagerPresent, bool hardwareDisabled, string hostSystem, string sres2, string sres3) {
            if (TelnetComServer.TelnetInterface == null) {
                TelnetProgram program = new TelnetProgram();
                program.CanClose = canClose;
                program.HideOnExit = hideOnExit;
                program.ShowInTaskBar = showInTaskBar;
                program.ToolWindow = toolWindow;
                program.ShowSplashScreen = showSplashScreen;
                program.HideOnStartup = hideOnStartup;
                program.StartUpSetup = setup;
                program.Instance = instance;
                program.TopMost = topMost;
                program.KeepWindowPositions = keepWindowPositions;
                program.TestManagerPresent = testManagerPresent;
                program.HardwareActive = !hardwareDisabled;
                program.HostSystem = hostSystem;
                TelnetComServer.TelnetInterface = new TelnetInterface(program.ThreadedMainLoop());
            }
        }

        public void Init(bool canClose, bool hideOnExit, bool showInTaskBar, bool toolWindow, bool hideOnStartup, bool showSplashScreen, string setup, string instance) {
            if (TelnetComServer.TelnetInterface == null) {
                TelnetProgram program = new TelnetProgram();
                program.CanClose = canClose;
                program.HideOnExit = hideOnExit;
                program.ShowInTaskBar = showInTaskBar;
                program.ToolWindow = toolWindow;
                program.ShowSplashScreen = showSplashScreen;
                program.HideOnStartup = hideOnStartup;
                program.StartUpSetup = setup;
                program.Instance = instance;
                TelnetComServer.TelnetInterface = new TelnetInterface(program.ThreadedMainLoop());
            }
        }

        /// <summary>
        /// Posting WM_QUIT ends RunMessageLoop, which shuts the server down for every connected
        /// client and not only for the caller.
        /// </summary>
        public void Close() {
            if (TelnetComServer.TelnetInterface != null)
                TelnetComServer.TelnetInterface.Close();
            NativeMethod.PostThreadMessage(TelnetComServer.NMainThreadID, NativeMethod.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
        }
    #endregion
    }
    #endregion

    internal sealed class TelnetComServer {
        private static readonly TelnetComServer instance = new TelnetComServer();
        public static TelnetComServer Instance {
            get {
                return instance;
            }
        }

        public static TelnetInterface TelnetInterface;

        private readonly object syncRoot = new object();
        private bool bRunning;
        public static uint NMainThreadID;
        private int nLockCnt;
        private System.Threading.Timer gcTimer;
        private uint cookieSimpleObj;

        private static void GarbageCollect(object stateInfo) {
            GC.Collect();
        }

        private void PreMessageLoop() {
            Guid g = new Guid(TelnetComServerInterface.ClassId);
            // Registered for multiple use, so every client shares this server and its program, and
            // suspended so no client is served before CoResumeClassObjects makes every class
            // available together.
            int result = ComNative.CoRegisterClassObject(ref g, new TelnetComServerClassFactory(), CLSCTX.LOCAL_SERVER, REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED, out cookieSimpleObj);
            if (result != 0)
                throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + result.ToString("X"));

            // Revokes the class object registered above so that a failed start leaves nothing
            // registered.
            result = ComNative.CoResumeClassObjects();
            if (result != 0) {
                if (cookieSimpleObj != 0)
                    ComNative.CoRevokeClassObject(cookieSimpleObj);
                throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + result.ToString("X"));
            }

            // Read on the thread that then runs the message loop, so the WM_QUIT that Close and
            // Unlock post reaches that loop.
            NMainThreadID = NativeMethod.GetCurrentThreadId();

            // Finalizers only run after a collection, so these collections let released client
            // objects reach Unlock and let the lock count fall to zero.
            gcTimer = new System.Threading.Timer(
                new System.Threading.TimerCallback(GarbageCollect),
                null, 1000, 1000);	//periodically call GC to time out idle COM references
        }

        private static void RunMessageLoop() {
            Msg msg;
            while (NativeMethod.GetMessage(out msg, IntPtr.Zero, 0, 0)) {
                NativeMethod.TranslateMessage(ref msg);
                NativeMethod.DispatchMessage(ref msg);
            }
        }

        /// <summary>
        /// Revokes the factory first so no new client connects during shutdown. The empty catch
        /// absorbs any failure of Close, including a null TelnetInterface when no client ever
        /// initialized the program.
        /// </summary>
        private void PostMessageLoop() {
            if (cookieSimpleObj != 0)
                ComNative.CoRevokeClassObject(cookieSimpleObj);

            try {
                TelnetInterface.Close();
            } catch { }

            if (gcTimer != null)
                gcTimer.Dispose();

            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// A second concurrent call returns at once while bRunning is set. PostMessageLoop runs
        /// whenever the loop was entered, even if the loop throws, but it does not run if
        /// PreMessageLoop fails.
        /// </summary>
        public void Run() {
            lock (syncRoot) {
                if (bRunning)
                    return;

                bRunning = true;
            }

            try {
                PreMessageLoop();
                try {
                    RunMessageLoop();
                } finally {
                    PostMessageLoop();
                }
            } finally {
                bRunning = false;
            }
        }

        public int Lock() {
            return System.Threading.Interlocked.Increment(ref nLockCnt);
        }

        /// <summary>
        /// For example, two live objects give a count of 2: the first finalizer leaves 1, and the
        /// second reaches 0, posts WM_QUIT and ends the server.
        /// </summary>
        public int Unlock() {
            int nLocks = System.Threading.Interlocked.Decrement(ref nLockCnt);
            if (nLocks == 0)
                NativeMethod.PostThreadMessage(NMainThreadID, NativeMethod.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);

            return nLocks;
        }

        public int GetLockCount() {
            return nLockCnt;
        }
    }

    internal class TelnetComServerClassFactory : IClassFactory {
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        /// <summary>
        /// Each call makes a new object, which raises the lock count, and returns its
        /// ITelnetComServerInterface pointer. A request for aggregation or for any other interface
        /// id fails by a thrown HRESULT.
        /// </summary>
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject) {
            ppvObject = IntPtr.Zero;

            if (pUnkOuter != IntPtr.Zero)
                Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);

            if (riid == new Guid(TelnetComServerInterface.ClassId) || riid == new Guid(NativeMethod.IID_IDISPATCH) || riid == new Guid(NativeMethod.IID_IUNKNOWN)) {
                ppvObject = Marshal.GetComInterfaceForObject(new TelnetComServerInterface(), typeof(ITelnetComServerInterface));
            } else
                Marshal.ThrowExceptionForHR(NativeMethod.E_NOINTERFACE);
            return 0;
        }

        /// <summary>
        /// Returns success without touching the lock count, which only ReferenceCountedObject
        /// instances change.
        /// </summary>
        public int LockServer(bool fLock) {
            return 0;
        }
    }

    #region Utility classes
    [ComVisible(false)]
    public class ReferenceCountedObject {
        public ReferenceCountedObject() {
            TelnetComServer.Instance.Lock();
        }

        ~ReferenceCountedObject() {
            TelnetComServer.Instance.Unlock();
        }
    }
    #endregion
}
