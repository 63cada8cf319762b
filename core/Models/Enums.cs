/*
 * Enumerations the models and options share; several members are second names for one value, so
 * either spelling parses to the same member.
 */
namespace FTPRushCore.Models
{
    public enum ServerProtocol
    {
        FTP,
        SFTP,
        WebDAV,
        OwnCloud,
        AmazonS3,
        GoogleDrive,
        OneDrive,
        DropBox,
        Box,
        BaiDu,
        DalmeTorServer,
        Local,
        Bookmark,
        FTPRushScript,
        Code,
        Command,
        /// <summary>
        /// Ftp and Dropbox are aliases; ToString on an aliased value may give either name.
        /// </summary>
        Ftp = FTP,
        Dropbox = DropBox,
        // Quick connect's name for WebDAV.
        HTTP = WebDAV
    }

    /// <summary>
    /// What to do when a transfer's target exists. 0-4 are the options page's drop-down indexes.
    /// </summary>
    public enum TargetExist
    {
        Overwrite = 0,
        Resume = 1,
        Skip = 2,
        OverwriteIfNotLarger = 3,
        Ask = 4,
        Rename = 5,
        Setting = 6,
        OVERWRITE = Overwrite,
        RESUME = Resume,
        SKIP = Skip,
        RENAME = Rename,
        ASK = Ask,
        USE_SETTING = Setting
    }

    /// <summary>
    /// Index into TargetExistRules.
    /// </summary>
    public enum TargetPosition
    {
        /// <summary>
        /// LocalToServer and ServerToLocal come in the opposite order from TransferDirection, so
        /// casting one enum to the other swaps them.
        /// </summary>
        ServerToLocal = 0,
        LocalToServer = 1,
        ServerToServer = 2
    }

    public enum TransferType
    {
        UPLOAD_FILE,
        UPLOAD_DIR,
        DOWNLOAD_FILE,
        DOWNLOAD_DIR,
        /// <summary>
        /// Upload and MultiUpload are second names for the upload file and folder members, not
        /// separate kinds.
        /// </summary>
        Upload = UPLOAD_FILE,
        MultiUpload = UPLOAD_DIR
    }

    public enum TransferState
    {
        Wait,
        Calc,
        Running,
        Finished,
        Failed,
        Skipped
    }

    public enum TransferDirection
    {
        LocalToServer,
        ServerToLocal,
        ServerToServer
    }

    public enum ProxyType
    {
        SOCKS5,
        HTTP
    }

    public enum FileFilterScope
    {
        FolderAndFile,
        Folder,
        File
    }
}
