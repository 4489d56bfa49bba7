// Stand-in for the maker's storage upload (SoltaLin.NetFrameWork.Common.FileService.ALiYunOSSHelp, Aliyun OSS,
// not available here): the file is stored under the site's upload/<dir>/ folder and its URL returned,
// under the current site's /upload.
using System;
using System.IO;

namespace SoltaLin.NetFrameWork.Common.FileService
{
    public enum MyUploadDir { allimg = 0 }

    public class UploadImageResponse { public int code { get; set; } public string imgurl { get; set; } }

    public static class ALiYunOSSHelp
    {
        /// <summary>Stores the stream as a new .png file; code 1 with its URL, or 0 (nothing stored) for an empty stream.</summary>
        public static UploadImageResponse UploadFileByClient(MemoryStream stream, MyUploadDir dir)
        {
            if (stream == null || stream.Length == 0) return new UploadImageResponse { code = 0 };
            var root = Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory, "upload");
            var name = Guid.NewGuid().ToString("N") + ".png";
            Directory.CreateDirectory(Path.Combine(root, dir.ToString()));
            File.WriteAllBytes(Path.Combine(root, dir.ToString(), name), stream.ToArray());
            var url = Web.HttpHelper.NetAddress + "/upload";
            Stubs.LogFile.Write("OSS", "UploadFileByClient", dir.ToString(), name);
            return new UploadImageResponse { code = 1, imgurl = url.TrimEnd('/') + "/" + dir + "/" + name };
        }
    }
}
