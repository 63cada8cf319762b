/*
 * Names the FTP listing parser choices, each pinned to an explicit integer from 0 to 8.
 */
namespace FTPRushDesktop.Settings.OptionDialog
{

    public enum FtpParser
    {
        Legacy = 0,
        Auto = 1,
        Machine = 2,
        Windows = 3,
        Unix = 4,
        UnixAlt = 5,
        VMS = 6,
        IBM = 7,
        NonStop = 8,
    };
}
