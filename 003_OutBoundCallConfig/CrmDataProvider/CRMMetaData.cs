/*
 * A SOAP client proxy built on SoapHttpClientProtocol sends two document/literal wrapped calls and
 * turns each reply into plain classes through XmlSerializer. Every enum and class uses the
 * service's XML namespace, so their element and type names match the wire format. Attribute and
 * option subclasses are registered with XmlInclude, so xsi:type values in a reply produce derived
 * objects. Callers reach the subclasses' Options arrays only after a type check.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CrmDataProvider.CRMMetaData
{
    /// <summary>Client proxy of CRM 3.0's MetadataService, with the types that crm_access reads.</summary>
    [WebServiceBinding(Name = "MetadataServiceSoap", Namespace = MetadataService.Ns)]
    public class MetadataService : SoapHttpClientProtocol
    {
        /// <summary>
        /// This string is both the XML namespace of every serialized type and the prefix of each
        /// SOAP action, so changing it changes all requests and type mappings at once.
        /// </summary>
        public const string Ns = "http://schemas.microsoft.com/crm/2006/WebServices";

        [SoapDocumentMethod(Ns + "/RetrieveMetadata", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Metadata RetrieveMetadata(MetadataFlags flags)
        {
            // Invoke returns the reply's values in order, and element zero is the return value. A
            // SOAP fault surfaces as an exception, not as a null result.
            return (Metadata)Invoke("RetrieveMetadata", new object[] { flags })[0];
        }

        [SoapDocumentMethod(Ns + "/RetrieveEntityMetadata", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public EntityMetadata RetrieveEntityMetadata(string entityName, EntityFlags flags)
        {
            // The argument array must follow the method's parameter order, because Invoke
            // serializes the values by position into the wrapped request.
            return (EntityMetadata)Invoke("RetrieveEntityMetadata", new object[] { entityName, flags })[0];
        }
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public enum MetadataFlags { EntitiesOnly, All }

    [XmlType(Namespace = MetadataService.Ns)]
    public enum EntityFlags { EntityOnly, Attributes }

    [XmlType(Namespace = MetadataService.Ns)]
    public enum AttributeType { String, Memo, Integer, Boolean, DateTime, Money, PrimaryKey, Picklist, State, Status, Lookup, Owner, Customer }

    [XmlType(Namespace = MetadataService.Ns)]
    public enum AttributeRequiredLevel { None, Recommended, Required }

    /// <summary>
    /// The values are powers of two, so one mask can hold several; for example, 6 means
    /// ValidForForm and ValidForGrid.
    /// </summary>
    [Flags]
    [XmlType(Namespace = MetadataService.Ns)]
    public enum DisplayMasks { None = 0, ValidForAdvancedFind = 1, ValidForForm = 2, ValidForGrid = 4, PrimaryName = 8 }

    [XmlType(Namespace = MetadataService.Ns)]
    public class Metadata
    {
        /// <summary>
        /// This stays null when the reply has no Entities element, because XmlSerializer leaves
        /// unmatched fields at their defaults.
        /// </summary>
        public EntityMetadata[] Entities;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class EntityMetadata
    {
        public string Name;
        public string DisplayName;
        public string DisplayCollectionName;
        public int ObjectTypeCode;
        public bool IsCustomEntity;
        public bool IsCustomizable;
        public string PrimaryField;
        public string PrimaryKey;
        public string ReportViewName;
        public AttributeMetadata[] Attributes;
        public RelationshipMetadata[] ReferencesFrom;
    }

    /// <summary>
    /// Without these entries, an element typed as one of the subclasses could not be deserialized,
    /// since XmlSerializer only knows declared types.
    /// </summary>
    [XmlType(Namespace = MetadataService.Ns)]
    [XmlInclude(typeof(PicklistAttributeMetadata))]
    [XmlInclude(typeof(StateAttributeMetadata))]
    [XmlInclude(typeof(StatusAttributeMetadata))]
    public class AttributeMetadata
    {
        public string Name;
        public string DisplayName;
        public string Description;
        public AttributeType Type;
        public DisplayMasks DisplayMask;
        public bool IsCustomField;
        public AttributeRequiredLevel RequiredLevel;
        public bool ValidForCreate;
        public bool ValidForRead;
        public bool ValidForUpdate;
        /// <summary>
        /// This is typed as object, so the serializer picks its runtime type from the reply, and
        /// callers must check that type before using the value.
        /// </summary>
        public object DefaultValue;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class PicklistAttributeMetadata : AttributeMetadata
    {
        public Option[] Options;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class StateAttributeMetadata : AttributeMetadata
    {
        public StateOption[] Options;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class StatusAttributeMetadata : AttributeMetadata
    {
        public StatusOption[] Options;
    }

    /// <summary>
    /// These entries let Option arrays hold StateOption and StatusOption items, which keep their
    /// extra fields.
    /// </summary>
    [XmlType(Namespace = MetadataService.Ns)]
    [XmlInclude(typeof(StateOption))]
    [XmlInclude(typeof(StatusOption))]
    public class Option
    {
        public int OptionValue;
        public string Description;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class StateOption : Option
    {
        public int DefaultStatus;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class StatusOption : Option
    {
        public int State;
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class RelationshipMetadata
    {
        public string Name;
        public string ReferencingAttribute;
        public string ReferencedEntity;
        public string ReferencedAttribute;
    }
}
