// Stand-in for Census's MqCenCore, which is the maker's and can't be had.
// Logons are checked against the session file; issues are the records of the open project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.SessionState;
using MqCenX20;

namespace MqCenCore
{
    public class MqCensusSessionCore
    {
        public CMqCenApp Session { get; private set; }

        // The session file lists "user NAME PASSWORD" and "project NAME" lines.
        public string GetASPNetCenSessionFileLocation()
        {
            return CMqCenApp.SessionFile;
        }

        public void OpenSession(string userName, string password, string sessionFile, HttpSessionState httpSession, bool webSession)
        {
            if ( !File.ReadLines(sessionFile).Contains("user " + userName + " " + password) )
            {
                throw new UnauthorizedAccessException("Logon failed for " + userName);
            }
            Session = new CMqCenApp();
        }

        public void OpenProject(string projectName)
        {
            object name = projectName;
            bool useServerFiles = false;
            Session.OpenProject(ref name, ref useServerFiles);
        }

        public void CloseProject()
        {
            Session.CurrentProject.CloseProject();
        }
    }

    public class MqIssueManager
    {
        readonly MqCensusSessionCore session;

        public MqIssueManager(MqCensusSessionCore session)
        {
            this.session = session;
        }

        CMqRecord Record
        {
            get { return session.Session.CurrentProject.Record; }
        }

        public int CreateIssue(string recordData)
        {
            bool urlDecode = true;
            return Record.Add(ref recordData, ref urlDecode);
        }

        public bool UpdateIssue(int id, string recordData)
        {
            lock ( Record.Rows )
            {
                Dictionary<string, string> row;
                if ( !Record.Rows.TryGetValue(id, out row) )
                {
                    return false;
                }
                CMqRecord.Parse(recordData, true, row);
                return true;
            }
        }

        public bool DeleteIssue(int id)
        {
            lock ( Record.Rows )
            {
                return Record.Rows.Remove(id);
            }
        }

        // Returns "Name=Value;Name=Value" for the fields asked, separated by ';' or ',', values URL-encoded.
        public string GetInfo(int id, string fields)
        {
            lock ( Record.Rows )
            {
                Dictionary<string, string> row = Record.Rows[id];
                return string.Join(";", fields.Split(';', ',').Select(field =>
                {
                    string value;
                    row.TryGetValue(field, out value);
                    return field + "=" + Uri.EscapeDataString(value ?? string.Empty);
                }));
            }
        }
    }
}
