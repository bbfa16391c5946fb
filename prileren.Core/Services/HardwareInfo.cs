using System;
using System.Security.Cryptography;
using System.Text;

namespace prileren.Core.Services
{
    /// <summary>Сведения о компьютере для привязки лицензии</summary>
    public static class HardwareInfo
    {
        /// <summary>
        /// Постоянный идентификатор компьютера: SHA-256 от имени компьютера, пользователя и ОС.
        /// Никогда не бросает исключений: при ошибке возвращает null.
        /// </summary>
        public static string GetMachineId()
        {
            // Any failure reading the environment or hashing returns null instead of throwing;
            // callers supply their own placeholder.
            try
            {
                string source = string.Join("|",
                    Environment.MachineName,
                    Environment.UserName,
                    Environment.OSVersion.Platform.ToString(),
                    Environment.Is64BitOperatingSystem ? "x64" : "x86");

                using (var sha = SHA256.Create())
                {
                    // The 32-byte digest becomes 64 uppercase hex characters. Changing a joined
                    // field or the separator changes the ID on every machine.
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                    var sb = new StringBuilder(hash.Length * 2);
                    foreach (byte b in hash) sb.Append(b.ToString("X2"));
                    return sb.ToString();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
