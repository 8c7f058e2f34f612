/*
 * Keeps a list of the serial (COM) port descriptions on this machine current and announces
 * changes. The constructor takes a first snapshot, then starts two WMI event watchers for USB
 * devices being plugged in and removed. Both watchers call OnUsbConnected, which runs
 * check_com_ports. That method queries the ports again and compares the new list with the
 * snapshot. It shows a tray balloon for each port added or removed, raises SerialChange once if
 * anything changed, and replaces the snapshot. Call StopWatching to end the WMI subscriptions.
 */
using System.Management;
using System.Collections.Generic;
using System;


namespace SerialNotifier {
    class SerialNotify {

        //external interface
        public List<string> com_data;

        /// <summary>
        /// Watchers for USB device creation and deletion events; they stay null if setting them up
        /// failed.
        /// </summary>
        private ManagementEventWatcher watcher1;
        private ManagementEventWatcher watcher2;
        private System.Windows.Forms.NotifyIcon nIcon;

        public event EventHandler SerialChange;

        /// <summary>
        /// The delegate is copied to a local first, so a subscriber removing itself between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        private void OnSerialChange() {
            EventHandler handler = SerialChange;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The given NotifyIcon may be null; check_com_ports then updates the snapshot and raises
        /// SerialChange without showing balloons.
        /// </summary>
        public SerialNotify(System.Windows.Forms.NotifyIcon SerialNotifyIcon) {
            WqlEventQuery query;
            ManagementScope scope;

            nIcon = SerialNotifyIcon;

            //init com_data
            com_data = new List<string>();
            com_data.Clear();

            // This query is outside the try below, so a WMI connection failure here is thrown out
            // of the constructor.
            foreach (COMPortInfo item in COMPortInfo.GetCOMPortsInfo()) {
                com_data.Add(item.Description);
            }

            // Bind to local machine
            scope = new ManagementScope(@"root\CIMV2");
            // Turns on the privileges the caller's token holds for this WMI connection.
            scope.Options.EnablePrivileges = true; //sets required privilege

            // Any failure while building or starting the watchers is swallowed, leaving one or
            // both watchers null with no notice, which is why StopWatching checks each for null.
            try {
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                // WMI has no native events for this class, so it polls for new instances once
                // every second; an arrival or removal can therefore be reported up to about a
                // second late.
                query.WithinInterval = new TimeSpan(0, 0, 1);
                // This matches any USB device, not only serial adapters, so the handler re-reads
                // the port list and decides for itself whether COM ports changed.
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice' ";
                watcher1 = new ManagementEventWatcher(scope, query);
                // register async. event handler
                watcher1.EventArrived += new
                    EventArrivedEventHandler(OnUsbConnected);
                watcher1.Start();

                // Create another event for device removal
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                query.WithinInterval = new TimeSpan(0, 0, 1);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice' ";
                watcher2 = new ManagementEventWatcher(scope,
                    query);
                // register async. event handler
                watcher2.EventArrived += new
                    EventArrivedEventHandler(OnUsbConnected);
                // Creation and deletion events share one handler, because a full re-scan handles
                // both cases.
                watcher2.Start();

            } catch {
            }
        }
        /// <summary>
        /// Runs when a watcher reports an event, and re-scans only when the event carries a
        /// TargetInstance.
        /// </summary>
        protected virtual void OnUsbConnected(object Sender,
            EventArrivedEventArgs Arguments) {
            // Recheck the ports only if the event carries a target instance
            PropertyData d =
                Arguments.NewEvent.Properties["TargetInstance"];
            if ((d != null) && (d.Value != null)) {
                check_com_ports();
            }
        }

