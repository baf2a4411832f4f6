namespace JALRINEX.DraviVexSuite.Manager.Properties {
    using System;
    
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// Written for the strings and images the manager reads; the texts are plain English from the
    /// key names and the images blank placeholders (Resources.resx).
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// Returns the cached ResourceManager instance used by this class.
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("JALRINEX.DraviVexSuite.Manager.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// Overrides the current thread's CurrentUICulture property for all resource lookups.
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        /// Looks up a localized string similar to Invalid Licence Key.
        internal static string AboutDlgCaptionInvalidLicenseKey {
            get {
                return ResourceManager.GetString("AboutDlgCaptionInvalidLicenseKey", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recorder Restart Failed.
        internal static string AboutDlgCaptionNVRRestartFail {
            get {
                return ResourceManager.GetString("AboutDlgCaptionNVRRestartFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Permission Denied.
        internal static string AboutDlgCaptionPermissionDenied {
            get {
                return ResourceManager.GetString("AboutDlgCaptionPermissionDenied", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Upgrade Key.
        internal static string AboutDlgCaptionUpgradeKey {
            get {
                return ResourceManager.GetString("AboutDlgCaptionUpgradeKey", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Upgrade Successful.
        internal static string AboutDlgCaptionUpgradeSuccess {
            get {
                return ResourceManager.GetString("AboutDlgCaptionUpgradeSuccess", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Disable Logging.
        internal static string AboutDlgDisableLog {
            get {
                return ResourceManager.GetString("AboutDlgDisableLog", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Enable Logging.
        internal static string AboutDlgEnableLog {
            get {
                return ResourceManager.GetString("AboutDlgEnableLog", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The upgrade key could not be activated..
        internal static string AboutDlgMsgFailedToActivate {
            get {
                return ResourceManager.GetString("AboutDlgMsgFailedToActivate", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The licence key is not valid..
        internal static string AboutDlgMsgInvalidLicenseKey {
            get {
                return ResourceManager.GetString("AboutDlgMsgInvalidLicenseKey", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The recorder service could not be restarted. Please restart it manually..
        internal static string AboutDlgMsgNVRRestartFail {
            get {
                return ResourceManager.GetString("AboutDlgMsgNVRRestartFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to You do not have permission to perform this action..
        internal static string AboutDlgMsgPermissionDenied {
            get {
                return ResourceManager.GetString("AboutDlgMsgPermissionDenied", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Enter the upgrade key:.
        internal static string AboutDlgMsgUpgradeKey {
            get {
                return ResourceManager.GetString("AboutDlgMsgUpgradeKey", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The upgrade was activated successfully..
        internal static string AboutDlgMsgUpgradeSuccess {
            get {
                return ResourceManager.GetString("AboutDlgMsgUpgradeSuccess", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap alarm_acked {
            get {
                object obj = ResourceManager.GetObject("alarm_acked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap alarm_closed {
            get {
                object obj = ResourceManager.GetObject("alarm_closed", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap alarm_new {
            get {
                object obj = ResourceManager.GetObject("alarm_new", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to No alarm information.
        internal static string AlarmButtonNoAlarmInfo {
            get {
                return ResourceManager.GetString("AlarmButtonNoAlarmInfo", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Event: {0}.
        internal static string AlarmButtonTooltipPattern0_EventType {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern0_EventType", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  Device: {1}.
        internal static string AlarmButtonTooltipPattern1_DevName {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern1_DevName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  Associated camera: {2}.
        internal static string AlarmButtonTooltipPattern2_AssocCam {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern2_AssocCam", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  State: {3}.
        internal static string AlarmButtonTooltipPattern3_AlarmState {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern3_AlarmState", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  Acknowledged by: {4}.
        internal static string AlarmButtonTooltipPattern4_AckedBy {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern4_AckedBy", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  Closed by: {5}.
        internal static string AlarmButtonTooltipPattern5_ClosedBy {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern5_ClosedBy", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  Time at site: {6}.
        internal static string AlarmButtonTooltipPattern6_TimeAtSite {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPattern6_TimeAtSite", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to {0}{1}{2}{3}{4}{5}{6}.
        internal static string AlarmButtonTooltipPatternFull {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipPatternFull", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to , .
        internal static string AlarmButtonTooltipUserSeparator {
            get {
                return ResourceManager.GetString("AlarmButtonTooltipUserSeparator", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Delete Alarm.
        internal static string AlarmConfigCaptionDeleteAlarm {
            get {
                return ResourceManager.GetString("AlarmConfigCaptionDeleteAlarm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Are you sure you want to delete this alarm?.
        internal static string AlarmConfigMsgConfirmDeleteAlarm {
            get {
                return ResourceManager.GetString("AlarmConfigMsgConfirmDeleteAlarm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to on.
        internal static string AlarmConfigOn {
            get {
                return ResourceManager.GetString("AlarmConfigOn", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Schedule.
        internal static string AlarmConfigSchedule {
            get {
                return ResourceManager.GetString("AlarmConfigSchedule", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap application_client {
            get {
                object obj = ResourceManager.GetObject("application_client", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap application_server {
            get {
                object obj = ResourceManager.GetObject("application_server", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap audit_cancel {
            get {
                object obj = ResourceManager.GetObject("audit_cancel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap audit_refresh {
            get {
                object obj = ResourceManager.GetObject("audit_refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Cannot Refresh.
        internal static string AuditConfigCaptionCannotRefresh {
            get {
                return ResourceManager.GetString("AuditConfigCaptionCannotRefresh", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Clear Audit Trail.
        internal static string AuditConfigCaptionClearConfirm {
            get {
                return ResourceManager.GetString("AuditConfigCaptionClearConfirm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Clear Failed.
        internal static string AuditConfigCaptionClearFailure {
            get {
                return ResourceManager.GetString("AuditConfigCaptionClearFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Retrieve Audit Entries.
        internal static string AuditConfigCaptionConfirmRetrieve {
            get {
                return ResourceManager.GetString("AuditConfigCaptionConfirmRetrieve", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Export Failed.
        internal static string AuditConfigCaptionExportFailed {
            get {
                return ResourceManager.GetString("AuditConfigCaptionExportFailed", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to No Match.
        internal static string AuditConfigCaptionNoMatch {
            get {
                return ResourceManager.GetString("AuditConfigCaptionNoMatch", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Query Failed.
        internal static string AuditConfigCaptionQueryFailure {
            get {
                return ResourceManager.GetString("AuditConfigCaptionQueryFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to PDF files (*.pdf)|*.pdf.
        internal static string AuditConfigFilterPDF {
            get {
                return ResourceManager.GetString("AuditConfigFilterPDF", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The audit trail cannot be refreshed while a query is running..
        internal static string AuditConfigMsgCannotRefresh {
            get {
                return ResourceManager.GetString("AuditConfigMsgCannotRefresh", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Are you sure you want to clear the audit trail?.
        internal static string AuditConfigMsgClearConfirm {
            get {
                return ResourceManager.GetString("AuditConfigMsgClearConfirm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The audit trail could not be cleared..
        internal static string AuditConfigMsgClearFailure {
            get {
                return ResourceManager.GetString("AuditConfigMsgClearFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The audit trail could not be exported..
        internal static string AuditConfigMsgExportFailed {
            get {
                return ResourceManager.GetString("AuditConfigMsgExportFailed", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The audit profile could not be read..
        internal static string AuditConfigMsgFailGetProfile {
            get {
                return ResourceManager.GetString("AuditConfigMsgFailGetProfile", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The audit profile could not be saved..
        internal static string AuditConfigMsgFailSetProfile {
            get {
                return ResourceManager.GetString("AuditConfigMsgFailSetProfile", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to No audit entries match the query..
        internal static string AuditConfigMsgNoMatch {
            get {
                return ResourceManager.GetString("AuditConfigMsgNoMatch", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The audit trail query failed..
        internal static string AuditConfigMsgQueryFailure {
            get {
                return ResourceManager.GetString("AuditConfigMsgQueryFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The query found {0} entries. Retrieving them may take some time. Continue?.
        internal static string AuditConfigMsgRetrieveLargeCount {
            get {
                return ResourceManager.GetString("AuditConfigMsgRetrieveLargeCount", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Audit trail cleared..
        internal static string AuditConfigStatusClearComplete {
            get {
                return ResourceManager.GetString("AuditConfigStatusClearComplete", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Clearing the audit trail failed..
        internal static string AuditConfigStatusClearFailure {
            get {
                return ResourceManager.GetString("AuditConfigStatusClearFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Clearing the audit trail....
        internal static string AuditConfigStatusClearing {
            get {
                return ResourceManager.GetString("AuditConfigStatusClearing", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Displayed: {0}.
        internal static string AuditConfigStatusDisplayCountPattern {
            get {
                return ResourceManager.GetString("AuditConfigStatusDisplayCountPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Ready..
        internal static string AuditConfigStatusInit {
            get {
                return ResourceManager.GetString("AuditConfigStatusInit", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Query complete..
        internal static string AuditConfigStatusQueryComplete {
            get {
                return ResourceManager.GetString("AuditConfigStatusQueryComplete", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Found: {0}.
        internal static string AuditConfigStatusQueryCountPattern {
            get {
                return ResourceManager.GetString("AuditConfigStatusQueryCountPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Query failed..
        internal static string AuditConfigStatusQueryFailure {
            get {
                return ResourceManager.GetString("AuditConfigStatusQueryFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Querying....
        internal static string AuditConfigStatusQuerying {
            get {
                return ResourceManager.GetString("AuditConfigStatusQuerying", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Retrieval cancelled..
        internal static string AuditConfigStatusRetrieveCancelled {
            get {
                return ResourceManager.GetString("AuditConfigStatusRetrieveCancelled", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Cancelling retrieval....
        internal static string AuditConfigStatusRetrieveCancelling {
            get {
                return ResourceManager.GetString("AuditConfigStatusRetrieveCancelling", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Retrieving....
        internal static string AuditConfigStatusRetrieving {
            get {
                return ResourceManager.GetString("AuditConfigStatusRetrieving", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Unsaved Changes.
        internal static string CameraDlgCaptionUnsavedChanges {
            get {
                return ResourceManager.GetString("CameraDlgCaptionUnsavedChanges", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Update Device.
        internal static string CameraDlgCaptionUpdateDevice {
            get {
                return ResourceManager.GetString("CameraDlgCaptionUpdateDevice", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Update.
        internal static string CameraDlgLabelUpdateDevice {
            get {
                return ResourceManager.GetString("CameraDlgLabelUpdateDevice", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to You have unsaved changes. Do you want to discard them?.
        internal static string CameraDlgMsgConfirmCancelChanges {
            get {
                return ResourceManager.GetString("CameraDlgMsgConfirmCancelChanges", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Invalid Alarm.
        internal static string ComplexAlarmCaptionInvalidAlarm {
            get {
                return ResourceManager.GetString("ComplexAlarmCaptionInvalidAlarm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to An AND or OR element needs at least two inputs..
        internal static string ComplexAlarmMsgInvalidANDorOR {
            get {
                return ResourceManager.GetString("ComplexAlarmMsgInvalidANDorOR", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to A BUFFER or NOT element needs exactly one input..
        internal static string ComplexAlarmMsgInvalidBUFFERorNOT {
            get {
                return ResourceManager.GetString("ComplexAlarmMsgInvalidBUFFERorNOT", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a location for the alarm..
        internal static string ComplexAlarmMsgInvalidLocation {
            get {
                return ResourceManager.GetString("ComplexAlarmMsgInvalidLocation", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a name for the alarm..
        internal static string ComplexAlarmMsgInvalidName {
            get {
                return ResourceManager.GetString("ComplexAlarmMsgInvalidName", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap conf_return {
            get {
                object obj = ResourceManager.GetObject("conf_return", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to (deleted camera).
        internal static string DeviceConfigAssocCameraDeleted {
            get {
                return ResourceManager.GetString("DeviceConfigAssocCameraDeleted", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to (no camera).
        internal static string DeviceConfigAssocCameraNone {
            get {
                return ResourceManager.GetString("DeviceConfigAssocCameraNone", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to (deleted device).
        internal static string DeviceConfigAssocDeviceDeleted {
            get {
                return ResourceManager.GetString("DeviceConfigAssocDeviceDeleted", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to (no device).
        internal static string DeviceConfigAssocDeviceNone {
            get {
                return ResourceManager.GetString("DeviceConfigAssocDeviceNone", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to (no PTZ unit).
        internal static string DeviceConfigAssocPtzNone {
            get {
                return ResourceManager.GetString("DeviceConfigAssocPtzNone", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Unknown.
        internal static string DeviceConfigCameraTypeUnknown {
            get {
                return ResourceManager.GetString("DeviceConfigCameraTypeUnknown", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a name for the device..
        internal static string DeviceConfigInvalidFullName {
            get {
                return ResourceManager.GetString("DeviceConfigInvalidFullName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Associated Camera.
        internal static string DeviceConfigLabelAssocCamera {
            get {
                return ResourceManager.GetString("DeviceConfigLabelAssocCamera", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Associated PTZ Unit.
        internal static string DeviceConfigLabelAssocPtz {
            get {
                return ResourceManager.GetString("DeviceConfigLabelAssocPtz", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The PTZ address is not valid..
        internal static string DeviceConfigMsgPtzAddressWrong {
            get {
                return ResourceManager.GetString("DeviceConfigMsgPtzAddressWrong", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a valid number..
        internal static string DeviceConfigNotValidNumber {
            get {
                return ResourceManager.GetString("DeviceConfigNotValidNumber", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to A password needs a user name..
        internal static string DeviceConfigNoUsername {
            get {
                return ResourceManager.GetString("DeviceConfigNoUsername", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a number from {0} to {1}..
        internal static string DeviceConfigOutOfRangePattern {
            get {
                return ResourceManager.GetString("DeviceConfigOutOfRangePattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The camera associated with this device.
        internal static string DeviceConfigTooltipAssocCamera {
            get {
                return ResourceManager.GetString("DeviceConfigTooltipAssocCamera", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The PTZ unit associated with this camera.
        internal static string DeviceConfigTooltipAssocPTZ {
            get {
                return ResourceManager.GetString("DeviceConfigTooltipAssocPTZ", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_add {
            get {
                object obj = ResourceManager.GetObject("devices_add", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_alarm_edit {
            get {
                object obj = ResourceManager.GetObject("devices_alarm_edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_camera {
            get {
                object obj = ResourceManager.GetObject("devices_camera", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_camera_commslost {
            get {
                object obj = ResourceManager.GetObject("devices_camera_commslost", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_camera_edit {
            get {
                object obj = ResourceManager.GetObject("devices_camera_edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_camera_selected {
            get {
                object obj = ResourceManager.GetObject("devices_camera_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_eventsource {
            get {
                object obj = ResourceManager.GetObject("devices_eventsource", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_eventsource_selected {
            get {
                object obj = ResourceManager.GetObject("devices_eventsource_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_group {
            get {
                object obj = ResourceManager.GetObject("devices_group", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_group_selected {
            get {
                object obj = ResourceManager.GetObject("devices_group_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_monitor {
            get {
                object obj = ResourceManager.GetObject("devices_monitor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_other {
            get {
                object obj = ResourceManager.GetObject("devices_other", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_ptz {
            get {
                object obj = ResourceManager.GetObject("devices_ptz", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_root {
            get {
                object obj = ResourceManager.GetObject("devices_root", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap devices_selected {
            get {
                object obj = ResourceManager.GetObject("devices_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Arecont.
        internal static string DeviceTypeArecont {
            get {
                return ResourceManager.GetString("DeviceTypeArecont", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Arecont H.264.
        internal static string DeviceTypeArecontH264 {
            get {
                return ResourceManager.GetString("DeviceTypeArecontH264", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to DM DVR.
        internal static string DeviceTypeDMDvr {
            get {
                return ResourceManager.GetString("DeviceTypeDMDvr", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to DraviVex Recorder.
        internal static string DeviceTypeDraviVexRecorder {
            get {
                return ResourceManager.GetString("DeviceTypeDraviVexRecorder", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to DraviVex Video Wall.
        internal static string DeviceTypeDraviVexVideoWall {
            get {
                return ResourceManager.GetString("DeviceTypeDraviVexVideoWall", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to IPX DDK-1500.
        internal static string DeviceTypeIPXDDK1500 {
            get {
                return ResourceManager.GetString("DeviceTypeIPXDDK1500", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza 8000 Series.
        internal static string DeviceTypePrivaza8000Series {
            get {
                return ResourceManager.GetString("DeviceTypePrivaza8000Series", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza 9000 Series.
        internal static string DeviceTypePrivaza9000Series {
            get {
                return ResourceManager.GetString("DeviceTypePrivaza9000Series", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza DHC Series.
        internal static string DeviceTypePrivazaDHCSeries {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaDHCSeries", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza DRN 16 Input.
        internal static string DeviceTypePrivazaDRN16Input {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaDRN16Input", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza DRN 4 Input.
        internal static string DeviceTypePrivazaDRN4Input {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaDRN4Input", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza DRN 8 Input.
        internal static string DeviceTypePrivazaDRN8Input {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaDRN8Input", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza IP Camera.
        internal static string DeviceTypePrivazaIPCamera {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaIPCamera", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza MCE4.
        internal static string DeviceTypePrivazaMCE4 {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaMCE4", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza ZND2024.
        internal static string DeviceTypePrivazaZND2024 {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaZND2024", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza ZNPT304L.
        internal static string DeviceTypePrivazaZNPT304L {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaZNPT304L", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza ZNYH305.
        internal static string DeviceTypePrivazaZNYH305 {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaZNYH305", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Privaza ZVS306.
        internal static string DeviceTypePrivazaZVS306 {
            get {
                return ResourceManager.GetString("DeviceTypePrivazaZVS306", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to VIP X1.
        internal static string DeviceTypeVipX1 {
            get {
                return ResourceManager.GetString("DeviceTypeVipX1", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to VIP X2.
        internal static string DeviceTypeVipX2 {
            get {
                return ResourceManager.GetString("DeviceTypeVipX2", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to VIP X4.
        internal static string DeviceTypeVipX4 {
            get {
                return ResourceManager.GetString("DeviceTypeVipX4", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap div_01 {
            get {
                object obj = ResourceManager.GetObject("div_01", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap div_04 {
            get {
                object obj = ResourceManager.GetObject("div_04", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap div_06 {
            get {
                object obj = ResourceManager.GetObject("div_06", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap div_09 {
            get {
                object obj = ResourceManager.GetObject("div_09", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap div_10 {
            get {
                object obj = ResourceManager.GetObject("div_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap div_16 {
            get {
                object obj = ResourceManager.GetObject("div_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Export.
        internal static string ExportButtonText {
            get {
                return ResourceManager.GetString("ExportButtonText", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Cancel.
        internal static string ExportCancelButtonText {
            get {
                return ResourceManager.GetString("ExportCancelButtonText", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Open Export Folder.
        internal static string ExportCaptionExplore {
            get {
                return ResourceManager.GetString("ExportCaptionExplore", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Invalid Settings.
        internal static string ExportCaptionInvalidSettings {
            get {
                return ResourceManager.GetString("ExportCaptionInvalidSettings", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Select the folder to export to.
        internal static string ExportCaptionSelectExportPath {
            get {
                return ResourceManager.GetString("ExportCaptionSelectExportPath", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to {0} d .
        internal static string ExportDurationDaysPattern {
            get {
                return ResourceManager.GetString("ExportDurationDaysPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to {1} h .
        internal static string ExportDurationHoursPattern {
            get {
                return ResourceManager.GetString("ExportDurationHoursPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to {2} min .
        internal static string ExportDurationMinsPattern {
            get {
                return ResourceManager.GetString("ExportDurationMinsPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to {3} s.
        internal static string ExportDurationSecsPattern {
            get {
                return ResourceManager.GetString("ExportDurationSecsPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The export was cancelled..
        internal static string ExportMsgCancelled {
            get {
                return ResourceManager.GetString("ExportMsgCancelled", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The export folder could not be opened..
        internal static string ExportMsgExploreFailure {
            get {
                return ResourceManager.GetString("ExportMsgExploreFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The export failed..
        internal static string ExportMsgFailure {
            get {
                return ResourceManager.GetString("ExportMsgFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please check the export settings..
        internal static string ExportMsgInvalidSettings {
            get {
                return ResourceManager.GetString("ExportMsgInvalidSettings", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The recording was exported to {0}. Do you want to open the folder?.
        internal static string ExportMsgSuccessPattern {
            get {
                return ResourceManager.GetString("ExportMsgSuccessPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recording not finished.
        internal static string ExportRecNotFinished {
            get {
                return ResourceManager.GetString("ExportRecNotFinished", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recording not started.
        internal static string ExportRecNotStarted {
            get {
                return ResourceManager.GetString("ExportRecNotStarted", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Cancelled.
        internal static string ExportStatusCancelled {
            get {
                return ResourceManager.GetString("ExportStatusCancelled", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Export Complete.
        internal static string ExportStatusComplete {
            get {
                return ResourceManager.GetString("ExportStatusComplete", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Copying player....
        internal static string ExportStatusCopyingPlayer {
            get {
                return ResourceManager.GetString("ExportStatusCopyingPlayer", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Exporting....
        internal static string ExportStatusExporting {
            get {
                return ResourceManager.GetString("ExportStatusExporting", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Export Failed.
        internal static string ExportStatusFailed {
            get {
                return ResourceManager.GetString("ExportStatusFailed", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap group_add {
            get {
                object obj = ResourceManager.GetObject("group_add", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap group_copy {
            get {
                object obj = ResourceManager.GetObject("group_copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap group_delete {
            get {
                object obj = ResourceManager.GetObject("group_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap group_edit {
            get {
                object obj = ResourceManager.GetObject("group_edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to (all mapsets).
        internal static string GroupConfigAllMapsets {
            get {
                return ResourceManager.GetString("GroupConfigAllMapsets", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Add Group.
        internal static string GroupConfigCaptionAddGroup {
            get {
                return ResourceManager.GetString("GroupConfigCaptionAddGroup", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Delete Group.
        internal static string GroupConfigCaptionDeleteGroup {
            get {
                return ResourceManager.GetString("GroupConfigCaptionDeleteGroup", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Group Information.
        internal static string GroupConfigCaptionGetGroupInfo {
            get {
                return ResourceManager.GetString("GroupConfigCaptionGetGroupInfo", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to List Devices.
        internal static string GroupConfigCaptionListDevices {
            get {
                return ResourceManager.GetString("GroupConfigCaptionListDevices", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Update Group.
        internal static string GroupConfigCaptionUpdateGroup {
            get {
                return ResourceManager.GetString("GroupConfigCaptionUpdateGroup", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Export.
        internal static string GroupConfigLabelExport {
            get {
                return ResourceManager.GetString("GroupConfigLabelExport", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Playback.
        internal static string GroupConfigLabelPlayback {
            get {
                return ResourceManager.GetString("GroupConfigLabelPlayback", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Spot Record.
        internal static string GroupConfigLabelSpotRecord {
            get {
                return ResourceManager.GetString("GroupConfigLabelSpotRecord", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The group could not be added..
        internal static string GroupConfigMsgAddGroupFailure {
            get {
                return ResourceManager.GetString("GroupConfigMsgAddGroupFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Are you sure you want to delete this group?.
        internal static string GroupConfigMsgDeleteGroupConfirm {
            get {
                return ResourceManager.GetString("GroupConfigMsgDeleteGroupConfirm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The group could not be deleted..
        internal static string GroupConfigMsgDeleteGroupFailure {
            get {
                return ResourceManager.GetString("GroupConfigMsgDeleteGroupFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a group name..
        internal static string GroupConfigMsgEnterGroupName {
            get {
                return ResourceManager.GetString("GroupConfigMsgEnterGroupName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The group information could not be read..
        internal static string GroupConfigMsgGetGroupInfoFailure {
            get {
                return ResourceManager.GetString("GroupConfigMsgGetGroupInfoFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The devices could not be listed..
        internal static string GroupConfigMsgListDeviceFailure {
            get {
                return ResourceManager.GetString("GroupConfigMsgListDeviceFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please select at least one device..
        internal static string GroupConfigMsgSelectDevice {
            get {
                return ResourceManager.GetString("GroupConfigMsgSelectDevice", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please select a mapset..
        internal static string GroupConfigMsgSelectMapset {
            get {
                return ResourceManager.GetString("GroupConfigMsgSelectMapset", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The group could not be updated..
        internal static string GroupConfigMsgUpdateGroupFailure {
            get {
                return ResourceManager.GetString("GroupConfigMsgUpdateGroupFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to (no mapset).
        internal static string GroupConfigNoMapset {
            get {
                return ResourceManager.GetString("GroupConfigNoMapset", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_alarm {
            get {
                object obj = ResourceManager.GetObject("icon_alarm", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_camera {
            get {
                object obj = ResourceManager.GetObject("icon_camera", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_device {
            get {
                object obj = ResourceManager.GetObject("icon_device", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_group {
            get {
                object obj = ResourceManager.GetObject("icon_group", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_main {
            get {
                object obj = ResourceManager.GetObject("icon_main", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_user {
            get {
                object obj = ResourceManager.GetObject("icon_user", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_video {
            get {
                object obj = ResourceManager.GetObject("icon_video", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized string similar to Login.
        internal static string LoginCaptionInvalidDetails {
            get {
                return ResourceManager.GetString("LoginCaptionInvalidDetails", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Login Failed.
        internal static string LoginCaptionLoginFailure {
            get {
                return ResourceManager.GetString("LoginCaptionLoginFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter the server, user name and password..
        internal static string LoginMsgDetailsNotGiven {
            get {
                return ResourceManager.GetString("LoginMsgDetailsNotGiven", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Unable to log in to {0}..
        internal static string LoginMsgGeneralFailurePattern {
            get {
                return ResourceManager.GetString("LoginMsgGeneralFailurePattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The user name or password is not valid..
        internal static string LoginMsgInvalidDetails {
            get {
                return ResourceManager.GetString("LoginMsgInvalidDetails", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter a valid server address..
        internal static string LoginMsgInvalidIPAddress {
            get {
                return ResourceManager.GetString("LoginMsgInvalidIPAddress", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The server could not be reached..
        internal static string LoginMsgNetworkFailure {
            get {
                return ResourceManager.GetString("LoginMsgNetworkFailure", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap logo_login {
            get {
                object obj = ResourceManager.GetObject("logo_login", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap logo_splash {
            get {
                object obj = ResourceManager.GetObject("logo_splash", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Exit.
        internal static string MainFormCaptionConfirmExit {
            get {
                return ResourceManager.GetString("MainFormCaptionConfirmExit", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Logged Out.
        internal static string MainFormCaptionServerLoggedOut {
            get {
                return ResourceManager.GetString("MainFormCaptionServerLoggedOut", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Devices.
        internal static string MainFormDevTreeRootName {
            get {
                return ResourceManager.GetString("MainFormDevTreeRootName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Are you sure you want to exit?.
        internal static string MainFormMsgConfirmExit {
            get {
                return ResourceManager.GetString("MainFormMsgConfirmExit", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to You have been logged out by the server..
        internal static string MainFormMsgServerLoggedOut {
            get {
                return ResourceManager.GetString("MainFormMsgServerLoggedOut", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Client version {0}.
        internal static string MainFormStatusClientVersionPattern {
            get {
                return ResourceManager.GetString("MainFormStatusClientVersionPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Logged in as {0} on {1}.
        internal static string MainFormStatusLoggedInPattern {
            get {
                return ResourceManager.GetString("MainFormStatusLoggedInPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Not logged in.
        internal static string MainFormStatusNotLoggedIn {
            get {
                return ResourceManager.GetString("MainFormStatusNotLoggedIn", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Server version {0}.
        internal static string MainFormStatusServerVersionPattern {
            get {
                return ResourceManager.GetString("MainFormStatusServerVersionPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mapset_back {
            get {
                object obj = ResourceManager.GetObject("mapset_back", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mapset_home {
            get {
                object obj = ResourceManager.GetObject("mapset_home", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to No Camera.
        internal static string MapViewCaptionNoCameraRegistered {
            get {
                return ResourceManager.GetString("MapViewCaptionNoCameraRegistered", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to No map.
        internal static string MapViewCaptionNoMap {
            get {
                return ResourceManager.GetString("MapViewCaptionNoMap", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to No camera is registered for this map object..
        internal static string MapViewMsgNoCameraRegistered {
            get {
                return ResourceManager.GetString("MapViewMsgNoCameraRegistered", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_backup {
            get {
                object obj = ResourceManager.GetObject("mm_backup", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_config {
            get {
                object obj = ResourceManager.GetObject("mm_config", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_full {
            get {
                object obj = ResourceManager.GetObject("mm_full", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_layout {
            get {
                object obj = ResourceManager.GetObject("mm_layout", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_maps {
            get {
                object obj = ResourceManager.GetObject("mm_maps", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_playback {
            get {
                object obj = ResourceManager.GetObject("mm_playback", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_user {
            get {
                object obj = ResourceManager.GetObject("mm_user", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_user_change_pw {
            get {
                object obj = ResourceManager.GetObject("mm_user_change_pw", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mm_user_exit {
            get {
                object obj = ResourceManager.GetObject("mm_user_exit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to No.
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap outputcommslosticon {
            get {
                object obj = ResourceManager.GetObject("outputcommslosticon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap outputicon {
            get {
                object obj = ResourceManager.GetObject("outputicon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap outputseticon {
            get {
                object obj = ResourceManager.GetObject("outputseticon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to CPU {0}%  RAM free {1} MB.
        internal static string ProcessorAndRamUsage {
            get {
                return ResourceManager.GetString("ProcessorAndRamUsage", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap record_delete {
            get {
                object obj = ResourceManager.GetObject("record_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap record_export {
            get {
                object obj = ResourceManager.GetObject("record_export", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap record_refresh {
            get {
                object obj = ResourceManager.GetObject("record_refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap record_stop {
            get {
                object obj = ResourceManager.GetObject("record_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to (unknown recorder).
        internal static string RecordConfigUnknownRecorderName {
            get {
                return ResourceManager.GetString("RecordConfigUnknownRecorderName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Delete Recordings.
        internal static string RecordManageCaptionConfirmDelete {
            get {
                return ResourceManager.GetString("RecordManageCaptionConfirmDelete", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Are you sure you want to delete the selected recordings?.
        internal static string RecordManageMsgConfirmDelete {
            get {
                return ResourceManager.GetString("RecordManageMsgConfirmDelete", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recordings of camera {0}.
        internal static string RecordQueryCameraSpecificPattern {
            get {
                return ResourceManager.GetString("RecordQueryCameraSpecificPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Invalid Times.
        internal static string RecordQueryCaptionBadTimes {
            get {
                return ResourceManager.GetString("RecordQueryCaptionBadTimes", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Query complete..
        internal static string RecordQueryComplete {
            get {
                return ResourceManager.GetString("RecordQueryComplete", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Query complete: no events found..
        internal static string RecordQueryCompleteNoEvents {
            get {
                return ResourceManager.GetString("RecordQueryCompleteNoEvents", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Select a camera, recorder or location..
        internal static string RecordQueryInitial {
            get {
                return ResourceManager.GetString("RecordQueryInitial", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recordings at {0}.
        internal static string RecordQueryLocationSpecificPattern {
            get {
                return ResourceManager.GetString("RecordQueryLocationSpecificPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The start time must be before the end time..
        internal static string RecordQueryMsgBadTimes {
            get {
                return ResourceManager.GetString("RecordQueryMsgBadTimes", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Querying....
        internal static string RecordQueryQuerying {
            get {
                return ResourceManager.GetString("RecordQueryQuerying", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Querying events....
        internal static string RecordQueryQueryingEvents {
            get {
                return ResourceManager.GetString("RecordQueryQueryingEvents", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Querying recordings....
        internal static string RecordQueryQueryingPattern {
            get {
                return ResourceManager.GetString("RecordQueryQueryingPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recordings of recorder {0}.
        internal static string RecordQueryRecorderSpecificPattern {
            get {
                return ResourceManager.GetString("RecordQueryRecorderSpecificPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Alarm.
        internal static string ScheduleListAlarm {
            get {
                return ResourceManager.GetString("ScheduleListAlarm", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Continuous.
        internal static string ScheduleListContinuous {
            get {
                return ResourceManager.GetString("ScheduleListContinuous", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Authentication Failed.
        internal static string ScreensaverCaptionAuthFail {
            get {
                return ResourceManager.GetString("ScreensaverCaptionAuthFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Only the logged in user or an administrator can unlock..
        internal static string ScreensaverMsgNotLoggedInOrAdmin {
            get {
                return ResourceManager.GetString("ScreensaverMsgNotLoggedInOrAdmin", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_conf_maps {
            get {
                object obj = ResourceManager.GetObject("set_conf_maps", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_icon_add {
            get {
                object obj = ResourceManager.GetObject("set_icon_add", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_icon_audit {
            get {
                object obj = ResourceManager.GetObject("set_icon_audit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_icon_evt {
            get {
                object obj = ResourceManager.GetObject("set_icon_evt", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_icon_res {
            get {
                object obj = ResourceManager.GetObject("set_icon_res", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_icon_sys {
            get {
                object obj = ResourceManager.GetObject("set_icon_sys", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap set_icon_users {
            get {
                object obj = ResourceManager.GetObject("set_icon_users", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Version {0}.{1}.{2}.
        internal static string SplashAppVersionPattern {
            get {
                return ResourceManager.GetString("SplashAppVersionPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Copyright © {0}.
        internal static string SplashCopyrightNoticePattern {
            get {
                return ResourceManager.GetString("SplashCopyrightNoticePattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to  (developer build).
        internal static string SplashDeveloperBuild {
            get {
                return ResourceManager.GetString("SplashDeveloperBuild", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Library version {0}.{1}.{2}.{3}.
        internal static string SplashLibraryVersionPattern {
            get {
                return ResourceManager.GetString("SplashLibraryVersionPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Change Setting.
        internal static string SysConfigCaptionChangeSetting {
            get {
                return ResourceManager.GetString("SysConfigCaptionChangeSetting", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Delete Client Settings.
        internal static string SysConfigCaptionDeleteClient {
            get {
                return ResourceManager.GetString("SysConfigCaptionDeleteClient", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Reset System.
        internal static string SysConfigCaptionResetSystem {
            get {
                return ResourceManager.GetString("SysConfigCaptionResetSystem", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Client {0}.
        internal static string SysConfigClientDeviceName {
            get {
                return ResourceManager.GetString("SysConfigClientDeviceName", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The setting could not be changed..
        internal static string SysConfigMsgChangeSettingFail {
            get {
                return ResourceManager.GetString("SysConfigMsgChangeSettingFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Are you sure you want to reset the system settings?.
        internal static string SysConfigMsgConfirmReset {
            get {
                return ResourceManager.GetString("SysConfigMsgConfirmReset", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Delete the settings of client {0} ({1})?.
        internal static string SysConfigMsgDeleteSettings {
            get {
                return ResourceManager.GetString("SysConfigMsgDeleteSettings", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to to.
        internal static string TO {
            get {
                return ResourceManager.GetString("TO", resourceCulture);
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap user {
            get {
                object obj = ResourceManager.GetObject("user", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap user_add {
            get {
                object obj = ResourceManager.GetObject("user_add", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap user_delete {
            get {
                object obj = ResourceManager.GetObject("user_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap user_edit {
            get {
                object obj = ResourceManager.GetObject("user_edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Add User.
        internal static string UserConfigCaptionCannotAddUser {
            get {
                return ResourceManager.GetString("UserConfigCaptionCannotAddUser", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Delete User.
        internal static string UserConfigCaptionDeleteUser {
            get {
                return ResourceManager.GetString("UserConfigCaptionDeleteUser", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Password Change Failed.
        internal static string UserConfigCaptionPasswordChangeFail {
            get {
                return ResourceManager.GetString("UserConfigCaptionPasswordChangeFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Password Changed.
        internal static string UserConfigCaptionPasswordChangeSuccess {
            get {
                return ResourceManager.GetString("UserConfigCaptionPasswordChangeSuccess", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to User Groups.
        internal static string UserConfigCaptionShowGroups {
            get {
                return ResourceManager.GetString("UserConfigCaptionShowGroups", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Update User.
        internal static string UserConfigCaptionUpdateUser {
            get {
                return ResourceManager.GetString("UserConfigCaptionUpdateUser", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The user could not be added..
        internal static string UserConfigMsgCannotAddUser {
            get {
                return ResourceManager.GetString("UserConfigMsgCannotAddUser", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The user could not be deleted..
        internal static string UserConfigMsgDeleteUserFail {
            get {
                return ResourceManager.GetString("UserConfigMsgDeleteUserFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Please enter the expiry period in days..
        internal static string UserConfigMsgExpiryNumberRequired {
            get {
                return ResourceManager.GetString("UserConfigMsgExpiryNumberRequired", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The full name is too short..
        internal static string UserConfigMsgFullnameMinLength {
            get {
                return ResourceManager.GetString("UserConfigMsgFullnameMinLength", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The password could not be changed..
        internal static string UserConfigMsgPasswordChangeFail {
            get {
                return ResourceManager.GetString("UserConfigMsgPasswordChangeFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The password was changed..
        internal static string UserConfigMsgPasswordChangeSuccess {
            get {
                return ResourceManager.GetString("UserConfigMsgPasswordChangeSuccess", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The new password has been used before. Please choose another..
        internal static string UserConfigMsgPasswordInHistory {
            get {
                return ResourceManager.GetString("UserConfigMsgPasswordInHistory", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The password is too short..
        internal static string UserConfigMsgPasswordMinLength {
            get {
                return ResourceManager.GetString("UserConfigMsgPasswordMinLength", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The groups of the user could not be shown..
        internal static string UserConfigMsgShowUserGroupsFail {
            get {
                return ResourceManager.GetString("UserConfigMsgShowUserGroupsFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The user could not be updated..
        internal static string UserConfigMsgUpdateUserFail {
            get {
                return ResourceManager.GetString("UserConfigMsgUpdateUserFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The user name is too short..
        internal static string UserConfigMsgUsernameMinLength {
            get {
                return ResourceManager.GetString("UserConfigMsgUsernameMinLength", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The warning period must be shorter than the expiry period..
        internal static string UserConfigMsgWarningNumberMaxLength {
            get {
                return ResourceManager.GetString("UserConfigMsgWarningNumberMaxLength", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Cannot Connect.
        internal static string VideoFormCaptionCannotConnect {
            get {
                return ResourceManager.GetString("VideoFormCaptionCannotConnect", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Cannot connect to {0}..
        internal static string VideoFormMsgCannotConnectPattern {
            get {
                return ResourceManager.GetString("VideoFormMsgCannotConnectPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Yes.
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
