/*
 * Reads the product license through LicenseManager and turns it into answers for callers. Every
 * method builds its own LicenseManager, loads the license from the machine or from supplied text,
 * and then queries it, so no state is shared between calls. The two status methods validate the
 * license and fill a LicenseStatus with its id, type, expiry, remaining days, warning flag and
 * error. The limit checks load the license and hand the question to the manager's matching method.
 */
using WelveRio.Properties;
using Portable.Licensing;
using System;
using System.Security.Cryptography.X509Certificates;

namespace WelveRio.Helpers
{
    public class LicenseHelper
    {
        /// <summary>
        /// Returns the loaded license object itself. When no license is found on the machine, it
        /// throws an Exception whose message reads "License is not found."
        /// </summary>
        public static Portable.Licensing.License GetLicenseOfMachine()
        {
            try
            {
                var Manager = new LicenseManager();
                var isExisted = Manager.LoadLicenseFromMachine();
                if (isExisted)
                {
                    return Manager.EQQLicense;
                }
                else
                {
                    throw new Exception(string.Format("{0} is not found.", "License"));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A missing license yields IsExisted false and a not-found error. A found license always
        /// gets its id, virtual-machine flag, expiry and type, even when validation fails. Validity
        /// then decides whether the remaining days and warning flag are filled, or the validation
        /// error is.
        /// </summary>
        public static LicenseStatus GetLicenseStatusFromMachine()
        {
            try
            {
                var status = new LicenseStatus();
                var Manager = new LicenseManager();
                var isExisted = Manager.LoadLicenseFromMachine();
                if (isExisted)
                {
                    status.IsExisted = true;
                    LicenceValidationResult isValid = Manager.ValidateLicense(true);
                    status.Id = Manager.EQQLicense.Id.ToString();
                    status.IsOnVirtualMachine = Manager.IsOnVirtualMachine;
                    // The expiry is formatted as a two-digit day, an abbreviated month name and a
                    // four-digit year, with the month name taken from the current culture.
                    status.ExpiredDate = Manager.EQQLicense.Expiration.ToString("dd-MMM-yyyy");
                    status.LicenceType = Manager.EQQLicense.Type.ToString();

                    if (isValid.IsValid == true)
                    {
                        status.IsValid = true;

                        // Days are counted from today's midnight to the expiry, truncated, then
                        // reduced by one. An expiry exactly ten days after today gives 10.0, then
                        // 10, then 9.
                        status.RemainingDays = (int)(Manager.EQQLicense.Expiration - DateTime.Today).TotalDays - 1;
                        
                        // A valid trial license is always flagged for a warning, however many days
                        // remain.
                        if (Manager.EQQLicense.Type == LicenseType.Trial)
                        {
                            // Warning Trial Expired Date
                            status.IsWarningExpiredDate = true;
                        }
                        else
                        {
                            // Other license types warn only once the remaining days fall to or
                            // below the configured DayBeforeExpireLicense setting. With a setting
                            // of 30 and 9 days left, the flag is set.
                            var warningDayBeforeExpiredDate = Settings.Default.DayBeforeExpireLicense;
                            if (status.RemainingDays <= warningDayBeforeExpiredDate)
                            {
                                status.IsWarningExpiredDate = true;
                            }
                        }
                    }
                    else
                    {
                        status.IsValid = false;
                        status.LicenseError = isValid.Error;
                    }
                }
                else
                {
                    status.IsExisted = false;
                    status.LicenseError = string.Format("{0} is not found.", "License");
                }

                return status;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps and messages as GetLicenseStatusFromMachine, but the license is
        /// parsed from the given text instead of loaded from the machine.
        /// </summary>
        public static LicenseStatus GetLicenseStatusFromText(string data)
        {
            try
            {
                var status = new LicenseStatus();
                var Manager = new LicenseManager();
                var isExisted = Manager.LoadLicenseFromText(data);
                if (isExisted)
                {
                    status.IsExisted = true;
                    LicenceValidationResult isValid = Manager.ValidateLicense(true);
                    status.Id = Manager.EQQLicense.Id.ToString();
                    status.IsOnVirtualMachine = Manager.IsOnVirtualMachine;
                    status.ExpiredDate = Manager.EQQLicense.Expiration.ToString("dd-MMM-yyyy");
                    status.LicenceType = Manager.EQQLicense.Type.ToString();

                    if (isValid.IsValid == true)
                    {
                        status.IsValid = true;

                        // Calc Remaining Days
                        status.RemainingDays = (int)(Manager.EQQLicense.Expiration - DateTime.Today).TotalDays - 1;

                        if (Manager.EQQLicense.Type == LicenseType.Trial)
                        {
                            // Warning Trial Expired Date
                            status.IsWarningExpiredDate = true;
                        }
                        else
                        {
                            var warningDayBeforeExpiredDate = Settings.Default.DayBeforeExpireLicense;
                            if (status.RemainingDays <= warningDayBeforeExpiredDate)
                            {
                                status.IsWarningExpiredDate = true;
                            }
                        }
                    }
                    else
                    {
                        status.IsValid = false;
                        status.LicenseError = isValid.Error;
                    }
                }
                else
                {
                    status.IsExisted = false;
                    status.LicenseError = string.Format("{0} is not found.", "License");
                }

                return status;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The limit checks call LoadLicenseFromMachine without looking at its result, so the
        /// answer comes entirely from the manager's method for that limit.
        /// </summary>
        public static bool IsExceedServer()
        {
            var Manager = new LicenseManager();
            Manager.LoadLicenseFromMachine();
            bool result = Manager.IsExceedServer();
            return result;
        }

        public static bool IsExceedDatabase()
        {
            var Manager = new LicenseManager();
            Manager.LoadLicenseFromMachine();
            bool result = Manager.IsExceedDatabase();
            return result;
        }

        public static bool IsExceedActiveUser()
        {
            var Manager = new LicenseManager();
            Manager.LoadLicenseFromMachine();
            bool result = Manager.IsExceedActiveUser();
            return result;
        }

        /// <summary>
        /// The query and view checks pass the database name on to the manager, which decides the
        /// answer for that database.
        /// </summary>
        public static bool IsExceedActiveQuery(string database)
        {
            var Manager = new LicenseManager();
            Manager.LoadLicenseFromMachine();
            bool result = Manager.IsExceedActiveQuery(database);
            return result;
        }

        public static bool IsExceedActiveView(string database)
        {
            var Manager = new LicenseManager();
            Manager.LoadLicenseFromMachine();
            bool result = Manager.IsExceedActiveView(database);
            return result;
        }

        public static bool IsAllowingEpilogue()
        {
            var Manager = new LicenseManager();
            Manager.LoadLicenseFromMachine();

            // View Epilogue Feature
            string epilogueFeature = Manager.EQQLicense.ProductFeatures.Get("eqq-epilogue");
            // A missing or empty feature value counts as allowed, and so does "1". Any other
            // value, such as "0", disallows the feature.
            if (string.IsNullOrEmpty(epilogueFeature) || epilogueFeature == "1")
            {
                //Allowing
                return true;
            }
            else
            {
                //Disallowing
                return false;
            }

        }

    }
}
