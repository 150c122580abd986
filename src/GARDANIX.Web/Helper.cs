/*
 * Hashes text with SHA-256 over its UTF-8 bytes and returns Base64; client secrets and
 * refresh-token ids are stored and compared in this form.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GARDANIX.Web
{
    public static class Helper
    {
        public static string GetHash(string input)
        {
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }
    }
}
