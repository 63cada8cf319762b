using System;
using System.Collections.Generic;

namespace FTPRushCore.Models
{
    /// <summary>
    /// A node of the site tree; folders have no Server.
    /// </summary>
    public class SiteItem
    {
        public string Name { get; set; }
        public Server Server { get; set; }
        public List<SiteItem> Children { get; } = new List<SiteItem>();
    }

    public class BookMark
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class Proxy
    {
        public string Name { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public ProxyType Type { get; set; }
    }

    public class RushFileFilter
    {
        public string Mask { get; set; }
        public bool IsRegex { get; set; }
        /// <summary>
        /// Packed ARGB colour of the matching rows.
        /// </summary>
        public int Color { get; set; }
        public FileFilterScope FileFilterScope { get; set; }
        public bool SkipLocalToServer { get; set; }
        public bool SkipServerToLocal { get; set; }
        public bool SkipServerToServer { get; set; }
    }

    public class SFTPKeyFile
    {
        public string Path { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A row of a file list. Negative sizes mark special entries: -1 shortcut, -2 hard disk,
    /// -3 CD-ROM, -5 network disk.
    /// </summary>
    public class RushFileInfo
    {
        public string Name { get; set; }
        public bool Dir { get; set; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        public string Date => Modified == DateTime.MinValue ? string.Empty : Modified.ToString("yyyy-MM-dd HH:mm");
        public bool IsSelected { get; set; }

        public RushFileInfo(string name, bool dir, long size, DateTime modified)
        {
            Name = name;
            Dir = dir;
            Size = size;
            Modified = modified;
        }
    }

    /// <summary>
    /// A transfer's source or target, as the if-target-exists prompt shows it.
    /// </summary>
    public class TransferFileInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// True when the target cannot be appended to, so Resume is not offered.
        /// </summary>
        public bool NoAppend { get; set; }
    }
}
