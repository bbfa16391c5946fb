using Newtonsoft.Json;

namespace prileren.Core.Services
{
    /// <summary>
    /// Информация об обновлении с сервера
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Newtonsoft.Json fills these from the update JSON by property name.
        /// </summary>
        public string Version { get; set; }
        public string DownloadUrl { get; set; }   // ссылка на ZIP-пакет
        public string ReleaseNotes { get; set; }   // список изменений
    }
}
