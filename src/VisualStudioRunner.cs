/*
 * Starts devenv.exe with its activity log written to ActivityLog.xml in the app data folder, and
 * drives a toolbox reload in the new instance. A helper STA thread polls the COM running object
 * table until that process registers its DTE, asks the toolbox service for a tab, and then quits
 * the IDE. With the debugger option, the process is launched under an MDbg engine loaded from
 * embedded assembly bytes and driven entirely through reflection. Each stop is inspected, and
 * exceptions whose call stack passes through ToolboxControlsInstaller are written with
 * Logger.AppendVisualStudioLogException. RunVisualStudioWithLog blocks until the IDE exits and
 * returns false if anything failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Reflection;

namespace ToolboxAnalyzer {
    public class VisualStudioRunner : IVisualStudioRunner {
        /// <summary>
        /// Full path of ActivityLog.xml in the app data folder, passed to devenv through /log.
        /// </summary>
        string vsLogPath;
        IGUInterface guInterface;
        /// <summary>
        /// The debugger assembly, loaded on the first debugger run and reused by later calls on
        /// this runner.
        /// </summary>
        Assembly mdbgAssembly;

        /// <summary>
        /// Running object table name of a DTE: version 17.0 and process 4321 give
        /// !VisualStudio.DTE.17.0:4321, and an empty id gives the prefix shared by every instance
        /// of that version.
        /// </summary>
        const string dteNameFormat = "!VisualStudio.DTE.{0}:{1}";
        static readonly uint S_OK = 0;
        [DllImport("ole32.dll")]
        static extern uint GetRunningObjectTable(uint res, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable ROT);
        [DllImport("ole32.dll")]
        static extern uint CreateBindCtx(uint res, out System.Runtime.InteropServices.ComTypes.IBindCtx ctx);

        public VisualStudioRunner(IGUInterface gUIInterface) {
            guInterface = gUIInterface;
            vsLogPath = Path.Combine(Helper.GetAppDataFolderPath(), Path.ChangeExtension(ToolboxAnalyzerConsts.VsLogFileName, "xml"));
        }

        void AddToUserLog(string message) {
            guInterface.AddToUserLog(message);
        }
        void AddToInternalLog(string message) {
            guInterface.AddToInternalLog(message);
        }
        public bool RunVisualStudioWithLog(string devenvPath, bool runWithDebugger, VsVersion vsVersion) {

            bool visualStudioError = false;
            try {
                AddToUserLog("Starting Visual Studio...");
                AddToInternalLog(string.Format("Starting Visual Studio {0}", vsVersion));

                AddToUserLog("Please wait a few minutes...");
                // The log path is quoted so that a path with spaces stays one argument.
                string arguments = string.Format("/ResetSkipPkgs /log \"{0}\"", vsLogPath);
                if(!runWithDebugger) {
                    // Without the debugger nothing sets visualStudioError, so this path returns
                    // true unless starting the process throws into the outer catch.
                    RunVsWithoutDebugger(devenvPath, arguments, vsVersion);
                    return !visualStudioError;
                }
                if(mdbgAssembly == null) {
                    mdbgAssembly = GetMbdg(vsVersion);
                }
                // Every debugger type is reached through reflection on the loaded assembly, so a
                // missing member shows up only at run time, as an exception caught below.
                var mdbgEngine = mdbgAssembly.CreateInstance("Microsoft.Samples.Debugging.MdbgEngine.MDbgEngine");
                var options = mdbgEngine.GetType().GetProperty("Options").GetValue(mdbgEngine, null);
                // The engine stops on every exception, handled or not, so the loop below sees each
                // one.
                options.GetType().GetProperty("CreateProcessWithNewConsole").SetValue(options, true, null);
                options.GetType().GetProperty("StopOnException").SetValue(options, true, null);
                options.GetType().GetProperty("StopOnUnhandledException").SetValue(options, true, null);
                AddToInternalLog("Starting debugging the Visual Studio process...");
                var debugProcess = mdbgEngine.GetType().GetMethod("CreateProcess").Invoke(
                    mdbgEngine,
                    new object[] {
                        devenvPath, arguments, 2,null}
                    );
                var processObj = debugProcess.GetType().GetProperty("CorProcess").GetValue(debugProcess, null);
                int id = (int)processObj.GetType().GetProperty("Id").GetValue(processObj, null);
                var p = Process.GetProcessById(id);
                // The DTE thread starts once the process id is known and runs alongside the debug
                // loop below.
                RunToolboxDTEAsync(id, vsVersion);
                // Each pass resumes the process with Go and blocks on the returned handle until
                // the next stop; the loop ends once the process is no longer alive.
                while((bool)debugProcess.GetType().GetProperty("IsAlive").GetValue(debugProcess, null)) {
                    WaitHandle waitHandle = null;
                    try {
                        waitHandle = (WaitHandle)debugProcess.GetType().GetMethod("Go").Invoke(debugProcess, null);
                    } catch(Exception ex) {
                        visualStudioError = true;
                        try {
                            AddToInternalLog("Kill the debug process");
                            ((WaitHandle)debugProcess.GetType().GetMethod("Kill").Invoke(debugProcess, null)).WaitOne();
                            AddToInternalLog("The process has been successfully killed");
                        } catch(Exception e) {
                            AddToInternalLog("Process releasing failed");
                            AddToInternalLog(e.ToString());
                        }
                        mdbgEngine = null;
                        debugProcess = null;
                        processObj = null;
                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();
                        p.Kill();
                        AddToUserLog("Error Visual Studio has failed to start");
                        AddToInternalLog(ex.ToString());
                        return !visualStudioError;
                    }
                    waitHandle.WaitOne();

                    object stopReason = debugProcess.GetType().GetProperty("StopReason").GetValue(debugProcess, null);
                    // A stop with no reason is simply resumed.
                    if(stopReason == null) {
                        continue;
                    }

                    // Any error while inspecting a stop marks the run as failed but does not end
                    // the loop.
                    try {
                        var threads = debugProcess.GetType().GetProperty("Threads").GetValue(debugProcess, null);
                        object activeThread = null;
                        try {
                            activeThread = threads.GetType().GetProperty("Active").GetValue(threads, null);
                        } catch {
                            // Stops without an active thread or a current frame are skipped.
                            continue;
                        }
                        var exception = activeThread.GetType().GetProperty("CurrentException").GetValue(activeThread, null);
                        object currentFrame;
                        try {
                            currentFrame = activeThread.GetType().GetProperty("CurrentFrame").GetValue(activeThread, null);
                        } catch {
                            continue;
                        }
                        bool xmlException = false;
                        string exceptionName;
                        try {
                            // This catch is also reached when the thread has no current exception:
                            // the null makes GetType throw, and the name becomes N/A.
                            exceptionName = (string)exception.GetType().GetProperty("TypeName").GetValue(exception, null);
                        } catch {
                            exceptionName = "N/A";
                        }
                        // Stops for BadImageFormatException are resumed without logging.
                        if(exceptionName.IndexOf("System.BadImageFormatException") >= 0) {
                            continue;
                        }
                        StringBuilder fullStack = new StringBuilder();
                        fullStack.AppendLine("Callstack:");
                        foreach(var f in (System.Collections.IEnumerable)activeThread.GetType().GetProperty("Frames").GetValue(activeThread, null)) {
                            if(f == null)
                                continue;
                            fullStack.Append("\t");
                            string frameString;
                            try {
                                // Frames are printed with the "v" format where that overload
                                // exists, falling back to plain ToString; any frame that mentions
                                // ToolboxControlsInstaller marks the exception for logging.
                                frameString = (string)f.GetType().GetMethod("ToString", new Type[] { typeof(string) }).Invoke(f, new object[] { "v" });
                                if(frameString.IndexOf("ToolboxControlsInstaller", StringComparison.InvariantCultureIgnoreCase) > -1) {
                                    xmlException = true;
                                }
                            } catch {
                                frameString = f.ToString();
                            }
                            fullStack.AppendLine(frameString);
                        }
                        // Only exceptions with such a frame are logged; the header call passes
                        // true and the two detail calls pass false.
                        if(xmlException) {
                            object eventType;
                            try {
                                eventType = stopReason.GetType().GetProperty("EventType").GetValue(stopReason, null);
                            } catch {
                                eventType = "N/A";
                            }
                            var funcObj = currentFrame.GetType().GetProperty("Function").GetValue(currentFrame, null);
                            string functionName = (string)funcObj.GetType().GetProperty("FullName").GetValue(funcObj, null);
                            string fullExceptionString = (string)exception.GetType().GetMethod("GetStringValue", new Type[] { typeof(bool) }).Invoke(exception, new object[] { true });
                            Logger.AppendVisualStudioLogException(string.Format("Exception is thrown: {0} ({1})  at function {2}", exceptionName, eventType, functionName), true);
                            Logger.AppendVisualStudioLogException(string.Format("Exception: {0}", fullExceptionString), false);
                            Logger.AppendVisualStudioLogException(fullStack.ToString(), false);
                        }
                    } catch(Exception ex) {
                        AddToInternalLog(string.Format("Error: \r\n{0}", ex.ToString()));
                        visualStudioError = true;
                    }
                }
            }
            catch(Exception ex) {
                visualStudioError = true;
                AddToInternalLog(string.Format("Error: Visual Studio has failed to start:\r\n{0}", ex.ToString()));
                try {
                    AddToUserLog("Error Visual Studio has failed to start");
                } catch { }
            }
            return !visualStudioError;
        }

        private void RunVsWithoutDebugger(string devenvPath, string startArguments, VsVersion vsVersion) {
            AddToInternalLog("The debugger has been disabled.");
            Process p = new Process();
            p.StartInfo.Arguments = startArguments;
            p.StartInfo.FileName = devenvPath;
            p.Start();
            RunToolboxDTEAsync(p.Id, vsVersion);
            p.WaitForExit();
        }

        /// <summary>
        /// v2008 gets the MdbgCore_v2 resource and every other edition gets MdbgCore_v4; both are
        /// loaded from bytes, not from a file.
        /// </summary>
        Assembly GetMbdg(VsVersion vsVersion) {
            if(vsVersion == VsVersion.v2008) {
                return Assembly.Load(ToolboxAnalyzer.Properties.Resources.MdbgCore_v2);
            }
            return Assembly.Load(ToolboxAnalyzer.Properties.Resources.MdbgCore_v4);
        }

        string GetDteName(string vsVersionString, string id) {
            return string.Format(dteNameFormat, vsVersionString, id);
        }

        /// <summary>
        /// Polls once a second while the process runs. If the environment exits without
        /// registering its DTE (a crash), this gives up and returns null.
        /// </summary>
        EnvDTE.DTE GetCurrentDTE(Process p, string vsVersionString) {
            string dteName = GetDteName(vsVersionString, p.Id.ToString());
            while(!p.HasExited) {
                // The wait comes before each scan, so even a DTE that is already registered is
                // found only after the first second.
                Thread.Sleep(1000);
                var dtes = GetCurrentDTE(vsVersionString);
                foreach(var key in dtes.Keys) {
                    // The whole name, process id included, must match, so other running
                    // instances of the same edition are ignored.
                    if(string.Equals(key, dteName, StringComparison.InvariantCultureIgnoreCase) && dtes[key] != null) {
                        return dtes[key];
                    }
                }
            }
            return null;
        }

        Dictionary<string, EnvDTE.DTE> GetCurrentDTE(string vsVersionString) {
            var dict = new Dictionary<string, EnvDTE.DTE>();
            // An empty id yields the version prefix, so every DTE of that version passes the
            // substring test below.
            var dteName = GetDteName(vsVersionString, string.Empty);
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable runningObjectTable;
            if(GetRunningObjectTable(0, out runningObjectTable) == S_OK) {
                System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnumerator;
                runningObjectTable.EnumRunning(out monikerEnumerator);
                if(monikerEnumerator != null) {
                    monikerEnumerator.Reset();
                    var monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                    IntPtr fetched = IntPtr.Zero;
                    // Next returns 0 as long as it fetched a moniker; passing IntPtr.Zero for the
                    // count is allowed when only one item is requested.
                    while(monikerEnumerator.Next(1, monikers, fetched) == 0) {
                        string name;
                        System.Runtime.InteropServices.ComTypes.IBindCtx context;
                        CreateBindCtx(0, out context);
                        try {
                            // Monikers whose display name cannot be read are skipped.
                            monikers[0].GetDisplayName(context, null, out name);
                        } catch {
                            continue;
                        }
                        if(name.IndexOf(dteName, StringComparison.InvariantCultureIgnoreCase) != -1) {
                            object _dte;
                            runningObjectTable.GetObject(monikers[0], out _dte);
                            // Keyed by full display name, so each process appears once, and a
                            // later entry with the same name replaces an earlier one.
                            dict[name] = (EnvDTE.DTE)_dte;
                        }
                    }
                }
            }
            return dict;
        }

        private void RunToolboxDTEAsync(int id, VsVersion vsVersion) {
            // Runs on its own thread so the caller can keep waiting on or debugging the process;
            // the process id arrives through Start.
            Thread action = new Thread((obj) => {
                try {
                    AddToInternalLog("Trying to attach to DTE");
                    MessageFilter.Register();
                    var id2 = (int)obj;
                    var p = Process.GetProcessById(id2);
                    // Returns null if the process exits first; the calls that follow then throw,
                    // and the catch logs the failure.
                    var dte = GetCurrentDTE(p, ToolboxAnalyzerConsts.VsVersionsString[vsVersion]);
                    var serviceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(dte as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
                    var toolbox = serviceProvider.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsToolbox)) as Microsoft.VisualStudio.Shell.Interop.IVsToolbox;
                    AddToInternalLog("Reloading the VS toolbox...");
                    AddToUserLog("Visual Studio is reloading the toolbox...");
                    string tabName;
                    // The tab name is not used; the call only makes the toolbox service answer
                    // before the IDE is closed.
                    toolbox.GetTab(out tabName);
                    AddToInternalLog("The toolbox has been updated");
                    dte.Quit();
                } catch(Exception ex) {
                    Logger.AddToInternalLog(string.Format("Dte thread failed: {0}", ex.ToString()));
                } finally {
                    MessageFilter.Revoke();
                }
            });
            // The apartment state must be set before Start; the COM calls and MessageFilter run on
            // this STA thread.
            action.SetApartmentState(ApartmentState.STA);
            action.Start(id);
        }

        public void UpdateConfiguration(string devenvPath, out bool hasPrivelegesProblem) {
            // Delegates to Helper, which sets hasPrivelegesProblem.
            Helper.UpdateConfiguration(devenvPath, out hasPrivelegesProblem);
        }
    }
}
