/*
 * Redirects text written to a TextWriter into a terminal form: each overridden write passes its
 * characters or string to the form's AddOutput method.
 */
using System.IO;
using System.Text;

class CustomTextWriter : TextWriter
{
    private FTPRushDesktop.TerminalForm _terminalForm;

    public CustomTextWriter(FTPRushDesktop.TerminalForm terminalForm)
    {
        _terminalForm = terminalForm;
    }

    public override void Write(char value)
    {
        _terminalForm.AddOutput(value.ToString());
    }

    public override void Write(string value)
    {
        _terminalForm.AddOutput(value);
    }

    public override void WriteLine(string value)
    {
        // Appends a bare "\n" rather than Environment.NewLine.
        _terminalForm.AddOutput(value + "\n");
    }

    public override Encoding Encoding
    {
        // Reports the platform default encoding; no bytes are produced, because the output goes to
        // the form as strings.
        get { return System.Text.Encoding.Default; }
    }
}
