/*
 * Checks, removes and installs licenses through a native licensing library whose path the caller
 * passes in. Each public method loads the library, looks up its exported functions by name and
 * wraps them as the delegates declared here. It then calls them and turns the integer results into
 * a LicenseData value, a bool or an exception. The library is released in every method's finally
 * block, so no handle is kept between calls. Two methods switch the process-wide current directory
 * to a license folder just before checkout and restore it in finally, so other code running in the
 * process at the same time sees that folder meanwhile.
 */
using ValraRia.Model;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValraRia.Helpers
{
    /// <summary>
    /// Holds no state; every method is static and every native call goes through delegates built
    /// inside that call.
    /// </summary>
    public class RepriseWrapper
    {
        // Essential declarations
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int rlmez_checkout(string product, string version, ref int days);
        /// <summary>
        /// Takes the day count as an input, unlike checkout, which writes it back through ref;
        /// InstallLicense passes in the days it read from checkout.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int rlmez_demo(string product, string version, int days);
        /// <summary>
        /// Takes only product and version; both methods that call it treat a zero result as
        /// success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int rlmez_demox(string product, string version);
        /// <summary>
        /// Every caller hands in a fresh 1000-byte buffer and then reads the message from the
        /// returned pointer through Reprise.marshalToString, not from the buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr rlmez_errstring(int err, byte[] sarray);  // Use byte [] instead of string

        /// <summary>
        /// Reads the webProduct license without changing the current directory. A result of 0 maps
        /// by days: negative is Expired, zero is Permanent and positive is Installed. -1 is
        /// NotFound and -3 is Expired; any other code is thrown with the library's message.
        /// </summary>
        public static LicenseData GetInstalledLicense(string libPath, string webProduct, string version)
        {
            // Declaration
            int days = 0;

            // Load RLM dll
            IntPtr hinstance = Reprise.LoadLibrary(libPath);
            // Everything after loading runs inside try, so finally frees the library on every
            // return and on every exception.
            try
            {
                IntPtr functionPtr = Reprise.GetProcAddress(hinstance, "rlmez_checkout");
                IntPtr errstringFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_errstring");

                // Convert into delegate type
                RepriseWrapper.rlmez_checkout  rlmez_checkout = (RepriseWrapper.rlmez_checkout)Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(RepriseWrapper.rlmez_checkout));
                // The delegates wrap addresses inside the loaded library, so they are usable only
                // until finally releases it.
                RepriseWrapper.rlmez_errstring rlmez_errstring = (RepriseWrapper.rlmez_errstring)Marshal.GetDelegateForFunctionPointer(errstringFuncPtr, typeof(RepriseWrapper.rlmez_errstring));

                // Execute RLM
                int result = rlmez_checkout(webProduct, version, ref days);

                // Define output data
                var licenseData = new LicenseData();

                // If success
                if (result == 0)
                {
                    // Example: result 0 with days 30 skips the first two tests and returns
                    // Installed with Days 30, while days 0 returns Permanent.
                    if (days < 0)
                    {
                        licenseData.Days = days;
                        licenseData.Status = LicenseStatus.Expired;
                        return licenseData;
                    }
                    else if (days == 0)
                    {
                        licenseData.Days = days;
                        licenseData.Status = LicenseStatus.Permanent;
                        return licenseData;
                    }
                    else
                    {
                        licenseData.Days = days;
                        licenseData.Status = LicenseStatus.Installed;
                        return licenseData;
                    }
                }
                else if (result == -1)
                {
                    // Days is copied as checkout left it, which may still be the initial 0.
                    licenseData.Days = days;
                    licenseData.Status = LicenseStatus.NotFound;
                    return licenseData;
                }
                else if (result == -3)
                {
                    licenseData.Days = days;
                    licenseData.Status = LicenseStatus.Expired;
                    return licenseData;
                }
                else
                {
                    // Error message request
                    byte[] msg = new byte[1000];
                    // Passes the failing checkout code so that the returned text describes that
                    // code.
                    IntPtr ptr = rlmez_errstring(result, msg);

                    // Throw error from RLM dll
                    string message = Reprise.marshalToString(ptr);
                    // Thrown inside try, so finally still frees the library before the exception
                    // reaches the caller.
                    throw new Exception(message);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Un-load library
                int counter = 0;
                // Calls FreeLibrary again while it returns true and stops after the tenth success.
                // Example: the sequence true, true, false ends with counter 2 after three calls;
                // if every call succeeds, the break ends the loop after the tenth call.
                while (Reprise.FreeLibrary(hinstance))
                {
                    counter++;
                    if (counter == 10)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same result and days mapping as GetInstalledLicense, but checks consoleProduct
        /// with licFolderPath as the current directory during checkout. The directory in effect
        /// before the call is captured before loading and put back in finally, even when checkout
        /// fails or the method throws.
        /// </summary>
        public static LicenseData GetLicenseFromFile(string libPath, string licFolderPath, string consoleProduct, string version)
        {
            // Declaration
            int days = 0;

            // Save the current directory
            var currentPath = Environment.CurrentDirectory;

            // Load RLM dll
            IntPtr hinstance = Reprise.LoadLibrary(libPath);
            try
            {
                IntPtr functionPtr = Reprise.GetProcAddress(hinstance, "rlmez_checkout");
                IntPtr errstringFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_errstring");

                // Convert into delegate type
                RepriseWrapper.rlmez_checkout rlmez_checkout = (RepriseWrapper.rlmez_checkout)Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(RepriseWrapper.rlmez_checkout));
                RepriseWrapper.rlmez_errstring rlmez_errstring = (RepriseWrapper.rlmez_errstring)Marshal.GetDelegateForFunctionPointer(errstringFuncPtr, typeof(RepriseWrapper.rlmez_errstring));

                // Set after the delegates are built and right before checkout; since the directory
                // is process-wide, other threads see licFolderPath until finally restores it.
                Environment.CurrentDirectory = licFolderPath;

                // Execute RLM
                int result = rlmez_checkout(consoleProduct, version, ref days);

                // Define output data
                var licenseData = new LicenseData();

                // If success
                if (result == 0)
                {
                    if (days < 0)
                    {
                        licenseData.Days = days;
                        licenseData.Status = LicenseStatus.Expired;
                        return licenseData;
                    }
                    else if (days == 0)
                    {
                        licenseData.Days = days;
                        licenseData.Status = LicenseStatus.Permanent;
                        return licenseData;
                    }
                    else
                    {
                        licenseData.Days = days;
                        licenseData.Status = LicenseStatus.Installed;
                        return licenseData;
                    }
                }
                else if (result == -1)
                {
                    licenseData.Days = days;
                    licenseData.Status = LicenseStatus.NotFound;
                    return licenseData;
                }
                else if (result == -3)
                {
                    licenseData.Days = days;
                    licenseData.Status = LicenseStatus.Expired;
                    return licenseData;
                }
                else
                {
                    // Error message request
                    byte[] msg = new byte[1000];
                    IntPtr ptr = rlmez_errstring(result, msg);

                    // Throw error from RLM dll
                    string message = Reprise.marshalToString(ptr);
                    throw new Exception(message);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restore the saved directory
                Environment.CurrentDirectory = currentPath;

                // Un-load library
                int counter = 0;
                // The directory is restored before the library is released, and this release loop
                // is bounded the same way as in GetInstalledLicense.
                while (Reprise.FreeLibrary(hinstance))
                {
                    counter++;
                    if (counter == 10)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the webProduct license and either returns true or throws; it never returns
        /// false. Checkout only tests for presence: any result other than -1, including -3 and
        /// other error codes, goes on to the removal call.
        /// </summary>
        public static bool RemoveInstalledLicense(string libPath, string webProduct, string version)
        {
            // Declaration
            int days = 0;

            // Load RLM dll
            IntPtr hinstance = Reprise.LoadLibrary(libPath);
            try
            {
                IntPtr checkoutFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_checkout");
                IntPtr unInstallFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_demox");
                IntPtr errstringFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_errstring");

                // Convert into delegate type
                RepriseWrapper.rlmez_checkout   rlmez_checkout   = (RepriseWrapper.rlmez_checkout)Marshal.GetDelegateForFunctionPointer(checkoutFuncPtr, typeof(RepriseWrapper.rlmez_checkout));
                RepriseWrapper.rlmez_demox      rlmez_demox      = (RepriseWrapper.rlmez_demox)Marshal.GetDelegateForFunctionPointer(unInstallFuncPtr, typeof(RepriseWrapper.rlmez_demox));
                RepriseWrapper.rlmez_errstring  rlmez_errstring  = (RepriseWrapper.rlmez_errstring)Marshal.GetDelegateForFunctionPointer(errstringFuncPtr, typeof(RepriseWrapper.rlmez_errstring));

                // Check if license already installed
                int result = rlmez_checkout(webProduct, version, ref days);
                if (result != -1)
                {
                    // Successful remove old license
                    if (rlmez_demox(webProduct, version) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        string err = "Remove license failed";

                        // Error message request
                        byte[] msg = new byte[1000];
                        IntPtr ptr = rlmez_errstring(result, msg);

                        // Throw error from RLM dll
                        string message = Reprise.marshalToString(ptr);
                        // The message joins a fixed prefix and the library text, for example
                        // "Remove license failed. " followed by what rlmez_errstring returned.
                        throw new Exception(string.Format("{0}. {1}", err, message));

                    }
                }
                else
                {
                    // Only -1 from checkout counts as no license; this message is fixed and the
                    // library is not asked for text.
                    throw new Exception("No license was installed on this machine");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Un-load library
                int counter = 0;
                while (Reprise.FreeLibrary(hinstance))
                {
                    counter++;
                    if (counter == 10)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the remaining days of the consoleProduct license in licFolderPath. It then
        /// replaces the webProduct license with a demo license for the same number of days. It
        /// returns nothing on success and throws for a permanent console license, for a failed
        /// removal or install, and for every negative days value.
        /// </summary>
        public static void InstallLicense(string libPath, string licFolderPath, string consoleProduct, string webProduct, string version)
        {
            // Declaration
            int days = 0;

            // Save the current directory
            var currentPath = Environment.CurrentDirectory;

            // Load RLM dll
            IntPtr hinstance = Reprise.LoadLibrary(libPath);
            try
            {
                IntPtr functionPtr = Reprise.GetProcAddress(hinstance, "rlmez_checkout");
                IntPtr webFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_demox");
                IntPtr consoleFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_demo");
                IntPtr errstringFuncPtr = Reprise.GetProcAddress(hinstance, "rlmez_errstring");

                // Convert into delegate type
                RepriseWrapper.rlmez_checkout   rlmez_checkout  = (RepriseWrapper.rlmez_checkout)Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(RepriseWrapper.rlmez_checkout));
                RepriseWrapper.rlmez_demox      rlmez_demox     = (RepriseWrapper.rlmez_demox)Marshal.GetDelegateForFunctionPointer(webFuncPtr, typeof(RepriseWrapper.rlmez_demox));
                RepriseWrapper.rlmez_demo       rlmez_demo      = (RepriseWrapper.rlmez_demo)Marshal.GetDelegateForFunctionPointer(consoleFuncPtr, typeof(RepriseWrapper.rlmez_demo));
                RepriseWrapper.rlmez_errstring  rlmez_errstring = (RepriseWrapper.rlmez_errstring)Marshal.GetDelegateForFunctionPointer(errstringFuncPtr, typeof(RepriseWrapper.rlmez_errstring));

                Environment.CurrentDirectory = licFolderPath;

                // Check if license already installed
                int result = rlmez_checkout(consoleProduct, version, ref days);
                // Branches on days rather than on result, so the result code is examined by name
                // only when days comes back negative.
                if (days >= 0)
                {
                    // A console license with zero days is rejected before the web license is
                    // touched.
                    if (days == 0)
                    {
                        throw new Exception("Permanent license");
                    }
                    else
                    {
                        // Example: days 30 prints "29 days to expiration", then the web license is
                        // removed and a new one is created with 30 days, not 29.
                        Console.WriteLine((days - 1).ToString() + " days to expiration");

                        // Removal must report success first; if it does not, the install call is
                        // skipped and an exception is thrown.
                        if (rlmez_demox(webProduct, version) == 0)
                        {
                            // Successful remove old license
                            if (rlmez_demo(webProduct, version, days) != 0)
                            {
                                // Reached only after removal reported success, and nothing here
                                // reinstates the removed web license.
                                string err = "Install new license failed";

                                // Error message request
                                byte[] msg = new byte[1000];
                                IntPtr ptr = rlmez_errstring(result, msg);

                                // Throw error from RLM dll
                                string message = Reprise.marshalToString(ptr);
                                throw new Exception(string.Format("{0}. {1}", err, message));
                            }
                        }
                        else
                        {
                            string err = "Uninstall old license failed";

                            // Error message request
                            byte[] msg = new byte[1000];
                            IntPtr ptr = rlmez_errstring(result, msg);

                            // Throw error from RLM dll
                            string message = Reprise.marshalToString(ptr);
                            throw new Exception(string.Format("{0}. {1}", err, message));
                        }
                    }
                }
                else
                {
                    // Negative days: -141, -1 and -3 get fixed messages without asking the
                    // library, checked in that order; any other code gets the library's text.
                    if (result == -141)
                    {
                        throw new Exception("Your RLM-ez evaluation has expired");
                    }
                    else if (result == -1)
                    {
                        throw new Exception("No license file was found");
                    }
                    else if (result == -3)
                    {
                        throw new Exception("Target license is expired");
                    }
                    else
                    {
                        string err = "Target license got error";

                        // Error message request
                        byte[] msg = new byte[1000];
                        IntPtr ptr = rlmez_errstring(result, msg);

                        // Throw error from RLM dll
                        string message = Reprise.marshalToString(ptr);
                        throw new Exception(string.Format("{0}. {1}", err, message));
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restore the saved directory
                Environment.CurrentDirectory = currentPath;

                // Un-load library
                int counter = 0;
                // The directory is restored before this bounded release loop, as in
                // GetLicenseFromFile.
                while (Reprise.FreeLibrary(hinstance))
                {
                    counter++;
                    if (counter == 10)
                    {
                        break;
                    }
                }
            }
        }
}
}
