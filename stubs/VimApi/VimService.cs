// Stand-in for the vSphere Web Services SDK client (namespace VimApi), which no registry serves.
// Written from this project's callers: only the operations and fields they use. Each operation is
// a real SOAP document/literal call in namespace urn:vim25 to the service's Url.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace VimApi
{
    /// <summary>
    /// Login in the vSphere SDK returns the new session's UserSession; this stub declares void and
    /// discards the reply.
    /// </summary>
    [WebServiceBinding(Name = "VimBinding", Namespace = "urn:vim25")]
    [XmlInclude(typeof(ManagedObjectReference))]
    public class VimService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod]
        [return: XmlElement("returnval")]
        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this)
        {
            return (ServiceContent)Invoke("RetrieveServiceContent", new object[] { _this })[0];
        }

        [SoapDocumentMethod]
        public void Login(ManagedObjectReference _this, string userName, string password, string locale)
        {
            Invoke("Login", new object[] { _this, userName, password, locale });
        }

        [SoapDocumentMethod]
        public void Logout(ManagedObjectReference _this)
        {
            Invoke("Logout", new object[] { _this });
        }

        [SoapDocumentMethod]
        public void UpdateConfig(ManagedObjectReference _this, string name, ResourceConfigSpec config)
        {
            Invoke("UpdateConfig", new object[] { _this, name, config });
        }

        [SoapDocumentMethod]
        [return: XmlElement("returnval")]
        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, [XmlElement("specSet")] PropertyFilterSpec[] specSet)
        {
            return (ObjectContent[])Invoke("RetrieveProperties", new object[] { _this, specSet })[0];
        }
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ManagedObjectReference
    {
        [XmlAttribute]
        public string type;
        [XmlText]
        public string Value;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ServiceContent
    {
        public ManagedObjectReference rootFolder;
        public ManagedObjectReference propertyCollector;
        public ManagedObjectReference sessionManager;
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum SharesLevel { custom }

    [XmlType(Namespace = "urn:vim25")]
    public class SharesInfo
    {
        public int shares;
        public SharesLevel level;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ResourceAllocationInfo
    {
        public bool expandableReservation;
        [XmlIgnore]
        public bool expandableReservationSpecified;
        public SharesInfo shares;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ResourceConfigSpec
    {
        public ResourceAllocationInfo cpuAllocation;
        public ResourceAllocationInfo memoryAllocation;
    }

    [XmlType(Namespace = "urn:vim25")]
    [XmlInclude(typeof(TraversalSpec))]
    public class SelectionSpec
    {
        public string name;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class TraversalSpec : SelectionSpec
    {
        public string type;
        public string path;
        public bool skip;
        [XmlElement("selectSet")]
        public SelectionSpec[] selectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PropertySpec
    {
        public string type;
        public bool all;
        [XmlIgnore]
        public bool allSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ObjectSpec
    {
        public ManagedObjectReference obj;
        public bool skip;
        [XmlElement("selectSet")]
        public SelectionSpec[] selectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PropertyFilterSpec
    {
        [XmlElement("propSet")]
        public PropertySpec[] propSet;
        [XmlElement("objectSet")]
        public ObjectSpec[] objectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class DynamicProperty
    {
        public string name;
        public object val;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ObjectContent
    {
        public ManagedObjectReference obj;
        [XmlElement("propSet")]
        public DynamicProperty[] propSet;
    }
}
