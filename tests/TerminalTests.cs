/*
 * Drives TerminalForm headlessly in the desktop test window. Keystrokes are raised on the form's
 * TextArea with Headless.Raise. One test evaluates C# lines, shows a compiler error and walks the
 * input history with Up and Down. The other hands ProcessArgs a pipe message that names a script
 * and its arguments, then waits for the command-line terminal to print a remote listing.
 */
using System.IO;
using Eto.Forms;
using Eto.Headless;
using FTPRushDesktop;
using Xunit;

namespace FTPRush.Tests
{
    /// <summary>
    /// The program's TerminalForm in the running main window: typed input and history, and a
    /// script handed over as a start's arguments.
    /// </summary>
    public partial class DesktopTests
    {
        /// <summary>
        /// The terminal's content is a single TextArea that holds both the output and the prompt
        /// line.
        /// </summary>
        static TextArea Area(TerminalForm terminal) => (TextArea)terminal.Content;

        static void Key(TerminalForm terminal, Keys key) =>
            Headless.Raise(Area(terminal), "OnKeyDown", new KeyEventArgs(key, KeyEventType.KeyDown));

        /// <summary>Types the input at the prompt and presses Enter.</summary>
        static void Enter(TerminalForm terminal, string input)
        {
            Area(terminal).Append(input, false);
            // The caret moves to the end so that Enter takes the typed text as the current prompt
            // line.
            Area(terminal).CaretIndex = Area(terminal).Text.Length;
            Key(terminal, Keys.Enter);
        }

        [Fact]
        public void TerminalRunsInputReportsErrorsAndRecallsHistory()
        {
            TerminalForm terminal = null;
            OnOpen<TerminalForm>(t => terminal = t);
            On(() => Field<Eto.Forms.Button>(_form, "_terminalButton").PerformClick());
            On(() =>
            {
                Enter(terminal, "6 * 7");
                // The echoed input is followed by "\r\n", then the result and "\n", then a fresh
                // ">" prompt.
                Assert.EndsWith(">6 * 7\r\n42\n>", Area(terminal).Text);
                Enter(terminal, "int x = ;");
                // The invalid statement prints compiler error CS1525, and the next input is still
                // evaluated.
                Assert.Contains("error CS1525", Area(terminal).Text);
                Enter(terminal, "1 + 1");
                Assert.EndsWith(">1 + 1\r\n2\n>", Area(terminal).Text);

                // Two Ups step back past "1 + 1" to "int x = ;", and Down returns to "1 + 1". Each
                // recalled line is shown at the prompt without being run.
                Key(terminal, Keys.Up);
                Key(terminal, Keys.Up);
                Assert.EndsWith(">int x = ;", Area(terminal).Text);
                Key(terminal, Keys.Down);
                Assert.EndsWith(">1 + 1", Area(terminal).Text);
                terminal.Close();
            });
        }

        [Fact]
        public void ScriptFromArgumentsConnectsAPaneAndPrintsTheListing()
        {
            File.WriteAllText(Path.Combine(Server.Root, "listed.txt"), "");
            var script = Path.Combine(TestEnvironment.NewFolder(), "list.cs");
            File.WriteAllText(script, @"var window = FTPRushCore.Rush.MainWindowHelper;
var pane = window.GetActiveFirstRemoteViewModel();
window.FirstSwitchToServer();
System.Func<System.Threading.Tasks.Task> list = async () =>
{
    Println(args[2]);
    await pane.Login(new Server { Protocol = ServerProtocol.FTP, Host = (string)args[0], Port = int.Parse((string)args[1]), Username = ""rush"", Password = ""secret"" });
    foreach (var item in pane.Items)
        Println(item.Name);
};
list();");
            MainForm.ProcessArgs("FTPRushPipeMessage\r\n" + script + "\r\n127.0.0.1\r\n" + Server.Port + "\r\nC:\\dir \"quoted\"");
            // Waits until the listing shows the file written to the server root above.
            Until(() => TerminalForm.CommandLineTerminalForm != null && Area(TerminalForm.CommandLineTerminalForm).Text.Contains("listed.txt\n"), "listing printed");
            Assert.Contains("C:\\dir \"quoted\"\n", On(() => Area(TerminalForm.CommandLineTerminalForm).Text));
            // The script's Login connected the first remote pane.
            Assert.True(On(() => Pane(true).GetRemoteViewModel().IsConnected));
            On(() => TerminalForm.CommandLineTerminalForm.Close());
        }
    }
}
