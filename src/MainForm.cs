/*
 * Builds a borderless game launcher window from PatcherConfig values and drives it from a
 * PatcherEngine. The constructor creates the labels, custom-painted progress panels and image
 * buttons, then subscribes to the engine's ProgressChanged and VerificationCompleted events, which
 * update the status text, the two bars and the Play button. On load the form either starts an
 * update check at once, when the update button is hidden, or waits for the user to click it, and
 * it can fetch news JSON from the server alongside. The fields currentFileProgress and
 * totalProgress are written by the progress handler and read by the Paint handlers, while
 * isGameVerified decides whether Play is enabled. Play starts the configured executable or the
 * first fallback found and then closes the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Text.Json;
using System.Collections.Generic;

namespace Metin2Patcher
{
    /// <summary>
    /// Holds every launcher control together with the engine instance. Engine callbacks and the
    /// news loader check InvokeRequired before they touch controls, so they can be raised from
    /// worker threads.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Created in the constructor after the controls exist, so its callbacks always find the
        /// labels. It also supplies the HttpClient used for news and is disposed in OnFormClosing.
        /// </summary>
        private PatcherEngine patcherEngine;
        private Label statusLabel;
        private Label currentProgressLabel;
        private Label totalProgressLabel;
        private Button updateButton;
        private Button playButton;
        private Button configButton;
        private Panel currentProgressPanel;
        private Panel totalProgressPanel;
        /// <summary>
        /// Set to true only by a successful verification and cleared at the start of a manual
        /// update. UpdatePlayButtonState reads it to enable or disable Play.
        /// </summary>
        private bool isGameVerified = false;
        private ToolTip toolTip;
        /// <summary>
        /// Percentage from 0 to 100 that the current-file panel's Paint handler reads at paint
        /// time. Changing it has no visible effect until that panel is invalidated.
        /// </summary>
        private int currentFileProgress = 0;
        /// <summary>
        /// Percentage that the total panel's Paint handler reads. It is reset to 0 by
        /// UpdateButton_Click and set from each progress report.
        /// </summary>
        private int totalProgress = 0;
        /// <summary>
        /// Time of the last progress report let through the throttle. Starting at MinValue means
        /// the first report always passes.
        /// </summary>
        private DateTime lastProgressUpdate = DateTime.MinValue;
        /// <summary>
        /// Minimum gap between throttled progress reports raised from worker threads.
        /// </summary>
        private const int PROGRESS_UPDATE_INTERVAL_MS = 100;
        /// <summary>
        /// Created on the first news load that returns items, then reused and refreshed on later
        /// loads.
        /// </summary>
        private NewsWindow newsWindow;
        private Panel newsDisplayPanel;
        private Panel scrollablePanel;
        private Label newsContentLabel;
        private Label newsTitleLabel;
        private Label newsDateLabel;
        private Button newsButton;
        private Button eventsButton;
        /// <summary>
        /// Newest item of type "news" from the last load that returned items. It stays null until
        /// such a load succeeds, and the News button uses it before fetching again.
        /// </summary>
        private NewsItem currentNewsItem = null;
        /// <summary>
        /// Newest item of type "event", cached the same way as currentNewsItem.
        /// </summary>
        private NewsItem currentEventItem = null;
        /// <summary>
        /// Top position of the news content label inside its viewport. It is 0 or negative and is
        /// reset to 0 whenever a new item is shown.
        /// </summary>
        private int scrollOffset = 0;
        private Button discordButton;
        private Button tiktokButton;
        private Button facebookButton;
        private Button youtubeButton;
        /// <summary>
        /// True between a mouse-down and mouse-up on the form surface itself; clicks on child
        /// controls raise their own events, not the form's.
        /// </summary>
        private bool dragging = false;
        /// <summary>
        /// Cursor position in screen coordinates captured at mouse-down.
        /// </summary>
        private Point dragCursorPoint;
        /// <summary>
        /// Form location captured at mouse-down; each move adds the cursor's offset to this point.
        /// </summary>
        private Point dragFormPoint;
        private System.ComponentModel.IContainer components;

        public MainForm()
        {
            // Must run first, because UpdatePlayButtonState and the status text below use controls
            // that InitializeControls creates.
            InitializeControls();
            patcherEngine = new PatcherEngine();
            patcherEngine.ProgressChanged += OnProgressChanged;
            patcherEngine.VerificationCompleted += OnVerificationCompleted;
            // isGameVerified is still false here, so Play starts disabled with the "No" cursor.
            UpdatePlayButtonState();
            // Replaces the Ready text set during control creation; MainForm_Load may replace it
            // again.
            statusLabel.Text = PatcherConfig.Messages.NotVerified;
        }

        /// <summary>
        /// Reads the window icon from an embedded resource and falls back to the stock application
        /// icon when the resource is missing or cannot be loaded.
        /// </summary>
        private Icon LoadAppIcon()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // GetManifestResourceStream returns null for an unknown resource name, which the
                // null check turns into the fallback icon below.
                using (Stream iconStream = assembly.GetManifestResourceStream(PatcherConfig.Resources.IconResource))
                {
                    if (iconStream != null)
                    {
                        return new Icon(iconStream);
                    }
                }
            }
            catch { }
            
            // Reached when the stream is null or when reading the icon throws, because the empty
            // catch swallows the error.
            return SystemIcons.Application;
        }

        /// <summary>
        /// Builds every control and adds the visible ones to the form. The order matters: the
        /// tooltip must exist before CreateFeatureButton registers tips, and all controls must
        /// exist before ApplyVisibilitySettings and the list at the end read them.
        /// </summary>
        private void InitializeControls()
        {
            this.Icon = LoadAppIcon();
            
            this.toolTip = new ToolTip();
            
            // No system title bar or border is drawn, so closing, minimizing and dragging are
            // handled by the custom buttons and mouse handlers below.
            this.FormBorderStyle = FormBorderStyle.None;
            this.WindowState = FormWindowState.Normal;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new Size(PatcherConfig.WindowWidth, PatcherConfig.WindowHeight);
            this.Text = PatcherConfig.WindowTitle;

            // BackColor matches TransparencyKey, so every pixel painted in exactly this gray shows
            // through. SetBackgroundImage clears its bitmap to the same gray, which makes areas
            // the image does not cover transparent.
            this.BackColor = Color.Gray;
            this.TransparencyKey = Color.Gray;
            // When no background image loads, this call replaces BackColor and clears
            // TransparencyKey, so the window stays opaque.
            SetBackgroundImage();


            // Rounded corners and the first update or news load happen in MainForm_Load, once the
            // form has its final size.
            this.Load += MainForm_Load;

            // Lets the form see key presses before the focused child control, so F12 works
            // wherever focus is.
            this.KeyPreview = true;
            this.KeyDown += MainForm_KeyDown;

            // Only hooks the form's own mouse events; the drag state lives in the fields above.
            EnableWindowDragging();

            statusLabel = new Label
            {
                Name = "statusLabel",
                Text = PatcherConfig.Messages.Ready,
                Location = PatcherConfig.Design.StatusLabelPosition,
                Size = PatcherConfig.Design.StatusLabelSize,
                ForeColor = PatcherConfig.Design.PrimaryTextColor,
                Font = new Font(PatcherConfig.Design.FontFamily, PatcherConfig.Design.MainFontSize, FontStyle.Regular),
                BackColor = Color.Transparent
            };

            CreateCustomProgressBars();
            CreateCustomButtons();

            currentProgressLabel = new Label
            {
                Text = "Downloading: Ready - 0% - 0 MB/s",
                Location = PatcherConfig.Design.CurrentProgressLabelPosition,
                Size = new Size(PatcherConfig.Design.ProgressBarWidth, 15),
                ForeColor = PatcherConfig.Design.SecondaryTextColor,
                Font = new Font(PatcherConfig.Design.FontFamily, PatcherConfig.Design.SecondaryFontSize, FontStyle.Regular),
                BackColor = Color.Transparent
            };

            totalProgressLabel = new Label
            {
                Text = "Total Progress: 0%",
                Location = PatcherConfig.Design.TotalProgressLabelPosition,
                Size = new Size(PatcherConfig.Design.ProgressBarWidth, 15),
                ForeColor = PatcherConfig.Design.SecondaryTextColor,
                Font = new Font(PatcherConfig.Design.FontFamily, PatcherConfig.Design.SecondaryFontSize, FontStyle.Regular),
                BackColor = Color.Transparent
            };

            // Close sits 35 px from the right edge and Minimize 65 px from it, both at y = 60. The
            // social buttons continue leftward from 155 px on the same row.
            var closeButton = CreateFeatureButton("closeButton", "✕", new Point(PatcherConfig.WindowWidth - 35, 60), 
                PatcherConfig.Resources.CloseButtonIcon,
                PatcherConfig.Resources.CloseButtonIconHover,
                PatcherConfig.Resources.CloseButtonIconDown,
                PatcherConfig.Resources.CloseButtonKeepEmoji,
                PatcherConfig.Resources.CloseButtonEmojiFontSize,
                PatcherConfig.Resources.CloseButtonEmojiOffsetX,
                PatcherConfig.Resources.CloseButtonEmojiOffsetY,
                (s, e) => Close(), "Close");

            var minimizeButton = CreateFeatureButton("minimizeButton", "─", new Point(PatcherConfig.WindowWidth - 65, 60), 
                PatcherConfig.Resources.MinimizeButtonIcon,
                PatcherConfig.Resources.MinimizeButtonIconHover,
                PatcherConfig.Resources.MinimizeButtonIconDown,
                PatcherConfig.Resources.MinimizeButtonKeepEmoji,
                PatcherConfig.Resources.MinimizeButtonEmojiFontSize,
                PatcherConfig.Resources.MinimizeButtonEmojiOffsetX,
                PatcherConfig.Resources.MinimizeButtonEmojiOffsetY,
                (s, e) => WindowState = FormWindowState.Minimized, "Minimize");

            // Unlike the other feature buttons, its position comes from configuration.
            this.configButton = CreateFeatureButton("configButton", "⚙", PatcherConfig.Design.ConfigButtonPosition,
                PatcherConfig.Resources.SettingsButtonIcon,
                PatcherConfig.Resources.SettingsButtonIconHover,
                PatcherConfig.Resources.SettingsButtonIconDown,
                PatcherConfig.Resources.SettingsButtonKeepEmoji,
                PatcherConfig.Resources.SettingsButtonEmojiFontSize,
                PatcherConfig.Resources.SettingsButtonEmojiOffsetX,
                PatcherConfig.Resources.SettingsButtonEmojiOffsetY,
                ConfigButton_Click, "Settings");


            // News and Events use fixed coordinates 30 px apart on the same row.
            this.newsButton = CreateFeatureButton("newsButton", "📰", new Point(80, 155),
                PatcherConfig.Resources.NewsButtonIcon,
                PatcherConfig.Resources.NewsButtonIconHover,
                PatcherConfig.Resources.NewsButtonIconDown,
                PatcherConfig.Resources.NewsButtonKeepEmoji,
                PatcherConfig.Resources.NewsButtonEmojiFontSize,
                PatcherConfig.Resources.NewsButtonEmojiOffsetX,
                PatcherConfig.Resources.NewsButtonEmojiOffsetY,
                NewsButton_Click, "Show News");

            this.eventsButton = CreateFeatureButton("eventsButton", "🎉", new Point(110, 155),
                PatcherConfig.Resources.EventsButtonIcon,
                PatcherConfig.Resources.EventsButtonIconHover,
                PatcherConfig.Resources.EventsButtonIconDown,
                PatcherConfig.Resources.EventsButtonKeepEmoji,
                PatcherConfig.Resources.EventsButtonEmojiFontSize,
                PatcherConfig.Resources.EventsButtonEmojiOffsetX,
                PatcherConfig.Resources.EventsButtonEmojiOffsetY,
                EventsButton_Click, "Show Events");

            // Must run before the list below, which may add newsDisplayPanel.
            CreateNewsDisplayPanel();
            // Assigns the social button fields only for networks that are enabled; the others stay
            // null.
            CreateSocialMediaButtons();
            // Sets Visible from the same flags that the list below checks, so a hidden control is
            // both invisible and never added to the form.
            ApplyVisibilitySettings();

            // These five are added whatever the configuration says.
            var controls = new List<Control>
            {
                statusLabel, playButton, configButton, closeButton, minimizeButton
            };

            if (PatcherConfig.Design.ShowUpdateButton)
                controls.Add(updateButton);
            if (PatcherConfig.Design.ShowCurrentProgressBar)
                controls.Add(currentProgressPanel);
            if (PatcherConfig.Design.ShowCurrentProgressLabel)
                controls.Add(currentProgressLabel);
            if (PatcherConfig.Design.ShowTotalProgressBar)
                controls.Add(totalProgressPanel);
            if (PatcherConfig.Design.ShowTotalProgressLabel)
                controls.Add(totalProgressLabel);
            if (PatcherConfig.Design.ShowNewsButton)
                controls.Add(newsButton);
            if (PatcherConfig.Design.ShowEventsButton)
                controls.Add(eventsButton);
            if (PatcherConfig.Design.ShowNewsDisplay)
                controls.Add(newsDisplayPanel);

            // The null check guards against a button that was never created because its network is
            // disabled.
            if (PatcherConfig.Resources.DiscordButtonEnabled && discordButton != null)
                controls.Add(discordButton);
            if (PatcherConfig.Resources.TikTokButtonEnabled && tiktokButton != null)
                controls.Add(tiktokButton);
            if (PatcherConfig.Resources.FacebookButtonEnabled && facebookButton != null)
                controls.Add(facebookButton);
            if (PatcherConfig.Resources.YouTubeButtonEnabled && youtubeButton != null)
                controls.Add(youtubeButton);

            this.Controls.AddRange(controls.ToArray());
        }

        /// <summary>
        /// When the update button is hidden, starts the update check at once and optionally loads
        /// news alongside it. Otherwise it only shows Ready and loads news, leaving the check to
        /// the user.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            // Uses Width and Height, which are final by the time Load runs.
            ApplyRoundedCorners();
            if (!PatcherConfig.Design.ShowUpdateButton)
            {
                statusLabel.Text = PatcherConfig.Messages.Checking;
                // Kept disabled until OnVerificationCompleted calls UpdatePlayButtonState.
                playButton.Enabled = false;
                
                var updateTask = patcherEngine.CheckForUpdatesAsync();
                // The news load runs on a thread-pool thread, so its UI updates go through the
                // InvokeRequired branches. LoadNewsFromServer catches its own exceptions, so this
                // task does not fault from a failed download.
                var newsTask = PatcherConfig.Design.ShowNewsDisplay ? 
                    Task.Run(async () => await LoadNewsFromServer()) : Task.CompletedTask;
                
                // Waits for both tasks so the handler finishes only after the update check and the
                // news load are done.
                if (PatcherConfig.Design.ShowNewsDisplay)
                    await Task.WhenAll(updateTask, newsTask);
                else
                    await updateTask;
            }
            else
            {
                statusLabel.Text = PatcherConfig.Messages.Ready;
                
                if (PatcherConfig.Design.ShowNewsDisplay)
                {
                    // Awaited on the UI thread, so LoadNewsFromServer takes its direct,
                    // non-marshalled branches here.
                    await LoadNewsFromServer();
                }
            }
        }

        /// <summary>
        /// Lays out the news area: a title at y 0 (20 px tall), a date at y 20 (15 px), and a
        /// viewport from y 40 filling the rest. The viewport holds one content label with a fixed
        /// height of 1000 px, so text beyond that height is cut off.
        /// </summary>
        private void CreateNewsDisplayPanel()
        {
            try
            {
                newsDisplayPanel = new Panel
                {
                    Name = "newsDisplayPanel",
                    Location = PatcherConfig.Design.NewsDisplayPosition,
                    Size = PatcherConfig.Design.NewsDisplaySize,
                    BackColor = Color.Transparent,
                    BorderStyle = BorderStyle.None,
                    Visible = true
                };

                newsTitleLabel = new Label
                {
                    Name = "newsTitleLabel",
                    Location = new Point(0, 0),
                    Size = new Size(newsDisplayPanel.Width, 20),
                    ForeColor = PatcherConfig.GetColorFromName(PatcherConfig.Design.NewsTitleColor),
                    Font = new Font("Segoe UI", PatcherConfig.Design.NewsTitleFontSize, FontStyle.Bold),
                    BackColor = Color.Transparent,
                    Text = "News",
                    AutoSize = false
                };

                newsDateLabel = new Label
                {
                    Name = "newsDateLabel",
                    Location = new Point(0, 20),
                    Size = new Size(newsDisplayPanel.Width, 15),
                    ForeColor = PatcherConfig.GetColorFromName(PatcherConfig.Design.NewsDateColor),
                    Font = new Font("Segoe UI", PatcherConfig.Design.NewsDateFontSize, FontStyle.Regular),
                    BackColor = Color.Transparent,
                    Text = "",
                    AutoSize = false
                };

                // AutoScroll is off; scrolling works by moving the content label in
                // ScrollablePanel_MouseWheel.
                scrollablePanel = new Panel
                {
                    Location = new Point(0, 40),
                    Size = new Size(newsDisplayPanel.Width, newsDisplayPanel.Height - 40),
                    BackColor = Color.Transparent,
                    BorderStyle = BorderStyle.None,
                    AutoScroll = false
                };

                // Width leaves 5 px at the right of the viewport. The fixed height of 1000 px is
                // what the mouse-wheel handler uses to compute the scroll limit.
                newsContentLabel = new Label
                {
                    Location = new Point(0, 0),
                    Size = new Size(scrollablePanel.Width - 5, 1000),
                    ForeColor = PatcherConfig.GetColorFromName(PatcherConfig.Design.NewsTextColor),
                    Font = new Font("Segoe UI", PatcherConfig.Design.NewsContentFontSize, FontStyle.Regular),
                    BackColor = Color.Transparent,
                    Text = "Loading news...",
                    AutoSize = false
                };

                // Hooked on both the viewport and the label, so the wheel scrolls whichever of the
                // two receives the event.
                scrollablePanel.MouseWheel += ScrollablePanel_MouseWheel;
                newsContentLabel.MouseWheel += ScrollablePanel_MouseWheel;

                scrollablePanel.Controls.Add(newsContentLabel);

                newsDisplayPanel.Controls.AddRange(new Control[]
                {
                    newsTitleLabel,
                    newsDateLabel,
                    scrollablePanel
                });
            }
            catch (Exception)
            {
                // If building the panel throws, an invisible placeholder keeps newsDisplayPanel
                // non-null. The label fields may then be null or only partly set, which is why the
                // news handlers check them before use.
                newsDisplayPanel = new Panel
                {
                    Location = new Point(10, 40),
                    Size = new Size(100, 50),
                    BackColor = Color.Transparent,
                    Visible = false
                };
            }
        }

        /// <summary>
        /// Moves the content label vertically by a fraction of the wheel delta, clamped so the text
        /// never slides below the top of the viewport.
        /// </summary>
        private void ScrollablePanel_MouseWheel(object sender, MouseEventArgs e)
        {
            if (newsContentLabel == null || scrollablePanel == null)
                return;

            // Uses integer division, so one standard notch (Delta ±120) moves the label 20 px.
            // Scrolling down gives a negative delta, which lowers the offset and moves the text
            // up.
            int scrollAmount = e.Delta / 6;
            
            scrollOffset += scrollAmount;
            int maxScroll = Math.Max(0, newsContentLabel.Height - scrollablePanel.Height);
            // The offset is kept in [-maxScroll, 0]. With the label's fixed 1000 px height and an
            // 80 px viewport, maxScroll is 920. If the viewport is taller than the label,
            // maxScroll is 0 and the text cannot move.
            scrollOffset = Math.Max(-maxScroll, Math.Min(0, scrollOffset));
            
            // Moving the label inside the clipping viewport is the whole scroll mechanism.
            newsContentLabel.Top = scrollOffset;
        }

        /// <summary>
        /// Shows the cached news item if there is one. Otherwise it fetches on the UI thread and
        /// tries again. That fetch may already display its default item and open the news window
        /// before this method shows News.
        /// </summary>
        private async void NewsButton_Click(object sender, EventArgs e)
        {
            // These labels can be null when CreateNewsDisplayPanel fell back to its placeholder.
            if (newsTitleLabel == null || newsDateLabel == null || newsContentLabel == null)
                return;
                
            if (currentNewsItem != null)
            {
                DisplayNewsItem(currentNewsItem, "News");
            }
            else
            {
                await LoadNewsFromServer();
                if (currentNewsItem != null)
                {
                    DisplayNewsItem(currentNewsItem, "News");
                }
                else
                {
                    // Reached when the fetch failed, returned nothing, or returned only events.
                    newsTitleLabel.Text = "News";
                    newsDateLabel.Text = "";
                    newsContentLabel.Text = "No news available at the moment.";
                }
            }
        }

        /// <summary>
        /// Same flow as NewsButton_Click, but it uses the cached event item and the "Events"
        /// heading.
        /// </summary>
        private async void EventsButton_Click(object sender, EventArgs e)
        {
            if (newsTitleLabel == null || newsDateLabel == null || newsContentLabel == null)
                return;
                
            if (currentEventItem != null)
            {
                DisplayNewsItem(currentEventItem, "Events");
            }
            else
            {
                // A fetch triggered here also refreshes currentNewsItem and may open the news
                // window.
                await LoadNewsFromServer();
                if (currentEventItem != null)
                {
                    DisplayNewsItem(currentEventItem, "Events");
                }
                else
                {
                    newsTitleLabel.Text = "Events";
                    newsDateLabel.Text = "";
                    newsContentLabel.Text = "No events available at the moment.";
                }
            }
        }

        /// <summary>
        /// Writes one item into the news labels, marshalling to the UI thread with a blocking
        /// Invoke when called from elsewhere. The title becomes "type: title", for example "Events:
        /// Title".
        /// </summary>
        private void DisplayNewsItem(NewsItem item, string type)
        {
            if (this.InvokeRequired)
            {
                // Invoke waits until the UI thread has run the call, so the caller continues only
                // after the labels are updated.
                this.Invoke(new Action(() => DisplayNewsItem(item, type)));
                return;
            }
            
            if (newsTitleLabel == null || newsDateLabel == null || newsContentLabel == null)
                return;
                
            newsTitleLabel.Text = $"{type}: {item.Title}";
            // DateTime.TryParse uses the current culture; a date it cannot read is shown as given.
            // The output is the full month name, a two-digit day and a four-digit year.
            newsDateLabel.Text = DateTime.TryParse(item.Date, out DateTime date) ? date.ToString("MMMM dd, yyyy") : item.Date;
            // Long content is cut off at the label's fixed 1000 px height.
            newsContentLabel.Text = item.Content;
            // Resets both the stored offset and the label position, so a new item always starts at
            // its top.
            scrollOffset = 0;
            newsContentLabel.Top = 0;
        }

        /// <summary>
        /// Creates the Play and Update buttons. Each shows an embedded image when one loads, or
        /// plain text on a solid color when it does not. Only Play gets hover handlers.
        /// </summary>
        private void CreateCustomButtons()
        {
            playButton = new Button
            {
                Name = "playButton",
                Location = PatcherConfig.Design.PlayButtonPosition,
                Size = PatcherConfig.Design.PlayButtonSize,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                BackColor = Color.Transparent,
                Text = "",
                Cursor = Cursors.Hand
            };
            
            // Repeats some initializer values and additionally turns off the visual-style back
            // color, the tab stop, and the flat-style mouse-over and mouse-down highlight colors,
            // so nothing is painted over the image.
            playButton.FlatStyle = FlatStyle.Flat;
            playButton.FlatAppearance.BorderSize = 0;
            playButton.BackColor = Color.Transparent;
            playButton.UseVisualStyleBackColor = false;
            playButton.TabStop = false;
            playButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
            playButton.FlatAppearance.MouseOverBackColor = Color.Transparent;

            // When this returns null, the button falls back to text and configured colors, and the
            // hover handlers below leave it unchanged.
            Image playBtnImage = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.PlayButtonImage);
            
            if (playBtnImage != null)
            {
                playButton.BackgroundImage = playBtnImage;
                playButton.BackgroundImageLayout = ImageLayout.Stretch;
            }
            else
            {
                playButton.Text = PatcherConfig.ButtonText.PlayGame;
                playButton.BackColor = PatcherConfig.Design.PlayButtonColor;
                playButton.ForeColor = PatcherConfig.Design.ButtonTextColor;
            }
            
            // The hover handlers load images from resources on every enter and leave.
            playButton.MouseEnter += PlayButton_MouseEnter;
            playButton.MouseLeave += PlayButton_MouseLeave;
            playButton.Click += PlayButton_Click;

            updateButton = new Button
            {
                Name = "updateButton",
                Location = PatcherConfig.Design.UpdateButtonPosition,
                Size = PatcherConfig.Design.UpdateButtonSize,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                BackColor = Color.Transparent,
                Text = "",
                Cursor = Cursors.Hand
            };

            // Same fallback as Play: image if available, otherwise the CheckUpdates text on
            // UpdateButtonColor.
            Image updateBtnImage = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.UpdateButtonImage);
            
            if (updateBtnImage != null)
            {
                updateButton.BackgroundImage = updateBtnImage;
                updateButton.BackgroundImageLayout = ImageLayout.Stretch;
            }
            else
            {
                updateButton.Text = PatcherConfig.ButtonText.CheckUpdates;
                updateButton.BackColor = PatcherConfig.Design.UpdateButtonColor;
                updateButton.ForeColor = PatcherConfig.Design.ButtonTextColor;
            }
            
            updateButton.Click += UpdateButton_Click;
        }

        /// <summary>
        /// Builds a 25×25 flat button with up to three image states (normal, hover, pressed) taken
        /// from embedded resources. It falls back to a gray square showing defaultEmoji when no
        /// icon name is given or the normal image does not load. The handler and tooltip are
        /// attached in every case.
        /// </summary>
        private Button CreateFeatureButton(string name, string defaultEmoji, Point location, 
            string iconResourceName, string iconHoverResourceName, string iconDownResourceName,
            bool keepEmoji, float emojiFontSize, float emojiOffsetX, float emojiOffsetY,
            EventHandler clickHandler, string tooltipText)
        {
            var button = new Button
            {
                Name = name,
                Location = location,
                Size = new Size(25, 25),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Arial", emojiFontSize, FontStyle.Bold),
                Cursor = Cursors.Hand,
                BackColor = Color.Transparent
            };
            // Border and highlight colors are turned off so the flat style paints nothing over the
            // icon.
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.MouseDownBackColor = Color.Transparent;
            button.FlatAppearance.MouseOverBackColor = Color.Transparent;

            if (!string.IsNullOrEmpty(iconResourceName))
            {
                // Hover and pressed images are loaded only when a resource name is given;
                // otherwise they stay null.
                var normalIcon = PatcherConfig.Resources.GetEmbeddedImage(iconResourceName);
                var hoverIcon = !string.IsNullOrEmpty(iconHoverResourceName) ? 
                    PatcherConfig.Resources.GetEmbeddedImage(iconHoverResourceName) : null;
                var downIcon = !string.IsNullOrEmpty(iconDownResourceName) ? 
                    PatcherConfig.Resources.GetEmbeddedImage(iconDownResourceName) : null;

                if (normalIcon != null)
                {
                    button.BackgroundImage = normalIcon;
                    button.BackgroundImageLayout = ImageLayout.Zoom;
                    
                    if (keepEmoji)
                    {
                        button.Text = defaultEmoji;
                        button.ForeColor = Color.White;
                        
                        // Offsets go in as left/top padding and their negatives as right/bottom
                        // padding, which shifts the centered text. The cast truncates, so X = 2.7
                        // and Y = -1 give Padding(2, -1, -2, 1).
                        if (emojiOffsetX != 0 || emojiOffsetY != 0)
                        {
                            button.Padding = new Padding((int)emojiOffsetX, (int)emojiOffsetY, -(int)emojiOffsetX, -(int)emojiOffsetY);
                        }
                        
                        button.TextAlign = ContentAlignment.MiddleCenter;
                    }
                    else
                    {
                        button.Text = "";
                        button.ForeColor = Color.Transparent;
                    }

                    // State handlers are attached only when at least one alternate image exists;
                    // with only a normal image the button never changes.
                    if (hoverIcon != null || downIcon != null)
                    {
                        button.MouseEnter += (s, e) => { if (hoverIcon != null) button.BackgroundImage = hoverIcon; };
                        // Always restores the normal image on leave, including when no hover image
                        // exists.
                        button.MouseLeave += (s, e) => { button.BackgroundImage = normalIcon; };
                        
                        if (downIcon != null)
                        {
                            button.MouseDown += (s, e) => { button.BackgroundImage = downIcon; };
                            // When the button is released over itself, it returns to the hover
                            // image, or to the normal image if there is none. When released
                            // elsewhere, it returns to the normal image.
                            button.MouseUp += (s, e) => { 
                                if (button.ClientRectangle.Contains(button.PointToClient(Cursor.Position)))
                                    button.BackgroundImage = hoverIcon ?? normalIcon;
                                else
                                    button.BackgroundImage = normalIcon;
                            };
                        }
                    }
                }
                else
                {
                    // The icon name was given but the image did not load, so the text fallback is
                    // used.
                    button.BackColor = Color.FromArgb(100, 100, 100);
                    button.ForeColor = Color.White;
                    button.Text = defaultEmoji;
                }
            }
            else
            {
                button.BackColor = Color.FromArgb(100, 100, 100);
                button.ForeColor = Color.White;
                button.Text = defaultEmoji;
            }

            // Attached in every branch, so the button works even when it shows only the fallback
            // emoji.
            button.Click += clickHandler;

            this.toolTip.SetToolTip(button, tooltipText);

            return button;
        }

        /// <summary>
        /// Places the enabled social buttons right to left on the title-bar row. The first slot is
        /// at WindowWidth - 155, and each created button moves x 30 px left, so disabled networks
        /// leave no gap. With WindowWidth 800 and all enabled, x is 645, 615, 585 and 555.
        /// </summary>
        private void CreateSocialMediaButtons()
        {
            int x = PatcherConfig.WindowWidth - 155;
            int y = 60;
            int spacing = 30;

            if (PatcherConfig.Resources.DiscordButtonEnabled)
            {
                discordButton = CreateFeatureButton("discordButton", "💬", new Point(x, y),
                    PatcherConfig.Resources.DiscordButtonIcon,
                    PatcherConfig.Resources.DiscordButtonIconHover,
                    PatcherConfig.Resources.DiscordButtonIconDown,
                    PatcherConfig.Resources.DiscordButtonKeepEmoji,
                    PatcherConfig.Resources.DiscordButtonEmojiFontSize,
                    PatcherConfig.Resources.DiscordButtonEmojiOffsetX,
                    PatcherConfig.Resources.DiscordButtonEmojiOffsetY,
                    (s, e) => OpenUrl(PatcherConfig.Resources.DiscordButtonUrl), "Join Discord");
                // Only a created button consumes a slot, which is why the step sits inside each
                // enabled block.
                x -= spacing;
            }

            if (PatcherConfig.Resources.TikTokButtonEnabled)
            {
                tiktokButton = CreateFeatureButton("tiktokButton", "🎵", new Point(x, y),
                    PatcherConfig.Resources.TikTokButtonIcon,
                    PatcherConfig.Resources.TikTokButtonIconHover,
                    PatcherConfig.Resources.TikTokButtonIconDown,
                    PatcherConfig.Resources.TikTokButtonKeepEmoji,
                    PatcherConfig.Resources.TikTokButtonEmojiFontSize,
                    PatcherConfig.Resources.TikTokButtonEmojiOffsetX,
                    PatcherConfig.Resources.TikTokButtonEmojiOffsetY,
                    (s, e) => OpenUrl(PatcherConfig.Resources.TikTokButtonUrl), "Follow on TikTok");
                x -= spacing;
            }

            if (PatcherConfig.Resources.FacebookButtonEnabled)
            {
                facebookButton = CreateFeatureButton("facebookButton", "👍", new Point(x, y),
                    PatcherConfig.Resources.FacebookButtonIcon,
                    PatcherConfig.Resources.FacebookButtonIconHover,
                    PatcherConfig.Resources.FacebookButtonIconDown,
                    PatcherConfig.Resources.FacebookButtonKeepEmoji,
                    PatcherConfig.Resources.FacebookButtonEmojiFontSize,
                    PatcherConfig.Resources.FacebookButtonEmojiOffsetX,
                    PatcherConfig.Resources.FacebookButtonEmojiOffsetY,
                    (s, e) => OpenUrl(PatcherConfig.Resources.FacebookButtonUrl), "Like on Facebook");
                x -= spacing;
            }

            if (PatcherConfig.Resources.YouTubeButtonEnabled)
            {
                youtubeButton = CreateFeatureButton("youtubeButton", "▶", new Point(x, y),
                    PatcherConfig.Resources.YouTubeButtonIcon,
                    PatcherConfig.Resources.YouTubeButtonIconHover,
                    PatcherConfig.Resources.YouTubeButtonIconDown,
                    PatcherConfig.Resources.YouTubeButtonKeepEmoji,
                    PatcherConfig.Resources.YouTubeButtonEmojiFontSize,
                    PatcherConfig.Resources.YouTubeButtonEmojiOffsetX,
                    PatcherConfig.Resources.YouTubeButtonEmojiOffsetY,
                    (s, e) => OpenUrl(PatcherConfig.Resources.YouTubeButtonUrl), "Subscribe on YouTube");
            }
        }

        /// <summary>
        /// Hands a URL to the operating system shell. Any failure, such as no program registered
        /// for the scheme, is shown in an error dialog and not rethrown.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute must be true for a URL to be opened by the shell's default
                // handler instead of being treated as an executable path.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to open URL: {ex.Message}", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets Visible from the design flags on each control that exists. The social buttons are
        /// not covered here; InitializeControls handles them by not adding disabled ones.
        /// </summary>
        private void ApplyVisibilitySettings()
        {
            if (updateButton != null)
                updateButton.Visible = PatcherConfig.Design.ShowUpdateButton;
            if (currentProgressPanel != null)
                currentProgressPanel.Visible = PatcherConfig.Design.ShowCurrentProgressBar;
            if (currentProgressLabel != null)
                currentProgressLabel.Visible = PatcherConfig.Design.ShowCurrentProgressLabel;
            if (totalProgressPanel != null)
                totalProgressPanel.Visible = PatcherConfig.Design.ShowTotalProgressBar;
            if (totalProgressLabel != null)
                totalProgressLabel.Visible = PatcherConfig.Design.ShowTotalProgressLabel;
            if (newsButton != null)
                newsButton.Visible = PatcherConfig.Design.ShowNewsButton;
            if (eventsButton != null)
                eventsButton.Visible = PatcherConfig.Design.ShowEventsButton;
            if (newsDisplayPanel != null)
                newsDisplayPanel.Visible = PatcherConfig.Design.ShowNewsDisplay;
        }
        
        /// <summary>
        /// Swaps in the hover image when it loads; otherwise the current image stays.
        /// </summary>
        private void PlayButton_MouseEnter(object sender, EventArgs e)
        {
            Image playBtnHover = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.PlayButtonHoverImage);

            if (playBtnHover != null)
            {
                playButton.BackgroundImage = playBtnHover;
            }
        }
        
        /// <summary>
        /// Restores the normal image on leave, reloading it from resources each time.
        /// </summary>
        private void PlayButton_MouseLeave(object sender, EventArgs e)
        {
            Image playBtnImage = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.PlayButtonImage);
            
            if (playBtnImage != null)
            {
                playButton.BackgroundImage = playBtnImage;
            }
        }

        /// <summary>
        /// Creates the two bar panels and routes their painting through DrawProgressBar.
        /// DoubleBuffered is a protected property, so it is set by reflection to avoid flicker when
        /// the panels are invalidated on every progress report.
        /// </summary>
        private void CreateCustomProgressBars()
        {
            currentProgressPanel = new Panel
            {
                Name = "currentProgressBar",
                Location = PatcherConfig.Design.CurrentProgressBarPosition,
                Size = PatcherConfig.Design.CurrentProgressBarSize,
                BackColor = Color.Transparent
            };
            typeof(Panel).InvokeMember("DoubleBuffered", 
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetProperty, null, 
                currentProgressPanel, new object[] { true });
            // The lambda reads currentFileProgress when each paint happens, not when it is
            // created, so later changes plus Invalidate redraw the new value.
            currentProgressPanel.Paint += (s, e) => DrawProgressBar(e.Graphics, currentFileProgress, false);

            totalProgressPanel = new Panel
            {
                Name = "totalProgressBar",
                Location = PatcherConfig.Design.TotalProgressBarPosition,
                Size = PatcherConfig.Design.TotalProgressBarSize,
                BackColor = Color.Transparent
            };
            typeof(Panel).InvokeMember("DoubleBuffered", 
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetProperty, null, 
                totalProgressPanel, new object[] { true });
            totalProgressPanel.Paint += (s, e) => DrawProgressBar(e.Graphics, totalProgress, true);
        }

        /// <summary>
        /// Paints a bar for a 0–100 value using the configured width and height. The fill width is
        /// progress/100 × width, so 37% of a 400 px bar is 148 px. It uses two embedded images when
        /// both load, or a dark-gray track with a lime-green fill otherwise.
        /// </summary>
        private void DrawProgressBar(Graphics g, int progress, bool isTotal)
        {
            Image progressBg = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.ProgressBarBackground);
            Image progressFill = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.ProgressBarFill);
            
            if (progressBg != null && progressFill != null)
            {
                // Both images are drawn at the configured bar size from the panel's top-left
                // corner, whatever the panel's own size.
                g.DrawImage(progressBg, 0, 0, PatcherConfig.Design.ProgressBarWidth, PatcherConfig.Design.ProgressBarHeight);
                
                // At 0% the width is 0, so only the track is drawn.
                int fillWidth = (int)((progress / 100.0) * PatcherConfig.Design.ProgressBarWidth);
                if (fillWidth > 0)
                {
                    using (var path = new GraphicsPath())
                    {
                        int cornerRadius = 6;
                        Rectangle rect = new Rectangle(0, 0, fillWidth, PatcherConfig.Design.ProgressBarHeight);
                        
                        // AddArc takes a bounding box, so each corner arc sits in a 6 × 6 px
                        // square at one corner of the fill rectangle.
                        path.AddArc(rect.X, rect.Y, cornerRadius, cornerRadius, 180, 90);
                        path.AddArc(rect.X + rect.Width - cornerRadius, rect.Y, cornerRadius, cornerRadius, 270, 90);
                        path.AddArc(rect.X + rect.Width - cornerRadius, rect.Y + rect.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
                        path.AddArc(rect.X, rect.Y + rect.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
                        path.CloseAllFigures();
                        
                        // The fill image is drawn at full width but clipped to the rounded fill
                        // shape, so progress reveals the left part of the image instead of
                        // squashing it.
                        g.SetClip(path);
                        g.DrawImage(progressFill, 0, 0, PatcherConfig.Design.ProgressBarWidth, PatcherConfig.Design.ProgressBarHeight);
                        // Clears the clip so later drawing on this Graphics is not limited to the
                        // fill shape.
                        g.ResetClip();
                    }
                }
            }
            else
            {
                using (SolidBrush backBrush = new SolidBrush(Color.DarkGray))
                using (SolidBrush fillBrush = new SolidBrush(Color.LimeGreen))
                using (GraphicsPath path = new GraphicsPath())
                {
                    int cornerRadius = 6;
                    Rectangle baseRect = new Rectangle(0, 0, PatcherConfig.Design.ProgressBarWidth, PatcherConfig.Design.ProgressBarHeight);
                    path.AddArc(baseRect.X, baseRect.Y, cornerRadius, cornerRadius, 180, 90);
                    path.AddArc(baseRect.X + baseRect.Width - cornerRadius, baseRect.Y, cornerRadius, cornerRadius, 270, 90);
                    path.AddArc(baseRect.X + baseRect.Width - cornerRadius, baseRect.Y + baseRect.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
                    path.AddArc(baseRect.X, baseRect.Y + baseRect.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
                    path.CloseAllFigures();
                    // Draws the full-width rounded track first; the fill is then painted on top of
                    // it.
                    g.FillPath(backBrush, path);

                    int fillWidth = (int)((progress / 100.0) * PatcherConfig.Design.ProgressBarWidth);
                    if (fillWidth > 0)
                    {
                        // Clears the track figure so the same path can be rebuilt for the fill
                        // rectangle.
                        path.Reset();
                        Rectangle fillRect = new Rectangle(0, 0, fillWidth, PatcherConfig.Design.ProgressBarHeight);
                        path.AddArc(fillRect.X, fillRect.Y, cornerRadius, cornerRadius, 180, 90);
                        path.AddArc(fillRect.X + fillRect.Width - cornerRadius, fillRect.Y, cornerRadius, cornerRadius, 270, 90);
                        path.AddArc(fillRect.X + fillRect.Width - cornerRadius, fillRect.Y + fillRect.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
                        path.AddArc(fillRect.X, fillRect.Y + fillRect.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
                        path.CloseAllFigures();
                        g.FillPath(fillBrush, path);
                    }
                }
            }
        }

        /// <summary>
        /// Clips the whole window to a rounded rectangle whose corner arcs use CornerRadius as
        /// their bounding-box size. Anything outside the region is neither drawn nor receives mouse
        /// input.
        /// </summary>
        private void ApplyRoundedCorners()
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                int cornerRadius = PatcherConfig.Design.CornerRadius;
                Rectangle b = new Rectangle(0, 0, Width, Height);

                path.AddArc(b.X, b.Y, cornerRadius, cornerRadius, 180, 90);
                path.AddArc(b.X + b.Width - cornerRadius, b.Y, cornerRadius, cornerRadius, 270, 90);
                path.AddArc(b.X + b.Width - cornerRadius, b.Y + b.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
                path.AddArc(b.X, b.Y + b.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);

                path.CloseAllFigures();

                // A Region replaces the window's rectangular shape; it is built from Width and
                // Height at load, so a later resize would not update it.
                this.Region = new Region(path);
            }
        }

        /// <summary>
        /// Turns the embedded background image into a window-sized bitmap. When the image cannot be
        /// loaded or drawn, it switches the form to a solid configured color with color keying off.
        /// </summary>
        private void SetBackgroundImage()
        {
            try
            {
                Image backgroundImg = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.BackgroundImage);
                if (backgroundImg != null)
                {
                    // The bitmap is sized to the configured window, not to the image, so the image
                    // is neither scaled nor allowed to resize the form.
                    Bitmap roundedBackground = new Bitmap(PatcherConfig.WindowWidth, PatcherConfig.WindowHeight);
                    using (Graphics g = Graphics.FromImage(roundedBackground))
                    {
                        // Clears to the transparency key, so any part of the window the image does
                        // not cover becomes see-through. Image pixels of exactly this gray become
                        // see-through as well.
                        g.Clear(Color.Gray);
                        
                        // Drawn at its natural size from the top-left corner; a larger image is
                        // cropped by the bitmap bounds.
                        g.DrawImage(backgroundImg, 0, 0, backgroundImg.Width, backgroundImg.Height);
                    }
                    
                    this.BackgroundImage = roundedBackground;
                    // Layout None keeps the prepared bitmap unstretched and aligned with the
                    // window.
                    this.BackgroundImageLayout = ImageLayout.None;
                }
                else
                {
                    this.BackColor = PatcherConfig.Design.BackgroundColor;
                    // Clearing the key prevents the solid fallback color from being treated as
                    // transparent.
                    this.TransparencyKey = Color.Empty;
                }
            }
            catch (Exception)
            {
                this.BackColor = PatcherConfig.Design.BackgroundColor;
                this.TransparencyKey = Color.Empty;
            }
        }

        /// <summary>
        /// Only the form's own mouse events are hooked, so dragging starts from areas not covered
        /// by a child control.
        /// </summary>
        private void EnableWindowDragging()
        {
            this.MouseDown += MainForm_MouseDown;
            this.MouseMove += MainForm_MouseMove;
            this.MouseUp += MainForm_MouseUp;
        }

        /// <summary>
        /// F12 opens a new DesignHelper for this form on each press and marks the key as handled.
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F12)
            {
                DesignHelper designHelper = new DesignHelper(this);
                designHelper.Show();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Records where the cursor and the window were when the drag began, both in screen
        /// coordinates.
        /// </summary>
        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            dragging = true;
            dragCursorPoint = Cursor.Position;
            dragFormPoint = this.Location;
        }

        /// <summary>
        /// The new location is the starting location plus the cursor's movement. With the cursor at
        /// (500, 300) and the form at (100, 100) on mouse-down, a cursor at (520, 310) moves the
        /// form to (120, 110).
        /// </summary>
        private void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                Point dif = Point.Subtract(Cursor.Position, new Size(dragCursorPoint));
                this.Location = Point.Add(dragFormPoint, new Size(dif));
            }
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        /// <summary>
        /// Enables Play exactly when isGameVerified is true. In that case it restores the normal
        /// image and the hand cursor; otherwise it shows the "No" cursor.
        /// </summary>
        private void UpdatePlayButtonState()
        {
            playButton.Enabled = isGameVerified;
            
            if (isGameVerified)
            {
                Image playBtnImage = PatcherConfig.Resources.GetEmbeddedImage(PatcherConfig.Resources.PlayButtonImage);
                if (playBtnImage != null)
                {
                    playButton.BackgroundImage = playBtnImage;
                }
                playButton.Cursor = Cursors.Hand;
            }
            else
            {
                playButton.Cursor = Cursors.No;
                if (playButton.BackgroundImage != null)
                {
                    playButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs a manual update check. It disables both buttons, resets the bars and labels, clears
        /// verification, then awaits the engine.
        /// </summary>
        private async void UpdateButton_Click(object sender, EventArgs e)
        {
            updateButton.Enabled = false;
            playButton.Enabled = false;
            statusLabel.Text = PatcherConfig.Messages.Checking;
            
            currentFileProgress = 0;
            totalProgress = 0;
            // Invalidate makes the panels repaint with the reset values of 0.
            currentProgressPanel.Invalidate();
            totalProgressPanel.Invalidate();
            currentProgressLabel.Text = "Downloading: Ready - 0% - 0 MB/s";
            totalProgressLabel.Text = "Total Progress: 0%";

            // Cleared before the check, so Play stays disabled unless OnVerificationCompleted
            // reports success during the await.
            isGameVerified = false;

            try
            {
                await patcherEngine.CheckForUpdatesAsync();
            }
            finally
            {
                updateButton.Enabled = true;
                UpdatePlayButtonState();
            }
        }

        /// <summary>
        /// Maps the engine's verification result onto isGameVerified and the status text,
        /// marshalling to the UI thread with a blocking Invoke when needed.
        /// </summary>
        private void OnVerificationCompleted(bool hasUpdates, bool success)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => OnVerificationCompleted(hasUpdates, success)));
                return;
            }

            if (success)
            {
                isGameVerified = true;
                // hasUpdates only selects the message; success alone decides whether Play unlocks.
                if (hasUpdates)
                {
                    statusLabel.Text = PatcherConfig.Messages.UpdatesDownloaded;
                }
                else
                {
                    statusLabel.Text = PatcherConfig.Messages.FilesUpToDate;
                }
            }
            else
            {
                isGameVerified = false;
                // A failure is reported as an empty server when the last status was a "Found 0 …"
                // message or was still the Checking text, meaning no download started. Any other
                // failure shows the generic message.
                if (statusLabel.Text.Contains("Found 0") || statusLabel.Text == PatcherConfig.Messages.Checking)
                {
                    statusLabel.Text = PatcherConfig.Messages.NoFilesOnServer;
                }
                else
                {
                    statusLabel.Text = PatcherConfig.Messages.VerificationFailed;
                }
            }

            UpdatePlayButtonState();
        }

        /// <summary>
        /// Looks for the main executable, then each fallback in list order, all resolved against
        /// the launcher's folder. It starts the first one that exists and closes the launcher. An
        /// error dialog appears if none exists or starting one throws.
        /// </summary>
        private void PlayButton_Click(object sender, EventArgs e)
        {
            try
            {
                string gamePath = Path.Combine(Application.StartupPath, PatcherConfig.GameExecutable);
                if (File.Exists(gamePath))
                {
                    Process.Start(gamePath);
                    // The launcher closes only after Process.Start returns, so a start that throws
                    // leaves the window open with the error dialog.
                    Close();
                }
                else
                {
                    bool gameStarted = false;
                    foreach (string fallbackGame in PatcherConfig.FallbackGameExecutables)
                    {
                        string fallbackPath = Path.Combine(Application.StartupPath, fallbackGame);
                        if (File.Exists(fallbackPath))
                        {
                            Process.Start(fallbackPath);
                            Close();
                            gameStarted = true;
                            // Stops at the first fallback found, so list order sets the priority.
                            break;
                        }
                    }

                    if (!gameStarted)
                    {
                        MessageBox.Show(PatcherConfig.Messages.GameNotFound, 
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(PatcherConfig.Messages.ErrorStartingGame, ex.Message), 
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts the configuration executable from the launcher's folder and keeps the launcher
        /// open. A missing file or a failed start is reported in a dialog.
        /// </summary>
        private void ConfigButton_Click(object sender, EventArgs e)
        {
            try
            {
                string configPath = Path.Combine(Application.StartupPath, PatcherConfig.ConfigExecutable);
                if (File.Exists(configPath))
                {
                    Process.Start(configPath);
                }
                else
                {
                    MessageBox.Show(PatcherConfig.Messages.ConfigNotFound, 
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(PatcherConfig.Messages.ErrorOpeningConfig, ex.Message), 
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Receives progress reports from the engine, throttles them, marshals them onto the UI
        /// thread, and then updates labels and bars. The currentFile text also carries state: a
        /// "Found … files to update" message, the word "Ready" for completion, or a file path while
        /// downloading.
        /// </summary>
        private void OnProgressChanged(int percent, double speed, string currentFile, long totalSizeMB, long downloadedSizeMB)
        {
            var now = DateTime.Now;
            // Calls arriving within PROGRESS_UPDATE_INTERVAL_MS (100 ms) of the last accepted one
            // are dropped. The "Found ..." and "Ready" messages are exempt because they carry
            // state changes. The timestamp is taken on the calling thread, before marshalling, and
            // the marshalled call is not checked again.
            if (this.InvokeRequired && (now - lastProgressUpdate).TotalMilliseconds < PROGRESS_UPDATE_INTERVAL_MS && 
                !currentFile.StartsWith("Found ") && currentFile != "Ready")
                return;
                
            // The timestamp is updated before marshalling, so the throttle window starts when the
            // report is posted, not when it is shown.
            lastProgressUpdate = now;

            if (this.InvokeRequired)
            {
                // BeginInvoke queues the update without blocking, so the engine thread does not
                // wait for the UI.
                this.BeginInvoke(new Action(() => 
                    OnProgressChanged(percent, speed, currentFile, totalSizeMB, downloadedSizeMB)));
                return;
            }

            // Both conditions are needed: the text must start with "Found " and also contain
            // "files to update".
            if (currentFile.StartsWith("Found ") && currentFile.Contains("files to update"))
            {
                statusLabel.Text = currentFile;
                currentProgressLabel.Text = "Preparing to download...";
                totalProgressLabel.Text = "Total Progress: 0%";
            }
            else if (currentFile == "Ready")
            {
                // Completion fills the current-file bar to 100, while the total bar takes the
                // percent the engine reports.
                currentFileProgress = 100;
                totalProgress = percent;
                currentProgressLabel.Text = "Download completed";
                totalProgressLabel.Text = $"Total Progress: {percent}%";
            }
            else
            {
                // Path.GetFileName shows only the file name; a report "data/pack.eix" appears as
                // "pack.eix".
                statusLabel.Text = string.Format(PatcherConfig.Messages.Downloading, Path.GetFileName(currentFile));
                
                currentFileProgress = percent;
                // Both bars receive the same percent, so they move together while a file
                // downloads.
                totalProgress = percent;
                
                currentProgressLabel.Text = $"Downloading: {Path.GetFileName(currentFile)} - {currentFileProgress}% - {speed:F1} MB/s";
                // Reads for example "Total Progress: 42% - 120/300 MB", using the engine's
                // megabyte counts as given.
                totalProgressLabel.Text = $"Total Progress: {totalProgress}% - {downloadedSizeMB}/{totalSizeMB} MB";
            }

            // Both panels repaint from the fields set above.
            currentProgressPanel.Invalidate();
            totalProgressPanel.Invalidate();
            
            // DoEvents processes pending messages, including the paints just requested, before the
            // handler returns.
            Application.DoEvents();
        }

        /// <summary>
        /// Fetches the news list from the server, keeps the newest news and event items, shows one
        /// in the panel and opens the news window. An exception from the request or from JSON
        /// parsing replaces only the content text. A non-success status changes nothing.
        /// </summary>
        private async Task LoadNewsFromServer()
        {
            try
            {
                // The endpoint is built by plain concatenation, so ServerUrl should not end in a
                // slash.
                string newsApiUrl = PatcherConfig.ServerUrl + "/api/news.php";
                
                // Reuses the engine's HttpClient instead of creating a new one.
                var response = await patcherEngine.GetHttpClient().GetAsync(newsApiUrl);
                if (response.IsSuccessStatusCode)
                {
                    string jsonContent = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets JSON keys such as "title" or "TITLE" bind to
                    // the NewsItem properties.
                    var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    var newsItems = JsonSerializer.Deserialize<List<NewsItem>>(jsonContent, jsonOptions);

                    // A null or empty list goes to the "No news" branch, and the cached items from
                    // earlier loads are kept.
                    if (newsItems != null && newsItems.Count > 0)
                    {
                        // Type must match "news" exactly, including case. Date is ordered as a
                        // string, so zero-padded year-first dates sort chronologically while other
                        // formats sort by their characters.
                        var newsOnly = newsItems.Where(n => n.Type == "news")
                                                .OrderByDescending(n => n.Date)
                                                .ToList();
                        if (newsOnly.Count > 0)
                        {
                            // The cache is only overwritten when this load found an item of the
                            // type, so an older item survives a load without one.
                            currentNewsItem = newsOnly[0];
                        }
                        
                        var eventsOnly = newsItems.Where(n => n.Type == "event")
                                                  .OrderByDescending(n => n.Date)
                                                  .ToList();
                        if (eventsOnly.Count > 0)
                        {
                            currentEventItem = eventsOnly[0];
                        }

                        // The configured default picks which type is shown first; the other type
                        // is used only when the preferred one is missing.
                        if (PatcherConfig.Design.NewsDisplayDefaultContent.Equals("Events", StringComparison.OrdinalIgnoreCase))
                        {
                            if (currentEventItem != null)
                            {
                                DisplayNewsItem(currentEventItem, "Events");
                            }
                            else if (currentNewsItem != null)
                            {
                                DisplayNewsItem(currentNewsItem, "News");
                            }
                        }
                        else
                        {
                            if (currentNewsItem != null)
                            {
                                DisplayNewsItem(currentNewsItem, "News");
                            }
                            else if (currentEventItem != null)
                            {
                                DisplayNewsItem(currentEventItem, "Events");
                            }
                        }

                        // Runs on every non-empty load, including loads started by the News and
                        // Events buttons, so the window may be created or brought up again.
                        ShowNewsWindow(newsItems);
                    }
                    else
                    {
                        // This branch runs when the load returns no items. The Task.Run path from
                        // MainForm_Load runs off the UI thread and must marshal; a load awaited on
                        // the UI thread writes directly.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new Action(() =>
                            {
                                if (newsTitleLabel != null && newsDateLabel != null && newsContentLabel != null)
                                {
                                    newsTitleLabel.Text = "News";
                                    newsDateLabel.Text = "";
                                    newsContentLabel.Text = "No news available at the moment.";
                                }
                            }));
                        }
                        else
                        {
                            if (newsTitleLabel != null && newsDateLabel != null && newsContentLabel != null)
                            {
                                newsTitleLabel.Text = "News";
                                newsDateLabel.Text = "";
                                newsContentLabel.Text = "No news available at the moment.";
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // This catches network errors and malformed JSON. Only the content text changes;
                // the title and date keep their previous text.
                if (this.InvokeRequired)
                {
                    // Invoke blocks until the UI thread has set the text, so the task ends only
                    // after the message is shown.
                    this.Invoke(new Action(() =>
                    {
                        if (newsContentLabel != null)
                        {
                            newsContentLabel.Text = "Failed to load news from server.";
                        }
                    }));
                }
                else
                {
                    if (newsContentLabel != null)
                    {
                        newsContentLabel.Text = "Failed to load news from server.";
                    }
                }
            }
        }

        /// <summary>
        /// Creates the news window on first use and positions it beside the launcher once. Later
        /// calls only refresh the list and show it again.
        /// </summary>
        private void ShowNewsWindow(List<NewsItem> newsList)
        {
            if (this.InvokeRequired)
            {
                // Invoke is used because the window must be created and shown on the UI thread
                // that owns this form.
                this.Invoke(new Action(() => ShowNewsWindow(newsList)));
                return;
            }

            if (newsWindow == null)
            {
                newsWindow = new NewsWindow();
                // Runs only when the window is created, so later moves of the launcher do not
                // reposition it.
                newsWindow.PositionNextTo(this);
            }
            
            newsWindow.UpdateNews(newsList);
            newsWindow.Show();
        }

        /// <summary>
        /// Disposes the engine and tooltip before the base class raises FormClosing. This runs for
        /// every close path, including after starting the game.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            patcherEngine?.Dispose();
            toolTip?.Dispose();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Releases the designer component container when there is one, then the form's own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
