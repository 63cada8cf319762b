/*
 * Supplies the icons the desktop UI draws, each loaded from an image embedded in this assembly.
 * Fixed icons for transfer directions, server protocols and toolbar actions are built once during
 * static initialisation, at 32, 24 or 16 pixels. The Yes and No images are reloaded on every read
 * so they follow the current theme. File icons come from mapping a name's extension through
 * NameDict to a resource name, and each resulting 24 pixel image is cached in ImageDict, shared by
 * both file overloads. The TransferItem and Server overloads are extension methods, so callers can
 * write item.GetImage().
 */
using Eto.Drawing;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using System;
using System.Collections.Generic;
using System.Reflection;


namespace FTPRushDesktop
{
    //全局图片管理器
    static class ImageManager
    {
        //路径一律大小写敏感
        private static Icon _server_local_wait = Bitmap.FromResource("FTPRushDesktop.Images.server_local_wait.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        /// <summary>
        /// The nine transfer icons form three sets (server_local, local_server, server_server),
        /// each with a plain, wait and run image; GetImage(TransferItem) picks among them by
        /// direction and state.
        /// </summary>
        private static Icon _server_local_run = Bitmap.FromResource("FTPRushDesktop.Images.server_local_run.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _server_local = Bitmap.FromResource("FTPRushDesktop.Images.server_local.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _local_server_wait = Bitmap.FromResource("FTPRushDesktop.Images.local_server_wait.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _local_server_run = Bitmap.FromResource("FTPRushDesktop.Images.local_server_run.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _local_server = Bitmap.FromResource("FTPRushDesktop.Images.local_server.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _server_server_wait = Bitmap.FromResource("FTPRushDesktop.Images.server_server_wait.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _server_server_run = Bitmap.FromResource("FTPRushDesktop.Images.server_server_run.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);
        private static Icon _server_server = Bitmap.FromResource("FTPRushDesktop.Images.server_server.png", Assembly.GetExecutingAssembly()).WithSize(32, 32);

        /// <summary>
        /// Protocol icons at 24 pixels, used by the GetImage protocol overloads; iconLocal and
        /// iconBaidu have no 16 pixel twin below, so the small lookups cannot return one for those
        /// protocols.
        /// </summary>
        private static Icon iconFTP = Bitmap.FromResource("FTPRushDesktop.Images.ftp.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconSFTP = Bitmap.FromResource("FTPRushDesktop.Images.sftp.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconWing = Bitmap.FromResource("FTPRushDesktop.Images.dalmetor_web.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconAmazonS3 = Bitmap.FromResource("FTPRushDesktop.Images.amazon_s3.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconOneDrive = Bitmap.FromResource("FTPRushDesktop.Images.onedrive.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconDropBox = Bitmap.FromResource("FTPRushDesktop.Images.dropbox.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconGoogleDrive = Bitmap.FromResource("FTPRushDesktop.Images.google_drive.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconWebDAV = Bitmap.FromResource("FTPRushDesktop.Images.dav.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconLocal = Bitmap.FromResource("FTPRushDesktop.Images.local_protocol.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
        private static Icon iconBaidu = Bitmap.FromResource("FTPRushDesktop.Images.baidu.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);


        /// <summary>
        /// The same resource files as the 24 pixel set, decoded again and scaled to 16 pixels, so
        /// each protocol image is held twice in memory.
        /// </summary>
        private static Icon iconFTP_small = Bitmap.FromResource("FTPRushDesktop.Images.ftp.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconSFTP_small = Bitmap.FromResource("FTPRushDesktop.Images.sftp.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconWing_small = Bitmap.FromResource("FTPRushDesktop.Images.dalmetor_web.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconAmazonS3_small = Bitmap.FromResource("FTPRushDesktop.Images.amazon_s3.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconOneDrive_small = Bitmap.FromResource("FTPRushDesktop.Images.onedrive.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconDropBox_small = Bitmap.FromResource("FTPRushDesktop.Images.dropbox.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconGoogleDrive_small = Bitmap.FromResource("FTPRushDesktop.Images.google_drive.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        private static Icon iconWebDAV_small = Bitmap.FromResource("FTPRushDesktop.Images.dav.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);

        /// <summary>
        /// Public 16 pixel action icons; each normal image except ShortCut has a _Disable partner
        /// loaded from its own resource, and callers read these fields directly rather than through
        /// a method.
        /// </summary>
        public static Icon RefreshSamll = Bitmap.FromResource("FTPRushDesktop.Images.refresh_small.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        public static Icon RefreshSamll_Disable = Bitmap.FromResource("FTPRushDesktop.Images.refresh_small_disable.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);

        public static Icon Transfer = Bitmap.FromResource("FTPRushDesktop.Images.transferfile.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        public static Icon Transfer_Disable = Bitmap.FromResource("FTPRushDesktop.Images.transferfile_disable.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);

        public static Icon Queue = Bitmap.FromResource("FTPRushDesktop.Images.queue.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);
        public static Icon Queue_Disable = Bitmap.FromResource("FTPRushDesktop.Images.queue_disable.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);

        public static Icon ShortCut = Bitmap.FromResource("FTPRushDesktop.Images.shortcut.png", Assembly.GetExecutingAssembly()).WithSize(16, 16);

        //Ext -> Type
        private static Dictionary<String, String> NameDict = new Dictionary<string, string>()
        {
            //video
            { "avi","video" },
            { "mp4","video" },
            { "mpg","video" },
            { "mpeg","video" },
            { "mov","video" },
            { "wmv","video" },
            //audio
            { "mp3","audio" },
            { "wav","audio" },
            { "wma","audio" },
            { "ogg","audio" },
            { "aac","audio" },
            { "ape","audio" },
            //archive
            { "zip","archive" },
            { "rar","archive" },
            { "7z","archive" },
            { "gz","archive" },
            { "tar","archive" },
            { "iso","archive" },
            { "cab","archive" },
            //image
            { "jpg","image" },
            { "jpeg","image" },
            { "png","image" },
            { "gif","image" },
            { "bmp","image" },
            { "tif","image" },
            { "tga","image" },
            { "svg","image" },
            { "pcx","image" },
            //edit
            { "txt","edit" },
            { "ini","edit" },
            { "bat","edit" },
            { "log","edit" },
            { "sh","edit" },
            { "json","edit" },
            //code
            { "c","code" },
            { "cpp","code" },
            { "h","code" },
            { "cs","code" },
            { "css", "code" },
            { "html", "code" },
            { "htm", "code" },
            { "pas", "code" },
            { "py", "code" },
            { "php", "code" },
            { "pl", "code" },
            { "vb", "code" },
            { "lua", "code" },
            { "java", "code" },
            { "xaml", "code" },
            { "js", "code" },
            { "rb", "code" },
            { "m", "code" },
            { "mm", "code" },
            { "xml", "code" },
            //binary
            { "hex", "binary" },
            { "bin", "binary" },
            //Office
            { "doc", "word" },
            { "docx", "word" },
            { "rtf", "word" },
            { "xls", "excel" },
            { "xlsx", "excel" },
            { "ppt", "ppt" },
            { "pptx", "ppt" },
            //PDF
            { "pdf", "pdf" },
            //exe
            { "exe", "exe" },
            //dll
            { "dll", "dll" },
            //dmg
            { "dmg", "dmg" },
            //apk
            { "apk", "apk" },
        };

        /// <summary>
        /// Cache of file-type images keyed by full resource name, filled lazily by the two file
        /// GetImage overloads. Nothing is ever removed, so it holds at most one image per resource
        /// name reachable through NameDict, plus the fixed special ones and the default file image.
        /// </summary>
        private static Dictionary<String, Image> ImageDict = new Dictionary<String, Image>();

        /// <summary>
        /// Not cached: each read decodes a new 24 pixel bitmap from the Dark or Blue resource
        /// folder according to the DarkTheme setting at that moment, so a theme change shows in any
        /// dialog built afterwards.
        /// </summary>
        public static Icon Yes
        {
            get
            {

                if (FTPRushDesktop.Settings.DesktopOptions.DesktopSettings.DarkTheme)
                    return Bitmap.FromResource("FTPRushDesktop.Images.Dark.yes.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
                else
                    return Bitmap.FromResource("FTPRushDesktop.Images.Blue.yes.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
            }
        }

        /// <summary>
        /// Same theme rule as Yes, choosing the no image from the matching Dark or Blue folder on
        /// every read.
        /// </summary>
        public static Icon No
        {
            get
            {

                if (FTPRushDesktop.Settings.DesktopOptions.DesktopSettings.DarkTheme)
                    return Bitmap.FromResource("FTPRushDesktop.Images.Dark.no.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
                else
                    return Bitmap.FromResource("FTPRushDesktop.Images.Blue.no.png", Assembly.GetExecutingAssembly()).WithSize(24, 24);
            }
        }

  
        /// <summary>
        /// Picks a resource name in two stages and then loads it through the shared cache. The Size
        /// values -1, -2, -3 and -5 each select a fixed image before Dir is examined, so such an
        /// entry never gets the folder icon. Any other size, -4 included, falls through to the
        /// folder or extension check.
        /// </summary>
        public static Image GetImage(RushFileInfo info)
        {


            String resourceName;

            if (info.Size == -1)
            {
                resourceName = "FTPRushDesktop.Images.shortcut.png";
            }
            else if (info.Size == -2)
            {
                resourceName = "FTPRushDesktop.Images.harddisk.png";
            }
            else if (info.Size == -3)
            {
                resourceName = "FTPRushDesktop.Images.cdrom.png";
            }
            else if (info.Size == -5)
            {
                resourceName = "FTPRushDesktop.Images.netdisk.png";
            }
            else
            {
                // Every directory shares one icon whatever its name, so a folder named backup.zip
                // is not shown as an archive.
                if (info.Dir)
                {
                    resourceName = "FTPRushDesktop.Images.folder.png";
                }
                else
                {
                    //取得后缀
                    String ext = info.Name.Substring(info.Name.LastIndexOf(".") + 1, info.Name.Length - info.Name.LastIndexOf(".") - 1);
                    if (ext != null)
                    {
                        ext = ext.ToLower();
                    }
                    else
                    {
                        ext = "";
                    }
                    //查字典
                    if (NameDict.ContainsKey(ext))
                    {
                        // Keys are stored in lower case and ext is lowered above, so the lookup
                        // ignores case. For example, "Clip.MP4" gives "mp4", which maps to "video"
                        // and builds FTPRushDesktop.Images.video.png. Only the text after the last
                        // dot counts, so "a.tar.gz" gives "gz" and an archive icon.
                        resourceName = $"FTPRushDesktop.Images.{NameDict[ext]}.png";
                    }
                    else
                    {
                        // With no dot, LastIndexOf returns -1 and the whole name becomes the
                        // extension, so "Makefile" is looked up as "makefile" and lands here. A
                        // trailing dot gives an empty extension and lands here as well.
                        resourceName = "FTPRushDesktop.Images.defaultfile.png";
                    }
                }
            }

  
            // The first request for a resource loads it at 24 pixels and stores it, so later rows
            // of the same type share one Image instance instead of decoding the resource again.
            if (ImageDict.ContainsKey(resourceName))
            {
                return ImageDict[resourceName];
            }
            else
            {
                Image img = Bitmap.FromResource(resourceName, Assembly.GetExecutingAssembly()).WithSize(24, 24);
                ImageDict[resourceName] = img;
                return img;
            }
        }

        /// <summary>
        /// Uses the same extension lookup and cache as the RushFileInfo overload, but with no
        /// special sizes and no directory check, so every transfer entry is treated as a file.
        /// </summary>
        public static Image GetImage(TransferFileInfo info)
        {
            String resourceName;


            //取得后缀
            String ext = info.Name.Substring(info.Name.LastIndexOf(".") + 1, info.Name.Length - info.Name.LastIndexOf(".") - 1);
            if (ext != null)
            {
                ext = ext.ToLower();
            }
            else
            {
                ext = "";
            }
            //查字典
            if (NameDict.ContainsKey(ext))
            {
                // For example, "backup.7Z" lowers to "7z", maps to "archive" and resolves to
                // FTPRushDesktop.Images.archive.png.
                resourceName = $"FTPRushDesktop.Images.{NameDict[ext]}.png";
            }
            else
            {
                resourceName = "FTPRushDesktop.Images.defaultfile.png";
            }



            // Shares ImageDict with the RushFileInfo overload, so an image first loaded for the
            // file list is reused here without decoding it again.
            if (ImageDict.ContainsKey(resourceName))
            {
                return ImageDict[resourceName];
            }
            else
            {
                Image img = Bitmap.FromResource(resourceName, Assembly.GetExecutingAssembly()).WithSize(24, 24);
                ImageDict[resourceName] = img;
                return img;
            }
        }

        /// <summary>
        /// Chooses one of the nine preloaded 32 pixel icons by transfer direction and state.
        /// LocalToServer uses the _server_local set and ServerToLocal the _local_server set; any
        /// other direction falls into the _server_server set. GetTransferType may be called twice
        /// before a branch is chosen.
        /// </summary>
        public static Image GetImage(this TransferItem item)
        {
            if (item.GetTransferType() == TransferDirection.LocalToServer)
            {
                // A Calc item shows the same run icon as a Running one, Wait gets its own image,
                // and every other state gets the plain icon of the set.
                if (item.TransferState == TransferState.Running || item.TransferState == TransferState.Calc)
                {
                    return _server_local_run;
                }
                else if (item.TransferState == TransferState.Wait)
                {
                    return _server_local_wait;
                }
                else
                {
                    return _server_local;
                }

            }
            else if (item.GetTransferType() == TransferDirection.ServerToLocal)
            {
                if (item.TransferState == TransferState.Running || item.TransferState == TransferState.Calc)
                {
                    return _local_server_run;
                }
                else if (item.TransferState == TransferState.Wait)
                {
                    return _local_server_wait;
                }
                else
                {
                    return _local_server;
                }
            }
            else //Server To Server
            {
                if (item.TransferState == TransferState.Running || item.TransferState == TransferState.Calc)
                {
                    return _server_server_run;
                }
                else if (item.TransferState == TransferState.Wait)
                {
                    return _server_server_wait;
                }
                else
                {
                    return _server_server;
                }
            }
        }



        /// <summary>
        /// Covers ten protocols, BaiDu and Local included, and returns the shared 24 pixel field
        /// for each. Any protocol without a case returns null, so a caller must allow a missing
        /// image.
        /// </summary>
        public static Image GetImage(this Server item)
        {
            switch (item.Protocol)
            {
                case ServerProtocol.FTP:
                    return iconFTP;
                case ServerProtocol.SFTP:
                    return iconSFTP;
                case ServerProtocol.DalmeTorServer:
                    return iconWing;
                case ServerProtocol.OneDrive:
                    return iconOneDrive;
                case ServerProtocol.DropBox:
                    return iconDropBox;
                case ServerProtocol.GoogleDrive:
                    return iconGoogleDrive;
                case ServerProtocol.AmazonS3:
                    return iconAmazonS3;
                case ServerProtocol.BaiDu:
                    return iconBaidu;
                case ServerProtocol.WebDAV:
                    return iconWebDAV;
                case ServerProtocol.Local:
                    return iconLocal;
            }
            return null;
        }

        /// <summary>
        /// Unlike the Server overload, this switch has no BaiDu or Local case, so those two
        /// protocols return null here along with any unlisted value.
        /// </summary>
        public static Image GetImage(ServerProtocol protocol)
        {
            switch (protocol)
            {
                case ServerProtocol.FTP:
                    return iconFTP;
                case ServerProtocol.SFTP:
                    return iconSFTP;
                case ServerProtocol.DalmeTorServer:
                    return iconWing;
                case ServerProtocol.OneDrive:
                    return iconOneDrive;
                case ServerProtocol.DropBox:
                    return iconDropBox;
                case ServerProtocol.GoogleDrive:
                    return iconGoogleDrive;
                case ServerProtocol.AmazonS3:
                    return iconAmazonS3;
                case ServerProtocol.WebDAV:
                    return iconWebDAV;
            }
            return null;
        }

        /// <summary>
        /// Only eight protocols have 16 pixel images; BaiDu, Local and any other value return null.
        /// </summary>
        public static Image GetImage_Small(ServerProtocol protocol)
        {
            switch (protocol)
            {
                case ServerProtocol.FTP:
                    return iconFTP_small;
                case ServerProtocol.SFTP:
                    return iconSFTP_small;
                case ServerProtocol.DalmeTorServer:
                    return iconWing_small;
                case ServerProtocol.OneDrive:
                    return iconOneDrive_small;
                case ServerProtocol.DropBox:
                    return iconDropBox_small;
                case ServerProtocol.GoogleDrive:
                    return iconGoogleDrive_small;
                case ServerProtocol.AmazonS3:
                    return iconAmazonS3_small;
                case ServerProtocol.WebDAV:
                    return iconWebDAV_small;
            }
            return null;
        }



        /// <summary>
        /// Same eight-way mapping as the ServerProtocol small overload, read from the server's
        /// Protocol property.
        /// </summary>
        public static Image GetImage_Small(this Server item)
        {
            switch (item.Protocol)
            {
                case ServerProtocol.FTP:
                    return iconFTP_small;
                case ServerProtocol.SFTP:
                    return iconSFTP_small;
                case ServerProtocol.DalmeTorServer:
                    return iconWing_small;
                case ServerProtocol.OneDrive:
                    return iconOneDrive_small;
                case ServerProtocol.DropBox:
                    return iconDropBox_small;
                case ServerProtocol.GoogleDrive:
                    return iconGoogleDrive_small;
                case ServerProtocol.AmazonS3:
                    return iconAmazonS3_small;
                case ServerProtocol.WebDAV:
                    return iconWebDAV_small;
            }
            return null;
        }
    }
}
