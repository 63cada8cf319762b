using System.Linq;
using FTPRushCore;

namespace FTPRushDesktop
{
    public static class Program
    {
        /// <summary>
        /// The Eto platform the program runs on: the headless stand-in in stubs/Eto.Headless.
        /// </summary>
        public const string Platform = "Eto.Headless.HeadlessPlatform, Eto.Headless";

        /// <summary>
        /// One instance runs at a time: a second start hands its arguments to the first over the
        /// pipe and ends. The arguments travel as CRLF-separated lines after the marker that
        /// MainForm.ProcessArgs checks.
        /// </summary>
        [System.STAThread]
        static void Main(string[] args)
        {
            string message = string.Join("\r\n", new[] { "FTPRushPipeMessage" }.Concat(args));
            if (Pipe.PipeExist())
            {
                Pipe.SendMessage(message);
                return;
            }

            Rush.Initialize(new GUIHelper(), new MainWindowHelper());
            Pipe.StartServer();
            try
            {
                new RushApplication(Platform).Run(new MainForm(args.Length > 0 ? message : null));
            }
            finally
            {
                // The pipe thread is not a background thread: the process ends only once it stops.
                Pipe.StopServer();
            }
        }
    }
}
