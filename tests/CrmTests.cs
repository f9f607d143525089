/*
 * Runs the CRM data provider against a local CrmServer that serves crmdata.xml on a fixed loopback
 * port. Before a provider is built, Ensure must run: it starts that server once per process and
 * writes its address into the registry value that InitParameters reads. The tests cover whole and
 * per-entity metadata, a filtered saved-query search made through CrmService directly, and how
 * attempts are logged when the server cannot be reached.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Services.Protocols;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Interfaces;
using CrmDataProvider.CRMMetaData;
using CrmDataProvider.CrmService;
using Microsoft.Win32;
using Xunit;

/// <summary>The CRM stand-in on the loopback port that the tests' App.config names, started once.</summary>
internal static class CrmStandInForTests
{
    /// <summary>
    /// Must match the port given to CrmServer in Ensure. Provider asserts that InitParameters reads
    /// back exactly this string.
    /// </summary>
    public const string ServerName = "127.0.0.1:55561";
    public const string Key = @"Software\ALVORIA\OutBoundCall";
    /// <summary>
    /// Shared by every test in the process, and null until the first Ensure call.
    /// </summary>
    private static CrmStandIn.CrmServer server;

    public static void Ensure()
    {
        // Key is a const string, so every caller locks the same interned object. Tests running in
        // parallel therefore cannot both see server as null and bind the port twice.
        lock (Key)
        {
            if (server == null)
                server = new CrmStandIn.CrmServer(55561, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crmdata.xml"));
            // Rewritten on every call, not only the first. Writing under LocalMachine needs rights
            // to that hive.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
                key.SetValue("CrmServerName", ServerName);
        }
    }
}

public class CrmTests
{
    /// <summary>
    /// Fails early if the registry value read by InitParameters differs from ServerName, rather
    /// than letting a later call reach another host.
    /// </summary>
    private static ICrmCommunication Provider()
    {
        CrmStandInForTests.Ensure();
        InitParameters parameters = new InitParameters(CrmStandInForTests.Key);
        Assert.Equal(CrmStandInForTests.ServerName, parameters.CrmServerName);
        return CrmCommunication.GetProvider(parameters);
    }

    [Fact]
    public void RetrieveMetadataReturnsTheEntities()
    {
        // The expected array also fixes the order the server returns, and the Entities[4] and
        // Entities[5] lookups below rely on it.
        Metadata metadata = (Metadata)Provider().RetrieveMetadata(MetadataFlags.All);
        Assert.Equal(new[] { "account", "contact", "lead", "phonecall", "new_project", "systemuser", "activitypointer" },
            metadata.Entities.Select(e => e.Name).ToArray());
        // Index 4 is new_project and index 5 is systemuser in the order asserted above.
        EntityMetadata project = metadata.Entities[4];
        Assert.True(project.IsCustomEntity);
        Assert.Equal(10001, project.ObjectTypeCode);
        Assert.False(metadata.Entities[5].IsCustomizable);
    }

    [Fact]
    public void RetrieveEntityMetadataReturnsAttributesWithOptionsAndRelationships()
    {
        ICrmCommunication provider = Provider();
        // With EntityFlags.Attributes, the attributes come back typed by kind, so each one can be
        // cast to its picklist, state or status subclass.
        EntityMetadata account = (EntityMetadata)provider.RetrieveEntityMetadata("account", EntityFlags.Attributes);
        PicklistAttributeMetadata industry = (PicklistAttributeMetadata)account.Attributes.Single(a => a.Name == "industrycode");
        Assert.Equal(new[] { "Accounting", "Agriculture", "Consulting" }, industry.Options.Select(o => o.Description).ToArray());
        Assert.Equal(1, industry.DefaultValue);
        StateAttributeMetadata state = (StateAttributeMetadata)account.Attributes.Single(a => a.Name == "statecode");
        // The second state option names status 2 as its default, and the second status option
        // below points back to state 1.
        Assert.Equal(2, state.Options[1].DefaultStatus);
        StatusAttributeMetadata status = (StatusAttributeMetadata)account.Attributes.Single(a => a.Name == "statuscode");
        Assert.Equal(1, status.Options[1].State);
        // ReferencesFrom holds relationships in which an attribute of account refers to another
        // entity, here primarycontactid to contact.
        Assert.Contains(account.ReferencesFrom, r => r.ReferencingAttribute == "primarycontactid" && r.ReferencedEntity == "contact");

        // The same entity asked for with EntityOnly comes back with Attributes left null.
        EntityMetadata entityOnly = (EntityMetadata)provider.RetrieveEntityMetadata("account", EntityFlags.EntityOnly);
        Assert.Null(entityOnly.Attributes);

        // ThrowsAny also accepts types derived from SoapException. The message must name the
        // entity that was not found.
        SoapException unknown = Assert.ThrowsAny<SoapException>(() => provider.RetrieveEntityMetadata("nosuchentity", EntityFlags.Attributes));
        Assert.Contains("nosuchentity", unknown.Message);
    }

    [Fact]
    public void RetrieveMultipleReturnsOnlyTheSavedQueriesMatchingEveryCondition()
    {
        // CrmService is built without parameters and relies on the address in App.config, so
        // Ensure only has to start the server here.
        CrmStandInForTests.Ensure();
        ConditionExpression contacts = new ConditionExpression();
        contacts.AttributeName = "returnedtypecode";
        contacts.Operator = ConditionOperator.Equal;
        contacts.Values = new object[] { "2" };
        ConditionExpression notDefault = new ConditionExpression();
        notDefault.AttributeName = "isdefault";
        notDefault.Operator = ConditionOperator.NotEqual;
        notDefault.Values = new object[] { "1" };
        QueryExpression query = new QueryExpression();
        query.EntityName = EntityName.savedquery.ToString();
        ColumnSet columns = new ColumnSet();
        columns.Attributes = new[] { "name" };
        query.ColumnSet = columns;
        query.Criteria = new FilterExpression();
        // With And, a saved query must meet both conditions. In the served data exactly one does,
        // and Assert.Single checks that.
        query.Criteria.FilterOperator = LogicalOperator.And;
        query.Criteria.Conditions = new[] { contacts, notDefault };

        BusinessEntityCollection result = new CrmService().RetrieveMultiple(query);
        savedquery view = (savedquery)Assert.Single(result.BusinessEntities);
        Assert.Equal("Contacts: Phone List", view.name);
        // Only name was requested in the ColumnSet, so unrequested columns such as layoutxml stay
        // null.
        Assert.Null(view.layoutxml);
    }

    [Fact]
    public void UnreachableServerIsTriedAgainThenFails()
    {
        // A fresh folder for each run means install.log holds only this test's attempts.
        string installdir = Path.Combine(Path.GetTempPath(), "crm-retry-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(installdir);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\ALVORIA\Unreachable"))
            key.SetValue("CrmServerName", "127.0.0.1:1");
        InitParameters parameters = new InitParameters(@"Software\ALVORIA\Unreachable");
        parameters.RetryOnConnectionFailed = true;
        ICrmCommunication provider = CrmCommunication.GetProvider(parameters, installdir);
        // With retries on, each attempt is logged to install.log in installdir. The log must reach
        // "attempt N", where N is CrmCommunication.Attempts, and never "attempt N+1".
        Assert.Throws<System.Net.WebException>(() => provider.RetrieveMetadata(MetadataFlags.All));
        string log = File.ReadAllText(Path.Combine(installdir, "install.log"));
        Assert.Contains("attempt " + CrmCommunication.Attempts, log);
        Assert.DoesNotContain("attempt " + (CrmCommunication.Attempts + 1), log);

        parameters.RetryOnConnectionFailed = false;
        // Deleted so lines from the retrying run cannot satisfy the check below. A provider
        // without retries must log no second attempt.
        File.Delete(Path.Combine(installdir, "install.log"));
        Assert.Throws<System.Net.WebException>(() => CrmCommunication.GetProvider(parameters, installdir).RetrieveMetadata(MetadataFlags.All));
        Assert.DoesNotContain("attempt 2", File.ReadAllText(Path.Combine(installdir, "install.log")));
    }
}
