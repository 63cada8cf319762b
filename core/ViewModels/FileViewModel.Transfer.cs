using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FTPRushCore.ViewModels
{
    // SKELETON: written by the transfers issue.
    public partial class FileViewModel
    {
        public void TransferFile(string name, FileViewModel target, string targetDirName, bool queue) => throw new NotImplementedException();
        public Task TraverseDir(List<string> dirs, FileViewModel target, string targetDirName, bool queue) => throw new NotImplementedException();
    }
}
