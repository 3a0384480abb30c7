/*
 * Shows a borderless, always-on-top popup that lists news and event entries in two scrollable tabs
 * and opens a modal detail dialog when an entry is clicked. The constructor builds the window,
 * clips it to a rounded outline and wires dragging before creating the controls. UpdateNews can be
 * called from any thread: it moves to the UI thread, splits the list by Type and rebuilds each
 * tab's panel. The three mouse handlers share the drag fields, so pressing on the form, title bar
 * or title label and moving the mouse moves the whole window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Metin2Patcher
{
    public class NewsWindow : Form
    {
        private TabControl tabControl;
        private TabPage newsTab;
        private TabPage eventsTab;
        private Panel newsPanel;
        private Panel eventsPanel;
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp, so MouseMove only repositions the window while
        /// a button is held.
        /// </summary>
        private bool dragging = false;
        /// <summary>
        /// Screen-space cursor and window location captured at the press; each move is applied as
        /// an offset from these two snapshots.
        /// </summary>
        private Point dragCursorPoint;
        private Point dragFormPoint;
        private IContainer components = null;

        public NewsWindow()
        {
            // Runs first because it sets ClientSize and Text, which the assignments below then
            // override.
            InitializeComponent();

            // Window setup
            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(320, 450);
            BackColor = Color.FromArgb(45, 45, 48);
            // Manual placement lets PositionNextTo's Location take effect instead of Windows
            // choosing a position.
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;
            Text = "News & Events";

            // Must follow the Size assignment because the clipping region is computed from Width
            // and Height at this moment.
            ApplyRoundedCorners();
            EnableWindowDragging();
            CreateControls();
        }

        /// <summary>
        /// Lays out a fixed 320-pixel-wide title bar and a tab control holding one AutoScroll panel
        /// per tab; UpdateNews later fills these two panels.
        /// </summary>
        private void CreateControls()
        {
            // Title Panel
            Panel titlePanel = new Panel
            {
                Size = new Size(320, 35),
                Location = new Point(0, 0),
                BackColor = Color.FromArgb(30, 30, 32)
            };

            Label titleLabel = new Label
            {
                Text = "📰 News & Events",
                Location = new Point(10, 8),
                Size = new Size(250, 20),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                BackColor = Color.Transparent
            };

            Button closeBtn = new Button
            {
                Text = "✕",
                Location = new Point(290, 5),
                Size = new Size(25, 25),
                BackColor = Color.FromArgb(200, 50, 50),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Arial", 10F, FontStyle.Bold)
            };
            // Hides rather than closes, so the instance and its panels survive and can be shown
            // and updated again.
            closeBtn.Click += (s, e) => this.Hide();

            // The title panel and label cover the form's top area, so without these handlers a
            // press there would not start a drag.
            titlePanel.MouseDown += NewsWindow_MouseDown;
            titlePanel.MouseMove += NewsWindow_MouseMove;
            titlePanel.MouseUp += NewsWindow_MouseUp;
            titleLabel.MouseDown += NewsWindow_MouseDown;
            titleLabel.MouseMove += NewsWindow_MouseMove;
            titleLabel.MouseUp += NewsWindow_MouseUp;

            titlePanel.Controls.AddRange(new Control[] { titleLabel, closeBtn });

            // Tab Control
            tabControl = new TabControl
            {
                Location = new Point(10, 45),
                Size = new Size(300, 395),
                BackColor = Color.FromArgb(60, 60, 65),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9F)
            };

            // News Tab
            newsTab = new TabPage("News")
            {
                BackColor = Color.FromArgb(60, 60, 65),
                ForeColor = Color.White
            };

            newsPanel = new Panel
            {
                Location = new Point(5, 5),
                Size = new Size(285, 360),
                BackColor = Color.Transparent,
                AutoScroll = true
            };
            newsTab.Controls.Add(newsPanel);

            // Events Tab
            eventsTab = new TabPage("Events")
            {
                BackColor = Color.FromArgb(60, 60, 65),
                ForeColor = Color.White
            };

            eventsPanel = new Panel
            {
                Location = new Point(5, 5),
                Size = new Size(285, 360),
                BackColor = Color.Transparent,
                AutoScroll = true
            };
            eventsTab.Controls.Add(eventsPanel);

            tabControl.TabPages.AddRange(new TabPage[] { newsTab, eventsTab });

            Controls.AddRange(new Control[] { titlePanel, tabControl });
        }

        /// <summary>
        /// The entry point for new data; a call from a background thread is sent to the UI thread
        /// with a synchronous Invoke and the same list.
        /// </summary>
        public void UpdateNews(List<NewsItem> newsList)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => UpdateNews(newsList)));
                return;
            }

            // Matching is exact and case-sensitive, so an item whose Type is neither "news" nor
            // "event" appears in neither tab.
            var newsItems = newsList.Where(n => n.Type == "news").ToList();
            var eventItems = newsList.Where(n => n.Type == "event").ToList();

            PopulateNewsPanel(newsPanel, newsItems);
            PopulateNewsPanel(eventsPanel, eventItems);
        }

        /// <summary>
        /// Replaces everything in the panel on each call; an empty list shows a single gray
        /// placeholder label instead.
        /// </summary>
        private void PopulateNewsPanel(Panel panel, List<NewsItem> items)
        {
            panel.Controls.Clear();

            if (items.Count == 0)
            {
                Label noItemsLabel = new Label
                {
                    Text = "No items available",
                    Location = new Point(10, 10),
                    Size = new Size(250, 20),
                    ForeColor = Color.Gray,
                    Font = new Font("Segoe UI", 9F, FontStyle.Italic),
                    BackColor = Color.Transparent
                };
                panel.Controls.Add(noItemsLabel);
                return;
            }

            // Each card is 80 pixels tall and placed 90 pixels below the previous one, giving tops
            // at 10, 100, 190 and so on; once they pass the panel's 360-pixel height, AutoScroll
            // adds a scrollbar.
            int yPos = 10;
            foreach (var item in items)
            {
                Panel itemPanel = new Panel
                {
                    Location = new Point(5, yPos),
                    Size = new Size(260, 80),
                    BackColor = Color.FromArgb(80, 80, 85),
                    BorderStyle = BorderStyle.FixedSingle
                };

                Label titleLabel = new Label
                {
                    Text = item.Title,
                    Location = new Point(10, 5),
                    Size = new Size(240, 35),
                    ForeColor = Color.White,
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    BackColor = Color.Transparent
                };
                titleLabel.AutoSize = false;
                // Turning mnemonics off makes an ampersand in a title display literally instead of
                // underlining the next character.
                titleLabel.UseMnemonic = false;

                // DateTime.TryParse uses the current culture; a null or unparsable Date is shown
                // as given. The month abbreviation is also culture-dependent.
                Label dateLabel = new Label
                {
                    Text = DateTime.TryParse(item.Date, out DateTime date) ? date.ToString("MMM dd, yyyy") : item.Date,
                    Location = new Point(10, 45),
                    Size = new Size(100, 15),
                    ForeColor = Color.LightGray,
                    Font = new Font("Segoe UI", 8F),
                    BackColor = Color.Transparent
                };

                Label contentLabel = new Label
                {
                    Text = item.Content.Length > 60 ? item.Content.Substring(0, 60) + "..." : item.Content,
                    Location = new Point(10, 60),
                    Size = new Size(240, 15),
                    ForeColor = Color.LightGray,
                    Font = new Font("Segoe UI", 8F),
                    BackColor = Color.Transparent
                };

                // Make panels clickable
                itemPanel.Tag = item;
                itemPanel.Cursor = Cursors.Hand;
                // The foreach variable is fresh per iteration, so each handler opens the item of
                // its own card.
                itemPanel.Click += (s, e) => ShowNewsDetails(item);
                titleLabel.Click += (s, e) => ShowNewsDetails(item);
                contentLabel.Click += (s, e) => ShowNewsDetails(item);

                itemPanel.Controls.AddRange(new Control[] { titleLabel, dateLabel, contentLabel });
                panel.Controls.Add(itemPanel);

                yPos += 90;
            }
        }

        /// <summary>
        /// Builds a throwaway dialog showing the full title, long-form date, type tag and the
        /// complete content in a read-only scrolling box.
        /// </summary>
        private void ShowNewsDetails(NewsItem item)
        {
            Form detailForm = new Form
            {
                Text = item.Title,
                Size = new Size(400, 300),
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                BackColor = Color.FromArgb(60, 60, 65),
                ForeColor = Color.White
            };

            Label titleLabel = new Label
            {
                Text = item.Title,
                Location = new Point(10, 10),
                Size = new Size(370, 30),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                BackColor = Color.Transparent
            };

            Label dateLabel = new Label
            {
                Text = DateTime.TryParse(item.Date, out DateTime date) ? date.ToString("MMMM dd, yyyy") : item.Date,
                Location = new Point(10, 45),
                Size = new Size(200, 20),
                ForeColor = Color.LightGray,
                Font = new Font("Segoe UI", 9F),
                BackColor = Color.Transparent
            };

            Label typeLabel = new Label
            {
                Text = item.Type.ToUpper(),
                Location = new Point(300, 45),
                Size = new Size(80, 20),
                ForeColor = item.Type == "event" ? Color.Orange : Color.LightBlue,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleRight
            };

            TextBox contentBox = new TextBox
            {
                Text = item.Content,
                Location = new Point(10, 75),
                Size = new Size(370, 180),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(45, 45, 48),
                Font = new Font("Segoe UI", 9F),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.FixedSingle
            };

            detailForm.Controls.AddRange(new Control[] { titleLabel, dateLabel, typeLabel, contentBox });
            // ShowDialog blocks until the dialog closes and CenterParent centers it over this
            // window. A form shown modally is not disposed on close, so it is disposed explicitly
            // afterwards.
            detailForm.ShowDialog(this);
            detailForm.Dispose();
        }

        /// <summary>
        /// Clips the window to a rectangle whose corners are replaced by quarter arcs; the region
        /// is built once and is not recomputed if the size changes.
        /// </summary>
        private void ApplyRoundedCorners()
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                int radius = 10;
                Rectangle bounds = new Rectangle(0, 0, Width, Height);
                // Each arc's bounding box is 10 by 10, so the corner curves have a 5-pixel radius.
                // Going clockwise, the sweeps run 180 to 270 at top-left, 270 to 360 at top-right,
                // 0 to 90 at bottom-right and 90 to 180 at bottom-left.
                path.AddArc(bounds.X, bounds.Y, radius, radius, 180, 90);
                path.AddArc(bounds.X + bounds.Width - radius, bounds.Y, radius, radius, 270, 90);
                path.AddArc(bounds.X + bounds.Width - radius, bounds.Y + bounds.Height - radius, radius, radius, 0, 90);
                path.AddArc(bounds.X, bounds.Y + bounds.Height - radius, radius, radius, 90, 90);
                // Closing the figure joins the arc ends with straight edges, forming the outline
                // of the window.
                path.CloseAllFigures();
                Region = new Region(path);
            }
        }

        private void EnableWindowDragging()
        {
            MouseDown += NewsWindow_MouseDown;
            MouseMove += NewsWindow_MouseMove;
            MouseUp += NewsWindow_MouseUp;
        }

        private void NewsWindow_MouseDown(object sender, MouseEventArgs e)
        {
            dragging = true;
            // Cursor.Position is in screen coordinates, unlike e.Location, which is relative to
            // whichever control raised the event; this lets the title panel and label share these
            // handlers.
            dragCursorPoint = Cursor.Position;
            dragFormPoint = Location;
        }

        private void NewsWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // Example: pressed with the cursor at (500, 300) and the window at (100, 100),
                // moving the cursor to (520, 310) gives a difference of (20, 10) and puts the
                // window at (120, 110).
                Point diff = Point.Subtract(Cursor.Position, new Size(dragCursorPoint));
                Location = Point.Add(dragFormPoint, new Size(diff));
            }
        }

        private void NewsWindow_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        /// <summary>
        /// Places the window 10 pixels to the right of the parent's right edge with the tops
        /// aligned; a parent at (200, 150) and 600 pixels wide gives (810, 150).
        /// </summary>
        public void PositionNextTo(Form parentForm)
        {
            Location = new Point(parentForm.Location.X + parentForm.Width + 10, parentForm.Location.Y);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is only released on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 450);
            this.Text = "NewsWindow";
        }
    }
}
