/*
 * Holds the setting names that other code passes to configuration lookups, such as the
 * Configuration class reading appSettings through ConfigurationManager. The string value of each
 * field is the key that is looked up, not the field's own name, so the two can differ. Fields are
 * grouped by area: employee codes, pay and leave periods, engine timers, the Exchange connection,
 * attendance, report templates, SMS, and PDF and email output.
 */
namespace Base.Support
{
    /// <summary>
    /// Only some of these keys have typed getters in Configuration. The others can be passed to
    /// Configuration.GetConfig, which trims the value and returns null when the key is absent.
    /// </summary>
    public class ConfigKeys
    {
        public static string EmployeeCodeTemplate = "EmployeeCodeTemplate";
        public static string PatternSeparator = "PatternSeparator";
        public static string EmployeeCodeDigit = "EmployeeCodeDigit";
        public static string CodeStartNumber = "CodeStartNumber";
        /// <summary>
        /// Configuration.PairingInOutConfigDifferance parses this setting as a double.
        /// </summary>
        public static string PairingInOutConfigDifferance = "PairingInOutConfigDifferance";

        public static string PeriodStartDay = "PeriodStartDay";
        public static string PeriodEndDay = "PeriodEndDay";
        public static string LeavePeriodStartDay = "LeavePeriodStartDay";
        public static string LeavePeriodEndDay = "LeavePeriodEndDay";
        public static string EngineTimerConfiguration = "EngineTimerConfiguration";
        public static string BatchEngineTimerConfiguration = "BatchEngineTimerConfiguration";

        public static string ExchangeServiceURL = "ExchangeServiceURL";
        public static string ExchangeUserName = "ExchangeUserName";
        public static string ExchangePassword = "ExchangePassword";
        public static string BalancerEngineAdmin = "BalancerEngineAdmin";

        public static string EmployeeExpireDateAfter = "EmployeeExpireDateAfter";
        public static string GridPageSize = "GridPageSize";

        public static string MultipleDurationAssignMax = "MultipleDurationAssignMax";
        public static string MaxShiftDurationHours = "MaxShiftDurationHours";

        public static string AttendanceFullTimeDaily = "AttendanceFullTimeDaily";
        public static string AttendancePartTimeDaily = "AttendancePartTimeDaily";
        public static string AttendanceFullTimeDailyMonthly = "AttendanceFullTimeDailyMonthly";
        public static string AttendancePartTimeDailyMonthly = "AttendancePartTimeDailyMonthly";

        public static string AllowDigit = "AllowDigit";
        public static string TimeAttendanceService = "TimeAttendanceService";
        public static string CancelTerminationActionAfter = "CancelTerminationActionAfter";

        public static string EmployeeLeaveBalanceTemplate = "EmployeeLeaveBalanceTemplate";
        /// <summary>
        /// The looked-up key is "EmployeeLeaveRequestsTemplate", with an extra s, so the settings
        /// file must use that spelling.
        /// </summary>
        public static string EmployeeLeaveRequestTemplate = "EmployeeLeaveRequestsTemplate";
        public static string EmployeePenaltyApprovalTemplate = "EmployeePenaltyApprovalTemplate";
        public static string EmployeeOverTimeTemplate = "EmployeeOverTimeTemplate";
        public static string OverTimeReportForSpecificMonth = "OverTimeReportForSpecificMonth";
        public static string EmployeesFullInformation = "EmployeesFullInformation";
        public static string ShiftAssignmentReportTemplate = "ShiftAssignmentReportTemplate";
        public static string FixedOverTimeRate = "FixedOverTimeRate";
        public static string EmailsFolder = "EmailsFolder";
        public static string EmailImagesFolder = "EmailImagesFolder";
        public static string DatabaseLog = "DatabaseLog";

        public static string SmsUserName = "SmsUserName";
        public static string SmsPassword = "SmsPassword";
        public static string SmsSender = "SmsSender";
        /// <summary>
        /// The SMS text and language settings are stored under the shorter keys "SmsText" and
        /// "SmsLang".
        /// </summary>
        public static string SmsNotificationText = "SmsText";
        public static string SmsNotificationLanguage = "SmsLang";
        public static string SmsSenderName = "SmsSenderName";

        public static string htmlToPdfConverterSerialNumber = "YOUR-HTML-TO-PDF-CONVERTER-SERIAL-NUMBER";
        public static string PdfsFolder = "PdfsFolder";
        public static string AttachmentsFolder = "AttachmentsFolder";
        /// <summary>
        /// This holds a literal file extension, not a key name.
        /// </summary>
        public static string PdfFileExtension = ".pdf";
        public static string CompanyWebsite = "CompanyWebsite";
        public static string Phone = "Phone";
        public static string ProviderName = "ProviderName";
    }
}
