/*
 * Runs a separate, always-on-top window that edits the layout of a live MainForm and prints C#
 * snippets of the result, ready to paste into PatcherConfig. The constructor builds the panel,
 * lists the form's direct child controls and hooks mouse events on each of them. Choosing an entry
 * in the list sets selectedControl, and the paint and mouse handlers check it before doing
 * anything. A left press on the selected control records a start point and start bounds. Each
 * later move recomputes the bounds from that fixed start, moving or resizing the control with
 * optional grid snapping, and the release clears the drag state. The window size and background
 * image can also be changed, and closing the window unhooks every handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Metin2Patcher
{
    public class DesignHelper : Form
    {
        /// <summary>
        /// The form whose child controls are listed, hooked and moved. It is the window passed to
        /// the constructor, so every change shows on screen at once.
        /// </summary>
        private MainForm previewForm;
        private ListBox controlsList;
        private Label infoLabel;
        private TextBox coordsTextBox;
        private Button refreshButton;
        private CheckBox snapToGridCheckBox;
        private NumericUpDown gridSizeInput;
        private NumericUpDown windowWidthInput;
        private NumericUpDown windowHeightInput;
        private Button applyWindowSizeButton;
        private Button loadBackgroundButton;

        /// <summary>
        /// Set only from the list. The mouse and paint handlers ignore every control except this
        /// one, so a control must be picked in the list before it can be dragged or resized.
        /// </summary>
        private Control selectedControl;
        private Point lastMousePos;
        /// <summary>
        /// The press position in the parent's client coordinates, paired with the control's bounds
        /// at that moment. Each move computes new bounds from these two fixed values plus the total
        /// mouse offset, so rounding from grid snapping never builds up across events.
        /// </summary>
        private Point startMousePos;
        private Rectangle startBounds;
        /// <summary>
        /// A press sets at most one of isDragging and isResizing. resizeHandle says which edge or
        /// corner a resize pulls, and it stays None during a plain drag.
        /// </summary>
        private bool isDragging = false;
        private bool isResizing = false;
        private ResizeHandle resizeHandle = ResizeHandle.None;
        /// <summary>
        /// Side length in pixels of each square handle. Painting and hit testing share it, so what
        /// is drawn matches what can be grabbed.
        /// </summary>
        private const int HANDLE_SIZE = 8;

        /// <summary>
        /// The eight grab points drawn around the selection. None means the press landed away from
        /// every handle, so the control is moved instead of resized.
        /// </summary>
        private enum ResizeHandle
        {
            None,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            Left,
            Right,
            Top,
            Bottom
        }

        /// <summary>
        /// The calls run in this order because LoadControlsList fills controlsList, which
        /// InitializeControls creates. Handlers are attached only to the controls present now. A
        /// control added to the preview form later appears in the list after a refresh but has no
        /// mouse handlers.
        /// </summary>
        public DesignHelper(MainForm mainForm)
        {
            this.Text = "Patcher Design Helper - Drag controls to reposition";
            this.Size = new Size(400, 700);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            // Keeps this panel above the preview form, which HighlightControl brings to the front
            // on each selection.
            this.TopMost = true;

            this.previewForm = mainForm;

            InitializeControls();
            LoadControlsList();
            AttachDragHandlers();
        }

        private void InitializeControls()
        {
            // Window size controls
            Label windowSizeLabel = new Label
            {
                Text = "Window Size:",
                Location = new Point(10, 10),
                Size = new Size(100, 20),
                Font = new Font("Segoe UI", 9, FontStyle.Bold)
            };

            Label widthLabel = new Label
            {
                Text = "Width:",
                Location = new Point(10, 35),
                Size = new Size(50, 20)
            };

            // Minimum and Maximum come before Value in the initializer because NumericUpDown
            // throws ArgumentOutOfRangeException for a Value outside its current range. A
            // PatcherConfig.WindowWidth outside 400 to 2000 still throws here, and the constructor
            // fails with it.
            windowWidthInput = new NumericUpDown
            {
                Location = new Point(65, 33),
                Size = new Size(70, 20),
                Minimum = 400,
                Maximum = 2000,
                Value = PatcherConfig.WindowWidth
            };

            Label heightLabel = new Label
            {
                Text = "Height:",
                Location = new Point(145, 35),
                Size = new Size(50, 20)
            };

            // Same order as the width input. Here PatcherConfig.WindowHeight has to lie between
            // 300 and 1500.
            windowHeightInput = new NumericUpDown
            {
                Location = new Point(200, 33),
                Size = new Size(70, 20),
                Minimum = 300,
                Maximum = 1500,
                Value = PatcherConfig.WindowHeight
            };

            applyWindowSizeButton = new Button
            {
                Text = "Apply Size",
                Location = new Point(280, 32),
                Size = new Size(100, 23),
                BackColor = Color.FromArgb(76, 175, 80),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            applyWindowSizeButton.Click += ApplyWindowSizeButton_Click;

            loadBackgroundButton = new Button
            {
                Text = "Load New Background...",
                Location = new Point(10, 60),
                Size = new Size(370, 25),
                BackColor = Color.FromArgb(0, 122, 204),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            loadBackgroundButton.Click += LoadBackgroundButton_Click;

            // Separator
            Label separator = new Label
            {
                Location = new Point(10, 90),
                Size = new Size(370, 2),
                BorderStyle = BorderStyle.Fixed3D
            };

            // Controls list
            Label listLabel = new Label
            {
                Text = "Controls (click to select, drag on patcher to move):",
                Location = new Point(10, 100),
                Size = new Size(370, 20)
            };

            // Holds ControlListItem objects whose ToString supplies the padded text. The
            // monospaced Consolas font keeps the padded columns lined up.
            controlsList = new ListBox
            {
                Location = new Point(10, 125),
                Size = new Size(370, 180),
                Font = new Font("Consolas", 9)
            };
            controlsList.SelectedIndexChanged += ControlsList_SelectedIndexChanged;

            // Info label
            infoLabel = new Label
            {
                Text = "Select a control to see its properties",
                Location = new Point(10, 315),
                Size = new Size(370, 60),
                Font = new Font("Segoe UI", 9),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.LightYellow
            };

            // Coordinates textbox (for copy/paste)
            Label coordsLabel = new Label
            {
                Text = "Current coordinates (copy this to PatcherConfig.cs):",
                Location = new Point(10, 385),
                Size = new Size(370, 20)
            };

            // Read-only, so the text can be selected and copied but not edited. It holds the last
            // generated snippet, which is either for the selected control or for the window size.
            coordsTextBox = new TextBox
            {
                Location = new Point(10, 410),
                Size = new Size(370, 80),
                Multiline = true,
                ReadOnly = true,
                Font = new Font("Consolas", 9),
                BackColor = Color.White
            };

            // Snap to grid
            snapToGridCheckBox = new CheckBox
            {
                Text = "Snap to grid:",
                Location = new Point(10, 500),
                Size = new Size(100, 20),
                Checked = true
            };

            // A Minimum of 1 keeps the integer divisions used for snapping from dividing by zero.
            gridSizeInput = new NumericUpDown
            {
                Location = new Point(110, 498),
                Size = new Size(60, 20),
                Minimum = 1,
                Maximum = 50,
                Value = 5
            };

            // Refresh button
            refreshButton = new Button
            {
                Text = "Refresh Preview",
                Location = new Point(10, 530),
                Size = new Size(370, 30),
                BackColor = Color.FromArgb(0, 122, 204),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            // Only rebuilds the list text from the controls' current positions. The entries are
            // snapshots and do not follow a control while it is dragged.
            refreshButton.Click += (s, e) =>
            {
                LoadControlsList();
            };

            // Instructions
            Label instructionsLabel = new Label
            {
                Text = "Instructions:\n" +
                       "1. Adjust window size and click 'Apply Size'\n" +
                       "2. Load new background image (optional)\n" +
                       "3. Select control from list and drag it on patcher\n" +
                       "4. Copy coordinates and paste into PatcherConfig.cs",
                Location = new Point(10, 570),
                Size = new Size(370, 100),
                Font = new Font("Segoe UI", 8),
                ForeColor = Color.DarkBlue
            };

            this.Controls.AddRange(new Control[]
            {
                windowSizeLabel, widthLabel, windowWidthInput, heightLabel, windowHeightInput,
                applyWindowSizeButton, loadBackgroundButton, separator,
                listLabel, controlsList, infoLabel,
                coordsLabel, coordsTextBox,
                snapToGridCheckBox, gridSizeInput,
                refreshButton, instructionsLabel
            });
        }

        private void LoadControlsList()
        {
            // If clearing raises SelectedIndexChanged, the handler finds no ControlListItem and
            // leaves selectedControl as it was, so the control can still be dragged.
            controlsList.Items.Clear();

            // Only the form's direct children are listed. Controls nested inside panels or other
            // containers do not appear and are not hooked.
            foreach (Control ctrl in previewForm.Controls)
            {
                // Show both control name and type for clarity
                string displayText = $"{ctrl.Name,-25} | {ctrl.GetType().Name,-15} | Pos: {ctrl.Location.X,4},{ctrl.Location.Y,4} | Size: {ctrl.Width,4}x{ctrl.Height,4}";
                controlsList.Items.Add(new ControlListItem(ctrl, displayText));
            }
        }

        private void ControlsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The pattern match skips a null SelectedItem, so losing the list highlight never
            // clears the current control.
            if (controlsList.SelectedItem is ControlListItem item)
            {
                // The earlier selection repaints without its border and handles.
                selectedControl?.Invalidate();
                selectedControl = item.Control;
                UpdateInfoLabel();
                HighlightControl(selectedControl);
            }
        }

        /// <summary>
        /// Called on selection and again after every drag or resize step, so the label and the
        /// snippet follow the control while it moves.
        /// </summary>
        private void UpdateInfoLabel()
        {
            if (selectedControl == null)
            {
                infoLabel.Text = "No control selected";
                coordsTextBox.Text = "";
                return;
            }

            infoLabel.Text =
                $"Name: {selectedControl.Name}\n" +
                $"Type: {selectedControl.GetType().Name}\n" +
                $"Location: X={selectedControl.Location.X}, Y={selectedControl.Location.Y}\n" +
                $"Size: W={selectedControl.Width}, H={selectedControl.Height}";

            // Generate config code
            coordsTextBox.Text = GenerateConfigCode(selectedControl);
        }

        /// <summary>
        /// For a control named statusLabel at (20, 300) with size 400x20, this gives a comment line
        /// plus "public static Point statusLabelPosition =&gt; new Point(20, 300);" and "public
        /// static Size statusLabelSize =&gt; new Size(400, 20);".
        /// </summary>
        private string GenerateConfigCode(Control control)
        {
            // Use a proper name for the control, prefer Name property
            string name = control.Name;

            // If control has no name, try to generate one from type
            if (string.IsNullOrEmpty(name))
            {
                // The type name, such as Label, still gives the snippet an identifier. Two unnamed
                // controls of the same type produce the same names.
                name = control.GetType().Name;
            }

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"// {name} Configuration");
            sb.AppendLine($"public static Point {name}Position => new Point({control.Location.X}, {control.Location.Y});");
            sb.AppendLine($"public static Size {name}Size => new Size({control.Width}, {control.Height});");

            return sb.ToString();
        }

        /// <summary>
        /// Raising the preview form makes the painted border visible, while TopMost keeps this
        /// panel above it.
        /// </summary>
        private void HighlightControl(Control control)
        {
            // Bring control to front to make it visible
            previewForm.BringToFront();

            // Draw resize handles around selected control
            DrawResizeHandles(control);
        }

        private void DrawResizeHandles(Control control)
        {
            if (control == null) return;

            // Removing the handler before adding it keeps it attached at most once, so selecting
            // the same control again does not make it paint twice. Earlier selections keep the
            // handler but return early.
            control.Paint -= Control_Paint; // Remove old handler
            control.Paint += Control_Paint; // Add paint handler to draw handles
            control.Invalidate(); // Force repaint
        }

        /// <summary>
        /// Runs after the control's own painting and draws on the control's surface, so the border
        /// and handles lie inside it and are clipped to its area.
        /// </summary>
        private void Control_Paint(object sender, PaintEventArgs e)
        {
            Control ctrl = sender as Control;
            // Controls selected earlier still carry this handler. This check lets them paint
            // normally.
            if (ctrl != selectedControl) return;

            // The border is drawn to Width - 1 and Height - 1 so its right and bottom lines stay
            // inside the client area.
            using (var pen = new Pen(Color.Blue, 2))
            using (var brush = new SolidBrush(Color.White))
            {
                // Draw selection border
                e.Graphics.DrawRectangle(pen, 0, 0, ctrl.Width - 1, ctrl.Height - 1);

                // Draw resize handles at corners and midpoints
                int w = ctrl.Width;
                int h = ctrl.Height;
                // half centres the midpoint handles. For a control 40 pixels high, the left handle
                // starts at y = 20 - 4 = 16 and covers 16 to 24.
                int half = HANDLE_SIZE / 2;

                // Corners
                DrawHandle(e.Graphics, brush, pen, 0, 0); // Top-left
                // Right and bottom handles start HANDLE_SIZE pixels before the far edge so they
                // stay inside the control. A control 100 pixels wide has its top-right handle at x
                // = 92.
                DrawHandle(e.Graphics, brush, pen, w - HANDLE_SIZE, 0); // Top-right
                DrawHandle(e.Graphics, brush, pen, 0, h - HANDLE_SIZE); // Bottom-left
                DrawHandle(e.Graphics, brush, pen, w - HANDLE_SIZE, h - HANDLE_SIZE); // Bottom-right

                // Midpoints
                DrawHandle(e.Graphics, brush, pen, 0, h / 2 - half); // Left
                DrawHandle(e.Graphics, brush, pen, w - HANDLE_SIZE, h / 2 - half); // Right
                DrawHandle(e.Graphics, brush, pen, w / 2 - half, 0); // Top
                DrawHandle(e.Graphics, brush, pen, w / 2 - half, h - HANDLE_SIZE); // Bottom
            }
        }

        private void DrawHandle(Graphics g, Brush brush, Pen pen, int x, int y)
        {
            // Filled first and outlined second, so each handle is a white square with a blue edge
            // over whatever the control drew.
            g.FillRectangle(brush, x, y, HANDLE_SIZE, HANDLE_SIZE);
            g.DrawRectangle(pen, x, y, HANDLE_SIZE, HANDLE_SIZE);
        }

        private void AttachDragHandlers()
        {
            // Attach drag/resize handlers to MainForm controls
            foreach (Control ctrl in previewForm.Controls)
            {
                // The same three handlers go on every child and share one set of fields, so only
                // one drag or resize can be active at a time.
                ctrl.MouseDown += Control_MouseDown;
                ctrl.MouseMove += Control_MouseMove;
                ctrl.MouseUp += Control_MouseUp;
            }
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left press on the current selection starts an operation. Any other press
            // leaves every flag unchanged.
            if (e.Button == MouseButtons.Left)
            {
                Control ctrl = sender as Control;
                if (ctrl != null && ctrl == selectedControl)
                {
                    // The press point is converted from the control's coordinates to its parent's.
                    // The control moves during the drag, so a point measured against the control
                    // would shift with it, while the parent's coordinates stay fixed.
                    startMousePos = ctrl.Parent.PointToClient(ctrl.PointToScreen(e.Location));
                    startBounds = ctrl.Bounds;

                    // Check if clicking on resize handle
                    resizeHandle = GetResizeHandle(ctrl, e.Location);

                    if (resizeHandle != ResizeHandle.None)
                    {
                        // No cursor is set here, because the hover branch of Control_MouseMove
                        // already shows the matching resize cursor for this handle.
                        isResizing = true;
                    }
                    else
                    {
                        isDragging = true;
                        ctrl.Cursor = Cursors.SizeAll;
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests a point in the control's own coordinates against a box around each handle: the
        /// 8-pixel handle plus 4 pixels on every side. For a control 100 by 40, the Right box spans
        /// x 88 to 104 and y 12 to 28.
        /// </summary>
        private ResizeHandle GetResizeHandle(Control control, Point location)
        {
            int w = control.Width;
            int h = control.Height;
            int hs = HANDLE_SIZE;
            // Corners are tested before edges, so where their boxes overlap on small controls the
            // corner wins. In a control 20 high, the TopLeft box covers y -4 to 12 and the Left
            // box y 2 to 18.
            int tolerance = 4; // Extra clickable area

            // Check corners first (higher priority)
            if (IsInRect(location, 0 - tolerance, 0 - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.TopLeft;
            if (IsInRect(location, w - hs - tolerance, 0 - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.TopRight;
            if (IsInRect(location, 0 - tolerance, h - hs - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.BottomLeft;
            if (IsInRect(location, w - hs - tolerance, h - hs - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.BottomRight;

            // Check edges
            if (IsInRect(location, 0 - tolerance, h / 2 - hs / 2 - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.Left;
            if (IsInRect(location, w - hs - tolerance, h / 2 - hs / 2 - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.Right;
            if (IsInRect(location, w / 2 - hs / 2 - tolerance, 0 - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.Top;
            if (IsInRect(location, w / 2 - hs / 2 - tolerance, h - hs - tolerance, hs + tolerance * 2, hs + tolerance * 2))
                return ResizeHandle.Bottom;

            // Also returned for a point inside the control but away from all eight boxes.
            // Control_MouseDown treats that as a move.
            return ResizeHandle.None;
        }

        private bool IsInRect(Point point, int x, int y, int width, int height)
        {
            // Both bounds are inclusive, so a box given a width of 16 accepts 17 pixel columns.
            return point.X >= x && point.X <= x + width && point.Y >= y && point.Y <= y + height;
        }

        /// <summary>
        /// Works in three modes: resizing, dragging, or, when neither is active, cursor feedback
        /// for the handle under the pointer.
        /// </summary>
        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            Control ctrl = sender as Control;
            // Moves over controls other than the selection are ignored entirely, cursor updates
            // included.
            if (ctrl != selectedControl) return;

            if (isResizing && ctrl != null)
            {
                Point currentPos = ctrl.Parent.PointToClient(ctrl.PointToScreen(e.Location));
                int dx = currentPos.X - startMousePos.X;
                // dx and dy are the total offset since the press, not the change since the
                // previous event.
                int dy = currentPos.Y - startMousePos.Y;

                // Rectangle is a struct, so newBounds is a separate copy and startBounds stays
                // unchanged from one event to the next.
                Rectangle newBounds = startBounds;

                // Left and top handles move that edge and change the size by the opposite amount,
                // so the right or bottom edge stays still. For example, TopLeft from (100, 50,
                // 200, 80) with dx 30 and dy 10 gives (130, 60, 170, 70).
                switch (resizeHandle)
                {
                    case ResizeHandle.TopLeft:
                        newBounds.X = startBounds.X + dx;
                        newBounds.Y = startBounds.Y + dy;
                        newBounds.Width = startBounds.Width - dx;
                        newBounds.Height = startBounds.Height - dy;
                        break;

                    case ResizeHandle.TopRight:
                        newBounds.Y = startBounds.Y + dy;
                        newBounds.Width = startBounds.Width + dx;
                        newBounds.Height = startBounds.Height - dy;
                        break;

                    case ResizeHandle.BottomLeft:
                        newBounds.X = startBounds.X + dx;
                        newBounds.Width = startBounds.Width - dx;
                        newBounds.Height = startBounds.Height + dy;
                        break;

                    // Only the size changes here. With dx 30 and dy -10, the same start gives 230
                    // by 70 at (100, 50).
                    case ResizeHandle.BottomRight:
                        newBounds.Width = startBounds.Width + dx;
                        newBounds.Height = startBounds.Height + dy;
                        break;

                    case ResizeHandle.Left:
                        newBounds.X = startBounds.X + dx;
                        newBounds.Width = startBounds.Width - dx;
                        break;

                    case ResizeHandle.Right:
                        newBounds.Width = startBounds.Width + dx;
                        break;

                    case ResizeHandle.Top:
                        newBounds.Y = startBounds.Y + dy;
                        newBounds.Height = startBounds.Height - dy;
                        break;

                    case ResizeHandle.Bottom:
                        newBounds.Height = startBounds.Height + dy;
                        break;
                }

                // Minimum size constraint. A left or top handle that has moved keeps the opposite
                // edge where it was.
                if (newBounds.Width < 10)
                {
                    // For example, TopLeft from X 100 and width 50, dragged 60 to the right, gives
                    // X 160 and width -10. That becomes X 140 with width 10, so the right edge
                    // stays at 150.
                    if (newBounds.X != startBounds.X) newBounds.X = startBounds.Right - 10;
                    newBounds.Width = 10;
                }
                if (newBounds.Height < 10)
                {
                    // Same rule vertically: with a moved top edge, the bottom stays at
                    // startBounds.Bottom.
                    if (newBounds.Y != startBounds.Y) newBounds.Y = startBounds.Bottom - 10;
                    newBounds.Height = 10;
                }

                // Snap to grid if enabled
                if (snapToGridCheckBox.Checked)
                {
                    // Integer division truncates toward zero, so positive values round down. With
                    // grid 5, a width of 173 becomes 170, while a negative X of -7 becomes -5.
                    int gridSize = (int)gridSizeInput.Value;
                    newBounds.Width = (newBounds.Width / gridSize) * gridSize;
                    newBounds.Height = (newBounds.Height / gridSize) * gridSize;

                    // Also snap position if resizing from top/left
                    if (resizeHandle == ResizeHandle.TopLeft ||
                        resizeHandle == ResizeHandle.TopRight ||
                        resizeHandle == ResizeHandle.Top)
                    {
                        // Only the coordinates moved by the handle are snapped. A BottomRight or
                        // Right resize keeps the original X and Y even when they sit off the grid.
                        newBounds.Y = (newBounds.Y / gridSize) * gridSize;
                    }
                    if (resizeHandle == ResizeHandle.TopLeft ||
                        resizeHandle == ResizeHandle.BottomLeft ||
                        resizeHandle == ResizeHandle.Left)
                    {
                        newBounds.X = (newBounds.X / gridSize) * gridSize;
                    }
                }

                // Bounds applies position and size in one step, and Invalidate repaints so the
                // border and handles match the new size.
                ctrl.Bounds = newBounds;
                ctrl.Invalidate();
                UpdateInfoLabel();
            }
            else if (isDragging && ctrl != null)
            {
                Point currentPos = ctrl.Parent.PointToClient(ctrl.PointToScreen(e.Location));
                int dx = currentPos.X - startMousePos.X;
                int dy = currentPos.Y - startMousePos.Y;

                // For example, start (100, 50) with offset (23, -8) gives (123, 42), which snaps
                // to (120, 40) with grid 5.
                int newX = startBounds.X + dx;
                int newY = startBounds.Y + dy;

                // Snap to grid if enabled
                if (snapToGridCheckBox.Checked)
                {
                    int gridSize = (int)gridSizeInput.Value;
                    newX = (newX / gridSize) * gridSize;
                    newY = (newY / gridSize) * gridSize;
                }

                // Only the position changes, so the size stays as it was at the press.
                ctrl.Location = new Point(newX, newY);
                UpdateInfoLabel();
            }
            else if (ctrl != null)
            {
                // Update cursor based on position
                ResizeHandle handle = GetResizeHandle(ctrl, e.Location);
                // Shows hover feedback before a press. Moving away from every handle restores the
                // default cursor.
                ctrl.Cursor = GetCursorForHandle(handle);
            }
        }

        private Cursor GetCursorForHandle(ResizeHandle handle)
        {
            // Opposite corners share a diagonal cursor and opposite edges share a straight one.
            // None falls through to the default arrow.
            switch (handle)
            {
                case ResizeHandle.TopLeft:
                case ResizeHandle.BottomRight:
                    return Cursors.SizeNWSE;
                case ResizeHandle.TopRight:
                case ResizeHandle.BottomLeft:
                    return Cursors.SizeNESW;
                case ResizeHandle.Left:
                case ResizeHandle.Right:
                    return Cursors.SizeWE;
                case ResizeHandle.Top:
                case ResizeHandle.Bottom:
                    return Cursors.SizeNS;
                default:
                    return Cursors.Default;
            }
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            // State is cleared only if an operation was running, so a release after an ignored
            // press does nothing. The bounds from the last move are kept, with no return to
            // startBounds.
            if (isDragging || isResizing)
            {
                isDragging = false;
                isResizing = false;
                resizeHandle = ResizeHandle.None;

                Control ctrl = sender as Control;
                if (ctrl != null)
                {
                    // Resets the SizeAll cursor set for a drag. Hover updates resume with the next
                    // move.
                    ctrl.Cursor = Cursors.Default;
                    UpdateInfoLabel();
                }
            }
        }

        /// <summary>
        /// Pairs a control with its list text. The ListBox shows ToString, and the selection
        /// handler reads Control back from the selected item.
        /// </summary>
        private class ControlListItem
        {
            public Control Control { get; }
            public string DisplayText { get; }

            public ControlListItem(Control control, string displayText)
            {
                Control = control;
                DisplayText = displayText;
            }

            public override string ToString()
            {
                return DisplayText;
            }
        }

        private void ApplyWindowSizeButton_Click(object sender, EventArgs e)
        {
            // The values come from the inputs, whose ranges limit them to 400-2000 by 300-1500.
            // Form.Size is the outer size, borders and title bar included.
            int newWidth = (int)windowWidthInput.Value;
            int newHeight = (int)windowHeightInput.Value;

            // Apply new size to form
            previewForm.Size = new Size(newWidth, newHeight);

            // Generate config code
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("// Window Configuration - Paste this in PatcherConfig.cs");
            sb.AppendLine($"public static int WindowWidth = {newWidth};");
            sb.AppendLine($"public static int WindowHeight = {newHeight};");
            // Replaces any control snippet currently in the text box.
            coordsTextBox.Text = sb.ToString();

            MessageBox.Show($"Window resized to {newWidth}x{newHeight}!\n\n" +
                          "Copy the code from the textbox and paste it into PatcherConfig.cs",
                          "Window Resized", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void LoadBackgroundButton_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Select Background Image";
                openFileDialog.Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp|All Files|*.*";

                // Nothing changes if the dialog is cancelled.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Image img = null;
                    try
                    {
                        // Load the image
                        img = Image.FromFile(openFileDialog.FileName);

                        // Ask if user wants to resize window to image size
                        var result = MessageBox.Show(
                            $"Image size: {img.Width}x{img.Height}\n\n" +
                            "Do you want to auto-resize the window to match the image size?",
                            "Auto-resize Window?",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question);

                        if (result == DialogResult.Yes)
                        {
                            // Assigning Value throws ArgumentOutOfRangeException when the image
                            // size is outside an input's range, such as an image 300 pixels wide.
                            // The catch block then reports the error and disposes the image, which
                            // has not been applied yet.
                            windowWidthInput.Value = img.Width;
                            windowHeightInput.Value = img.Height;
                            previewForm.Size = new Size(img.Width, img.Height);
                        }

                        // Apply background, and release the one it replaces
                        Image oldBackground = previewForm.BackgroundImage;
                        // The new image is assigned before the old one is disposed, so the form
                        // never holds a disposed background.
                        previewForm.BackgroundImage = img;
                        oldBackground?.Dispose();
                        // None draws the image unscaled from the top-left corner, so image pixels
                        // line up with control coordinates.
                        previewForm.BackgroundImageLayout = ImageLayout.None;

                        // Show instructions
                        MessageBox.Show(
                            $"Background loaded!\n\n" +
                            $"Image: {openFileDialog.FileName}\n" +
                            $"Size: {img.Width}x{img.Height}\n\n" +
                            $"To make this permanent:\n" +
                            $"1. Copy the image to your project folder\n" +
                            $"2. Add it as Embedded Resource in Visual Studio\n" +
                            $"3. Update PatcherConfig.Resources.BackgroundImage",
                            "Background Loaded",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);

                        // Refresh control positions display
                        LoadControlsList();
                    }
                    catch (Exception ex)
                    {
                        // An image that was not applied is released.
                        if (img != previewForm.BackgroundImage) img?.Dispose();
                        // A file that is not a readable image fails inside Image.FromFile while
                        // img is still null, so nothing has changed. A failure after the
                        // assignment leaves the image in place as the background.
                        MessageBox.Show($"Error loading image: {ex.Message}",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every handler this window added, so the preview form's controls stop calling
        /// into the closed window. Removing Paint from a control that never had it has no effect.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Detach drag handlers from MainForm controls
            foreach (Control ctrl in previewForm.Controls)
            {
                ctrl.MouseDown -= Control_MouseDown;
                ctrl.MouseMove -= Control_MouseMove;
                ctrl.MouseUp -= Control_MouseUp;
                ctrl.Paint -= Control_Paint;
            }
            // The selected control repaints without its border and handles.
            selectedControl?.Invalidate();

            // Called last so the cleanup has finished before FormClosing subscribers are notified.
            base.OnFormClosing(e);
        }
    }
}
