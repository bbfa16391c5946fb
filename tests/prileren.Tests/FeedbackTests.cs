/*
 * Sends a feedback text and a screenshot through TelegramSender the way the feedback window sends
 * them, then checks two records of that send. The first is the JSON lines file calls.jsonl in the
 * telegram folder under the directory named by PRILEREN_STUB_DATA, where each call appears with
 * its method and fields. The second is the app's feedback log. Both sends must report success, and
 * their order is checked, message first and document second.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using prileren.Core;
using prileren.Core.Services;
using Xunit;

namespace prileren.Tests
{
    public class FeedbackTests : TempAppData
    {
        [Fact]
        public void Feedback_SendsTextAndScreenshotToTelegram_AndLogs()
        {
            // As FeedbackWindow.BtnSend_Click sends it.
            string module = "Экспорт листов", user = "user-" + Guid.NewGuid().ToString("N");
            string message = "Не печатается лист А3";
            Directory.CreateDirectory(AppPaths.FeedbackTempImagesDir);
            string image = Path.Combine(AppPaths.FeedbackTempImagesDir, "20260101_120000_1_screen shot.png");
            // Eight bytes are written, which is why the recorded document below must read "(8
            // bytes)".
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4 });

            var telegram = new TelegramSender(Constants.SharedBotToken, Constants.SupportChatId);
            // .Result blocks until each send completes, so the sendMessage record is written
            // before sendDocument, and calls[0] and calls[1] are in that order.
            Assert.True(telegram.SendMessageAsync($"Обращение bim-helper\nМодуль: {module}\nПользователь: {user}\n\n{message}").Result);
            Assert.True(telegram.SendDocumentAsync(image, $"Скриншот: {module} ({user})").Result);

            var calls = File.ReadAllLines(Path.Combine(Environment.GetEnvironmentVariable("PRILEREN_STUB_DATA"), "telegram", "calls.jsonl"))
                .Select(JObject.Parse).Where(c => c.ToString().Contains(user)).ToList();
            Assert.Equal(2, calls.Count);
            Assert.Equal("sendMessage", (string)calls[0]["method"]);
            Assert.Equal(Constants.SupportChatId, (string)calls[0]["chat_id"]);
            Assert.Contains($"Модуль: {module}\nПользователь: {user}\n\n{message}", (string)calls[0]["text"]);
            Assert.Equal("sendDocument", (string)calls[1]["method"]);
            Assert.Equal("file 20260101_120000_1_screen shot.png (8 bytes)", (string)calls[1]["document"]);

            // The log gets a Russian line per call, in the form method, arrow, chat id, then the
            // text or file name.
            string log = File.ReadAllText(AppPaths.FeedbackLog);
            Assert.Contains($"sendMessage → чат {Constants.SupportChatId}: Обращение bim-helper", log);
            Assert.Contains($"sendDocument → чат {Constants.SupportChatId}: файл 20260101_120000_1_screen shot.png", log);
        }
    }
}
