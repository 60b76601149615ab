/*
 * Reads application settings in two ways. The static Configuration class pulls named values from
 * the classic appSettings section through ConfigurationManager, using key names from ConfigKeys.
 * ConfigurationCreator returns a Microsoft.Extensions IConfiguration instead. GetConfiguration
 * first asks ServiceActivator for a scope, so the container's IConfiguration is used only after
 * ServiceActivator.Configure has been called; otherwise one is built from appsettings.json.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace Base.Support
{
    public static class Configuration
    {
        /// <summary>
        /// Returns the appSettings value for the key with surrounding whitespace trimmed, or null
        /// when the key is absent, so callers can test for a missing setting; for example, " 5 "
        /// comes back as "5".
        /// </summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key] != null ? ConfigurationManager.AppSettings[key].ToString().Trim() : null;
        }

        /// <summary>
        /// Parses the setting as a double with the current culture. A value that fails to parse,
        /// such as "abc", yields 0, but an absent key makes the ToString call throw
        /// NullReferenceException before parsing starts.
        /// </summary>
        public static double PairingInOutConfigDifferance
        {
            get
            {
                double result = 0;
                double.TryParse(ConfigurationManager.AppSettings[ConfigKeys.PairingInOutConfigDifferance].ToString(), out result);
                return result;
            }
        }

        /// <summary>
        /// This getter and the string getters after it return the raw value untrimmed, and unlike
        /// GetConfig each one throws NullReferenceException when its key is missing from
        /// appSettings.
        /// </summary>
        public static string AttendanceFullTimeDaily
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.AttendanceFullTimeDaily].ToString();
            }
        }

        public static string AttendanceFullTimeDailyMonthly
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.AttendanceFullTimeDailyMonthly].ToString();
            }
        }

        public static string AttendancePartTimeDailyMonthly
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.AttendancePartTimeDailyMonthly].ToString();
            }
        }

        public static string AttendancePartTimeDaily
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.AttendancePartTimeDaily].ToString();
            }
        }

        public static string TimeAttendanceService
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.TimeAttendanceService].ToString();
            }
        }

        public static string EmployeeLeaveBalanceTemplate
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.EmployeeLeaveBalanceTemplate].ToString();
            }
        }

        public static string EmployeeLeaveRequestTemplate
        {
            get
            {
                // This looks up the key text "EmployeeLeaveRequestsTemplate", which is the value
                // held in ConfigKeys, not the property's own name.
                return ConfigurationManager.AppSettings[ConfigKeys.EmployeeLeaveRequestTemplate].ToString();
            }
        }

        public static string EmployeePenaltyApprovalTemplate
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.EmployeePenaltyApprovalTemplate].ToString();
            }
        }

        public static string EmployeeOverTimeTemplate
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.EmployeeOverTimeTemplate].ToString();
            }
        }

        public static string OverTimeReportForSpecificMonth
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.OverTimeReportForSpecificMonth].ToString();
            }
        }

        public static string EmployeesFullInformation
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.EmployeesFullInformation].ToString();
            }
        }
        
        public static string ShiftAssignmentReportTemplate
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.ShiftAssignmentReportTemplate].ToString();
            }
        }

        public static string ExchangeServiceURL
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.ExchangeServiceURL].ToString();
            }
        }

        public static string ExchangeUserName
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.ExchangeUserName].ToString();
            }
        }

        public static string ExchangePassword
        {
            get
            {
                return ConfigurationManager.AppSettings[ConfigKeys.ExchangePassword].ToString();
            }
        }
    }

    /// <summary>
    /// Supplies an IConfiguration to code that cannot receive one through constructor injection. It
    /// prefers the container's instance and falls back to one built from a file.
    /// </summary>
    public class ConfigurationCreator
    {
        public static IConfiguration GetConfiguration()
        {
            try
            {
                IConfiguration _configuration = null;
                // GetScope returns null when ServiceActivator was never configured. A using
                // statement accepts null, so control then skips to the file fallback.
                using (var scope = ServiceActivator.GetScope())
                {
                    if (scope != null && scope.ServiceProvider != null)
                    {
                        // GetService returns null rather than throwing when no IConfiguration is
                        // registered, which also leads to the fallback.
                        _configuration = scope.ServiceProvider.GetService<IConfiguration>();
                        if (_configuration != null)
                            return _configuration;
                    }
                }

                //While Console Project or E2E Testing
                _configuration = new ConfigurationBuilder()
                                  .AddJsonFile("appsettings.json")
                                  .Build();
                // The JSON file is not marked optional, so a missing appsettings.json throws
                // during Build, and the catch below turns that into null.
                return _configuration;
            }
            catch(Exception e)
            {
                // Any failure, whether in scope creation, service resolution or file loading,
                // gives the caller null, so callers must check the result.
                return null;
            }
        }
    }
}
