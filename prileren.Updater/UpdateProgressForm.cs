/*
 * Shows a small fixed-size, always-on-top dark window with a title, a status text and a progress
 * bar, driven from a worker thread. Each public method checks InvokeRequired and, if needed,
 * re-runs itself on the UI thread through Invoke, so a caller on another thread waits until the
 * change is applied. ShowError swaps the bar for a Close button and leaves closing to the user,
 * while CloseForm closes the window directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace prileren.Updater
{
    internal class UpdateProgressForm : Form
    {
        private ProgressBar _progressBar;
        private Label _statusLabel;
        private Label _titleLabel;
        private Button _closeButton;

        public UpdateProgressForm()
        {
            this.Text = "bim-helper — Обновление";
            this.Size = new Size(420, 200);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.TopMost = true;

            // Стиль "Тёмная тема" (как в плагине)
            this.BackColor = Color.FromArgb(30, 41, 59); // Slate 800
            this.ForeColor = Color.White;

            _titleLabel = new Label
            {
                Text = "bim-helper — Установка обновления",
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(15, 15),
                AutoSize = true
            };

            // Sized for several lines, so that messages with embedded line breaks and long
            // relative paths fit; text that still does not fit is clipped rather than shortened
            // with an ellipsis.
            _statusLabel = new Label
            {
                Text = "Подготовка...",
                Font = new Font("Segoe UI", 9, FontStyle.Regular),
                ForeColor = Color.FromArgb(148, 163, 184), // Slate 400
                Location = new Point(15, 45),
                Size = new Size(375, 60),
                AutoEllipsis = false,
                TextAlign = ContentAlignment.TopLeft
            };
            
            // Uses the default Minimum of 0 and Maximum of 100, so a percent can be assigned to
            // Value directly.
            _progressBar = new ProgressBar
            {
                Location = new Point(15, 110),
                Size = new Size(375, 20),
                Style = ProgressBarStyle.Continuous
            };

            // Stays hidden until ShowError, so during a normal run the window has no close control
            // of its own besides the title bar.
            _closeButton = new Button
            {
                Text = "Закрыть",
                Location = new Point(290, 140),
                Size = new Size(100, 25),
                Visible = false,
                BackColor = Color.FromArgb(71, 85, 105),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            _closeButton.FlatAppearance.BorderSize = 0;
            // This window is the one passed to Application.Run, so closing it ends the program.
            _closeButton.Click += (s, e) => this.Close();

            this.Controls.Add(_titleLabel);
            this.Controls.Add(_statusLabel);
            this.Controls.Add(_progressBar);
            this.Controls.Add(_closeButton);
        }

        public void SetStatus(string text, int percent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => SetStatus(text, percent)));
                return;
            }
            _statusLabel.Text = text;
            // Caps the value at the bar's Maximum of 100; the caller passes values from 5 to 100.
            _progressBar.Value = Math.Min(percent, 100);
        }

        public void ShowError(string errorText)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => ShowError(errorText)));
                return;
            }
            _statusLabel.ForeColor = Color.FromArgb(239, 68, 68); // Red 500
            _statusLabel.Text = errorText;
            // The bar stays hidden afterwards, and a later SetStatus still changes its value but
            // not its visibility.
            _progressBar.Visible = false;
            _closeButton.Visible = true;
        }

        public void CloseForm()
        {
            if (this.InvokeRequired)
            {
                // Re-runs this same method on the UI thread, where InvokeRequired is false and
                // Close runs.
                this.Invoke(new Action(this.CloseForm));
                return;
            }
            this.Close();
        }
    }
}
