/*
 * Exposes SOAP and script-callable operations that delete, create, update and read issues in a
 * named project. Every method repeats the same sequence: it creates a session core, logs on with
 * the supplied credentials against the ASP.NET session file and the current HTTP session, opens
 * the project, makes one MqIssueManager call and closes the project. None of the methods catches
 * exceptions, so a failed logon or project open reaches the caller as a SOAP fault.
 */
using System.Net.Mail;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using Microsoft.VisualBasic;


using MqUtilsNET;
using MqCenUtilsNET;
using MqCenCore;

namespace MqWebAPI
{
    /// <summary>
    /// Summary description for Issues
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class IssueService : System.Web.Services.WebService
    {
        [WebMethod]
        public bool DeleteIssue(string Username, string Password, string Project, int ID)
		{
            MqCensusSessionCore objSession = new MqCensusSessionCore();
            string location = objSession.GetASPNetCenSessionFileLocation();
            objSession.OpenSession(Username, Password, location, HttpContext.Current.Session, true);
            // OpenProject comes after OpenSession, so the project is opened under the user who has
            // just logged on.
            objSession.OpenProject(Project);

            MqIssueManager objMgr = new MqIssueManager(objSession);
            bool rtn = objMgr.DeleteIssue(ID);

            objSession.CloseProject();

            return rtn;
		}

        [WebMethod]
        public int CreateIssue(string Username, string Password, string Project, string RecordDataString)
        {
            MqCensusSessionCore objSession = new MqCensusSessionCore();
            string location = objSession.GetASPNetCenSessionFileLocation();
            objSession.OpenSession(Username, Password, location, HttpContext.Current.Session, true);
            objSession.OpenProject(Project);

            MqIssueManager objMgr = new MqIssueManager(objSession);
            // RecordDataString is passed through without being parsed, and CreateIssue's int
            // result is returned as is.
            int rtn = objMgr.CreateIssue(RecordDataString);

            objSession.CloseProject();

            return rtn;
        }

        [WebMethod]
        public bool UpdateIssue(string Username, string Password, string Project, int ID, string RecordDataString)
        {
            MqCensusSessionCore objSession = new MqCensusSessionCore();
            string location = objSession.GetASPNetCenSessionFileLocation();
            objSession.OpenSession(Username, Password, location, HttpContext.Current.Session, true);
            objSession.OpenProject(Project);

            MqIssueManager objMgr = new MqIssueManager(objSession);
            bool rtn = objMgr.UpdateIssue(ID, RecordDataString);

            objSession.CloseProject();

            return rtn;
        }

        [WebMethod]
        public string GetInfo(string Username, string Password, string Project, int ID, string fields)
        {
            MqCensusSessionCore objSession = new MqCensusSessionCore();
            string location = objSession.GetASPNetCenSessionFileLocation();
            objSession.OpenSession(Username, Password, location, HttpContext.Current.Session, true);
            objSession.OpenProject(Project);

            MqIssueManager objMgr = new MqIssueManager(objSession);
            // fields goes to GetInfo unchanged, and its string result is returned directly to the
            // caller.
            string rtn = objMgr.GetInfo(ID, fields);

            objSession.CloseProject();

            return rtn;
        }

    }
}
