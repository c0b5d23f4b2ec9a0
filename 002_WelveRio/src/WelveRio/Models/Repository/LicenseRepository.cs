/*
 * Reads, imports, issues, refreshes and checks the product license that lives in License.lic under
 * the application's base directory. GetLicense turns the machine's license into a view model
 * holding client details and, for each feature, its current usage, limit and display text.
 * ImportLicense either saves an uploaded license file or, when that license has no "mac"
 * attribute, passes its activation code to ValidateAndIssueLicense, which asks the remote license
 * API for a license bound to this machine and saves it. RefreshLicense and GetLicenseStatus load
 * the installed license and query the same API by license ID. LoadLicenseStatusFailed turns API
 * error codes into user messages for the three network methods.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataEntities;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using WelveRio.Properties;
using Newtonsoft.Json;
using RestSharp;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Class LicenseRepository.
    /// Implements the <see cref="WelveRio.Models.IRepository.ILicenseRepository" />
    /// </summary>
    /// <seealso cref="WelveRio.Models.IRepository.ILicenseRepository" />
    public class LicenseRepository : ILicenseRepository
    {
        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns>GetLicenseViewModel.</returns>
        /// <exception cref="Exception"></exception>
        public GetLicenseViewModel GetLicense()
        {
            // The catch only rethrows with "throw;", so any exception from loading or parsing the
            // license reaches the caller unchanged with its original stack trace.
            try
            {
                // All customer, attribute and feature data below is read straight off this one
                // license object, so each view model field mirrors the installed license.
                var licenseInfo = LicenseHelper.GetLicenseOfMachine();
                var detail = new GetLicenseViewModel();
                detail.ClientInfo = new ClientInfo()
                {
                    Name = licenseInfo.Customer.Name,
                    Company = licenseInfo.Customer.Company,
                    Email = licenseInfo.Customer.Email,
                    MACAddress = licenseInfo.AdditionalAttributes.Get("mac"),
                    ServerName = licenseInfo.AdditionalAttributes.Get("server-name")
                };
                var eqqEpilogue = licenseInfo.ProductFeatures.Get("eqq-epilogue");

                // Expiration is converted to local time so the caller sees the server's local
                // clock rather than the stored value.
                detail.LicenseInfo = new LicenseInfo()
                {
                    Expiration = licenseInfo.Expiration.ToLocalTime(),
                    ID = licenseInfo.Id,
                    LicenseEdition = licenseInfo.AdditionalAttributes.Get("edition"),
                    Quantity = licenseInfo.Quantity
                };

                detail.LicenseInfo.Features = new List<Feature>();

                // This sentinel marks a feature with no limit: a feature whose numeric Value
                // equals it is shown as "Unlimited" instead of its number.
                var unlimitedFlagVal = new LicenseManager().GetUnlimitedFlagValInt(licenseInfo);

                // Each product feature in the license produces exactly one Feature entry, added in
                // the order GetAll returns them.
                foreach (var feature in licenseInfo.ProductFeatures.GetAll())
                {
                    var data = new Feature() { Name = feature.Key };
                    // Metered features get a live count from LicenseManager, and both user keys
                    // share the same user count; every other key, including "eqq-epilogue",
                    // reports a usage of 0.
                    switch (feature.Key)
                    {
                        case "eqq-server":
                            data.CurrentUsage = LicenseManager.GetServerCount();
                            break;
                        case "eqq-database":
                            data.CurrentUsage = LicenseManager.GetActiveDatabaseCount();
                            break;
                        case "eqq-active-query":
                            data.CurrentUsage = LicenseManager.GetActiveQueryCount();
                            break;
                        case "eqq-active-user":
                        case "eqq-licensed-user":
                            data.CurrentUsage = LicenseManager.GetUserCount();
                            break;
                        case "eqq-active-view":
                            data.CurrentUsage = LicenseManager.GetActiveViewCount();
                            break;
                        default:
                            data.CurrentUsage = 0;
                            break;
                    }
                    // The raw feature value is converted to an int; a value Convert cannot handle
                    // throws here, and that ends the whole GetLicense call rather than skipping
                    // just this feature.
                    data.Value = Convert.ToInt32(feature.Value);
                    // An additional attribute with the same key as the feature may hold JSON with
                    // Label and FeatureDataType, for example
                    // {"Label":"Servers","FeatureDataType":"NUMBER"}; without it the label falls
                    // back to the key and the type to NUMBER.
                    var clData = licenseInfo.AdditionalAttributes.Get(feature.Key);
                    if (!String.IsNullOrEmpty(clData))
                    {
                        // The JSON is read as a dynamic object, so Label and FeatureDataType are
                        // taken by name at run time, with no fixed class behind them.
                        dynamic currentFeature = JsonConvert.DeserializeObject<dynamic>(clData);
                        data.Label = currentFeature.Label;
                        data.FeatureDataType = currentFeature.FeatureDataType;
                    }
                    else
                    {
                        data.Label = feature.Key;
                        data.FeatureDataType = "NUMBER";
                    }
                    // A label that still equals the raw key, either from the fallback or because
                    // the JSON repeated the key, is swapped for a readable name for known keys;
                    // unknown keys keep their name as label.
                    if (data.Label == data.Name)
                    {
                        switch (feature.Key)
                        {
                            case "eqq-server":
                                data.Label = "Active Servers";
                                break;
                            case "eqq-database":
                                data.Label = "Active Databases";
                                break;
                            case "eqq-active-query":
                                data.Label = "Active Queries";
                                break;
                            case "eqq-active-user":
                            case "eqq-licensed-user":
                                data.Label = "Active Users";
                                break;
                            case "eqq-active-view":
                                data.Label = "Active Views";
                                break;
                            case "eqq-epilogue":
                                data.Label = "Use Query Epilogue";
                                break;
                            default:
                                data.Label = data.Name;
                                break;
                        }
                    }
                    // The type check lower-cases first, so "Boolean" and "BOOLEAN" both match; a
                    // boolean feature shows "Yes" only for value 1, and 0, 2 or any other value
                    // shows "No".
                    if (data.FeatureDataType.ToLower() == "boolean")
                    {
                        data.DisplayValue = data.Value == 1 ? "Yes" : "No";
                    }
                    else
                    {
                        // A numeric feature shows its number as text, for example Value 5 gives
                        // "5", unless it equals the unlimited sentinel, in which case it shows
                        // "Unlimited".
                        data.DisplayValue = data.Value == unlimitedFlagVal ? "Unlimited" : $"{ data.Value}";
                    }

                    detail.LicenseInfo.Features.Add(data);
                }

                return detail;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Imports the license.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>Task&lt;ImportLicenseViewModel&gt;.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<ImportLicenseViewModel> ImportLicense(ImportLicenseBindingModel model)
        {
            try
            {
                // The uploaded bytes are turned into text once, and both the LicenseManager load
                // and the status check below parse that same text.
                var licenseData = Utility.ReadTextFromBinary(model.Data);

                var licenseManager = new LicenseManager();
                // A failed load does not end the import here; it only skips the activation-code
                // route, and the status check below still runs on the same text.
                var isLoadLicenseSuccess = licenseManager.LoadLicenseFromText(licenseData);

                if (isLoadLicenseSuccess)
                {
                    // The null-conditional keeps a missing "mac" attribute from throwing; with no
                    // MAC the license counts as unbound, its activation code goes to
                    // ValidateAndIssueLicense, and the uploaded file itself is never saved.
                    var macAddress = licenseManager.EQQLicense.AdditionalAttributes.Get("mac")?.ToUpper();
                    if (string.IsNullOrEmpty(macAddress))
                    {
                        var activationCode = licenseManager.EQQLicense.AdditionalAttributes.Get("activation-code");

                        return await this.ValidateAndIssueLicense(new ValidateAndIssueLicenseModel() { ActivationCode = activationCode });
                    }
                }
                // Only a license whose status is valid is written to disk; an invalid one still
                // comes back to the caller so its status can be shown.
                var licenseStatus = LicenseHelper.GetLicenseStatusFromText(licenseData);
                if (licenseStatus.IsValid)
                {
                    // The License folder is created on demand, and License.lic is overwritten with
                    // the exact uploaded bytes, not the decoded text.
                    string licenseFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License");
                    if (!Directory.Exists(licenseFolderPath))
                    {
                        Directory.CreateDirectory(licenseFolderPath);
                    }
                    string licensePath = Path.Combine(licenseFolderPath, "License.lic");
                    File.WriteAllBytes(licensePath, model.Data);

                    const string appInfoCacheKey = "AppInfo";
                    // Dropping the "AppInfo" cache entry after the file changes means a later read
                    // of it is not served from the entry cached before the new license was saved.
                    Utility.ClearCache(appInfoCacheKey);
                }
                var rs = new ImportLicenseViewModel { LoadLicenseStatus = licenseStatus };
                return rs;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Validates the and issue license.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>Task&lt;ImportLicenseViewModel&gt;.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<ImportLicenseViewModel> ValidateAndIssueLicense(ValidateAndIssueLicenseModel model)
        {
            // The result is created up front so every early exit inside the try can return a
            // normal response, with only LicenseError set and the other status fields at their
            // defaults.
            var loadLicenseStatus = new ImportLicenseViewModel
            {
                LoadLicenseStatus = new LicenseStatus()
            };
            try
            {
                // Connectivity is checked before any HTTP client is built or any request sent, so
                // an offline machine gets an error message instead of an exception.
                if (!Utility.IsInternetAvailable())
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to an internal error. Please check your internet connection and try again.";
                    return loadLicenseStatus;
                }

                var clientApi = await EQQLicenseAPIService.GetAuthenticatedHttpClientForEQQLicenseAPIService().ConfigureAwait(false);

                // This machine's server name and MAC address go into the request, and a blank
                // value for either stops the call before the API is contacted.
                var serverName = LicenseManager.GetServerName();
                var macAddress = LicenseManager.GetMacAddress();

                if (string.IsNullOrWhiteSpace(serverName) || string.IsNullOrWhiteSpace(macAddress))
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Mac Adress or Server Name could not be null or empty.";
                    return loadLicenseStatus;
                }
                // The path is appended directly after the configured base URL, so that setting
                // must end with a slash for the request path to come out right.
                var apiUrl = String.Format("{0}api/ProductLicenses/ValidateAndIssueProductLicense?activationCode={1}&macAddress={2}&serverName={3}", Settings.Default.EQQLicenseAPIUrl, model.ActivationCode, macAddress, serverName);

                var response = await clientApi.GetAsync(new Uri(apiUrl));
                if (!response.IsSuccessStatusCode)
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to system error. Please try again or contact technical support.";
                    return loadLicenseStatus;
                }
                var responseBody = response.Content.ReadAsStringAsync().Result;
                var responseModel = JsonConvert.DeserializeObject<ValidateAndIssueLicenseExtModel>(responseBody);

                // When the API reports failure, only its first error code is used; an empty code
                // list gives a null code, which LoadLicenseStatusFailed passes through as a null
                // LicenseError.
                if (!responseModel.IsValid)
                {
                    var errorMessage = responseModel.ErrorCode.FirstOrDefault();
                    return LoadLicenseStatusFailed(errorMessage);
                }

                // The API returns the license as text in Data; it is checked the same way as an
                // uploaded file, and only a valid one replaces License.lic, written as text with
                // WriteAllText.
                var licenseStatus = LicenseHelper.GetLicenseStatusFromText(responseModel.Data);
                if (licenseStatus.IsValid)
                {
                    string licenseFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License");
                    if (!Directory.Exists(licenseFolderPath))
                    {
                        Directory.CreateDirectory(licenseFolderPath);
                    }
                    string licensePath = Path.Combine(licenseFolderPath, "License.lic");
                    File.WriteAllText(licensePath, responseModel.Data);
                }
                loadLicenseStatus.LoadLicenseStatus = licenseStatus;
            }
            catch (Exception)
            {
                // Any exception in the try, whether from the HTTP client, JSON parsing or the file
                // write, is replaced by this generic message, and the original exception is not
                // attached to it.
                throw new Exception("Sorry, please try again later. This service is currently down.");
            }
            return loadLicenseStatus;
        }

        /// <summary>
        /// Refreshes the license.
        /// </summary>
        /// <returns>Task&lt;ImportLicenseViewModel&gt;.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<ImportLicenseViewModel> RefreshLicense()
        {
            // Same up-front result as in ValidateAndIssueLicense, so early exits return an error
            // message and no exception.
            var loadLicenseStatus = new ImportLicenseViewModel
            {
                LoadLicenseStatus = new LicenseStatus()
            };

            try
            {
                if (!Utility.IsInternetAvailable())
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to an internal error. Please check your internet connection and try again.";
                    return loadLicenseStatus;
                }

                var licenseManager = new LicenseManager();
                // The license ID sent to the API comes from the license already installed; if none
                // can be loaded, the call ends with the same message text used for a missing
                // internet connection.
                var loadLicenseResult = licenseManager.LoadLicenseFromMachine();
                if (!loadLicenseResult)
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to an internal error. Please check your internet connection and try again.";
                    return loadLicenseStatus;
                }
                var licenseID = licenseManager.EQQLicense.Id.ToString();

                var clientApi = await EQQLicenseAPIService.GetAuthenticatedHttpClientForEQQLicenseAPIService().ConfigureAwait(false);

                // Only the installed license's ID is sent; the response has the same shape as in
                // ValidateAndIssueLicense, and a valid license in it overwrites License.lic.
                var apiUrl = string.Format("{0}api/ProductLicenses/RefreshLicense?productLicenseId={1}", Settings.Default.EQQLicenseAPIUrl, licenseID);
                var response = await clientApi.GetAsync(new Uri(apiUrl));
                if (!response.IsSuccessStatusCode)
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to system error. Please try again or contact technical support.";
                    return loadLicenseStatus;
                }
                var responseBody = response.Content.ReadAsStringAsync().Result;
                var responseModel = JsonConvert.DeserializeObject<ValidateAndIssueLicenseExtModel>(responseBody);

                if (!responseModel.IsValid)
                {
                    var errorMessage = responseModel.ErrorCode.FirstOrDefault();
                    return LoadLicenseStatusFailed(errorMessage);
                }

                var licenseStatus = LicenseHelper.GetLicenseStatusFromText(responseModel.Data);
                if (licenseStatus.IsValid)
                {
                    string licenseFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License");
                    if (!Directory.Exists(licenseFolderPath))
                    {
                        Directory.CreateDirectory(licenseFolderPath);
                    }
                    string licensePath = Path.Combine(licenseFolderPath, "License.lic");
                    File.WriteAllText(licensePath, responseModel.Data);
                }
                loadLicenseStatus.LoadLicenseStatus = licenseStatus;
            }
            catch (Exception)
            {
                // As in ValidateAndIssueLicense, every failure inside the try becomes this one
                // generic exception without the original attached.
                throw new Exception("Sorry, please try again later. This service is currently down.");

            }
            return loadLicenseStatus;
        }

        /// <summary>
        /// Gets the license status.
        /// </summary>
        /// <returns>Task&lt;ImportLicenseViewModel&gt;.</returns>
        public async Task<ImportLicenseViewModel> GetLicenseStatus()
        {
            var loadLicenseStatus = new ImportLicenseViewModel
            {
                LoadLicenseStatus = new LicenseStatus()
            };
            try
            {
                if (!Utility.IsInternetAvailable())
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to an internal error. Please check your internet connection and try again.";
                    return loadLicenseStatus;
                }
                var licenseManager = new LicenseManager();
                // The status check needs a license already on the machine; without one it returns
                // a system-error message and makes no network call.
                var loadLicenseResult = licenseManager.LoadLicenseFromMachine();
                if (!loadLicenseResult)
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to system error. Please try again or contact technical support.";
                    return loadLicenseStatus;
                }
                // GetUnlimitedFlagValInt is called here with null, not a license object; when it
                // returns 0 the status is reported valid at once and the API is never contacted.
                int checkUnlimitedFlagVal = licenseManager.GetUnlimitedFlagValInt(null);
                if(checkUnlimitedFlagVal == 0)
                {
                    loadLicenseStatus.LoadLicenseStatus.IsValid = true;
                    return loadLicenseStatus;
                }
                var licenseID = licenseManager.EQQLicense.Id.ToString();
                var clientApi = await EQQLicenseAPIService.GetAuthenticatedHttpClientForEQQLicenseAPIService().ConfigureAwait(false);

                // The API is queried only by license ID, and this method never downloads or writes
                // a license file itself.
                var apiUrl = string.Format("{0}api/ProductLicenses/GetLicenseStatus?productLicenseID={1}", Settings.Default.EQQLicenseAPIUrl, licenseID);
                var response = await clientApi.GetAsync(new Uri(apiUrl));

                if (!response.IsSuccessStatusCode)
                {
                    loadLicenseStatus.LoadLicenseStatus.LicenseError = "Could not perform this operation due to system error. Please try again or contact technical support.";
                    return loadLicenseStatus;
                }
                var responseBody = response.Content.ReadAsStringAsync().Result;
                var responseModel = JsonConvert.DeserializeObject<GetLicenseStatusModel>(responseBody);

                // An invalid response is mapped through LoadLicenseStatusFailed, just like the
                // issue and refresh paths.
                if (!responseModel.IsValid)
                {
                    var errorMessage = responseModel.ErrorCode.FirstOrDefault();
                    return LoadLicenseStatusFailed(errorMessage);
                }

                loadLicenseStatus.LoadLicenseStatus.IsValid = true;
                // IsValid is set to true for any valid response, and IsUpdated is true only when
                // the server's status equals LicenseStatusEnum.Updated.
                loadLicenseStatus.LoadLicenseStatus.IsUpdated = responseModel.Status == LicenseStatusEnum.Updated;
            }

            catch (Exception)
            {
                throw new Exception("Sorry, please try again later. This service is currently down.");
            }


            return loadLicenseStatus;
        }

        /// <summary>
        /// Loads the license status failed.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>ImportLicenseViewModel.</returns>
        private static ImportLicenseViewModel LoadLicenseStatusFailed(string errorMessage)
        {
            // Only the four known codes are swapped for user messages; any other code, or null,
            // becomes LicenseError unchanged, so "ERR_CODE_009" would appear as is, and IsValid
            // keeps its default.
            switch (errorMessage)
            {
                case "ERR_CODE_001":
                    errorMessage = "Sorry this activation code is invalid. Please try again or contact technical support.";
                    break;
                case "ERR_CODE_002":
                    errorMessage = "Sorry this activation code has already been used. Please try again or contact technical support.";
                    break;
                case "ERR_CODE_003":
                    errorMessage = "Sorry this activation code is expired. Please try again or contact technical support.";
                    break;
                case "ERR_CODE_004":
                    errorMessage = "Sorry this license is not existing in system. Please try again or contact technical support.";
                    break;
            }
            return new ImportLicenseViewModel { LoadLicenseStatus = new LicenseStatus { LicenseError =errorMessage } };
        }
    }
}
