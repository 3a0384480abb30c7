using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Metin2Patcher
{
    /// <summary>
    /// All settings are public static and mutable, so one value is shared by the whole process. A
    /// change made at run time is seen by every later reader.
    /// </summary>
    public static class PatcherConfig
    {
        /// <summary>
        /// Convert color name string to Color object
        /// </summary>
        public static Color GetColorFromName(string colorName)
        {
            // An unknown name, or any exception from the lookup, yields white instead of
            // propagating to the caller.
            try
            {
                Color color = Color.FromName(colorName);
                return color.IsKnownColor ? color : Color.White;
            }
            catch
            {
                // Default to white if color name is invalid
                return Color.White;
            }
        }

        // =================================================================
        // ESSENTIAL SETTINGS
        // =================================================================

        public static string ServerUrl = "https://patch.example/files/";  // CHANGE THIS to your server
        public static string GameExecutable = "1.Metin2.exe";         // Main game executable
        public static string ConfigExecutable = "config.exe";           // Configuration tool
        /// <summary>
        /// The alternative names to look for when GameExecutable is not found, listed in the order
        /// they appear.
        /// </summary>
        public static string[] FallbackGameExecutables = {              // Fallback game executables if main not found
            "metin2.exe", "client.exe", "mt2.exe"
        };

        // Basic window settings
        public static string WindowTitle = "Metin2 Patcher";  // You can change client name if requierd
        /// <summary>
        /// The background artwork and the right-aligned config button position both assume this
        /// width.
        /// </summary>
        public static int WindowWidth = 877;  // Standard size that fits your background perfectly
        public static int WindowHeight = 529;  // Standard size that fits your background perfectly

        // =================================================================
        // EMBEDDED RESOURCES CONFIGURATION
        // =================================================================
        
        public static class Resources
        {
            // Embedded Background Image (from design folder)
            public static string BackgroundImage = "Metin2Patcher.design.patch_bg.png"; // Set to null to use solid color
            
            // Embedded Icon (from design folder)
            public static string IconResource = "Metin2Patcher.icon.ico";
            
            // Progress Bar Images (from design folder)
            public static string ProgressBarBackground = "Metin2Patcher.design.patch_progress.png";
            public static string ProgressBarFill = "Metin2Patcher.design.patch_progress_fill.png";
            
            // Button Images (from design folder)
            public static string PlayButtonImage = "Metin2Patcher.design.start_now.png";
            public static string PlayButtonHoverImage = "Metin2Patcher.design.start_now_hover.png";
            public static string UpdateButtonImage = "Metin2Patcher.design.update_now.png";
            
            // =================================================================
            // BUTTON ICON CONFIGURATION - Customize Your Buttons
            // =================================================================
            
            // CLOSE BUTTON - Top right X button
            public static string CloseButtonIcon = "Metin2Patcher.design.normal.png";      // or emoji "❌"
            public static string CloseButtonIconHover = "Metin2Patcher.design.over.png";      // or emoji "🔴"
            public static string CloseButtonIconDown = "Metin2Patcher.design.down.png";      // or emoji "⚫"
            public static bool CloseButtonKeepEmoji = true;                             // Keep emoji on image buttons
            public static float CloseButtonEmojiFontSize = 8f;                        // Emoji size
            public static float CloseButtonEmojiOffsetX = 0.5f;
            public static float CloseButtonEmojiOffsetY = 0f;
            
            // MINIMIZE BUTTON - Top right - button
            public static string MinimizeButtonIcon = "Metin2Patcher.design.normal.png";    // or emoji "➖"
            public static string MinimizeButtonIconHover = "Metin2Patcher.design.over.png";    // or emoji "🔽"
            public static string MinimizeButtonIconDown = "Metin2Patcher.design.down.png";    // or emoji "⬇️"
            public static bool MinimizeButtonKeepEmoji = true;                          // Keep emoji on image buttons
            public static float MinimizeButtonEmojiFontSize = 8f;                     // Emoji size
            public static float MinimizeButtonEmojiOffsetX = 2f;
            public static float MinimizeButtonEmojiOffsetY = 0f;
            
            // SETTINGS/GEAR BUTTON - Settings button in top right
            public static string SettingsButtonIcon = "Metin2Patcher.design.normal.png";    // or emoji "⚙️"
            public static string SettingsButtonIconHover = "Metin2Patcher.design.over.png";    // or emoji "🔧"
            public static string SettingsButtonIconDown = "Metin2Patcher.design.down.png";    // or emoji "⚡"
            public static bool SettingsButtonKeepEmoji = true;                          // Keep emoji on image buttons
            public static float SettingsButtonEmojiFontSize = 8f;                     // Emoji size
            public static float SettingsButtonEmojiOffsetX = 2f;
            public static float SettingsButtonEmojiOffsetY = 0f;
            
            // NEWS BUTTON - News button
            public static string NewsButtonIcon = "Metin2Patcher.design.normal.png";    // or emoji "📰"
            public static string NewsButtonIconHover = "Metin2Patcher.design.over.png";    // or emoji "📢"
            public static string NewsButtonIconDown = "Metin2Patcher.design.down.png";    // or emoji "📣"
            public static bool NewsButtonKeepEmoji = true;                              // Keep emoji on image buttons
            public static float NewsButtonEmojiFontSize = 8f;                         // Emoji size
            public static float NewsButtonEmojiOffsetX = 0f;
            public static float NewsButtonEmojiOffsetY = 0f;
            
            // EVENTS BUTTON - Events button
            public static string EventsButtonIcon = "Metin2Patcher.design.normal.png";   // or emoji "🎉"
            public static string EventsButtonIconHover = "Metin2Patcher.design.over.png";  // or emoji "🎊"
            public static string EventsButtonIconDown = "Metin2Patcher.design.down.png";  // or emoji "🎪"
            public static bool EventsButtonKeepEmoji = true;                           // Keep emoji on image buttons
            public static float EventsButtonEmojiFontSize = 8f;                      // Emoji size
            public static float EventsButtonEmojiOffsetX = 1f;
            public static float EventsButtonEmojiOffsetY = 0f;
            
            // =================================================================
            // SOCIAL MEDIA BUTTONS CONFIGURATION
            // =================================================================
            
            // DISCORD BUTTON - Set to null to use emoji, or path to image file
            public static bool DiscordButtonEnabled = false;
            public static string DiscordButtonUrl = "https://discord.gg/yourserver";
            public static string DiscordButtonIcon = null;                              // Set to null for emoji, or "Metin2Patcher.design.discord.png"
            public static string DiscordButtonIconHover = null;                         // Optional hover image
            public static string DiscordButtonIconDown = null;                          // Optional down image
            public static bool DiscordButtonKeepEmoji = false;                          // Keep emoji visible when using image background
            public static float DiscordButtonEmojiFontSize = 10f;                      // Emoji size
            public static float DiscordButtonEmojiOffsetX = 0f;
            public static float DiscordButtonEmojiOffsetY = 0f;
            
            // TIKTOK BUTTON - Set to null to use emoji, or path to image file
            public static bool TikTokButtonEnabled = false;
            public static string TikTokButtonUrl = "https://tiktok.com/@yourprofile";
            public static string TikTokButtonIcon = null;                               // Set to null for emoji, or "Metin2Patcher.design.tiktok.png"
            public static string TikTokButtonIconHover = null;                          // Optional hover image
            public static string TikTokButtonIconDown = null;                           // Optional down image
            public static bool TikTokButtonKeepEmoji = false;                           // Keep emoji visible when using image background
            public static float TikTokButtonEmojiFontSize = 10f;                       // Emoji size
            public static float TikTokButtonEmojiOffsetX = 0f;
            public static float TikTokButtonEmojiOffsetY = 0f;
            
            // FACEBOOK BUTTON - Set to null to use emoji, or path to image file
            public static bool FacebookButtonEnabled = false;
            public static string FacebookButtonUrl = "https://facebook.com/yourpage";
            public static string FacebookButtonIcon = null;                             // Set to null for emoji, or "Metin2Patcher.design.facebook.png"
            public static string FacebookButtonIconHover = null;                        // Optional hover image
            public static string FacebookButtonIconDown = null;                         // Optional down image
            public static bool FacebookButtonKeepEmoji = false;                         // Keep emoji visible when using image background
            public static float FacebookButtonEmojiFontSize = 10f;                     // Emoji size
            public static float FacebookButtonEmojiOffsetX = 0f;
            public static float FacebookButtonEmojiOffsetY = 0f;
            
            // YOUTUBE BUTTON - Set to null to use emoji, or path to image file
            public static bool YouTubeButtonEnabled = false;
            public static string YouTubeButtonUrl = "https://youtube.com/@yourchannel";
            public static string YouTubeButtonIcon = null;                              // Set to null for emoji, or "Metin2Patcher.design.youtube.png"
            public static string YouTubeButtonIconHover = null;                         // Optional hover image
            public static string YouTubeButtonIconDown = null;                          // Optional down image
            public static bool YouTubeButtonKeepEmoji = false;                          // Keep emoji visible when using image background
            public static float YouTubeButtonEmojiFontSize = 10f;                     // Emoji size
            public static float YouTubeButtonEmojiOffsetX = 0f;
            public static float YouTubeButtonEmojiOffsetY = 0f;
            
            // =================================================================
            // HELPER METHODS - No need to change these
            // =================================================================
            
            public static Stream GetEmbeddedResource(string resourceName)
            {
                // Manifest resource names are case-sensitive and built from the default namespace
                // plus the folder path, joined with dots. A mismatch returns null rather than
                // throwing, and the caller owns and disposes the returned stream.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            }
            
            /// <summary>
            /// Returns null when the name is not an embedded resource, when it is null
            /// (GetManifestResourceStream throws and the catch absorbs it), or when the bytes are
            /// not a decodable image. Callers must treat null as "no image". The null icon settings
            /// for the social buttons arrive here as null and come back as null.
            /// </summary>
            public static Image GetEmbeddedImage(string resourceName)
            {
                try
                {
                    using (Stream stream = GetEmbeddedResource(resourceName))
                    {
                        if (stream != null)
                        {
                            // The decoded image is copied into a new Bitmap, and then disposed,
                            // because GDI+ needs the source stream for an image's whole lifetime,
                            // and the stream is disposed when the using block ends. MakeTransparent
                            // then clears every pixel whose colour matches the top-left pixel, not
                            // just the corner, so any artwork that reuses that exact colour inside
                            // the picture gets holes.
                            Bitmap bitmap;
                            using (Image decoded = Image.FromStream(stream))
                            {
                                bitmap = new Bitmap(decoded);
                            }
                            // Make the first pixel transparent
                            bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
                            return bitmap;
                        }
                        return null;
                    }
                }
                catch
                {
                    // Swallowing the error here keeps a missing or broken asset from stopping the
                    // launcher. The cost is that decode failures look the same as missing
                    // resources.
                    return null;
                }
            }
        }

        // =================================================================
        // DESIGN CUSTOMIZATION
        // =================================================================

        public static class Design
        {
            // Positions and sizes (easily customizable)
            public static Point StatusLabelPosition => new Point(200, 475);
            public static Size StatusLabelSize => new Size(295, 35);
            
            // Current file progress bar
            public static Point CurrentProgressBarPosition => new Point(60, 420);
            /// <summary>
            /// Applies to the window's rounded corners; the progress bars use their own radius of
            /// 6.
            /// </summary>
            public static int CornerRadius = 20;
            /// <summary>
            /// These sizes are re-read from ProgressBarWidth and ProgressBarHeight on every access,
            /// so changing those fields resizes both bars the next time a size is read.
            /// </summary>
            public static Size CurrentProgressBarSize => new Size(ProgressBarWidth, ProgressBarHeight);
            
            // Progress bar visibility controls
            public static bool ShowCurrentProgressBar = true;  // Show/hide current file progress bar
            public static bool ShowCurrentProgressLabel = true;  // Show/hide current file progress label
            public static bool ShowTotalProgressBar = true;    // Show/hide total progress bar
            public static bool ShowTotalProgressLabel = true;  // Show/hide total progress label
            
            public static int ProgressBarWidth = 580;
            public static int ProgressBarHeight = 12;
            /// <summary>
            /// Placed 20 px above the current-file bar at y 420, leaving room for one line of label
            /// text.
            /// </summary>
            public static Point CurrentProgressLabelPosition => new Point(60, 400);
            
            // Total files progress bar
            public static Point TotalProgressBarPosition => new Point(60, 455);
            public static Size TotalProgressBarSize => new Size(ProgressBarWidth, ProgressBarHeight);
            /// <summary>
            /// Vertical stack: the current-file bar runs from y 420 to 432, this label sits at 435,
            /// the total bar runs from 455 to 467, and the status label starts at 475. Growing
            /// ProgressBarHeight past about 15 makes the current bar overlap this label.
            /// </summary>
            public static Point TotalProgressLabelPosition => new Point(60, 435);
            
            // Buttons
            public static Size PlayButtonSize => new Size(210, 80);           // Exact button image size
            /// <summary>
            /// Kept separate from ButtonWidth and ButtonHeight, so changing those does not resize
            /// this button.
            /// </summary>
            public static Size UpdateButtonSize => new Size(119, 28);         // Update button size
            /// <summary>
            /// Follows ButtonWidth and ButtonHeight at read time, the same as ButtonSize.
            /// </summary>
            public static Size ConfigButtonSize => new Size(ButtonWidth, ButtonHeight); // Config button size
            /// <summary>
            /// The progress bars end at x = 60 + 580 = 640, leaving a 20 px gap before this button.
            /// The button spans x 660 to 870 and y 400 to 480, which keeps it inside an 877 x 529
            /// window.
            /// </summary>
            public static Point PlayButtonPosition => new Point(660, 400);   // Right side near progress bars
            public static Point UpdateButtonPosition => new Point(50, 320);    // Above banner flags at left
            /// <summary>
            /// Tied to the window width. With 877 this gives x = 782, y = 60, so resizing the
            /// window moves the button with the right edge.
            /// </summary>
            public static Point ConfigButtonPosition => new Point(PatcherConfig.WindowWidth - 95, 60); // Top right corner
            
            // Legacy button styling (kept for compatibility)
            public static Size ButtonSize => new Size(ButtonWidth, ButtonHeight);
            
            // News display area
            public static Point NewsDisplayPosition => new Point(90, 205);    // Position within red border
            public static Size NewsDisplaySize => new Size(450, 120);         // Size to fit nicely within border
            
            // Base colors
            public static Color BackgroundColor = Color.FromArgb(45, 45, 48);
            public static Color PrimaryTextColor = Color.White;
            public static Color SecondaryTextColor = Color.LightGray;
            public static Color UpdateButtonColor = Color.FromArgb(0, 122, 204);
            public static Color PlayButtonColor = Color.FromArgb(76, 175, 80);
            public static Color ConfigButtonColor = Color.FromArgb(158, 158, 158);
            public static Color ButtonTextColor = Color.White;
            public static Color DisabledButtonColor = Color.FromArgb(100, 100, 100);
            
            // Font settings
            public static string FontFamily = "Segoe UI";
            public static float MainFontSize = 9;
            public static float SecondaryFontSize = 8;
            
            // Spacing and buttons
            public static int Margin = 20;
            public static int ButtonWidth = 120;
            public static int ButtonHeight = 30;
            
            // Progress bar styling
            public static bool UseCustomProgressBar = true;   // Enable custom progress bar rendering
            public static Color ProgressBarBackColor = Color.FromArgb(50, 50, 50);
            public static Color ProgressBarForeColor = Color.FromArgb(76, 175, 80);
            
            // Button visibility controls
            public static bool ShowUpdateButton = false;  // Hide UPDATE button initially
            public static bool ShowNewsButton = true;    // Toggle News button visibility
            public static bool ShowEventsButton = true;   // Toggle Events button visibility
            
            // News display controls
            public static bool ShowNewsDisplay = true;    // Toggle news content display
            /// <summary>
            /// Shown in place of news content when the news display is turned off.
            /// </summary>
            public static string NewsDisplayDefaultContent = "News";  // Default text when news is disabled
            
            // News content colors
            public static string NewsTextColor = "White";
            /// <summary>
            /// These are colour names rather than Color values. They are meant to be turned into
            /// colours by name, as GetColorFromName does.
            /// </summary>
            public static string NewsDateColor = "LightGray";
            public static string NewsTitleColor = "White";
            
            // News content font sizes
            public static int NewsTitleFontSize = 10;
            public static int NewsDateFontSize = 8;
            public static int NewsContentFontSize = 9;
        }

        // =================================================================
        // BUTTON TEXT CUSTOMIZATION
        // =================================================================

        public static class ButtonText
        {
            public static string CheckUpdates = "Check for Updates";
            public static string PlayGame = "Play Game";
            public static string Settings = "Settings";
        }

        // =================================================================
        // MESSAGES CUSTOMIZATION
        // =================================================================

        public static class Messages
        {
            public static string Ready = "Ready to check for updates";
            public static string Checking = "Checking for updates...";
            public static string UpdateCompleted = "Update check completed";
            /// <summary>
            /// {0} is a composite-format placeholder filled with one value. Adding {1} would make
            /// string.Format throw FormatException when only one argument is passed.
            /// </summary>
            public static string Downloading = "Downloading: {0}";
            public static string GameNotFound = "Game executable not found!";
            public static string ConfigNotFound = "Config executable not found!";
            /// <summary>
            /// {0} receives the error text from the failed start.
            /// </summary>
            public static string ErrorStartingGame = "Error starting game: {0}";
            public static string ErrorOpeningConfig = "Error opening config: {0}";
            public static string NotVerified = "Please check for updates first";
            public static string FilesUpToDate = "All files are up to date - Ready to play!";
            public static string UpdatesDownloaded = "Updates completed - Ready to play!";
            public static string VerificationFailed = "File verification failed";
            /// <summary>
            /// {0} receives the count of files to update.
            /// </summary>
            public static string FoundUpdates = "Found {0} files to update - Starting download...";
            public static string NoFilesOnServer = "No files found on server";
            public static string StartingUpdates = "Starting updates...";
        }
    }
}
