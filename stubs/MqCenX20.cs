// Stand-in for Census's MqCenInt and MqCenX20 (and the COM Scripting runtime), which are the maker's and can't be had.
// Projects come from the session file; records, choice tables and assets live in memory for the life of the web application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using MqCenInt;

namespace MqCenInt
{
    public interface IMqCenApp
    {
        void OpenProject(ref object projectName, ref bool useServerFiles);
        MqCenX20.CMqProject CurrentProject { get; }
    }

    public interface IMqLogonInfo
    {
        string LogonName { set; }
        string Password { set; }
        int AuthenticationID { set; }
        int AuthType { set; }
    }

    public interface IMqAuthParams
    {
        int AuthType { get; }
    }

    public interface IMqAuthMgr
    {
        Scripting.Dictionary LoadAuthPropertyColl(string propertyName, int authenticationID, object filter);
    }
}

namespace Scripting
{
    /// <summary>
    /// Only Exists, Items and Keys are declared here, whereas the Scripting runtime's Dictionary
    /// also has Add, Remove, RemoveAll, Count, CompareMode and the Item and Key properties.
    /// </summary>
    public interface Dictionary
    {
        bool Exists(object key);
        object Items();
        object Keys();
    }
}

namespace MqCenX20
{
    public class CMqCenApp : IMqCenApp
    {
        internal static string SessionFile
        {
            get { return Path.Combine(HttpRuntime.BinDirectory, "MqCenSession.txt"); }
        }

        public CMqProject CurrentProject { get; internal set; }

        public void OpenProject(ref object projectName, ref bool useServerFiles)
        {
            string name = (string)projectName;
            if ( !File.ReadLines(SessionFile).Contains("project " + name) )
            {
                throw new ArgumentException("No project named " + name);
            }
            CurrentProject = new CMqProject(this, name);
        }
    }

    public class CMqProject
    {
        static readonly Dictionary<string, CMqRecord> records = new Dictionary<string, CMqRecord>();
        static readonly Dictionary<Tuple<string, int>, Tuple<string, int>> choiceTables = new Dictionary<Tuple<string, int>, Tuple<string, int>>();
        readonly CMqCenApp app;
        readonly string name;

        internal CMqProject(CMqCenApp app, string name)
        {
            this.app = app;
            this.name = name;
            lock ( records )
            {
                if ( !records.ContainsKey(name) )
                {
                    records[name] = new CMqRecord();
                }
                Record = records[name];
            }
        }

        public CMqRecord Record { get; }

        // Points field fieldID's choices at the choice table tableName of data-source type dsType.
        public bool MigrateChoices(int fieldID, string tableName, int dsType)
        {
            lock ( choiceTables )
            {
                choiceTables[Tuple.Create(name, fieldID)] = Tuple.Create(tableName, dsType);
            }
            return true;
        }

        public void CloseProject()
        {
            app.CurrentProject = null;
        }
    }

    public class CMqRecord
    {
        internal readonly Dictionary<int, Dictionary<string, string>> Rows = new Dictionary<int, Dictionary<string, string>>();
        int lastID;

        // Takes "Name=Value;Name=Value" and returns the new record's ID.
        public int Add(ref string recordData, ref bool urlDecode)
        {
            var row = new Dictionary<string, string>();
            Parse(recordData, urlDecode, row);
            lock ( Rows )
            {
                Rows[++lastID] = row;
                return lastID;
            }
        }

        internal static void Parse(string recordData, bool urlDecode, Dictionary<string, string> row)
        {
            foreach ( string pair in recordData.Split(';') )
            {
                int i = pair.IndexOf('=');
                if ( i > 0 )
                {
                    string value = pair.Substring(i + 1);
                    row[pair.Substring(0, i)] = urlDecode ? Uri.UnescapeDataString(value) : value;
                }
            }
        }
    }

    public class CMqAsset
    {
        static readonly Dictionary<int, HashSet<Tuple<int, int>>> assets = new Dictionary<int, HashSet<Tuple<int, int>>>();
        IMqCenApp app;

        public void Initialize(IMqCenApp app)
        {
            this.app = app;
        }

        // Makes asset idToUse (the next free ID when 0) with the base asset's assignments.
        public int Prepare(int baseAssetID, int idToUse)
        {
            CheckSession();
            lock ( assets )
            {
                int id = idToUse != 0 ? idToUse : assets.Keys.DefaultIfEmpty().Max() + 1;
                if ( assets.ContainsKey(id) )
                {
                    throw new ArgumentException("Asset " + id + " is in use");
                }
                HashSet<Tuple<int, int>> baseAssignments;
                assets[id] = assets.TryGetValue(baseAssetID, out baseAssignments)
                    ? new HashSet<Tuple<int, int>>(baseAssignments)
                    : new HashSet<Tuple<int, int>>();
                return id;
            }
        }

        public bool Assign(int assetID, int assignType, int assignTo, int assignFromRole)
        {
            CheckSession();
            lock ( assets )
            {
                if ( !assets.ContainsKey(assetID) )
                {
                    throw new ArgumentException("No asset " + assetID);
                }
                assets[assetID].Add(Tuple.Create(assignType, assignTo));
                return true;
            }
        }

        public bool Revoke(int assetID, int assignType, int revokeFrom)
        {
            CheckSession();
            lock ( assets )
            {
                HashSet<Tuple<int, int>> assignments;
                return assets.TryGetValue(assetID, out assignments) && assignments.Remove(Tuple.Create(assignType, revokeFrom));
            }
        }

        void CheckSession()
        {
            if ( app == null )
            {
                throw new InvalidOperationException("No Census session");
            }
        }
    }

    public class CMqLogonInfo : IMqLogonInfo
    {
        public string LogonName { get; set; }
        public string Password { get; set; }
        public int AuthenticationID { get; set; }
        public int AuthType { get; set; }
    }

    public class CMqAuthorityInfo
    {
    }
}
