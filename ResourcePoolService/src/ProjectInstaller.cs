/*
 * Registers the service with Windows at install time and tries to start it straight away.
 * InitializeComponent adds a process installer and a service installer named "Resource Pool
 * Service" with automatic start. Install runs the base installation first, because the service
 * must be registered before a ServiceController can start it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
namespace ResourcePoolService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Resource Pool Service";
            this.serviceInstaller1.DisplayName = "Resource Pool Service";
            this.serviceInstaller1.ServiceName = "Resource Pool Service";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] {
			this.serviceProcessInstaller1,
			this.serviceInstaller1});
        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            ServiceController serviceController = new System.ServiceProcess.ServiceController("Resource Pool Service");

            string source = "SuperService Installer";
            string logFile = "Application";

            try
            {
                // A failed start is caught, so the installation itself still succeeds. The error
                // goes to the Application event log, and the event source is created the first
                // time it is needed.
                serviceController.Start();
            }
            catch (Exception e)
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, logFile);
                }
                EventLog el = new EventLog();
                el.Source = source;
                el.WriteEntry("The service could not be started. Please start the service manually. Error: " + e.Message,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }

}