        /// <summary>
        /// Stops both subscriptions; it is safe to call even when setup failed and the watchers are
        /// null.
        /// </summary>
        public void StopWatching() {
            if(watcher1 != null) watcher1.Stop();
            if(watcher2 != null) watcher2.Stop();
        }
        /// <summary>
        /// Port descriptions are compared as whole strings with List.Contains, so two ports with an
        /// identical caption count as one. If a port is added and another removed in one scan, the
        /// balloon ends up showing the last item handled, but SerialChange is raised only once.
        /// </summary>
        private void check_com_ports() {
            List<string> new_data = new List<string>();
            new_data.Clear();

            foreach (COMPortInfo item in COMPortInfo.GetCOMPortsInfo()) {
                new_data.Add(item.Description);
            }

            bool change_flag = false;
            foreach(string item in new_data) {
                if(!com_data.Contains(item)) {
                    change_flag = true;
                    if(nIcon != null) {
                        nIcon.BalloonTipText = item;
                        nIcon.BalloonTipTitle = "Comm Port Added";
                        nIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                        nIcon.Visible = true;
                        nIcon.ShowBalloonTip(500);
                    }

                }
            }

            // Entries in the old snapshot that are missing from the new scan are treated as
            // removed ports.
            foreach (string item in com_data) {
                if (!new_data.Contains(item)) {
                    change_flag = true;
                    if (nIcon != null) {
                        nIcon.BalloonTipText = item;
                        nIcon.BalloonTipTitle = "Comm Port Removed";
                        nIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                        nIcon.Visible = true;
                        nIcon.ShowBalloonTip(500);
                    }
                }
            }
            if (change_flag) {
                OnSerialChange();
            }

            // The new scan becomes the baseline for the next comparison, whether or not anything
            // changed.
            com_data = new_data;
        }

        /// <summary>
        /// Builds a WMI connection with impersonation and privileges enabled, for use by
        /// GetCOMPortsInfo.
        /// </summary>
        internal class ProcessConnection {
            public static ConnectionOptions ProcessConnectionOptions() {
                return new ConnectionOptions {
                    Impersonation = ImpersonationLevel.Impersonate,
                    Authentication = AuthenticationLevel.Default,
                    EnablePrivileges = true
                };
            }

            public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path) {
                ManagementScope connectScope = new ManagementScope();
                // For machine "PC1" and path @"\root\CIMV2", this gives "\\PC1\root\CIMV2".
                connectScope.Path = new ManagementPath(@"\\" + machineName + path);
                connectScope.Options = options;
                // Connect throws if the namespace cannot be reached, and the exception passes up
                // to the caller.
                connectScope.Connect();
                return connectScope;
            }
        }

        public class COMPortInfo {
            public string Name { get; set; }
            public string Description { get; set; }

            public COMPortInfo() {
            }

            /// <summary>
            /// Lists Plug and Play devices whose caption contains "(COM", and keeps both a short
            /// port name and the full caption.
            /// </summary>
            public static List<COMPortInfo> GetCOMPortsInfo() {
                List<COMPortInfo> comPortInfoList = new List<COMPortInfo>();

                ConnectionOptions options = ProcessConnection.ProcessConnectionOptions();
                ManagementScope connectionScope = ProcessConnection.ConnectionScope(Environment.MachineName, options, @"\root\CIMV2");

                // ConfigManagerErrorCode = 0 keeps only devices that Windows reports as working,
                // so a disabled or faulted adapter does not appear.
                ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
                ManagementObjectSearcher comPortSearcher = new ManagementObjectSearcher(connectionScope, objectQuery);

                using (comPortSearcher) {
                    string caption = null;
                    foreach (ManagementObject obj in comPortSearcher.Get()) {
                        if (obj != null) {
                            object captionObj = obj["Caption"];
                            if (captionObj != null) {
                                caption = captionObj.ToString();
                                if (caption.Contains("(COM")) {
                                    COMPortInfo comPortInfo = new COMPortInfo();

                                    // The text is cut from the last "(COM" and the brackets are
                                    // removed, so "USB Serial Port (COM3)" gives Name "COM3".
                                    comPortInfo.Name = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                    comPortInfo.Description = caption;
                                    comPortInfoList.Add(comPortInfo);

                                }
                            }
                        }
                    }
                }

                return comPortInfoList;
            }
        }
    }
}
