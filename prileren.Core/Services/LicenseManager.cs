/*
 * Decides whether the add-in may run by combining a local license file, a built-in trial end date
 * and a clock-rollback check, and calls a license server to activate or revalidate keys. License
 * data is kept as indented JSON in a hidden file, and every GetStatus call first checks the clock
 * against a hidden timestamp file. Activation and validation post JSON with the machine id and
 * save credentials on success; validation deletes the local file when the server rejects the key.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;
using prileren.Core.Services;

namespace prileren.Core.Services
{
    public enum LicenseStatus
    {
        Trial,
        Licensed,
        Expired,
        NoLicense,
        ClockTampered
    }

    public static class LicenseManager
    {
        private static string LicenseFilePath => AppPaths.LicenseFile;
        private static string TimestampFilePath => AppPaths.TimestampFile;

        /// <summary>
        /// Clears the Hidden attribute before writing because File.WriteAllText refuses to
        /// overwrite a hidden file, then sets the attributes to Hidden alone.
        /// </summary>
        private static void SafeWriteHiddenFile(string path, string content)
        {
            AppPaths.EnsureDirectories();
            if (File.Exists(path))
            {
                var attrs = File.GetAttributes(path);
                if ((attrs & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    File.SetAttributes(path, attrs & ~FileAttributes.Hidden);
                }
            }
            File.WriteAllText(path, content);
            File.SetAttributes(path, FileAttributes.Hidden);
        }

        /// <summary>
        /// Reports rollback when the clock reads more than 24 hours before the last recorded run;
        /// e.g. last run at 10:00 and now 09:00 the same day is tolerated.
        /// </summary>
        private static bool IsClockRolledBack()
        {
            try
            {
                AppPaths.EnsureDirectories();
                if (File.Exists(TimestampFilePath))
                {
                    string content = File.ReadAllText(TimestampFilePath).Trim();
                    if (DateTime.TryParse(content, out DateTime lastRun))
                    {
                        if (DateTime.Now < lastRun.AddHours(-24))
                            return true;
                    }
                }
                
                // The current time is stored in round-trip format only when no rollback is found,
                // so a rolled-back clock keeps failing until it passes the stored time minus 24
                // hours.
                SafeWriteHiddenFile(TimestampFilePath, DateTime.Now.ToString("o"));
            }
            catch { }
            // Missing, unreadable or unparsable timestamps and any I/O error count as no rollback.
            return false;
        }

        public static LicenseStatus GetStatus()
        {
            // The clock check comes first, so ClockTampered overrides even a valid license or
            // active trial.
            if (IsClockRolledBack()) return LicenseStatus.ClockTampered;

            var data = LoadLicenseData();
            if (data != null && !string.IsNullOrWhiteSpace(data.Key))
            {
                // A saved key with no expiration date never expires; only a set date in the past
                // gives Expired.
                if (data.Expiration.HasValue && DateTime.Now > data.Expiration.Value) 
                    return LicenseStatus.Expired;
                
                return LicenseStatus.Licensed;
            }
            // Without a saved key the trial end constant decides between Trial and NoLicense.
            if (DateTime.Now < Constants.TrialEndDate) return LicenseStatus.Trial;
            return LicenseStatus.NoLicense;
        }

        public static bool IsLicenseValid()
        {
            var status = GetStatus();
            return status == LicenseStatus.Trial || status == LicenseStatus.Licensed;
        }

        public static DateTime? GetExpirationDate()
        {
            var status = GetStatus();
            // For a trial the trial end date is returned; otherwise the saved expiration, which
            // may be null.
            if (status == LicenseStatus.Trial) return Constants.TrialEndDate;
            return LoadLicenseData()?.Expiration;
        }

        public static string GetStatusDisplayText()
        {
            return GetStatus() switch
            {
                LicenseStatus.Trial => "Пробный период активен",
                LicenseStatus.Licensed => "Лицензия активна",
                LicenseStatus.Expired => "Срок действия лицензии истёк",
                LicenseStatus.NoLicense => "Требуется активация лицензии",
                LicenseStatus.ClockTampered => "Ошибка: изменение системного времени",
                _ => "Неизвестный статус"
            };
        }

        /// <summary>
        /// Returns a hex colour string for the current status; Expired, NoLicense and ClockTampered
        /// share one value.
        /// </summary>
        public static string GetStatusColor()
        {
            return GetStatus() switch
            {
                LicenseStatus.Trial => "#3B82F6",
                LicenseStatus.Licensed => "#059669",
                LicenseStatus.Expired => "#DC2626",
                LicenseStatus.NoLicense => "#DC2626",
                LicenseStatus.ClockTampered => "#DC2626",
                _ => "#94A3B8"
            };
        }

        /// <summary>
        /// Email and key are trimmed, LastValidated is set to now, and the file is rewritten in
        /// full; the password is not part of the saved data.
        /// </summary>
        public static void SaveCredentials(string email, string key, DateTime? expirationDate = null)
        {
            var data = new LicenseData
            {
                Email = email?.Trim(),
                Key = key?.Trim(),
                Expiration = expirationDate,
                LastValidated = DateTime.Now
            };
            string json = JsonConvert.SerializeObject(data, Formatting.Indented);
            SafeWriteHiddenFile(LicenseFilePath, json);
        }

        public static (string Email, string Key) GetSavedCredentials()
        {
            var data = LoadLicenseData();
            if (data != null) return (data.Email ?? string.Empty, data.Key ?? string.Empty);
            return (string.Empty, string.Empty);
        }

        public static LicenseData LoadLicenseData()
        {
            // A missing file or JSON that fails to parse yields null.
            if (!File.Exists(LicenseFilePath)) return null;
            try
            {
                string json = File.ReadAllText(LicenseFilePath);
                return JsonConvert.DeserializeObject<LicenseData>(json);
            }
            catch { return null; }
        }

        /// <summary>
        /// Unlike LoadLicenseData, I/O errors here are not caught and reach the caller.
        /// </summary>
        public static void ClearLicense()
        {
            if (File.Exists(LicenseFilePath))
            {
                FileAttributes attrs = File.GetAttributes(LicenseFilePath);
                if ((attrs & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    File.SetAttributes(LicenseFilePath, attrs & ~FileAttributes.Hidden);
                }
                File.Delete(LicenseFilePath);
            }
        }

        public static async Task<LicenseActivationResponse> ActivateOnServerAsync(string email, string password, string licenseKey)
        {
            // Adds TLS 1.0, 1.1 and 1.2 to the process-wide allowed protocols without removing any
            // already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // When no machine id is available the literal UNKNOWN_PC is sent instead.
            string machineId = HardwareInfo.GetMachineId() ?? "UNKNOWN_PC";
            email = email?.Trim();
            licenseKey = licenseKey?.Trim();

            try
            {
                // A timeout after 15 seconds or any exception in this block, including an
                // unparsable body, ends in the network-error response below.
                using (var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) })
                {
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var content = new StringContent(JsonConvert.SerializeObject(new { email, password, licenseKey, machineId }), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Constants.LicenseApiUrl, content);
                    var responseBody = await response.Content.ReadAsStringAsync();
                    // An empty JSON body becomes a default response object, so the checks below
                    // still run.
                    var result = JsonConvert.DeserializeObject<LicenseActivationResponse>(responseBody) ?? new LicenseActivationResponse();

                    // A 2xx reply with Success false is still accepted when its message is empty
                    // or contains the login-success phrase.
                    if (response.IsSuccessStatusCode && !result.Success)
                    {
                        if (string.IsNullOrEmpty(result.Message) || result.Message.Contains("Вход выполнен"))
                        {
                            result.Success = true;
                        }
                    }

                    // Only a successful activation writes the license file, keeping the server's
                    // expiration date; a failure without a message reports the HTTP code, e.g.
                    // "Ошибка сервера (HTTP 500)".
                    if (result.Success)
                        SaveCredentials(email, licenseKey, result.ExpirationDate);
                    else if (string.IsNullOrWhiteSpace(result.Message))
                        result.Message = $"Ошибка сервера (HTTP {(int)response.StatusCode})";
                    return result;
                }
            }
            catch (Exception ex) { return new LicenseActivationResponse { Success = false, Message = "Ошибка сети: " + ex.Message }; }
        }

        public static async Task<bool> ValidateOnServerAsync()
        {
            var data = LoadLicenseData();
            // Without a saved key there is nothing to validate and the result is false.
            if (data == null || string.IsNullOrWhiteSpace(data.Key)) return false;

            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            try
            {
                // Ten-second timeout; a network failure, timeout or parse error falls back to the
                // locally computed status instead of clearing the license.
                using (var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                {
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var content = new StringContent(JsonConvert.SerializeObject(new { email = data.Email, licenseKey = data.Key, machineId = HardwareInfo.GetMachineId() ?? "UNKNOWN_PC" }), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Constants.LicenseValidateUrl, content);
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<LicenseValidationResponse>(await response.Content.ReadAsStringAsync());
                        // Acceptance mirrors activation: Valid, an empty message, or a message
                        // with either success phrase.
                        if (result != null && (result.Valid || string.IsNullOrEmpty(result.Message) || result.Message.Contains("Вход выполнен") || result.Message.Contains("Успех")))
                        {
                            // A missing expiration in the reply keeps the previously saved one.
                            SaveCredentials(data.Email, data.Key, result.ExpirationDate ?? data.Expiration);
                            return true;
                        }
                    }
                    // Any non-2xx reply or rejected validation deletes the local license file.
                    ClearLicense();
                    return false;
                }
            }
            catch { return IsLicenseValid(); }
        }
    }
}
