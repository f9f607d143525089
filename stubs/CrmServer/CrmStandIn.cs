// STAND-IN for a Microsoft CRM 3.0 server, a host that cannot be had here. An HttpListener on
// 127.0.0.1 answers the SOAP calls that ALVORIA.CrmDataProvider and crm_access make:
// MetadataService.RetrieveMetadata and RetrieveEntityMetadata, and CrmService.RetrieveMultiple
// for saved queries, from its own data file (crmdata.xml, the XML form of the proxies' types).
// Start: mono CrmServer.exe [port] [data file]; the port defaults to CRM_STANDIN_PORT or 5555.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using CrmDataProvider.CRMMetaData;
using CrmDataProvider.CrmService;

namespace CrmStandIn
{
    [XmlRoot("CrmData", Namespace = MetadataService.Ns)]
    public class CrmData
    {
        public Metadata Metadata;
        [XmlArrayItem("savedquery")]
        public savedquery[] SavedQueries;
    }

    public class CrmServer : IDisposable
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener listener = new HttpListener();
        private readonly CrmData data;

        public CrmServer(int port, string dataFile)
        {
            using (StreamReader reader = new StreamReader(dataFile))
                data = (CrmData)new XmlSerializer(typeof(CrmData)).Deserialize(reader);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Main(string[] args)
        {
            string setting = Environment.GetEnvironmentVariable("CRM_STANDIN_PORT");
            int port = args.Length > 0 ? int.Parse(args[0]) : setting != null ? int.Parse(setting) : 5555;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crmdata.xml");
            using (new CrmServer(port, dataFile))
            {
                Console.WriteLine("CRM stand-in on http://127.0.0.1:" + port + "/ with " + dataFile);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", SoapNs);
                XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
                body = Result(call.LocalName, Dispatch(call));
            }
            catch (Exception ex)
            {
                status = 500;
                // The fault carries only a faultstring, without the detail element in which a real
                // CRM server returns its error code.
                body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(ex.Message)
                    + "</faultstring></soap:Fault>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs
                + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Parameter(XmlElement call, string name)
        {
            foreach (XmlNode child in call.ChildNodes)
                if (child.LocalName == name)
                    return child.InnerText;
            throw new ArgumentException("Missing parameter " + name);
        }

        private object Dispatch(XmlElement call)
        {
            switch (call.LocalName)
            {
                case "RetrieveMetadata":
                    MetadataFlags metadataFlags = (MetadataFlags)Enum.Parse(typeof(MetadataFlags), Parameter(call, "flags"));
                    Metadata metadata = new Metadata();
                    metadata.Entities = data.Metadata.Entities.Select(e => Shape(e, metadataFlags == MetadataFlags.All)).ToArray();
                    return metadata;
                case "RetrieveEntityMetadata":
                    string name = Parameter(call, "entityName");
                    EntityFlags entityFlags = (EntityFlags)Enum.Parse(typeof(EntityFlags), Parameter(call, "flags"));
                    EntityMetadata entity = data.Metadata.Entities.FirstOrDefault(e => e.Name == name);
                    if (entity == null)
                        throw new ArgumentException("The entity '" + name + "' does not exist");
                    return Shape(entity, entityFlags == EntityFlags.Attributes);
                case "RetrieveMultiple":
                    XmlElement queryElement = (XmlElement)call.GetElementsByTagName("query", CrmService.Ns)[0];
                    // The envelope's prefixes (xsd:string in the values) must be in the query's own scope.
                    foreach (XmlAttribute declaration in call.OwnerDocument.DocumentElement.Attributes)
                        if (declaration.Prefix == "xmlns" && !queryElement.HasAttribute(declaration.Name))
                            queryElement.SetAttributeNode(call.OwnerDocument.CreateAttribute("xmlns", declaration.LocalName,
                                "http://www.w3.org/2000/xmlns/")).Value = declaration.Value;
                    XmlSerializer serializer = new XmlSerializer(typeof(QueryBase), new XmlRootAttribute("query") { Namespace = CrmService.Ns });
                    return RetrieveMultiple((QueryBase)serializer.Deserialize(new StringReader(queryElement.OuterXml)));
                default:
                    // Any other method gets a SOAP fault here, whereas a real CRM 3.0 CrmService
                    // also answers calls such as Create, Retrieve, Update and Delete.
                    throw new NotSupportedException("The stand-in does not answer " + call.LocalName);
            }
        }

        /// <summary>The entity with its attributes and relationships only when they were asked for.</summary>
        private static EntityMetadata Shape(EntityMetadata entity, bool withAttributes)
        {
            EntityMetadata copy = new EntityMetadata();
            copy.Name = entity.Name;
            copy.DisplayName = entity.DisplayName;
            copy.DisplayCollectionName = entity.DisplayCollectionName;
            copy.ObjectTypeCode = entity.ObjectTypeCode;
            copy.IsCustomEntity = entity.IsCustomEntity;
            copy.IsCustomizable = entity.IsCustomizable;
            copy.PrimaryField = entity.PrimaryField;
            copy.PrimaryKey = entity.PrimaryKey;
            copy.ReportViewName = entity.ReportViewName;
            copy.Attributes = entity.Attributes;
            copy.ReferencesFrom = entity.ReferencesFrom;
            if (!withAttributes)
            {
                copy.Attributes = null;
                copy.ReferencesFrom = null;
            }
            return copy;
        }

        /// <summary>The saved queries that match every condition (or any, for Or), with the asked columns only.</summary>
        private BusinessEntityCollection RetrieveMultiple(QueryBase query)
        {
            // Only savedquery records are held, while a real CRM server answers RetrieveMultiple
            // for any entity it has.
            if (query.EntityName != EntityName.savedquery.ToString())
                throw new NotSupportedException("The stand-in holds no " + query.EntityName + " records");
            QueryExpression expression = query as QueryExpression;
            string[] columns = query.ColumnSet is ColumnSet ? ((ColumnSet)query.ColumnSet).Attributes : null;
            BusinessEntityCollection result = new BusinessEntityCollection();
            result.BusinessEntities = data.SavedQueries
                .Where(q => expression == null || expression.Criteria == null || Matches(q, expression.Criteria))
                .Select(q => (BusinessEntity)Columns(q, columns)).ToArray();
            return result;
        }

        private static string Value(savedquery record, string attribute)
        {
            System.Reflection.FieldInfo field = typeof(savedquery).GetField(attribute);
            if (field == null)
                throw new ArgumentException("savedquery has no attribute " + attribute);
            return (string)field.GetValue(record);
        }

        private static bool Matches(savedquery record, FilterExpression filter)
        {
            Func<ConditionExpression, bool> holds = delegate(ConditionExpression condition)
            {
                bool equal = condition.Values.Any(v => Convert.ToString(v) == Value(record, condition.AttributeName));
                // Every operator other than Equal is taken as NotEqual here, while the real server
                // evaluates each operator (Like, Null, GreaterThan and the rest) by its own
                // meaning.
                return condition.Operator == ConditionOperator.Equal ? equal : !equal;
            };
            ConditionExpression[] conditions = filter.Conditions ?? new ConditionExpression[0];
            return filter.FilterOperator == LogicalOperator.And ? conditions.All(holds) : conditions.Any(holds);
        }

        private static savedquery Columns(savedquery record, string[] columns)
        {
            savedquery copy = new savedquery();
            foreach (System.Reflection.FieldInfo field in typeof(savedquery).GetFields())
                if (columns == null || columns.Contains(field.Name))
                    field.SetValue(copy, field.GetValue(record));
            return copy;
        }

        private static string Result(string method, object result)
        {
            StringBuilder text = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                writer.WriteStartElement(method + "Response", MetadataService.Ns);
                new XmlSerializer(result.GetType(), new XmlRootAttribute(method + "Result") { Namespace = MetadataService.Ns })
                    .Serialize(writer, result);
                writer.WriteEndElement();
            }
            return text.ToString();
        }
    }
}
