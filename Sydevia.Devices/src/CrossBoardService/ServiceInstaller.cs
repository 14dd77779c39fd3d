/*
 * Registers a Windows service under one fixed name, set to start automatically and run as
 * LocalSystem, for the .NET installer tools. The constructor builds a service installer and a
 * process installer and adds both to Installers. Two install events then start the service right
 * after installation and stop it just before uninstallation. Both handlers look the service up by
 * the same name the constructor sets, so the three name strings must be changed together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
namespace Sydevia.Devices.CrossBoardService
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find this class by reflection when the assembly
    /// is installed.
    /// </summary>
    [RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        /// <summary>
        /// Created in InitializeComponent and released in Dispose; it holds no components of its
        /// own.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.components = new System.ComponentModel.Container();
        }

        #endregion
        public ServiceInstaller()
        {

            InitializeComponent();
            // Both child installers must be in Installers before installation runs, which the
            // AddRange below ensures.
            serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller1.DisplayName = "ShareCOMAccessService";
            serviceInstaller1.ServiceName = "ShareCOMAccessService";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            serviceInstaller1.Description = "Служба для разделения доступа к устройствам,подключеннвм через COM-порт";
            // With LocalSystem the Username and Password values are not used, so they stay null.
            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;
            Installers.AddRange(new System.Configuration.Install.Installer[] {this.serviceInstaller1 , this.serviceProcessInstaller1});
            // AfterInstall fires once every child installer has finished, so the service is
            // already registered when OnInstallComplete tries to start it.
            this.AfterInstall += new InstallEventHandler(this.OnInstallComplete);
            this.BeforeUninstall += new InstallEventHandler(this.OnUnInstallBegin);
        }
        /// <summary>
        /// Starts the service unless it is already running; any failure, including a missing
        /// service, is caught so that installation still completes.
        /// </summary>
        private void OnInstallComplete( object Sender, InstallEventArgs e )
        {
            try
            {
               System.ServiceProcess.ServiceController m_serviceController = new ServiceController("ShareCOMAccessService");
                // Start only sends the start request and does not wait for the Running state.
                if( m_serviceController.Status != ServiceControllerStatus.Running)
                    m_serviceController.Start();
            }
            catch( Exception )
            {}
        }

        /// <summary>
        /// Stops the service before uninstall removes it; errors are caught so that uninstallation
        /// goes on.
        /// </summary>
        private void OnUnInstallBegin( object Sender, InstallEventArgs e )
        {
            try
            {
                System.ServiceProcess.ServiceController m_serviceController = new ServiceController("ShareCOMAccessService");
                if( m_serviceController.Status != ServiceControllerStatus.Stopped)
                    m_serviceController.Stop();
            }
            catch( Exception )
            {}
        }

    }

}
