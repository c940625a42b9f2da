// Stand-in for the Eto platform that the host supplies to plug-ins, on WinForms. It holds only the
// widgets PreferencesDialog uses; members no caller uses are plain properties or throw.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class WinFormsPlatform : Platform
    {
        public override string ID => "WinForms";

        public WinFormsPlatform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Dialog.IHandler>(() => new DialogHandler());
            Add<Panel.IHandler>(() => new PanelHandler());
            Add<TableLayout.IHandler>(() => new TableLayoutHandler());
            Add<Label.IHandler>(() => new LabelHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<CheckBox.IHandler>(() => new CheckBoxHandler());
            Add<Slider.IHandler>(() => new SliderHandler());
            Add<NumericStepper.IHandler>(() => new NumericStepperHandler());
        }

        internal static swf.Control Native(Control control) => (swf.Control)control?.ControlObject;
    }

    /// <summary>WinForms runs the message loop; this only answers what Eto asks of an application.</summary>
    public class ApplicationHandler : WidgetHandler<Application>, Application.IHandler
    {
        public void Attach(object context) { }
        /// <summary>
        /// Run throws here, where Eto's WinForms handler runs the message loop. Code that needs a
        /// loop must run WinForms' own Application.Run, as the example does with the editor window.
        /// </summary>
        public void Run() => throw new NotImplementedException();
        public void Quit() => throw new NotImplementedException();
        public void Open(string url) => throw new NotImplementedException();
        /// <summary>
        /// Invoke runs the action at once on the calling thread. Eto's WinForms handler instead
        /// marshals the action to the UI thread when it is called from another thread, and
        /// AsyncInvoke, which posts through BeginInvoke there, throws here.
        /// </summary>
        public void Invoke(Action action) => action();
        public void AsyncInvoke(Action action) => throw new NotImplementedException();
        public void OnMainFormChanged() { }
        public void Restart() => throw new NotImplementedException();
        public void RunIteration() => swf.Application.DoEvents();
        public bool QuitIsSupported => false;
        public Keys CommonModifier => Keys.Control;
        public Keys AlternateModifier => Keys.Alt;
        public string BadgeLabel { get; set; }
        public bool IsActive => true;
        public Theme Theme { get; set; }
    }

    public abstract class ControlHandler<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler
        where TControl : swf.Control, new()
        where TWidget : Control
    {
        protected override TControl CreateControl() => new TControl();

        public virtual IEnumerable<Control> VisualControls => Enumerable.Empty<Control>();
        /// <summary>
        /// BackgroundColor, ToolTip, Cursor, Font and TextColor are only stored here and never
        /// reach the native control. Eto's WinForms handler applies them to it.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public Size Size { get => new Size(Control.Width, Control.Height); set => Control.Size = new System.Drawing.Size(value.Width, value.Height); }
        public int Width { get => Control.Width; set => Control.Width = value; }
        public int Height { get => Control.Height; set => Control.Height = value; }
        public bool Enabled { get => Control.Enabled; set => Control.Enabled = value; }
        public bool HasFocus => Control.Focused;
        // The control's own flag: the native one reads false until the window is shown.
        private bool _visible = true;
        public bool Visible { get => _visible; set => Control.Visible = _visible = value; }
        public IEnumerable<string> SupportedPlatformCommands => Enumerable.Empty<string>();
        public Point Location => new Point(Control.Left, Control.Top);
        public string ToolTip { get; set; }
        public Cursor Cursor { get; set; }
        public int TabIndex { get => Control.TabIndex; set => Control.TabIndex = value; }
        public bool TabStop { get => Control.TabStop; set => Control.TabStop = value; }
        public bool AllowDrop { get; set; }
        public bool IsMouseCaptured => false;
        public ContextMenu ContextMenu { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public string Text { get => Control.Text; set => Control.Text = value; }
        public bool UseMnemonic { get; set; }
        public bool AlwaysShowMnemonic { get; set; }

        public void Invalidate(bool invalidateChildren) => Control.Invalidate(invalidateChildren);
        /// <summary>
        /// The rectangle is ignored here, so the whole control repaints. Eto's WinForms handler
        /// invalidates only the given rectangle.
        /// </summary>
        public void Invalidate(Rectangle rect, bool invalidateChildren) => Control.Invalidate(invalidateChildren);
        public void SuspendLayout() => Control.SuspendLayout();
        public void ResumeLayout() => Control.ResumeLayout();
        public void Focus() => Control.Focus();
        public void OnPreLoad(EventArgs e) { }
        public void OnLoad(EventArgs e) { }
        public void OnLoadComplete(EventArgs e) { }
        public void OnUnLoad(EventArgs e) { }
        public void SetParent(Container oldParent, Container newParent) { }
        public void MapPlatformCommand(string systemCommand, Command command) { }
        public PointF PointFromScreen(PointF point) => throw new NotImplementedException();
        public PointF PointToScreen(PointF point) => throw new NotImplementedException();
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) => throw new NotImplementedException();
        public Window GetNativeParentWindow() => throw new NotImplementedException();
        public SizeF GetPreferredSize(SizeF availableSize)
        {
            var size = Control.GetPreferredSize(new System.Drawing.Size((int)availableSize.Width, (int)availableSize.Height));
            return new SizeF(size.Width, size.Height);
        }
        public void UpdateLayout() => Control.PerformLayout();
        public bool CaptureMouse() => false;
        public void ReleaseMouseCapture() { }
        public void AddGesture(Gesture gesture) => throw new NotImplementedException();
        public void ClearGestures() => throw new NotImplementedException();
        public void RemoveGesture(Gesture gesture) => throw new NotImplementedException();
    }

    /// <summary>Eto loads a container's children only through RecurseToChildren and VisualControls.</summary>
    public abstract class ContainerHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>, Container.IHandler
        where TControl : swf.Control, new()
        where TWidget : Container
    {
        public override IEnumerable<Control> VisualControls => Widget.Controls;
        public bool RecurseToChildren => true;
        public Size ClientSize { get => new Size(Control.ClientSize.Width, Control.ClientSize.Height); set => Control.ClientSize = new System.Drawing.Size(value.Width, value.Height); }
        public Size MinimumSize { get; set; }
        public Padding Padding
        {
            get => new Padding(Control.Padding.Left, Control.Padding.Top, Control.Padding.Right, Control.Padding.Bottom);
            set => Control.Padding = new swf.Padding(value.Left, value.Top, value.Right, value.Bottom);
        }

        private Control _content;

        public Control Content
        {
            get => _content;
            set
            {
                var native = WinFormsPlatform.Native(_content = value);
                native.Dock = swf.DockStyle.Fill;
                Control.Controls.Add(native);
                native.BringToFront();
            }
        }
    }

    /// <summary>An empty WinForms panel asks for 200x100; this one starts empty.</summary>
    public class PanelHandler : ContainerHandler<swf.Panel, Panel, Control.ICallback>, Panel.IHandler
    {
        protected override swf.Panel CreateControl() => new swf.Panel { Size = System.Drawing.Size.Empty };
    }

    /// <summary>
    /// Spacing goes on the cells' margins. Where no column (or row) stretches, the last one does.
    /// </summary>
    public class TableLayoutHandler : ContainerHandler<swf.TableLayoutPanel, TableLayout, Control.ICallback>, TableLayout.IHandler
    {
        private bool[] _columnScale = new bool[0], _rowScale = new bool[0];

        public Size Spacing { get; set; }

        public void CreateControl(int columns, int rows)
        {
            Control.ColumnCount = columns;
            Control.RowCount = rows;
            _columnScale = new bool[columns];
            _rowScale = new bool[rows];
            ApplyStyles();
        }

        public bool GetColumnScale(int column) => _columnScale[column];
        public void SetColumnScale(int column, bool scale) { _columnScale[column] = scale; ApplyStyles(); }
        public bool GetRowScale(int row) => _rowScale[row];
        public void SetRowScale(int row, bool scale) { _rowScale[row] = scale; ApplyStyles(); }

        private void ApplyStyles()
        {
            Control.ColumnStyles.Clear();
            Control.RowStyles.Clear();
            for (int c = 0; c < _columnScale.Length; c++)
                Control.ColumnStyles.Add(Scaled(_columnScale, c) ? new swf.ColumnStyle(swf.SizeType.Percent, 100) : new swf.ColumnStyle(swf.SizeType.AutoSize));
            for (int r = 0; r < _rowScale.Length; r++)
                Control.RowStyles.Add(Scaled(_rowScale, r) ? new swf.RowStyle(swf.SizeType.Percent, 100) : new swf.RowStyle(swf.SizeType.AutoSize));
        }

        private static bool Scaled(bool[] scales, int i) => scales[i] || (i == scales.Length - 1 && !scales.Contains(true));

        public void Add(Control child, int x, int y)
        {
            if (child == null)
                return;
            var native = WinFormsPlatform.Native(child);
            native.Dock = swf.DockStyle.Fill;
            native.Margin = new swf.Padding(0, 0, x < Control.ColumnCount - 1 ? Spacing.Width : 0, y < Control.RowCount - 1 ? Spacing.Height : 0);
            Control.Controls.Add(native, x, y);
        }

        /// <summary>
        /// Move and Remove throw here, so a child can only be added, never moved or taken out
        /// again. Eto's WinForms table layout supports both.
        /// </summary>
        public void Move(Control child, int x, int y) => throw new NotImplementedException();
        public void Remove(Control child) => throw new NotImplementedException();
        public void Update() => Control.PerformLayout();
    }

    public class LabelHandler : ControlHandler<swf.Label, Label, Control.ICallback>, Label.IHandler
    {
        protected override swf.Label CreateControl() => new swf.Label { AutoSize = true };

        /// <summary>
        /// TextAlignment, Wrap and Trimming are only stored. The auto-sized native label neither
        /// wraps nor aligns by them, unlike Eto's WinForms label, which applies them.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        public VerticalAlignment VerticalAlignment
        {
            get => Control.TextAlign == System.Drawing.ContentAlignment.MiddleLeft ? VerticalAlignment.Center : VerticalAlignment.Top;
            set => Control.TextAlign = value == VerticalAlignment.Center ? System.Drawing.ContentAlignment.MiddleLeft : System.Drawing.ContentAlignment.TopLeft;
        }
        public WrapMode Wrap { get; set; }
        public TextTrimming Trimming { get; set; }
    }

    public class ButtonHandler : ControlHandler<swf.Button, Button, Button.ICallback>, Button.IHandler
    {
        protected override void Initialize()
        {
            base.Initialize();
            Control.Click += (s, e) => Callback.OnClick(Widget, EventArgs.Empty);
        }

        public Image Image { get; set; }
        public ButtonImagePosition ImagePosition { get; set; }
        public bool ImageNextToText { get; set; }
        public Size MinimumSize { get; set; }
    }

    public class CheckBoxHandler : ControlHandler<swf.CheckBox, CheckBox, CheckBox.ICallback>, CheckBox.IHandler
    {
        protected override void Initialize()
        {
            base.Initialize();
            Control.AutoSize = true;
            Control.CheckedChanged += (s, e) => Callback.OnCheckedChanged(Widget, EventArgs.Empty);
        }

        public bool? Checked { get => Control.Checked; set => Control.Checked = value == true; }
        /// <summary>
        /// ThreeState is only stored, and setting Checked to null unchecks the box. Eto's WinForms
        /// checkbox can show the indeterminate state.
        /// </summary>
        public bool ThreeState { get; set; }
    }

    /// <summary>Values out of range are clamped, as the native TrackBar throws on them.</summary>
    public class SliderHandler : ControlHandler<swf.TrackBar, Slider, Slider.ICallback>, Slider.IHandler
    {
        protected override void Initialize()
        {
            base.Initialize();
            Control.AutoSize = false;
            Control.Height = 24;
            Control.TickStyle = swf.TickStyle.None;
            Control.ValueChanged += (s, e) => Callback.OnValueChanged(Widget, EventArgs.Empty);
        }

        public int MaxValue { get => Control.Maximum; set => Control.Maximum = value; }
        public int MinValue { get => Control.Minimum; set => Control.Minimum = value; }
        public int Value { get => Control.Value; set => Control.Value = Math.Max(MinValue, Math.Min(MaxValue, value)); }
        public int TickFrequency { get; set; }
        public bool SnapToTick { get; set; }
        public Orientation Orientation { get; set; }
    }

    /// <summary>
    /// Values are clamped to MinValue and MaxValue, and ValueChanged fires only when the value
    /// changes. The native control is decimal, so double's extremes saturate.
    /// </summary>
    public class NumericStepperHandler : ControlHandler<swf.NumericUpDown, NumericStepper, NumericStepper.ICallback>, NumericStepper.IHandler
    {
        protected override void Initialize()
        {
            base.Initialize();
            Control.ValueChanged += (s, e) => Callback.OnValueChanged(Widget, EventArgs.Empty);
        }

        private static decimal ToDecimal(double value) =>
            value >= (double)decimal.MaxValue ? decimal.MaxValue : value <= (double)decimal.MinValue ? decimal.MinValue : (decimal)value;

        public double Value
        {
            get => (double)Control.Value;
            set
            {
                var clamped = Math.Max(Control.Minimum, Math.Min(Control.Maximum, ToDecimal(value)));
                if (clamped != Control.Value)
                    Control.Value = clamped;
            }
        }
        public double MinValue { get => (double)Control.Minimum; set => Control.Minimum = ToDecimal(value); }
        public double MaxValue { get => (double)Control.Maximum; set => Control.Maximum = ToDecimal(value); }
        public int DecimalPlaces { get => Control.DecimalPlaces; set => Control.DecimalPlaces = value; }
        public double Increment { get => (double)Control.Increment; set => Control.Increment = ToDecimal(value); }
        /// <summary>
        /// ReadOnly, FormatString, CultureInfo, Wrap and TextAlignment are only stored, so the
        /// native stepper stays editable and formats by its own rules. Eto's WinForms handler
        /// applies them.
        /// </summary>
        public bool ReadOnly { get; set; }
        public int MaximumDecimalPlaces { get; set; }
        public string FormatString { get; set; }
        public System.Globalization.CultureInfo CultureInfo { get; set; }
        public bool Wrap { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    /// <summary>A modal form: the content fills it above a strip of the dialog's buttons.</summary>
    public class DialogHandler : ContainerHandler<swf.Form, Dialog, Window.ICallback>, Dialog.IHandler
    {
        private readonly List<Button> _positive = new List<Button>(), _negative = new List<Button>();
        private readonly swf.FlowLayoutPanel _buttons = new swf.FlowLayoutPanel { Dock = swf.DockStyle.Bottom, AutoSize = true, FlowDirection = swf.FlowDirection.RightToLeft };

        protected override void Initialize()
        {
            base.Initialize();
            Control.StartPosition = swf.FormStartPosition.CenterParent;
            Control.Controls.Add(_buttons);
            Control.FormClosed += (s, e) => Callback.OnClosed(Widget, EventArgs.Empty);
        }

        public void ShowModal() => Control.ShowDialog();
        public System.Threading.Tasks.Task ShowModalAsync() => throw new NotImplementedException();
        public void Close() => Control.Close();

        public void InsertDialogButton(bool positive, int index, Button item)
        {
            (positive ? _positive : _negative).Insert(index, item);
            _buttons.Controls.Clear();
            foreach (var button in _positive.Concat(_negative).Reverse())
                _buttons.Controls.Add(WinFormsPlatform.Native(button));
        }

        public void RemoveDialogButton(bool positive, int index, Button item) => throw new NotImplementedException();

        public string Title { get => Control.Text; set => Control.Text = value; }
        public bool Resizable
        {
            get => Control.FormBorderStyle == swf.FormBorderStyle.Sizable;
            set => Control.FormBorderStyle = value ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedDialog;
        }
        public DialogDisplayMode DisplayMode { get; set; }
        /// <summary>
        /// DefaultButton and AbortButton are not tied to the form's AcceptButton and CancelButton
        /// here, so Enter and Escape do nothing. Eto's WinForms dialog wires them.
        /// </summary>
        public Button DefaultButton { get; set; }
        public Button AbortButton { get; set; }
        public ToolBar ToolBar { get; set; }
        public new Point Location { get; set; }
        public Rectangle Bounds { get; set; }
        public double Opacity { get; set; }
        public Screen Screen => throw new NotImplementedException();
        public MenuBar Menu { get; set; }
        public Icon Icon { get; set; }
        public bool Maximizable { get; set; }
        public bool Minimizable { get; set; }
        public bool Closeable { get; set; }
        public bool ShowInTaskbar { get; set; }
        public bool Topmost { get; set; }
        public WindowState WindowState { get; set; }
        public Rectangle RestoreBounds => throw new NotImplementedException();
        public WindowStyle WindowStyle { get; set; }
        public float LogicalPixelSize => 1;
        public bool MovableByWindowBackground { get; set; }
        public bool AutoSize { get; set; }
        public void BringToFront() => Control.BringToFront();
        public void SendToBack() => Control.SendToBack();
        /// <summary>
        /// The owner is ignored here. Eto's WinForms handler makes it the form's Owner.
        /// </summary>
        public void SetOwner(Window owner) { }
    }
}
