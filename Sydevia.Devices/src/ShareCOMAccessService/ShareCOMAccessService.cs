using System.ServiceProcess;
using System.ServiceModel;
namespace Sydevia.Devices.ShareCOMAccessService
{
    public class ShareCOMAccessService : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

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
            this.ServiceName = "ShareCOMAccessService";
        }

        #endregion
        

        private ServiceHost _Cross_Board_Host = new ServiceHost(typeof(WCFCOMAccess));
        public ShareCOMAccessService()
        {
            InitializeComponent();

        }

        protected override void OnStart(string[] args)
        {
            _Cross_Board_Host.Open();
        }

        protected override void OnStop()
        {
            _Cross_Board_Host.Close();
            foreach (PipeLine pipe in ShareObjects.PipeLines.Values)
                pipe.Stop();
        }
    }
}
