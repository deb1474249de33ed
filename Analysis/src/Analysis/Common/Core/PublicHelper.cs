/*
 * Static helpers that convert between SecureString and string, passing null straight through, and
 * that load an image file fully into memory as a BitmapImage.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Media.Imaging;

namespace Analysis.Common.Core;

public class PublicHelper
{
    public static string? SecureStringToString(SecureString? ss)
    {
        if (ss is null) return null;
        // The password briefly exists as an unmanaged BSTR, which is zeroed before it is freed.
        IntPtr bstr = Marshal.SecureStringToBSTR(ss);
        try
        {
            return Marshal.PtrToStringBSTR(bstr);
        }
        finally
        {
            Marshal.ZeroFreeBSTR(bstr);
        }
    }

    public static SecureString? StringToSecureString(string? text)
    {
        if (text is null) return null;
        var ret = new SecureString();
        foreach (var item in text)
            ret.AppendChar(item);
        ret.MakeReadOnly();
        return ret;
    }

    /// <summary>
    /// 从文件加载图片
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns>BitmapImage</returns>
    public static BitmapImage LoadImageFromFile(string filePath)
    {
        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var memoryStream = new MemoryStream())
            {
                fileStream.CopyTo(memoryStream);
                memoryStream.Position = 0; // 重置流的位置

                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit decode the whole image right away. The image therefore
                // stays usable after both streams are disposed at the end of the using blocks, and
                // the file is not held open.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = memoryStream;
                image.EndInit();

                return image;
            }
        }
    }
}
