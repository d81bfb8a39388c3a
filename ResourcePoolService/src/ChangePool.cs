using System.Collections;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using VimApi;
using System.Security.Cryptography;
using GraphicsHandler;
using Microsoft.Win32;
namespace ResourcePoolService
{
/// <summary>
/// Opens a vSphere session and applies custom CPU and memory shares to one resource pool.
/// </summary>
class ChangePool
{

	//Define local vars for current loaded vim service instance and the related service content	
	protected VimService _service;
	protected ServiceContent _sic;
	protected ManagedObjectReference _svcRef;
	protected ManagedObjectReference _propCol;
	protected ManagedObjectReference _rootFolder;
	/// <summary>
	/// Both share strings must parse as integers. Only the exact text "True" turns on expandable
	/// reservation, so "true" means off.
	/// </summary>
	public object PoolChange(string url, string username, string password, string EntityType, string pool, string moref, string cpushare, string memshare, string cpuer, string memer)
	{
	
		//Disconnect first, if already connected
		if (_service != null)
		{
			Disconnect();
		}

		//Create a service and authenticate the user
		_service = new VimService();
		_service.Url = url;
		_svcRef = new ManagedObjectReference();
		_svcRef.type = "ServiceInstance";
		_svcRef.Value = "ServiceInstance";
		// Holds the session cookie from Login so later calls on this session stay authenticated.
		_service.CookieContainer = new System.Net.CookieContainer();

		_sic = _service.RetrieveServiceContent(_svcRef);
		_propCol = _sic.propertyCollector;
		_rootFolder = _sic.rootFolder;

		if (_sic.sessionManager != null)
		{
			_service.Login(_sic.sessionManager, username, password,null);
		}


		//get object mor
		ManagedObjectReference poolmor = new ManagedObjectReference();
		poolmor.type = "ResourcePool";
		poolmor.Value = moref;


		ResourceConfigSpec pool_spec = new ResourceConfigSpec();
		SharesInfo shares = new SharesInfo();
		// Shares are only taken from the number when the level is custom.
		shares.level = SharesLevel.custom;
		shares.shares = int.Parse(cpushare);
		SharesInfo mshares = new SharesInfo();
		mshares.level = SharesLevel.custom;
		mshares.shares = int.Parse(memshare);
		ResourceAllocationInfo cpuAllocation = new ResourceAllocationInfo();
		ResourceAllocationInfo memAllocation = new ResourceAllocationInfo();
		cpuAllocation.shares = shares;
		memAllocation.shares = mshares;
		if (cpuer == "True")
		{
			cpuAllocation.expandableReservation = true;
			// Without the Specified flag the serializer omits the field, so false would never
			// reach the server.
			cpuAllocation.expandableReservationSpecified = true;
		}
		else
		{
			cpuAllocation.expandableReservation = false;
			cpuAllocation.expandableReservationSpecified = true;
		}
		if (memer == "True")
		{
			memAllocation.expandableReservation = true;
			memAllocation.expandableReservationSpecified = true;
		}
		else
		{
			memAllocation.expandableReservation = false;
			memAllocation.expandableReservationSpecified = true;
		}
		pool_spec.cpuAllocation = cpuAllocation;
		pool_spec.memoryAllocation = memAllocation;

		_service.UpdateConfig(poolmor, pool, pool_spec);

		// Always returns null, whatever the update did.
		return null;
	}

	public object CreateServiceRef(string svcRefVal)
	{
		ServicePointManager.CertificatePolicy = new CertPolicy();
		ManagedObjectReference svcRef = new ManagedObjectReference();
		svcRef.type = "ServiceInstance";
		svcRef.Value = svcRefVal;

		return svcRef;
	}
	//Logout and dispose current service
	public void Disconnect()
	{
		if (_service != null)
		{
			// Logout needs the session manager from _sic, so _sic is cleared only afterwards. The
			// connection is released even when Logout fails; a skipped login has no session to end.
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
	//Helper class for accepting only SSL certs that pass the platform's validation
	public class CertPolicy : ICertificatePolicy
	{
		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, System.Net.WebRequest request, int certificateProblem)
		{
			// Zero means the platform found no problem with the certificate.
			return certificateProblem == 0;
		}
	}
}
}
