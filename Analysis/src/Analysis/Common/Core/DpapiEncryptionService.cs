/*
 * Stores passwords at rest by encrypting them with Windows DPAPI under the current user's scope
 * and carrying the result as Base64 text. Encryption copies the SecureString to a plain string,
 * UTF-8 encodes it and protects it. Decryption reverses each step into a read-only SecureString.
 * Both run on the thread pool. Encryption failures are logged and rethrown as
 * InvalidOperationException, while decryption turns blank input or any failure into an empty
 * SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Analysis.Common.Core;

/// <summary>
/// DPAPI 密码加解密服务实现
/// </summary>
public class DpapiEncryptionService : IPasswordEncryptionService
{
    private readonly ILogger<DpapiEncryptionService> _logger;

    public DpapiEncryptionService(ILogger<DpapiEncryptionService> logger = null)
    {
        // With no logger injected, logging goes to a no-op logger, so the logging calls below need
        // no null checks.
        _logger = logger ?? NullLogger<DpapiEncryptionService>.Instance;
    }

    /// <summary>
    /// 将 SecureString 加密为 Base64 密文
    /// </summary>
    public async Task<string> EncryptAsync(SecureString plainPassword)
    {
        return await Task.Run(() =>
        {
            try
            {
                var str = SecureStringToString(plainPassword);
                var cipherBase64 = Convert.ToBase64String(
                    ProtectedData.Protect(Encoding.UTF8.GetBytes(str), null, DataProtectionScope.CurrentUser));
                _logger.LogDebug("密码加密成功，密文长度: {Length}", cipherBase64.Length);
                return cipherBase64;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "密码加密失败");
                throw new InvalidOperationException("密码加密失败", ex);
            }
        });
    }

    /// <summary>
    /// 将 Base64 密文解密为 SecureString
    /// </summary>
    public async Task<SecureString> DecryptAsync(string cipherBase64)
    {
        return await Task.Run(() =>
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cipherBase64))
                {
                    return new SecureString();
                }

                var bytes = Convert.FromBase64String(cipherBase64);
                // CurrentUser scope means only the same Windows user account can unprotect this
                // data. Under another account it throws, and the catch returns an empty value.
                var plainBytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
                var str = Encoding.UTF8.GetString(plainBytes);
                _logger.LogDebug("密码解密成功");
                return StringToSecureString(str);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "密码解密失败，可能是首次使用或数据损坏");
                return new SecureString();
            }
        });
    }

    private static string SecureStringToString(SecureString ss)
    {
        IntPtr bstr = Marshal.SecureStringToBSTR(ss);
        try
        {
            return Marshal.PtrToStringBSTR(bstr);
        }
        finally
        {
            // Zeroes the unmanaged copy of the password before freeing it.
            Marshal.ZeroFreeBSTR(bstr);
        }
    }

    private static SecureString StringToSecureString(string text)
    {
        var ret = new SecureString();
        foreach (var item in text)
            ret.AppendChar(item);
        // Callers receive a SecureString they cannot append to or change.
        ret.MakeReadOnly();
        return ret;
    }
}
