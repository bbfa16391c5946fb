/*
 * Collects a support request: the user picks a module, writes a message and may attach images.
 * Attached files are copied into a temporary folder and tracked in _images in the same order as
 * the list box. Sending posts the text and then each image to a fixed Telegram chat, stops at the
 * first failure and closes the window on success. Window_Closed deletes every temporary copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using prileren.Core;
using prileren.Core.Services;

namespace prileren.UI.Features.Feedback.Windows
{
    public partial class FeedbackWindow : Window
    {
        private readonly string _userName;
        /// <summary>
        /// Each index matches the same index in LstImages, and removal relies on that pairing.
        /// </summary>
        private readonly List<string> _images = new List<string>();

        public FeedbackWindow(List<string> modules, string userName)
        {
            InitializeComponent();
            _userName = userName;

            TxtUser.Text = $"Пользователь: {userName}";
            CmbModule.ItemsSource = modules;
            // With an empty module list nothing is preselected, and sending is refused until a
            // module is chosen.
            if (modules.Count > 0) CmbModule.SelectedIndex = 0;
        }

        private void BtnAddImages_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Выберите скриншоты",
                Filter = "Изображения|*.png;*.jpg;*.jpeg;*.bmp;*.gif|Все файлы|*.*",
                Multiselect = true
            };
            if (dialog.ShowDialog(this) != true) return;

            try
            {
                Directory.CreateDirectory(AppPaths.FeedbackTempImagesDir);
                foreach (string file in dialog.FileNames)
                {
                    // The copy's name is a timestamp to the second, the next list position and the
                    // original file name. Two files with the same name picked together therefore
                    // still get different copies.
                    string copy = Path.Combine(AppPaths.FeedbackTempImagesDir,
                        $"{DateTime.Now:yyyyMMdd_HHmmss}_{_images.Count + 1}_{Path.GetFileName(file)}");
                    File.Copy(file, copy, true);
                    _images.Add(copy);
                    // If one copy fails, files already copied stay attached and the remaining ones
                    // are skipped.
                    LstImages.Items.Add(Path.GetFileName(file));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Не удалось добавить файл:\n" + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            int index = LstImages.SelectedIndex;
            if (index < 0) return;

            // The temporary copy is deleted together with both list entries, keeping the indexes
            // aligned.
            DeleteFile(_images[index]);
            _images.RemoveAt(index);
            LstImages.Items.RemoveAt(index);
        }

        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            string module = CmbModule.SelectedItem?.ToString();
            string message = TxtMessage.Text.Trim();

            if (string.IsNullOrEmpty(module) || string.IsNullOrEmpty(message))
            {
                MessageBox.Show("Выберите модуль и опишите вопрос.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The window is disabled during sending, so a second send cannot start.
            IsEnabled = false;
            TxtStatus.Text = "Отправка...";

            var telegram = new TelegramSender(Constants.SharedBotToken, Constants.SupportChatId);
            string text = $"Обращение bim-helper\nМодуль: {module}\nПользователь: {_userName}\n\n{message}";

            bool ok = await telegram.SendMessageAsync(text);
            foreach (string image in _images)
            {
                // After the first failed send, the remaining images are not sent.
                if (!ok) break;
                ok = await telegram.SendDocumentAsync(image, $"Скриншот: {module} ({_userName})");
            }

            IsEnabled = true;
            TxtStatus.Text = "";

            if (ok)
            {
                MessageBox.Show("Обращение отправлено. Спасибо!", "bim-helper", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            else
            {
                MessageBox.Show("Не удалось отправить обращение. Проверьте подключение к интернету и попробуйте ещё раз.",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_Closed(object sender, EventArgs e)
        {
            // Temporary copies are removed whether or not the request was sent.
            foreach (string image in _images) DeleteFile(image);
        }

        private static void DeleteFile(string path)
        {
            // Missing or locked files are ignored, so cleanup never throws.
            try { if (File.Exists(path)) File.Delete(path); }
            catch { }
        }
    }
}
