/*
 * Lets an administrator create a company record in the Users&Contacts project, with private
 * helpers that build company records, open a logged-on session, fill logon details and read
 * authority info. The web method logs on, opens the users project, adds the record through the
 * private CreateCompany and closes the project. The helpers log their failures and return 0 or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;

using MqCenUtilsNET;
using MqCenInt;
using MqCenX20;
using MqUtilsNET;
using MqCenCore;

namespace MqWebAPI
{
    /// <summary>
    /// Summary description for UserService
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class UserService : System.Web.Services.WebService
    {
        private const string USERS_PROJECT = "Users&Contacts";
        private const int SEC_TYPE_USER = 1;
        /// <summary>
        /// Written as the Security_Type of each record that CreateCompany adds.
        /// </summary>
        private const int SEC_TYPE_COMPANY = 3;
        private const string FIELD_COMPANY_NAME = "nCompanyName";
        private const string FIELD_ACCESSIBLE_TO = "Accessible_To";


        /// <summary>
        /// Names the company after the user, so "user1" gives "user1's Company", and returns the
        /// new record ID or 0.
        /// </summary>
        private int CreateTempCompanyForUser(string userName, CMqProject usersProj)
        {
            try
            {
                string newCompanyName = userName + "'s Company";
                return CreateCompany(newCompanyName, usersProj);
            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return 0;
            }
        }

        private int CreateCompany(string companyName, CMqProject usersProj)
        {
            try
            {
                // Builds a semicolon-separated name=value string. The name is percent-escaped so
                // that ';' or '=' cannot split the record: "A;B" becomes "tName=A%3BB", and a null
                // name gives an empty tName.
                string recDataString =
                    "Security_Type=" + SEC_TYPE_COMPANY + ";" +
                    "tName=" + Uri.EscapeDataString(companyName ?? string.Empty);
                // urlDecode is set to true to pair with the escaping above, and Add takes both
                // arguments by reference.
                bool urlDecode = true;
                int companyID = usersProj.Record.Add(ref recDataString, ref urlDecode);
                return companyID;
            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return 0;
            }
        }

        [WebMethod]
        public string CreateCompany(string adminUsername, string adminPassword, string newCompanyName, string companyDetails, bool pwdIsEncrypted)
        {
            try
            {
                int rtnVal = 0;

                IMqCenApp objSession = OpenSession(adminUsername, adminPassword, pwdIsEncrypted);
                if ( objSession != null )
                {
                    object strUsers = USERS_PROJECT;
                    bool useServerFiles = false;
                    objSession.OpenProject(ref strUsers, ref useServerFiles);

                    rtnVal = CreateCompany(newCompanyName, objSession.CurrentProject);

                    objSession.CurrentProject.CloseProject();
                }

                // The result is "0" when the session could not be opened or the record was not
                // added.
                return rtnVal.ToString();

            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                // Unlike the helpers, this method returns the exception's message text, so callers
                // must tell a numeric ID apart from an error message.
                return ex.Message;
            }
        }

        IMqLogonInfo GetLogonInfo(string userName, string password, IMqAuthParams authParams)
        {
            IMqLogonInfo objLogonInfo = new CMqLogonInfo();

            objLogonInfo.LogonName = userName;
            objLogonInfo.Password = password;
            // AuthenticationID is fixed at 1, and only AuthType is taken from authParams.
            objLogonInfo.AuthenticationID = 1;
            objLogonInfo.AuthType = authParams.AuthType;
            return objLogonInfo;
        }

        IMqCenApp OpenSession(string userName, string password, bool pwdIsEncrypted)
        {
            try
            {
                MqCensusSessionCore sessionCore = new MqCensusSessionCore();

                string ASPNetCenSessionFile = sessionCore.GetASPNetCenSessionFileLocation();

                if ( pwdIsEncrypted )
                {
                    password = MqCenUtils.Decrypt(password);
                }

                sessionCore.OpenSession(userName, password, ASPNetCenSessionFile, HttpContext.Current.Session, true);

                return sessionCore.Session;
            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return null;
            }
        }

        /// <summary>
        /// Loads the property collection for authenticationID. If that key exists, it turns the
        /// parallel value and key arrays into a CMqAuthorityInfo, and otherwise it returns null.
        /// </summary>
        CMqAuthorityInfo GetAuthInfo(IMqAuthMgr objAuthMgr, int authenticationID)
        {
            Scripting.Dictionary authMgrColl = objAuthMgr.LoadAuthPropertyColl("", authenticationID, null);

            if ( authMgrColl.Exists(authenticationID) )
            {
                Array authPropValueArray = (Array)authMgrColl.Items();
                Array authPropNameArray = (Array)authMgrColl.Keys();

                return (CMqAuthorityInfo)MqCenUtils.GetObjectFromArray(authPropValueArray, authPropNameArray, authenticationID);
            }
            else
            {
                return null;
            }
        }

    }
}
