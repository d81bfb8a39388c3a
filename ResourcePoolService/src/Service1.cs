/*
 * Runs a Windows service that applies scheduled resource pool settings. Main hands Service1 to the
 * service control manager. OnStart leaves the timer running only when the licence date from the
 * registry, decrypted by StringCrypto.DecryptString, is today or later, and OnStop turns it off.
 * On each tick the service reads RPSPolicy.xml. For every policy whose TimeToSetValue matches the
 * current hour and minute, it reads the host credentials from the registry and uses ChangePool to
 * set that pool's custom shares and expandable reservations.
 */
using System;
using System.Security;
using Microsoft.Win32;
using GraphicsHandler;

using VimApi;
using System.ServiceProcess;
using System.ComponentModel;
using System.Timers;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections;
using System.Security.Cryptography;
namespace ResourcePoolService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
           
               
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { 
				new Service1()
			};
                ServiceBase.Run(ServicesToRun);

            
        }
    }
    public class Service1 : ServiceBase
    {
        private System.Timers.Timer timer1;
        private System.ComponentModel.IContainer components = null;
        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            //Verify License

            try
            {
                // Any failure here lands in the catch and leaves the timer off: a missing key or
                // value, a decrypt error or an unparsable date.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Selrinor\\connection");
                string lkey = regKey.GetValue("License").ToString();
                string clkey = StringCrypto.DecryptString(lkey);
                DateTime ldate = Convert.ToDateTime(clkey);
                DateTime cdate = DateTime.Today;
                // DateTime.Today has no time part, so a licence date equal to today's date still
                // enables the timer.
                if (ldate >= cdate)
                    timer1.Enabled = true;
                else
                    timer1.Enabled = false;
            }
            catch 
            {
                timer1.Enabled = false;
            }
            
        }
        protected override void OnStop()
        {
            timer1.Enabled = false;
        }
        /// <summary>
        /// The policy file is loaded again on every tick, so edits to it take effect without a
        /// restart.
        /// </summary>
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ArrayList poolname = new ArrayList();
            ArrayList moref = new ArrayList();
            ArrayList timesetvalue = new ArrayList();
            ArrayList cpushare = new ArrayList();
            ArrayList memshare = new ArrayList();
            ArrayList cpuer = new ArrayList();
            ArrayList memer = new ArrayList();
            ArrayList policyname = new ArrayList();
            XmlDocument xmld = new XmlDocument();

            // Read from the service's base folder, the one holding the executable: a service's
            // current directory is the system directory.
            xmld.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RPSPolicy.xml"));
            
            // Each Policy child goes into its own list in document order. Entries are matched only
            // by position, so every Policy must carry each of these elements, or a later index
            // picks up another policy's values.
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/PolicyName"))
            {
                string sel = nd.FirstChild.Value;
                policyname.Add(sel);
            }
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/ResourcePoolName"))
            {
                string sel = nd.FirstChild.Value;
                poolname.Add(sel);
            }
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/moref"))
            {
                string sel = nd.FirstChild.Value;
                moref.Add(sel);
            }
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/CPUShare"))
            {
                string sel = nd.FirstChild.Value;
                cpushare.Add(sel);
            }
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/MemShare"))
            {
                string sel = nd.FirstChild.Value;
                memshare.Add(sel);
            }
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/CPUExpandRes"))
            {
                string sel = nd.FirstChild.Value;
                cpuer.Add(sel);
            }
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/MEMExpandRes"))
            {
                string sel = nd.FirstChild.Value;
                memer.Add(sel);
            }
            // This loop runs last, so the other lists are already full when a time matches. j is
            // the count including the current entry, so j - 1 is this policy's index in every
            // list.
            foreach (XmlNode nd in xmld.DocumentElement.SelectNodes("Policy/TimeToSetValue"))
            {
                int j = 0;
                string sel = nd.FirstChild.Value;
                timesetvalue.Add(sel);
                j = timesetvalue.Count;
                // Hour and minute are zero-padded to two digits to match the HH:mm text in the
                // file; for example, 9 hours and 5 minutes gives "09:05".
                int hr = DateTime.Now.Hour;
                int min = DateTime.Now.Minute;
                string hour = Convert.ToString(hr);
                if(hour.Length!=2)
                    hour = "0" + hour;
                string Min = Convert.ToString(min);
                if (Min.Length != 2)
                    Min = "0" + Min;
                string cvalue = hour + ":" + Min;
                // The interval is shorter than a minute, so every minute gets at least one tick
                // and no scheduled time is skipped. Now and then a minute gets two ticks, and each
                // one applies the same settings.
                if (cvalue == sel)
                {
                    string selPolicyName = (string)policyname[j - 1];
                    string selPoolName = (string)poolname[j-1];
                    string selMoref = (string)moref[j-1];
                    string selTime = (string)timesetvalue[j-1];
                    string selCpuShare = (string)cpushare[j-1];
                    string selMemShare = (string)memshare[j-1];
                    string selCpuExpandRes = (string)cpuer[j-1];
                    string selMemExpandRes = (string)memer[j-1];
                    string valuetobedisplayed = selPolicyName+" "+selPoolName + " " + selTime + " " + selCpuShare + " " + selMemShare + " " + selCpuExpandRes + " " + selMemExpandRes+" "+selMoref;

                    // Host, user name and password are read for each matching policy from the same
                    // registry key that holds the licence.
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Selrinor\\connection");
                    string login_hostname = regKey.GetValue("Hostname").ToString();
                    string login_username = regKey.GetValue("Username").ToString();
                    string login_password = regKey.GetValue("Password").ToString();
                    regKey.Close();
                    ChangePool rpi = new ChangePool();


                    string EntityType = "ResourcePool";
                    // CreateServiceRef sets the process-wide certificate policy, so it runs before
                    // PoolChange opens the HTTPS connection.
                    rpi.CreateServiceRef("ServiceInstance");
                    rpi.PoolChange("https://" + login_hostname + "/sdk", login_username, login_password, EntityType, selPoolName, selMoref, selCpuShare, selMemShare, selCpuExpandRes, selMemExpandRes);
                    rpi.Disconnect();

                }


              
            }
           
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            }
        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Timers.Timer();
            this.timer1.Enabled = true;
            this.timer1.Interval = 59000;
            this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }
        #endregion
    }
}
