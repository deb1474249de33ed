/*
 * Produces a random 32-character lowercase hex identifier by hashing a fresh GUID's "N" string
 * with MD5. A new, unrelated value comes back on every call.
 */
using System.Security.Cryptography;
using System.Text;

namespace Analysis.Common.Core.Utils;

/// <summary>
/// 设备指纹工具类
/// </summary>
public static class DeviceIdHelper
{
    /// <summary>
    /// 生成32位纯小写无连字符MD5设备ID
    /// </summary>
    /// <returns></returns>
    public static string GenerateDeviceId()
    {
        // 第一步：生成纯小写无连字符的UUID（去掉所有-，转为小写）
        var uuid = Guid.NewGuid().ToString("N");  // "N"格式 = 32位纯小写，无连字符
        
        // 第二步：计算UUID的MD5哈希值（32位小写）
        using var md5 = MD5.Create();
        var inputBytes = Encoding.UTF8.GetBytes(uuid);
        var hashBytes = md5.ComputeHash(inputBytes);

        // 第三步：格式化MD5结果为32位纯小写字符串
        var sb = new StringBuilder();
        foreach (var b in hashBytes)
        {
            // "x2" keeps leading zeros, so byte 10 becomes "0a" and 16 bytes always give 32
            // characters.
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
