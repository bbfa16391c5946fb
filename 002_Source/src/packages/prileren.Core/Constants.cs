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
        
        // --- Licensing ---
        public const string LicenseApiUrl = "https://service.example/api/license/login";
        public const string LicenseValidateUrl = "https://service.example/api/license/validate";
        /// <summary>Дата окончания пробного периода.</summary>
        public static readonly DateTime TrialEndDate = new DateTime(2026, 10, 1);
        
        // --- Updates ---
        public const string UpdateJsonUrl = "https://service.example/version.json";
        public const string UpdaterExeName = "Updater.exe";
    }
}
