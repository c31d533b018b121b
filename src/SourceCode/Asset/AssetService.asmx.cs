/*
 * Exposes SOAP operations that prepare, assign and revoke assets for a caller who sends
 * credentials with every request. Each operation opens a session through OpenSession, binds a new
 * CMqAsset to that session with Initialize, and forwards its own arguments to the matching asset
 * call. Errors are wrapped, logged and turned into a neutral result, which is 0 for PrepareAsset
 * and false for the other two.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Web.Services.Protocols;

using MqCenUtilsNET;
using MqUtilsNET;
using MqCenCore;


using MqCenX20;

using MqCenInt;

namespace MqWebAPI
{
    /// <summary>
    /// Summary description for AssetService
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class AssetService : System.Web.Services.WebService
    {

        /// <summary>
        /// AssetIDToUse defaults to 0 when omitted, and Prepare's result is returned unchanged, so
        /// 0 also stands for a caught error.
        /// </summary>
        [WebMethod]
        public int PrepareAsset(string Username, string Password, bool pwdIsEncrypted, int BaseAssetID, int AssetIDToUse = 0)
        {
            try
            {
                // OpenSession logs its own failures and returns null rather than throwing, so the
                // session passed to Initialize here can be null.
                IMqCenApp objSession = OpenSession(Username, Password, pwdIsEncrypted);
                CMqAsset asset = new CMqAsset();
                asset.Initialize(objSession);
                return asset.Prepare(BaseAssetID, AssetIDToUse);

            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return 0;
            }
        }

        [WebMethod]
        public bool AssignAsset(string Username, string Password, bool pwdIsEncrypted, int AssetID, int AssignType, int AssignTo, int AssignFromRole = 0)
        {
            try
            {
                IMqCenApp objSession = OpenSession(Username, Password, pwdIsEncrypted);
                CMqAsset asset = new CMqAsset();
                asset.Initialize(objSession);
                return asset.Assign(AssetID, AssignType, AssignTo, AssignFromRole);
            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        [WebMethod]
        public bool RevokeAsset(string Username, string Password, bool pwdIsEncrypted, int AssetID, int AssignType, int RevokeFrom)
        {
            try
            {
                IMqCenApp objSession = OpenSession(Username, Password, pwdIsEncrypted);
                CMqAsset asset = new CMqAsset();
                asset.Initialize(objSession);
                return asset.Revoke(AssetID, AssignType, RevokeFrom);
            }
            catch ( Exception ex )
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

         /// <summary>
         /// Builds a session for one request. It looks up the session file location, decrypts the
         /// password only when the caller flags it as encrypted, and logs on using the current HTTP
         /// session state.
         /// </summary>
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
                // Returning null instead of rethrowing leaves each caller to cope with a missing
                // session.
                MqEventLog.LogError(MqException.Wrap(ex));
                return null;
            }
        }

    }
}
