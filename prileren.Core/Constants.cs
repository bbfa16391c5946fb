using System;

namespace prileren.Core
{
    /// <summary>
    /// Общие константы PrileRen, используемые и в Install, и в Plugin.
    /// </summary>
    public static class Constants
    {
        // --- Telegram Bot Config ---
        // Shared token for the universal Master Bot.
        public const string SharedBotToken = "<TELEGRAM_BOT_TOKEN>";
        public const string BotName = "SupportDesk_bot";
        public const string SupportChatId = "<TELEGRAM_SUPPORT_CHAT_ID>";
        
        // --- Server (licences, updates) ---
        /// <summary>Переменная окружения с адресом сервера лицензий и обновлений (по умолчанию https://plugin-portal.example).</summary>
        public const string ServerUrlVariable = "PRILEREN_SERVER_URL";
        /// <summary>
        /// Read on every access. A blank or unset variable falls back to the default host.
        /// </summary>
        public static string ServerUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(ServerUrlVariable);
                // Trailing slashes are trimmed so the endpoint paths below, which begin with '/',
                // join with exactly one slash. A value ending in "//" loses both.
                return (string.IsNullOrWhiteSpace(url) ? "https://plugin-portal.example" : url.Trim()).TrimEnd('/');
            }
        }

        // --- Licensing ---
        public static string LicenseApiUrl => ServerUrl + "/api/license/login";
        public static string LicenseValidateUrl => ServerUrl + "/api/license/validate";
        /// <summary>Дата окончания пробного периода.</summary>
        public static readonly DateTime TrialEndDate = new DateTime(2026, 10, 1);
        
        // --- Updates ---
        public static string UpdateJsonUrl => ServerUrl + "/version.json";
        public const string UpdaterExeName = "Updater.exe";
    }
}
