/*
 * Hashes a file's contents with SHA-1 or MD5 and returns lowercase hex with no separators: 40
 * characters for SHA-1, 32 for MD5. The file stream and the hash object are disposed after each
 * call.
 */
using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// 文件的HASH值(小写十六进制)
/// </summary>
public class FileMD5
{
    public static string SHA1File(string path)
    {
        using (HashAlgorithm h = SHA1.Create())
            return HashFile(h, path);
    }

    public static string MD5File(string path)
    {
        using (HashAlgorithm h = MD5.Create())
            return HashFile(h, path);
    }

    private static string HashFile(HashAlgorithm h, string path)
    {
        using (FileStream fs = File.OpenRead(path))
            return BitConverter.ToString(h.ComputeHash(fs)).Replace("-", "").ToLower();
    }
}
