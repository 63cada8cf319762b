/*
 * Forms the top of the options section tree. It gives empty text and a null control, and its
 * constructor adds each top-level option section in turn. The order of the Add calls sets the
 * order of the sections under it.
 */
using Eto.Forms;

namespace FTPRushDesktop.Settings.OptionDialog
{
    internal class RootSection : Section
    {
        public override string GetText()
        {
            return string.Empty;
        }

        public override Control Generate()
        {
            return null;
        }

        public RootSection()
        {
            Add(new OptionConnect());
            Add(new OptionTransfer());
            Add(new OptionFileFilter());
            Add(new OptionBookmark());
            Add(new OptionInterface());
            Add(new OptionLogging());
            Add(new OptionFTP());
            Add(new OptionSFTP());
        }
    }
}
