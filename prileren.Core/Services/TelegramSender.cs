/*
 * Posts text messages and files to a chat through the Telegram Bot API. SendMessageAsync builds a
 * JSON body and SendDocumentAsync a multipart form; both hand it to PostAsync, which builds the
 * method URL from ApiBaseUrl and the bot token, disposes the content, and folds the HTTP status
 * and the API's own ok flag into one bool. No public method throws: each success or failure is
 * appended to the feedback log under a shared lock.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace prileren.Core.Services
{
    /// <summary>
    /// Отправка сообщений и файлов через Telegram Bot API (sendMessage, sendDocument).
    /// Используется окном обращений и отчётом пакетного экспорта.
    /// </summary>
    public class TelegramSender
    {
        /// <summary>Переменная окружения с адресом Bot API (по умолчанию https://api.telegram.org).</summary>
        public const string ApiUrlVariable = "PRILEREN_TELEGRAM_API_URL";
        private const string DefaultApiUrl = "https://api.telegram.org";

        /// <summary>
        /// Static so every instance writing to the one log file shares it, keeping lines from
        /// concurrent sends from interleaving.
        /// </summary>
        private static readonly object _logLock = new object();

        private readonly string _botToken;
        private readonly string _chatId;

        public static string ApiBaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(ApiUrlVariable);
                // An empty or whitespace variable falls back to the default; a trailing slash is
                // trimmed so that appending "/bot" gives a single slash, e.g. a value ending in
                // "/" loses that last character.
                return (string.IsNullOrWhiteSpace(url) ? DefaultApiUrl : url.Trim()).TrimEnd('/');
            }
        }

        public TelegramSender(string botToken, string chatId)
        {
            _botToken = botToken;
            _chatId = chatId;
        }

        /// <summary>Текстовое сообщение в чат (sendMessage).</summary>
        public async Task<bool> SendMessageAsync(string text)
        {
            // The anonymous object's property names become the API fields chat_id and text.
            string json = JsonConvert.SerializeObject(new { chat_id = _chatId, text });
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            return await PostAsync("sendMessage", content, text).ConfigureAwait(false);
        }

        /// <summary>Файл в чат (sendDocument, multipart/form-data).</summary>
        public async Task<bool> SendDocumentAsync(string filePath, string caption = null)
        {
            // A missing file is logged and reported as false without making any request.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Log($"sendDocument: файл не найден: {filePath}");
                return false;
            }

            var content = new MultipartFormDataContent();
            // The field names carry their own quotes, so the Content-Disposition header gets
            // name="chat_id" exactly as written.
            content.Add(new StringContent(_chatId ?? ""), "\"chat_id\"");
            if (!string.IsNullOrEmpty(caption))
                content.Add(new StringContent(caption, Encoding.UTF8), "\"caption\"");

            // The whole file is read into memory before the request starts.
            var file = new ByteArrayContent(File.ReadAllBytes(filePath));
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            content.Add(file, "\"document\"", Path.GetFileName(filePath));

            return await PostAsync("sendDocument", content, $"файл {Path.GetFileName(filePath)}").ConfigureAwait(false);
        }

        private async Task<bool> PostAsync(string method, HttpContent content, string description)
        {
            // Adds TLS 1.2 to the process-wide set of allowed protocols, keeping any already
            // enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            try
            {
                // The using takes ownership of the content, so each HttpContent is disposed after
                // one post and cannot be reused by the caller.
                using (content)
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
                {
                    var response = await client.PostAsync($"{ApiBaseUrl}/bot{_botToken}/{method}", content).ConfigureAwait(false);
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    bool ok = response.IsSuccessStatusCode;
                    string error = null;
                    try
                    {
                        var result = JObject.Parse(body);
                        // Success needs both a 2xx status and an ok field that is not false; a
                        // body without ok, or not JSON at all, leaves the status decision alone,
                        // e.g. status 200 with {"ok":false} yields false.
                        ok = ok && result.Value<bool?>("ok") != false;
                        error = result.Value<string>("description");
                    }
                    catch { }

                    if (ok)
                        Log($"{method} → чат {_chatId}: {description}");
                    else
                        Log($"{method} → чат {_chatId}: ОШИБКА HTTP {(int)response.StatusCode} {error}");
                    return ok;
                }
            }
            catch (Exception ex)
            {
                Log($"{method} → чат {_chatId}: ОШИБКА {ex.Message}");
                return false;
            }
        }

        private static void Log(string message)
        {
            try
            {
                lock (_logLock)
                {
                    Directory.CreateDirectory(AppPaths.FeedbackDir);
                    File.AppendAllText(AppPaths.FeedbackLog, $"[{DateTime.Now:dd.MM.yyyy HH:mm:ss}] {message}{Environment.NewLine}");
                }
            }
            catch { }
        }
    }
}
