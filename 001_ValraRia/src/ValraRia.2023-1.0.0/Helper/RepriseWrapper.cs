/*
 * Reads, removes and reinstalls product licenses through a native licensing library loaded from a
 * caller-given path, binding its exports to Cdecl delegates. Each public method loads the library,
 * resolves only the exports it needs through Reprise.GetProcAddress, makes its calls, and releases
 * the handle in a finally block. The two methods that read a license folder switch the process
 * working directory to that folder for the checkout and restore it in finally. Checkout return
 * codes and the day count become a LicenseData status, or an exception whose text comes from
 * rlmez_errstring.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ValraRia.Model;
using Helpers = ValraRia.Helpers;

namespace ValraRia.Helpers
{
    /// <summary>
    /// Holds no state: each method loads and releases the library itself, so no handle or delegate
    /// outlives a single call.
    /// </summary>
    public class RepriseWrapper
    {
        /// <summary>
        /// The days argument is passed by reference so the native checkout can write the remaining
        /// day count back into the caller's variable.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int rlmez_checkout(String product, String version, ref int days);

        /// <summary>
        /// Used only by InstallLicense to write a day count for the web product; a nonzero return
        /// is treated as failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int rlmez_demo(String product, String version, int days);

        /// <summary>
        /// Both callers treat a return of 0 as success and anything else as failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int rlmez_demox(String product, String version);

        /// <summary>
        /// Takes an error code and a caller-supplied byte buffer and returns a native pointer,
        /// which callers pass to Reprise.marshalToString to get the message text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr rlmez_errstring(int err, byte[] sarray);

        /// <summary>
        /// Checks out webProduct from the library at libPath without touching the working
        /// directory, and maps the result to a status. Return -1 gives NotFound and -3 gives
        /// Expired; codes other than 0, -1 and -3 are thrown as exceptions.
        /// </summary>
        public static LicenseData GetInstalledLicense(string libPath, string webProduct, string version)
        {
            var ret = 0;
            // Must be initialised before being passed by ref; whatever the native call leaves here
            // is copied into LicenseData.Days on every path that returns.
            var days = 0;

            // LoadLibrary runs before the try, so if it throws, the finally block that frees the
            // library is never entered.
            var myRlm = Reprise.LoadLibrary(libPath);

            try
            {
                // Exports are looked up by name, and both are wrapped as delegates before any
                // native call is made.
                var rlmez_checkoutPtr = Reprise.GetProcAddress(myRlm, "rlmez_checkout");
                var rlmez_errstringPtr = Reprise.GetProcAddress(myRlm, "rlmez_errstring");

                var rlmez_checkout = (rlmez_checkout)Marshal.GetDelegateForFunctionPointer(rlmez_checkoutPtr, typeof(rlmez_checkout));
                var rlmez_errstring = (rlmez_errstring)Marshal.GetDelegateForFunctionPointer(rlmez_errstringPtr, typeof(rlmez_errstring));

                ret = rlmez_checkout(webProduct, version, ref days);

                var liceseData = new LicenseData();
                if (ret == 0)
                {
                    // On a success code, the sign of days picks the status: -2 gives Expired, 0
                    // gives Permanent and 90 gives Installed, each with Days set to that same
                    // number.
                    if (days < 0)
                    {
                        liceseData.Days = days;
                        liceseData.Status = LicenseStatus.Expired;
                        return liceseData;
                    }
                    else if (days == 0)
                    {
                        liceseData.Days = days;
                        liceseData.Status = LicenseStatus.Permanent;
                        return liceseData;
                    }
                    else
                    {
                        liceseData.Days = days;
                        liceseData.Status = LicenseStatus.Installed;
                        return liceseData;
                    }
                }
                else if (ret == -1)
                {
                    // Code -1 is returned as a NotFound status rather than thrown, so callers can
                    // branch on it without a try block.
                    liceseData.Days = days;
                    liceseData.Status = LicenseStatus.NotFound;
                    return liceseData;
                }
                else if (ret == -3)
                {
                    // Code -3 gives the same Expired status as a success with negative days, but
                    // Days holds whatever the native call wrote.
                    liceseData.Days = days;
                    liceseData.Status = LicenseStatus.Expired;
                    return liceseData;
                }
                else
                {
                    // The 1000-byte buffer is handed to rlmez_errstring along with the code, and
                    // the returned pointer is converted into the exception message.
                    var buff = new byte[1000];
                    throw new Exception(Reprise.marshalToString(rlmez_errstring(ret, buff)));
                }
            }
            catch
            {
                // Rethrows the original exception with its stack trace; the finally block still
                // releases the library as the exception leaves the method.
                throw;
            }
            finally
            {
                // Calls FreeLibrary while it keeps reporting success, stopping after ten
                // successful calls. For example, if it succeeds twice and then returns false, the
                // loop ends with i at 2.
                var i = 0;
                while (Reprise.FreeLibrary(myRlm))
                {
                    i++;
                    if (i == 10)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same status mapping as GetInstalledLicense, but checks out consoleProduct while
        /// the process working directory points at licFolderPath.
        /// </summary>
        public static LicenseData GetLicenseFromFile(string libPath, string licFolderPath, string consoleProduct, string version)
        {
            var ret = 0;
            var days = 0;

            // Saved before anything can fail, so that finally can put the process-wide working
            // directory back.
            var currentDirectory = Environment.CurrentDirectory;

            var myRlm = Reprise.LoadLibrary(libPath);

            try
            {
                var rlmez_checkoutPtr = Reprise.GetProcAddress(myRlm, "rlmez_checkout");
                var rlmez_errstringPtr = Reprise.GetProcAddress(myRlm, "rlmez_errstring");

                var rlmez_checkout = (rlmez_checkout)Marshal.GetDelegateForFunctionPointer(rlmez_checkoutPtr, typeof(rlmez_checkout));
                var rlmez_errstring = (rlmez_errstring)Marshal.GetDelegateForFunctionPointer(rlmez_errstringPtr, typeof(rlmez_errstring));

                // Set after the delegates are bound and just before checkout. Any exception from
                // here on still reaches the restore in finally.
                Environment.CurrentDirectory = licFolderPath;

                ret = rlmez_checkout(consoleProduct, version, ref days);

                var liceseData = new LicenseData();
                if (ret == 0)
                {
                    if (days < 0)
                    {
                        liceseData.Days = days;
                        liceseData.Status = LicenseStatus.Expired;
                        return liceseData;
                    }
                    else if (days == 0)
                    {
                        liceseData.Days = days;
                        liceseData.Status = LicenseStatus.Permanent;
                        return liceseData;
                    }
                    else
                    {
                        liceseData.Days = days;
                        liceseData.Status = LicenseStatus.Installed;
                        return liceseData;
                    }
                }
                else if (ret == -1)
                {
                    liceseData.Days = days;
                    liceseData.Status = LicenseStatus.NotFound;
                    return liceseData;
                }
                else if (ret == -3)
                {
                    liceseData.Days = days;
                    liceseData.Status = LicenseStatus.Expired;
                    return liceseData;
                }
                else
                {
                    var buff = new byte[1000];
                    throw new Exception(Reprise.marshalToString(rlmez_errstring(ret, buff)));
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restored before the library is released, on both the return path and the throw
                // path.
                Environment.CurrentDirectory = currentDirectory;

                var i = 0;
                while (Reprise.FreeLibrary(myRlm))
                {
                    i++;
                    if (i == 10)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when rlmez_demox reports 0 for webProduct and throws otherwise, so false is
        /// never returned. A checkout runs first only to read its code: -1 aborts with "No license
        /// was installed", and any other code lets the removal go ahead.
        /// </summary>
        public static bool RemoveInstalledLicense(string libPath, string webProduct, string version)
        {
            var ret = 0;
            // Needed only as the ref argument; the day count written into it is not read
            // afterwards.
            var days = 0;

            var myRlm = Reprise.LoadLibrary(libPath);

            try
            {
                var rlmez_checkoutPtr = Reprise.GetProcAddress(myRlm, "rlmez_checkout");
                var rlmez_demoxPtr = Reprise.GetProcAddress(myRlm, "rlmez_demox");
                var rlmez_errstringPtr = Reprise.GetProcAddress(myRlm, "rlmez_errstring");

                var rlmez_checkout = (rlmez_checkout)Marshal.GetDelegateForFunctionPointer(rlmez_checkoutPtr, typeof(rlmez_checkout));
                var rlmez_demox = (rlmez_demox)Marshal.GetDelegateForFunctionPointer(rlmez_demoxPtr, typeof(rlmez_demox));
                var rlmez_errstring = (rlmez_errstring)Marshal.GetDelegateForFunctionPointer(rlmez_errstringPtr, typeof(rlmez_errstring));

                ret = rlmez_checkout(webProduct, version, ref days);

                // Only -1 counts as absence; success, expiry and every other code all proceed to
                // rlmez_demox.
                if (ret != -1)
                {
                    if (rlmez_demox(webProduct, version) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        var msg = "Remove license failed";
                        var buff = new byte[1000];
                        var detail = Reprise.marshalToString(rlmez_errstring(ret, buff));
                        throw new Exception(string.Format("{0}. {1}", msg, detail));
                    }
                }
                else
                {
                    throw new Exception("No license was installed on this machine");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                var i = 0;
                while (Reprise.FreeLibrary(myRlm))
                {
                    i++;
                    if (i == 10)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the console product's license from licFolderPath. When its day count is positive,
        /// it calls rlmez_demox and then rlmez_demo for the web product with that same count.
        /// Returns normally only when both calls report 0; every other outcome throws.
        /// </summary>
        public static void InstallLicense(string libPath, string licFolderPath, string consoleProduct, string webProduct, string version)
        {
            var ret = 0;
            var days = 0;

            var currentDirectory = Environment.CurrentDirectory;

            var myRlm = Reprise.LoadLibrary(libPath);

            try
            {
                var rlmez_checkoutPtr = Reprise.GetProcAddress(myRlm, "rlmez_checkout");
                var rlmez_demoxPtr = Reprise.GetProcAddress(myRlm, "rlmez_demox");
                var rlmez_demoPtr = Reprise.GetProcAddress(myRlm, "rlmez_demo");
                var rlmez_errstringPtr = Reprise.GetProcAddress(myRlm, "rlmez_errstring");

                var rlmez_checkout = (rlmez_checkout)Marshal.GetDelegateForFunctionPointer(rlmez_checkoutPtr, typeof(rlmez_checkout));
                var rlmez_demox = (rlmez_demox)Marshal.GetDelegateForFunctionPointer(rlmez_demoxPtr, typeof(rlmez_demox));
                var rlmez_demo = (rlmez_demo)Marshal.GetDelegateForFunctionPointer(rlmez_demoPtr, typeof(rlmez_demo));
                var rlmez_errstring = (rlmez_errstring)Marshal.GetDelegateForFunctionPointer(rlmez_errstringPtr, typeof(rlmez_errstring));

                Environment.CurrentDirectory = licFolderPath;

                // The checkout uses consoleProduct rather than webProduct, so the day count comes
                // from the license in licFolderPath.
                ret = rlmez_checkout(consoleProduct, version, ref days);

                if (days >= 0)
                {
                    if (days == 0)
                    {
                        // A day count of 0 stops the install before rlmez_demox or rlmez_demo is
                        // called.
                        throw new Exception("Permanent license");
                    }
                    else
                    {
                        // expire in days to expiration . . .
                        Console.WriteLine($"{days - 1} days to expiration");
                        // rlmez_demo is called only after rlmez_demox returns 0; a nonzero result
                        // throws "Uninstall old license failed" without calling rlmez_demo.
                        if (rlmez_demox(webProduct, version) == 0)
                        {
                            // The day count is passed through unchanged. For example, a console
                            // license reporting 30 days gives rlmez_demo 30, while the console
                            // line above prints 29.
                            if (rlmez_demo(webProduct, version, days) != 0)
                            {
                                var msg = "Install new license failed";
                                var buff = new byte[1000];
                                var detail = Reprise.marshalToString(rlmez_errstring(ret, buff));
                                throw new Exception(string.Format("{0}. {1}", msg, detail));
                            }
                        }
                        else
                        {
                            var msg = "Uninstall old license failed";
                            var buff = new byte[1000];
                            var detail = Reprise.marshalToString(rlmez_errstring(ret, buff));
                            throw new Exception(string.Format("{0}. {1}", msg, detail));
                        }
                    }
                }
                else
                {
                    // Negative days: codes -141, -1 and -3 get fixed messages, and any other code
                    // throws with text from rlmez_errstring.
                    if (ret == -141)
                    {
                        throw new Exception("Your RLM-ez evaluation has expired");
                    }
                    else if (ret == -1)
                    {
                        throw new Exception("No license file was found");
                    }
                    else if (ret == -3)
                    {
                        throw new Exception("Target license is expired");
                    }
                    else
                    {
                        var msg = "Target license got error";
                        var buff = new byte[1000];
                        var detail = Reprise.marshalToString(rlmez_errstring(ret, buff));
                        throw new Exception(string.Format("{0}. {1}", msg, detail));
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Reset here so that a throw from any branch above still leaves the original
                // working directory in place.
                Environment.CurrentDirectory = currentDirectory;

                var i = 0;
                while (Reprise.FreeLibrary(myRlm))
                {
                    i++;
                    if (i == 10)
                    {
                        break;
                    }
                }
            }
        }
    }
}
