// Calls the running site (MQWEBAPI_URL, set by ./run.sh test) over HTTP POST, as the services' users do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// One client is shared by every test, and its relative method paths resolve against this base
    /// address; the loopback address on port 8080 is used when MQWEBAPI_URL is unset.
    /// </summary>
    static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("MQWEBAPI_URL") ?? "http://127.0.0.1:8080/") };

    // Posts the form name=value pairs to a web method and returns its result's text; a fault throws.
    static string Call(string method, string args)
    {
        // Pieces are split on '|' and then at the first '=' only, so "RecordDataString=Title=New"
        // posts the key RecordDataString with the value "Title=New"; a piece with no '=' makes
        // a[1] throw, and a value can't hold '|'.
        var form = args.Split('|').Select(a => a.Split(new[] { '=' }, 2)).Select(a => new KeyValuePair<string, string>(a[0], a[1]));
        // Any non-success status throws HttpRequestException here, which is what the fault tests
        // catch with ThrowsAny.
        var response = Client.PostAsync(method, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
        // Value joins all the text inside the result element, so a body like <int>5</int> gives
        // "5".
        return XElement.Parse(response.Content.ReadAsStringAsync().Result).Value;
    }

    /// <summary>
    /// The bool is interpolated as "True" or "False", and the caller's args come after the
    /// credentials.
    /// </summary>
    static string Asset(string method, string args, string password = "secret", bool encrypted = false) =>
        Call("Asset/AssetService.asmx/" + method, $"Username=admin|Password={password}|pwdIsEncrypted={encrypted}|{args}");

    /// <summary>
    /// AssetIDToUse=0 asks for the next free ID, so this returns the new asset's ID.
    /// </summary>
    static int Prepare(int baseID) => int.Parse(Asset("PrepareAsset", $"BaseAssetID={baseID}|AssetIDToUse=0"));

    static string Issue(string method, string args, string project = "Support", string password = "secret") =>
        Call("Issues/IssueService.asmx/" + method, $"Username=admin|Password={password}|Project={project}|{args}");

    static int CreateIssue(string data) => int.Parse(Issue("CreateIssue", "RecordDataString=" + data));

    [Fact]
    public void PrepareAsset_GivesTheNextFreeIdOrTheOneAskedFor()
    {
        int id = Prepare(0);
        Assert.True(id > 0);
        // The test classes' tests run one after another, so nothing else takes an ID between the
        // two calls, and the second ID must be one more than the first.
        Assert.Equal(id + 1, Prepare(0));
        // Assets stay in memory for the site's life, so this expects a site where 90000 has not
        // yet been made.
        Assert.Equal("90000", Asset("PrepareAsset", "BaseAssetID=0|AssetIDToUse=90000"));
        // Asking for an ID that is already in use is expected to give "0" rather than a fault.
        Assert.Equal("0", Asset("PrepareAsset", "BaseAssetID=0|AssetIDToUse=90000"));
    }

    [Fact]
    public void AssignAsset_RecordsOnKnownAssetsOnly()
    {
        Assert.Equal("true", Asset("AssignAsset", $"AssetID={Prepare(0)}|AssignType=1|AssignTo=5|AssignFromRole=0"));
        // 123456 is taken as an asset that was never prepared.
        Assert.Equal("false", Asset("AssignAsset", "AssetID=123456|AssignType=1|AssignTo=5|AssignFromRole=0"));
    }

    [Fact]
    public void RevokeAsset_RemovesAnAssignmentOnce()
    {
        int id = Prepare(0);
        Asset("AssignAsset", $"AssetID={id}|AssignType=2|AssignTo=7|AssignFromRole=0");
        Assert.Equal("true", Asset("RevokeAsset", $"AssetID={id}|AssignType=2|RevokeFrom=7"));
        // The pair (2, 7) was removed by the first revoke, so the second finds nothing to remove.
        Assert.Equal("false", Asset("RevokeAsset", $"AssetID={id}|AssignType=2|RevokeFrom=7"));
    }

    [Fact]
    public void PreparedAsset_StartsWithItsBaseAssignments()
    {
        int baseID = Prepare(0);
        Asset("AssignAsset", $"AssetID={baseID}|AssignType=3|AssignTo=9|AssignFromRole=0");
        // The revoke succeeds only if Prepare(baseID) copied the base's (3, 9) assignment into the
        // new asset.
        Assert.Equal("true", Asset("RevokeAsset", $"AssetID={Prepare(baseID)}|AssignType=3|RevokeFrom=9"));
    }

    [Fact]
    public void AssetCalls_TakeEncryptedPasswordsAndRefuseWrongOnes()
    {
        // The password is sent as Base64 of its UTF-8 bytes, which MqCenUtils.Decrypt in this
        // document turns back into "secret".
        string id = Asset("PrepareAsset", "BaseAssetID=0|AssetIDToUse=0", Convert.ToBase64String("secret"u8.ToArray()), true);
        Assert.NotEqual("0", id);
        // A wrong password on asset calls gives "0" or "false", unlike the issue calls, which
        // fault.
        Assert.Equal("0", Asset("PrepareAsset", "BaseAssetID=0|AssetIDToUse=0", "wrong"));
        Assert.Equal("false", Asset("AssignAsset", $"AssetID={id}|AssignType=1|AssignTo=5|AssignFromRole=0", "wrong"));
    }

    [Fact]
    public void CreateIssue_StoresDecodedFieldsThatGetInfoReadsBackInOrder()
    {
        // The form encoding carries "%20" literally, so the service gets it still encoded, and the
        // stored value is decoded to "Disk full".
        int id = CreateIssue("Title=Disk%20full;Priority=2");
        // The fields use both separators, and the result keeps the asked order; the value is
        // escaped again to "%20", and Owner, never set, reads back empty.
        Assert.Equal("Priority=2;Title=Disk%20full;Owner=", Issue("GetInfo", $"ID={id}|fields=Priority,Title;Owner"));
    }

    [Fact]
    public void UpdateIssue_SetsNamedFieldsAndKeepsTheRest()
    {
        int id = CreateIssue("Title=Old;Priority=2");
        Assert.Equal("true", Issue("UpdateIssue", $"ID={id}|RecordDataString=Title=New"));
        Assert.Equal("Title=New;Priority=2", Issue("GetInfo", $"ID={id}|fields=Title;Priority"));
        // 987654 is taken as an ID that no issue has.
        Assert.Equal("false", Issue("UpdateIssue", "ID=987654|RecordDataString=Title=New"));
    }

    [Fact]
    public void DeleteIssue_RemovesTheIssue()
    {
        int id = CreateIssue("Title=Gone");
        Assert.Equal("true", Issue("DeleteIssue", $"ID={id}"));
        Assert.Equal("false", Issue("DeleteIssue", $"ID={id}"));
        // Reading a deleted ID is expected to fault, as the stub's GetInfo indexes Rows[id]
        // directly.
        Assert.ThrowsAny<HttpRequestException>(() => Issue("GetInfo", $"ID={id}|fields=Title"));
    }

    [Fact]
    public void IssueCalls_FaultOnAWrongPasswordOrUnknownProject()
    {
        Assert.ThrowsAny<HttpRequestException>(() => Issue("CreateIssue", "RecordDataString=Title=x", password: "wrong"));
        Assert.ThrowsAny<HttpRequestException>(() => Issue("CreateIssue", "RecordDataString=Title=x", project: "Nowhere"));
    }

    [Fact]
    public void CreateCompany_AddsACompanyWhoseNameReadsBackIntact()
    {
        // The name holds ';', '=', '&' and spaces, which would break the "Name=Value;..." record
        // format if not encoded on the way in and out.
        const string name = "Smith; Jones = A & B";
        string id = Call("Users/UserService.asmx/CreateCompany", $"adminUsername=admin|adminPassword=secret|newCompanyName={name}|companyDetails=|pwdIsEncrypted=false");
        // The returned ID is looked up in the "Users&Contacts" project, and the record is expected
        // to hold Security_Type 3 beside the escaped name.
        Assert.Equal("Security_Type=3;tName=" + Uri.EscapeDataString(name), Issue("GetInfo", $"ID={id}|fields=Security_Type;tName", "Users&Contacts"));
        Assert.Equal("0", Call("Users/UserService.asmx/CreateCompany", "adminUsername=admin|adminPassword=wrong|newCompanyName=X|companyDetails=|pwdIsEncrypted=false"));
    }

    [Fact]
    public void MigrateChoices_SucceedsOnlyForAListedProject()
    {
        // The leading '|' joins these pieces onto the sProject piece.
        const string args = "|iFieldID=4|sMigrateToChoiceTable=Regions|iDSTypeTargetChoiceTable=1";
        Assert.Equal("true", Call("Admin/AdminService.asmx/MigrateChoices", "sProject=Support" + args));
        // A project not listed in the session file is expected to give "false" rather than a
        // fault.
        Assert.Equal("false", Call("Admin/AdminService.asmx/MigrateChoices", "sProject=Nowhere" + args));
    }
}
