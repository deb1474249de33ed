using System.Security;

namespace Analysis.Common.Core;

/// <summary>
/// 密码加解密服务（"记住我"保存的密码）
/// </summary>
public interface IPasswordEncryptionService
{
    /// <summary>将 SecureString 加密为 Base64 密文</summary>
    Task<string> EncryptAsync(SecureString plainPassword);

    /// <summary>将 Base64 密文解密为 SecureString</summary>
    Task<SecureString> DecryptAsync(string cipherBase64);
}
