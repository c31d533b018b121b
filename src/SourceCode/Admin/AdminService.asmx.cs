/*
 * Exposes one SOAP operation that opens a named project in a new application session, asks that
 * project to move one field's choices into another choice table, and then closes the project. Any
 * exception is logged and reported to the caller as false.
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


using MqCenX20;

using MqCenInt;


namespace MqWebAPI
{
    /// <summary>
    /// Summary description for AdminService
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class AdminService : System.Web.Services.WebService
    {

        [WebMethod]
        public bool MigrateChoices(string sProject, int iFieldID, string sMigrateToChoiceTable, int iDSTypeTargetChoiceTable)
        {
            try
			{
			    IMqCenApp objSession = new CMqCenApp();
			    object strProject = sProject;
			    bool useServerFiles = false;
			    // OpenProject takes both arguments by reference, so the project name is boxed into
			    // an object and the flag is held in a local, with false passed for useServerFiles.
			    objSession.OpenProject(ref strProject, ref useServerFiles);

			    bool rtnVal = objSession.CurrentProject.MigrateChoices(iFieldID, sMigrateToChoiceTable, iDSTypeTargetChoiceTable);

			    objSession.CurrentProject.CloseProject();
			    return rtnVal;
			}
			catch ( Exception ex )
			{
			    MqEventLog.LogError(ex);
			    return false;
			}
        }

    }

}
