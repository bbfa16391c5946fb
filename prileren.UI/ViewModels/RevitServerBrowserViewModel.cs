using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using prileren.Core.RevitServer.Models;

namespace prileren.UI.ViewModels
{
    /// <summary>
    /// Обзор Revit Server: серверы из RSN.ini этой версии Revit, папки и модели — через REST-сервис администрирования
    /// </summary>
    public class RevitServerBrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// Путь к RSN.ini вместо стандартного (C:\ProgramData\Autodesk\Revit Server {версия}\Config\RSN.ini)
        /// </summary>
        public static string RsnIniPath { get; set; }

        private readonly string _revitVersion;
        /// <summary>
        /// Holds nodes whose children were fetched successfully. A failed fetch leaves the node
        /// out, so the next expand tries again.
        /// </summary>
        private readonly HashSet<RsNode> _loadedNodes = new HashSet<RsNode>();
        private string _errorMessage;

        public ObservableCollection<RsNode> Roots { get; } = new ObservableCollection<RsNode>();

        public string ErrorMessage
        {
            get => _errorMessage;
            private set { _errorMessage = value; Raise(nameof(ErrorMessage)); }
        }

        public RevitServerBrowserViewModel(string revitVersion)
        {
            _revitVersion = revitVersion;

            foreach (var host in ReadServers())
            {
                // Each server starts with a placeholder child, so it shows an expand arrow before
                // any request is made.
                var server = new RsNode(host, RsNodeType.Server);
                AddPlaceholder(server);
                Roots.Add(server);
            }

            // A missing, unreadable or blank RSN.ini gives no roots, and this message is the only
            // feedback.
            if (!Roots.Any())
            {
                ErrorMessage = $"Серверы Revit Server {_revitVersion} не найдены (RSN.ini).";
            }
        }

        /// <summary>
        /// Загружает папки и модели узла (один раз, при первом раскрытии)
        /// </summary>
        public void LoadChildren(RsNode node)
        {
            // Models never have children. Nodes that are already loaded are not requested again.
            if (node == null || node.Type == RsNodeType.Model || _loadedNodes.Contains(node)) return;

            try
            {
                var contents = GetContents(node);
                // The clear comes after GetContents succeeds, so on a network or parse error the
                // placeholder stays and the node can be retried.
                node.Children.Clear();

                // A response without "Folders" or "Models" is treated as an empty list.
                foreach (var folder in contents["Folders"] ?? new JArray())
                {
                    var child = new RsNode((string)folder["Name"], RsNodeType.Folder, node);
                    AddPlaceholder(child);
                    node.Children.Add(child);
                }

                foreach (var model in contents["Models"] ?? new JArray())
                {
                    node.Children.Add(new RsNode((string)model["Name"], RsNodeType.Model, node));
                }

                // A node is marked loaded only after both lists are added. Success also clears the
                // error from an earlier failure.
                _loadedNodes.Add(node);
                ErrorMessage = null;
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Ошибка обращения к серверу {node.Host}: {ex.Message}";
            }
        }

        private JObject GetContents(RsNode node)
        {
            // Путь папки на сервере: корень "|", вложенные папки через "|"
            var folderPath = "|" + (node.Path ?? "").Replace('/', '|');
            var url = $"http://{node.Host}/RevitServerAdminRESTService{_revitVersion}/AdminRESTService.svc/{folderPath}/contents";

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            // Milliseconds: 15000 = 15 s. A timeout throws from GetResponse and is reported by
            // LoadChildren.
            request.Timeout = 15000;
            request.Headers.Add("User-Name", Environment.UserName);
            request.Headers.Add("User-Machine-Name", Environment.MachineName);
            request.Headers.Add("Operation-GUID", Guid.NewGuid().ToString());

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private IEnumerable<string> ReadServers()
        {
            // RsnIniPath, when set, replaces the per-version default path.
            var iniPath = RsnIniPath ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Autodesk", $"Revit Server {_revitVersion}", "Config", "RSN.ini");

            try
            {
                if (!File.Exists(iniPath)) return new List<string>();
                // One host per non-blank line, trimmed. Hosts that differ only in letter case are
                // listed once.
                return File.ReadAllLines(iniPath)
                    .Select(l => l.Trim())
                    .Where(l => l.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch
            {
                // Any read error gives an empty list, the same as a missing file.
                return new List<string>();
            }
        }

        // Пустой дочерний узел, чтобы у нераскрытой папки была стрелка раскрытия
        private static void AddPlaceholder(RsNode node)
        {
            // LoadChildren's Clear removes this placeholder on the first successful load.
            node.Children.Add(new RsNode("Загрузка...", RsNodeType.Folder, node));
        }
    }
}
