using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using Microsoft.Win32;
using ResourcePoolService;
using Xunit;

// Runs against the vCenter stand-in that test.sh starts on VCENTER_PORT, serving VCENTER_INVENTORY.
public class VCenterTests
{
    static readonly string Port = Environment.GetEnvironmentVariable("VCENTER_PORT");
    static readonly string Inventory = Environment.GetEnvironmentVariable("VCENTER_INVENTORY");

    /// <summary>
    /// The CPU and memory shares are fixed at 8000 and 327680. The two expand flags are passed as
    /// raw text, so their exact spelling can vary between tests.
    /// </summary>
    static string Policy(string pool, string moref, string time, string cpuExpand, string memExpand)
    {
        return "<Policy><PolicyName>Test</PolicyName><ResourcePoolName>" + pool + "</ResourcePoolName><moref>" + moref
            + "</moref><TimeToSetValue>" + time + "</TimeToSetValue><CPUShare>8000</CPUShare><MemShare>327680</MemShare><CPUExpandRes>"
            + cpuExpand + "</CPUExpandRes><MEMExpandRes>" + memExpand + "</MEMExpandRes></Policy>";
    }

    // Writes the connection to the registry and the policies to the RPSPolicy.xml beside the
    // service's exe, then runs one timer tick as the started service would, from another folder as
    // a service's current directory is.
    static void Tick(string hostname, string password, params string[] policies)
    {
        RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Selrinor\connection");
        key.SetValue("Hostname", hostname + ":" + Port);
        key.SetValue("Username", "administrator");
        key.SetValue("Password", password);
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RPSPolicy.xml");
        // The shipped text is kept so the finally block can restore it, even when the tick throws.
        string shipped = File.ReadAllText(file);
        File.WriteAllText(file, "<Policies>" + string.Concat(policies) + "</Policies>");
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string previous = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            // The two nulls stand for the timer handler's sender and event arguments.
            ServiceTests.Call(new Service1(), "timer1_Elapsed", null, null);
        }
        finally
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
            File.WriteAllText(file, shipped);
        }
    }

    static string Now(int hoursAhead)
    {
        // Seconds 56 to 59 are waited out so the minute cannot roll over before the tick reads the
        // clock. At 10:59:57, for example, the loop sleeps until 11:00:00 and returns "11:00". An
        // offset of 12 hours gives a time that is not yet due.
        while (DateTime.Now.Second > 55)
            Thread.Sleep(1000);
        return DateTime.Now.AddHours(hoursAhead).ToString("HH:mm");
    }

    static XElement Pool(string id)
    {
        return XDocument.Load(Inventory).Root.Elements("ResourcePool").Single(pool => (string)pool.Attribute("id") == id);
    }

    [Fact]
    public void DuePolicyChangesItsPoolOnly()
    {
        string other = Pool("resgroup-11").ToString();
        Tick("localhost", "vcenter-secret",
            Policy("Batch night", "resgroup-10", Now(0), "True", "true"),
            Policy("Reports night", "resgroup-11", Now(12), "True", "True"));

        XElement changed = Pool("resgroup-10");
        Assert.Equal("Batch night", (string)changed.Attribute("name"));
        Assert.Equal("<cpuAllocation level=\"custom\" shares=\"8000\" expandableReservation=\"true\" />", changed.Element("cpuAllocation").ToString());
        // The memory flag was written as lowercase "true" but is expected as false, while "True"
        // gave true for the CPU. So only that exact text turns expansion on.
        Assert.Equal("<memoryAllocation level=\"custom\" shares=\"327680\" expandableReservation=\"false\" />", changed.Element("memoryAllocation").ToString());
        Assert.Equal(other, Pool("resgroup-11").ToString());
    }

    [Theory]
    [InlineData("localhost", "wrong password", typeof(SoapException))]
    [InlineData("127.0.0.1", "vcenter-secret", typeof(WebException))]
    public void RefusedConnectionChangesNothing(string hostname, string password, Type refusal)
    {
        string before = File.ReadAllText(Inventory);
        Exception error = Assert.Throws<TargetInvocationException>(() => Tick(hostname, password, Policy("Renamed", "resgroup-8", Now(0), "True", "True")));
        Assert.IsAssignableFrom(refusal, error.InnerException);
        Assert.Equal(before, File.ReadAllText(Inventory));
    }

    static string[] Schedule(string entityType)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResourcePoolScheduler.exe");
        ProcessStartInfo start = new ProcessStartInfo("mono", exe + " https://localhost:" + Port + "/sdk administrator vcenter-secret " + entityType);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        using (Process scheduler = Process.Start(start))
        {
            string output = scheduler.StandardOutput.ReadToEnd();
            scheduler.WaitForExit();
            Assert.Equal(0, scheduler.ExitCode);
            // Each listed object prints three lines, name, id and parent, in the same order as the
            // SelectMany above. Empty lines are dropped.
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [Fact]
    public void SchedulerListsEachObjectsNameIdAndParent()
    {
        string[] pools = XDocument.Load(Inventory).Root.Elements("ResourcePool")
            .SelectMany(pool => new[] { (string)pool.Attribute("name"), (string)pool.Attribute("id"), (string)pool.Attribute("parent") }).ToArray();
        Assert.Equal(pools, Schedule("ResourcePool"));
        // The VirtualMachine run is expected to print nothing at all.
        Assert.Empty(Schedule("VirtualMachine"));
    }

    [Fact]
    public void CollectorConnectsAgainAfterAFailedLogout()
    {
        // Collector is loaded by its assembly-qualified name and called only through reflection,
        // so every failure arrives as TargetInvocationException.
        Type type = Type.GetType("ResourcePoolScheduler.Collector, ResourcePoolScheduler");
        object collector = Activator.CreateInstance(type);
        type.GetMethod("CreateServiceRef").Invoke(collector, new object[] { "ServiceInstance" });
        Func<string, object> collect = password => type.GetMethod("Collect").Invoke(collector,
            new object[] { "https://localhost:" + Port + "/sdk", "administrator", password, "ResourcePool" });

        // A refused login leaves no session, so logging out of it fails.
        Assert.Throws<TargetInvocationException>(() => collect("wrong password"));
        Assert.Throws<TargetInvocationException>(() => type.GetMethod("Disconnect").Invoke(collector, null));
        // A correct password on the same instance still returns a non-empty result, so the failed
        // login and logout leave the collector able to connect again.
        Assert.NotEmpty((ICollection)collect("vcenter-secret"));
    }
}
