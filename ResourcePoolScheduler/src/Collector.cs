/*
 * Connects to a VimApi web service, logs in, and pulls every property of all inventory objects of
 * one given type in a single RetrieveProperties call. It returns a flat list of their names, own
 * references and parent references. Collect runs the whole session: it ends any earlier one
 * through Disconnect, fills the protected fields with the proxy, service content and collector
 * references, then walks the inventory from the root folder through a chain of named traversal
 * specs. Disconnect ends the session and clears the proxy, so Collect can be called again on one
 * instance. A nested certificate policy, installed by CreateServiceRef, accepts a server
 * certificate only when no problem was reported.
 */
using System;
using System.Collections;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using VimApi;

namespace ResourcePoolScheduler
{
    //class that builds the services for retrieval of objects and properties from the inventory
    class Collector
    {
        /// <summary>
        /// Proxy for the current session. It is null when no session is open, which is how Collect
        /// and Disconnect tell whether there is anything to close.
        /// </summary>
        protected VimService _service;
        protected ServiceContent _sic;
        protected ManagedObjectReference _svcRef;
        protected ManagedObjectReference _propCol;
        protected ManagedObjectReference _rootFolder;

        /// <summary>
        /// EntityType is the managed object type name to collect. The result is an ArrayList of
        /// strings that callers must unpack by position.
        /// </summary>
        public object Collect(string url, string username, string password, string EntityType)
        {
            if (_service != null)
            {
                Disconnect();
            }

            ArrayList _SchedulerInfo = new ArrayList();

            _service = new VimService();
            _service.Url = url;

            _svcRef = new ManagedObjectReference();
            _svcRef.type = "ServiceInstance";
            _svcRef.Value = "ServiceInstance";

            // The cookie container must be attached before Login so that the session cookie
            // returned by the server is sent with the later RetrieveProperties call.
            _service.CookieContainer = new CookieContainer();

            _sic = _service.RetrieveServiceContent(_svcRef);

            _propCol = _sic.propertyCollector;
            _rootFolder = _sic.rootFolder;
            if (_sic.sessionManager != null)
                _service.Login(_sic.sessionManager, username, password, null);

            // A selection spec that carries only a name refers back to the traversal spec with
            // that name. This is what lets rpToRp recurse into nested pools and visitFolders
            // recurse into nested folders.
            TraversalSpec vrptrv = new TraversalSpec();
            vrptrv.type = "ResourcePool";
            vrptrv.path = "resourcePool";
            vrptrv.skip = false;
            vrptrv.name = "rpToRp";
            vrptrv.selectSet = new SelectionSpec[2] { new SelectionSpec(), new SelectionSpec() };
            vrptrv.selectSet[0].name = "rpToRp";
            vrptrv.selectSet[1].name = "rpToVm";

            TraversalSpec vvmtrv = new TraversalSpec();
            vvmtrv.type = "ResourcePool";
            vvmtrv.path = "vm";
            vvmtrv.skip = false;
            vvmtrv.name = "rpToVm";
            vvmtrv.selectSet = new SelectionSpec[] { };

            TraversalSpec vctrv = new TraversalSpec();
            vctrv.type = "ComputeResource";
            vctrv.path = "resourcePool";
            vctrv.skip = false;
            vctrv.name = "crToRp";
            vctrv.selectSet = new SelectionSpec[] { vrptrv, new SelectionSpec() };
            vctrv.selectSet[1].name = "rpToVm";

            TraversalSpec vhtrv = new TraversalSpec();
            vhtrv.type = "ComputeResource";
            vhtrv.path = "host";
            vhtrv.skip = false;
            vhtrv.name = "crToH";
            vhtrv.selectSet = new SelectionSpec[] { };

            TraversalSpec vhotrv = new TraversalSpec();
            vhotrv.type = "Datacenter";
            vhotrv.path = "hostFolder";
            vhotrv.skip = false;
            vhotrv.name = "dcToHf";
            vhotrv.selectSet = new SelectionSpec[] { new SelectionSpec() };
            vhotrv.selectSet[0].name = "visitFolders";

