/*
 * Provides a small SOAP client for CRM's CrmService with just RetrieveMultiple and the types it
 * sends and receives. All types share the namespace Ns, so XmlSerializer writes and matches
 * elements in the service's namespace. The XmlInclude attributes on the base classes let a
 * QueryExpression, ColumnSet or savedquery travel where only a base type is declared, with an
 * xsi:type marker. A caller fills a QueryExpression, passes it to RetrieveMultiple and casts the
 * returned BusinessEntities to savedquery.
 */
using System;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CrmDataProvider.CrmService
{
    /// <summary>
    /// Client proxy of CRM 3.0's CrmService with RetrieveMultiple. Its URL comes from the setting
    /// "CrmDataProvider.CrmService.Url" in the program's configuration file.
    /// </summary>
    [WebServiceBinding(Name = "CrmServiceSoap", Namespace = CrmService.Ns)]
    public class CrmService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Serves both as the XML namespace and as the prefix of the SOAPAction sent with each
        /// call.
        /// </summary>
        public const string Ns = "http://schemas.microsoft.com/crm/2006/WebServices";

        /// <summary>
        /// Reads the configuration file itself: under Mono, a web service proxy swaps the
        /// process's configuration system for the web one, whose appSettings are empty.
        /// </summary>
        public CrmService()
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            // This is the path of the running program's .config file.
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            KeyValueConfigurationElement url = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None)
                .AppSettings.Settings["CrmDataProvider.CrmService.Url"];
            // Without the setting, requests go to a CrmService on localhost.
            Url = url != null ? url.Value : "http://localhost/mscrmservices/2006/CrmService.asmx";
        }

        /// <summary>
        /// Document/literal wrapped: the body is a RetrieveMultiple element holding a query
        /// element, and the action is Ns + "/RetrieveMultiple".
        /// </summary>
        [SoapDocumentMethod(Ns + "/RetrieveMultiple", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BusinessEntityCollection RetrieveMultiple(QueryBase query)
        {
            // Invoke returns the return value followed by any out values, so index 0 is the
            // result.
            return (BusinessEntityCollection)Invoke("RetrieveMultiple", new object[] { query })[0];
        }
    }

    [XmlType(Namespace = CrmService.Ns)]
    public enum EntityName { savedquery }

    [XmlType(Namespace = CrmService.Ns)]
    public enum ConditionOperator { Equal, NotEqual }

    [XmlType(Namespace = CrmService.Ns)]
    public enum LogicalOperator { And, Or }

    /// <summary>
    /// When a ColumnSet is assigned to QueryBase.ColumnSet, it is written with
    /// xsi:type="ColumnSet".
    /// </summary>
    [XmlType(Namespace = CrmService.Ns)]
    [XmlInclude(typeof(ColumnSet))]
    public class ColumnSetBase
    {
    }

    [XmlType(Namespace = CrmService.Ns)]
    public class ColumnSet : ColumnSetBase
    {
        /// <summary>
        /// Serialises as an Attributes element holding one Attribute element per name.
        /// </summary>
        [XmlArrayItem("Attribute")]
        public string[] Attributes;
    }

    [XmlType(Namespace = CrmService.Ns)]
    public class ConditionExpression
    {
        public string AttributeName;
        public ConditionOperator Operator;
        /// <summary>
        /// Each value is written with its own xsi:type, taken from its runtime type.
        /// </summary>
        [XmlArrayItem("Value")]
        public object[] Values;
    }

    [XmlType(Namespace = CrmService.Ns)]
    public class FilterExpression
    {
        public LogicalOperator FilterOperator;
        public ConditionExpression[] Conditions;
    }

    [XmlType(Namespace = CrmService.Ns)]
    [XmlInclude(typeof(QueryExpression))]
    public class QueryBase
    {
        public ColumnSetBase ColumnSet;
        public string EntityName;
    }

    [XmlType(Namespace = CrmService.Ns)]
    public class QueryExpression : QueryBase
    {
        public FilterExpression Criteria;
    }

    [XmlType(Namespace = CrmService.Ns)]
    public class BusinessEntityCollection
    {
        public BusinessEntity[] BusinessEntities;
    }

    /// <summary>
    /// Lets results that carry xsi:type="savedquery" be read into savedquery objects.
    /// </summary>
    [XmlType(Namespace = CrmService.Ns)]
    [XmlInclude(typeof(savedquery))]
    public class BusinessEntity
    {
    }

    /// <summary>A saved view: its name, layout and the values that queries filter on.</summary>
    [XmlType(Namespace = CrmService.Ns)]
    public class savedquery : BusinessEntity
    {
        /// <summary>
        /// XmlSerializer matches these lowercase field names to element names exactly. Every value,
        /// isdefault included, arrives as text.
        /// </summary>
        public string name;
        public string layoutxml;
        public string returnedtypecode;
        public string isdefault;
        public string querytype;
        public string organizationid;
    }
}
