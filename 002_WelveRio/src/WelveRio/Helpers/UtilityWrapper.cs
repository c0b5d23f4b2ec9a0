/*
 * Instance adapter over the static Utility class. Each member passes its arguments unchanged to
 * the Utility method of the same name and returns that method's result. Callers can depend on
 * IUtilityWrapper instead of the static calls, so the implementation can be swapped or stubbed.
 */
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Collections.Generic;

namespace WelveRio.Helpers
{
    public class UtilityWrapper : IUtilityWrapper
    {
        public string CreateRandomString(int length, string prefix)
        {
            return Utility.CreateRandomString(length, prefix);
        }

        /// <summary>
        /// The parameter is a classic System.Web.HttpRequest, not a Web API HttpRequestMessage, so
        /// callers must pass the ASP.NET request object.
        /// </summary>
        public CommonEQQRequestModel GetCommonEQQModel(System.Web.HttpRequest httpRequest)
        {
            return Utility.GetCommonEQQModel(httpRequest);
        }

        public string GetEnumDescription(Enum value)
        {
            return Utility.GetEnumDescription(value);
        }

        public GetObjectWrapperCharacter GetObjectWrapperChar()
        {
            return Utility.GetObjectWrapperChar();
        }

        public ParameterModel GetParameterModel(System.Web.HttpRequest httpRequest)
        {
            return Utility.GetParameterModel(httpRequest);
        }

        public QueryModel GetQueryModel(System.Web.HttpRequest httpRequest)
        {
            return Utility.GetQueryModel(httpRequest);
        }

        /// <summary>
        /// comparision defaults to null when omitted and is forwarded as-is, so Utility alone
        /// decides what a missing comparison means.
        /// </summary>
        public string GetWhereConditionString(Type t, string filterName, string filterValue, string comparision = null)
        {
            return Utility.GetWhereConditionString(t, filterName, filterValue, comparision);
        }

        public bool IsInternetAvailable()
        {
            return Utility.IsInternetAvailable();
        }

        public bool IsValidURL(string URL)
        {
            return Utility.IsValidURL(URL);
        }

        public string RandomString(int length)
        {
            return Utility.RandomString(length);
        }

        public string ReadTextFromBinary(byte[] base64Data)
        {
            return Utility.ReadTextFromBinary(base64Data);
        }

        public List<string> VerifyForeignKeys(List<KeyWithTwoValuesPair> listForeignKeys)
        {
            return Utility.VerifyForeignKeys(listForeignKeys);
        }

        /// <summary>
        /// Role and permission level are passed straight through, and the bool comes from
        /// Utility.VerifyUserRole, so permission checks can be replaced through the interface.
        /// </summary>
        public bool VerifyUserRole(string userId, Constants.EQQRole role, Constants.EQQPermissionLevel level)
        {
            return Utility.VerifyUserRole(userId, role, level);
        }
    }
}
