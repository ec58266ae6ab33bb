/*
 * Decodes a base64 image, which may be a data URL, and picks a file extension from its MIME type
 * or its first bytes. It then writes the file under files/folder in the current directory, which
 * Program sets to the data root and serves under /files.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace OtherHelper
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// base64图片（可带data:image/...;base64,前缀）保存为 files/folder/id.ext（相对当前目录），返回该相对路径
        /// </summary>
        public static string Base64toHttpUrl(HttpRequest hr, string base64, string id, string folder)
        {
            if (string.IsNullOrWhiteSpace(base64))
            {
                throw new ArgumentException("图片数据不能为空");
            }
            string ext = null;
            int comma = base64.IndexOf(',');
            if (base64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0)
            {
                string mime = base64.Substring(5, comma - 5).Split(';')[0];
                // Only the listed image types are kept, minus their image/ prefix, so image/png
                // gives png.
                ext = new[] { "image/png", "image/jpeg", "image/jpg", "image/gif", "image/bmp", "image/webp" }.Contains(mime.ToLowerInvariant()) ? mime.Substring(6).ToLowerInvariant() : null;
                base64 = base64.Substring(comma + 1);
            }
            byte[] bytes = Convert.FromBase64String(base64.Trim());
            if (string.IsNullOrEmpty(ext) || ext.Length > 4 || !ext.All(char.IsLetterOrDigit))
            {
                // Without a usable type, the first two bytes decide: FF D8 gives jpg, 47 49 gives
                // gif, and anything else gives png.
                ext = bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "jpg" : bytes.Length > 2 && bytes[0] == 0x47 && bytes[1] == 0x49 ? "gif" : "png";
            }
            ext = ext == "jpeg" ? "jpg" : ext;
            // Path.GetFileName keeps only the last segment of id, and an existing file with the
            // same name is overwritten.
            string url = "files/" + folder + "/" + Path.GetFileName(id) + "." + ext;
            string path = Path.Combine(Directory.GetCurrentDirectory(), "files", folder);
            Directory.CreateDirectory(path);
            File.WriteAllBytes(Path.Combine(path, Path.GetFileName(id) + "." + ext), bytes);
            return url;
        }
    }
}
