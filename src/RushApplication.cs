using Eto.Drawing;
using Eto.Forms;
using System.ComponentModel;
using FTPRushCore;

namespace FTPRushDesktop
{
    public class RushApplication:Application
    {
        public RushApplication(string platform):base(platform)
        {            
        }

        /// <summary>
        /// The core is shut down after the base handler runs, unless a handler set e.Cancel to keep
        /// the application open.
        /// </summary>
        protected override void OnTerminating(CancelEventArgs e)
        {
            base.OnTerminating(e);
            if (!e.Cancel)
                Rush.Uninitialize();
        }
    }
}