            TraversalSpec vftrv = new TraversalSpec();
            vftrv.type = "Folder";
            vftrv.path = "childEntity";
            vftrv.skip = false;
            vftrv.name = "visitFolders";
            // From the root folder the walk descends child entities and goes into each
            // datacenter's host folder. From compute resources it reaches hosts, resource pools
            // and their virtual machines, so objects of EntityType are found wherever they sit.
            vftrv.selectSet = new SelectionSpec[] { new SelectionSpec(), vhotrv, vhtrv, vctrv, vvmtrv };
            vftrv.selectSet[0].name = "visitFolders";

            PropertySpec[] _propertySpecs = new PropertySpec[] { new PropertySpec() };
            _propertySpecs[0].type = EntityType;
            // all requests every property of the matched type; allSpecified must also be set, or
            // the serializer omits the flag.
            _propertySpecs[0].all = true;
            _propertySpecs[0].allSpecified = true;

            PropertyFilterSpec _propertyFilterSpec = new PropertyFilterSpec();
            _propertyFilterSpec.propSet = _propertySpecs;
            _propertyFilterSpec.objectSet = new ObjectSpec[] { new ObjectSpec() };
            _propertyFilterSpec.objectSet[0].obj = _sic.rootFolder;
            _propertyFilterSpec.objectSet[0].skip = false;
            _propertyFilterSpec.objectSet[0].selectSet = new SelectionSpec[] { vftrv };

            ObjectContent[] _retrievedProperties = _service.RetrieveProperties(_propCol, new PropertyFilterSpec[] { _propertyFilterSpec });
            // When the server returns no objects, the list stays empty.
            if (_retrievedProperties != null)
            {
                ObjectContent _oc = null;
                ManagedObjectReference _mor = null;
                DynamicProperty[] _dps = null;
                DynamicProperty _dp = null;

                // The name property adds the object's name followed by its own reference value,
                // and the parent property adds the parent's reference value. For a pool named A
                // with reference x under parent p, the list gains A and x together, and p where
                // the parent property arrives.
                for (int i = 0; i <= _retrievedProperties.Length - 1; i++)
                {
                    _oc = _retrievedProperties[i];
                    _mor = _oc.obj;
                    _dps = _oc.propSet;

                    for (int j = 0; j <= _dps.Length - 1; j++)
                    {
                        _dp = _dps[j];

                        if (_dp.name.Equals("name"))
                        {
                            _SchedulerInfo.Add(_dp.val.ToString());
                            _SchedulerInfo.Add(_mor.Value.ToString());
                        }
                        if (_dp.name.Equals("parent"))
                        {
                            _SchedulerInfo.Add(((ManagedObjectReference)_dp.val).Value);
                        }
                    }
                }
            }

            return _SchedulerInfo;
        }

        /// <summary>
        /// Collect calls this before it opens a new session; it does nothing when no session is
        /// open.
        /// </summary>
        public void Disconnect()
        {
            if (_service != null)
            {
                // The connection is released even when Logout fails, so a later Collect can
                // connect again; there is no session to end when the login was skipped.
                try
                {
                    if (_sic.sessionManager != null)
                        _service.Logout(_sic.sessionManager);
                }
                finally
                {
                    _service.Dispose();
                    _service = null;
                    _sic = null;
                }
            }
        }

        public object CreateServiceRef(string svcRefVal)
        {
            // This sets the policy process-wide through ServicePointManager, so it applies to
            // every later HTTPS connection in the application domain, not only this service.
            ServicePointManager.CertificatePolicy = new CertPolicy();

            ManagedObjectReference objRef = new ManagedObjectReference();
            objRef.type = "ServiceInstance";
            objRef.Value = svcRefVal;

            return objRef;
        }

        public class CertPolicy : System.Net.ICertificatePolicy
        {
            //class which handles the Certificate Policy for the webservice
            public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
            {
                // A certificateProblem of zero means no validation error was reported, so any
                // nonzero problem rejects the connection.
                return certificateProblem == 0;
            }
        }
    }
}
