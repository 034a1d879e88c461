/*
 * Defines diagram symbols for a canvas editor: a base control that keeps a list of links, a line
 * symbol, and a horizontal bus with draggable end handles. The line symbol's dash, thickness and
 * color properties use the template Line once it exists and otherwise read and write backing
 * fields. Values set in the Bus constructor therefore land in fields, and OnApplyTemplate later
 * copies them onto the Line and hooks up the mouse handlers. With the Select tool, dragging an end
 * handle snaps x to the grid through mainPage and moves attached links. Releasing the handle sends
 * a bus-position command to the server.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Newtonsoft.Json;

namespace NetPalp
{
    /// <summary>
    /// Base for all drawable symbols; holds the links that attach it to other symbols so that
    /// moving one end can update them.
    /// </summary>
    public class Symbol : Control
    {
        public Symbol()
        {
            this.DefaultStyleKey = typeof(Symbol);
        }

        private string _name;
        [JsonProperty]
        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        protected SymbolSelectState _stateSelect = SymbolSelectState.Normal;
        public virtual SymbolSelectState stateSelect { get; set; }

        public List<Link> links = new List<Link>();
        public void AddLink(Link link)
        {
            links.Add(link);
        }
        /// <summary>
        /// A link counts whether this symbol is its A end or its B end; returns false for an empty
        /// link list.
        /// </summary>
        public bool IsLinkedTo(Symbol symbol)
        {
            foreach (Link link in links)
                if (link.symbolA == symbol || link.symbolB == symbol)
                    return true;
            return false;
        }
    }

    /// <summary>
    /// Opt-in serialization means only members marked [JsonProperty] are written, so the template
    /// Line and mainPage are never serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LineSymbol : Symbol
    {
        protected double _thickness;
        [JsonProperty]
        public bool isDashed
        {
            // Once the template is applied, the Line's dash array is the source of truth: any
            // entry means dashed. Before that, the stored flag answers.
            get 
            {
                if (line != null)
                {
                    if (line.StrokeDashArray.Count == 0)
                        return false;
                    else
                        return true;
                }
                else
                    return _isDashed;
            }
            // The flag is stored even when the Line exists, so the value survives until the
            // template is (re)applied.
            set
            {
                if (line != null)
                {
                    if (value == true)
                        line.StrokeDashArray.Add(lenDash);
                    else
                        line.StrokeDashArray.Clear();
                }
                _isDashed = value; 
            }
        }
        protected bool _isDashed;

        /// <summary>
        /// Reads from the Line when present; the field keeps the last assigned value for use before
        /// the template exists.
        /// </summary>
        [JsonProperty]
        public double thickness
        {
            get 
            {
                if (line != null)
                    return line.StrokeThickness;
                else
                    return _thickness;
            }
            set 
            {
                if (line != null)
                    line.StrokeThickness = value;
                _thickness = value;
            }
        }

        /// <summary>
        /// Assumes the Line's Stroke is a SolidColorBrush, since the cast result is dereferenced
        /// directly.
        /// </summary>
        [JsonProperty]
        public Color color
        {
            get 
            {
                if (line != null)
                    return (line.Stroke as SolidColorBrush).Color;
                else
                    return _color;
            }

            set 
            {
                if (line != null)
                    (line.Stroke as SolidColorBrush).Color = value;
                _color = value;
            }
        }
        protected Color _color = new Color();

        /// <summary>
        /// Editor page that supplies the current tool, grid snapping, cursors and server messaging;
        /// it must be assigned before any mouse event reaches a Bus, because every handler reads
        /// mainPage.tool.
        /// </summary>
        private MainPage _mainPage;
        public MainPage mainPage
        {
            get { return _mainPage; }
            set { _mainPage = value; }
        }

        protected Line line = null;

        /// <summary>
        /// StrokeDashArray entries are multiples of the stroke thickness, and a single entry gives
        /// equal dash and gap, so with thickness 2 each dash and gap is 6 units long.
        /// </summary>
        public double lenDash = 3;

        /// <summary>
        /// Each line symbol starts with a fresh GUID string as its name, giving it a distinct
        /// identifier by default.
        /// </summary>
        public LineSymbol()
        {
            this.name = Guid.NewGuid().ToString();
        }
    }

    /// <summary>
    /// A horizontal line from (x1, y) to (x2, y) with a square handle at each end for resizing.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Bus : LineSymbol
    {
        private double _x1;
        private double _x2;
        private double _y;

        [JsonProperty]
        public double x1
        {
            get
            {
                if (line != null)
                    return line.X1;
                else
                    return _x1;
            }

            // Besides the line end, the left handle is moved so it stays centred on the new x1.
            set
            {
                if (line != null)
                {
                    line.X1 = value;
                }
                else
                {
                    _x1 = value;
                }

                if (rectA != null)
                    rectA.SetValue(Canvas.LeftProperty, value - rectA.ActualWidth / 2.0);
            }
        }

        [JsonProperty]
        public double x2
        {
            get
            {
                if (line != null)
                    return line.X2;
                else
                    return _x2;
            }

            // Keeps the right handle centred on the new x2.
            set
            {
                if (line != null)
                {
                    line.X2 = value;
                }
                else
                {
                    _x2 = value;
                }
                if (rectB != null)
                    rectB.SetValue(Canvas.LeftProperty, value - rectB.ActualWidth / 2.0);
            }
        }

        [JsonProperty]
        public double y
        {
            get
            {
                if (line != null)
                    return line.Y1;
                else
                    return _y;
            }

            // Writing both Y1 and Y2 keeps the bus horizontal; both handles follow vertically.
            set
            {
                if (line != null)
                {
                    line.Y1 = line.Y2 = value;
                }
                else
                {
                    _y = value;
                }

                if (rectA != null)
                    rectA.SetValue(Canvas.TopProperty, value - rectA.ActualHeight / 2.0);
                if (rectB != null)
                    rectB.SetValue(Canvas.TopProperty, value - rectB.ActualHeight / 2.0);
            }
        }

        public override SymbolSelectState stateSelect
        {
            get
            {
                return _stateSelect;
            }

            // rectA and rectB are dereferenced here, so this may only be set after OnApplyTemplate
            // has found them. The early return skips rebuilding brushes when nothing changes.
            set
            {
                if (_stateSelect == value)
                    return;
                _stateSelect = value;
                switch (value)
                {
                    // Normal hides both handles.
                    case SymbolSelectState.Normal:
                        rectA.Stroke = new SolidColorBrush(Colors.Black);
                        rectB.Stroke = new SolidColorBrush(Colors.Black);
                        rectA.Visibility = Visibility.Collapsed;
                        rectB.Visibility = Visibility.Collapsed;
                        break;
                    // Selecting is the hover preview: handles shown with a light-gray outline.
                    case SymbolSelectState.Selecting:
                        rectA.Visibility = rectB.Visibility = Visibility.Visible;
                        rectA.Stroke = new SolidColorBrush(Colors.LightGray);
                        rectB.Stroke = new SolidColorBrush(Colors.LightGray);
                        break;
                    // Selected shows the handles with a black outline.
                    case SymbolSelectState.Selected:
                        rectA.Stroke = new SolidColorBrush(Colors.Black);
                        rectB.Stroke = new SolidColorBrush(Colors.Black);
                        rectA.Visibility = rectB.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        private Rectangle rectA = null;
        private Rectangle rectB = null;
        public Point pntHit = new Point();
        private bool isDragRectA = false;
        private bool isDragRectB = false;

        /// <summary>
        /// All values go through the property setters; before the template is applied they only
        /// fill the backing fields.
        /// </summary>
        public Bus(double x1, double x2, double y, double thickness, Color color, bool isDashed)
        {
            this.DefaultStyleKey = typeof(Bus);
            this.x1 = x1;
            this.x2 = x2;
            this.y = y;
            this.thickness = thickness;
            this.color = color;
            this.isDashed = isDashed;
            // Z-index 2 draws the bus above lower-index children of the same canvas.
            this.SetValue(Canvas.ZIndexProperty, 2);
        }
        /// <summary>
        /// Looks up the template parts "line", "rectA" and "rectB", pushes the stored field values
        /// onto the Line, then subscribes to mouse events.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            line = GetTemplateChild("line") as Line;
            line.X1 = _x1;
            line.X2 = _x2;
            line.Y1 = line.Y2 = _y;
            line.StrokeThickness = _thickness;
            (line.Stroke as SolidColorBrush).Color = _color;
            if (_isDashed)
                line.StrokeDashArray.Add(lenDash);
            else
                line.StrokeDashArray.Clear();
            line.MouseLeftButtonDown += new MouseButtonEventHandler(Line_MouseLeftButtonDown);
            line.MouseRightButtonDown += new MouseButtonEventHandler(Line_MouseRightButtonDown);
            line.MouseEnter += new MouseEventHandler(Line_MouseEnter);
            line.MouseLeave += new MouseEventHandler(Line_MouseLeave);

            rectA = GetTemplateChild("rectA") as Rectangle;
            rectB = GetTemplateChild("rectB") as Rectangle;
            // Sizes and places the handles before their handlers are attached.
            AdjustEnd();
            rectA.MouseEnter += new MouseEventHandler(RectA_MouseEnter);
            rectA.MouseLeave += new MouseEventHandler(RectA_MouseLeave);
            rectA.MouseLeftButtonDown += new MouseButtonEventHandler(RectA_MouseLeftButtonDown);
            rectA.MouseLeftButtonUp += new MouseButtonEventHandler(RectA_MouseLeftButtonUp);
            rectA.MouseMove += new MouseEventHandler(RectA_MouseMove);

            rectB.MouseEnter += new MouseEventHandler(RectB_MouseEnter);
            rectB.MouseLeave += new MouseEventHandler(RectB_MouseLeave);
            rectB.MouseLeftButtonDown += new MouseButtonEventHandler(RectB_MouseLeftButtonDown);
            rectB.MouseLeftButtonUp += new MouseButtonEventHandler(RectB_MouseLeftButtonUp);
            rectB.MouseMove += new MouseEventHandler(RectB_MouseMove);
        }
        /// <summary>
        /// Leaving the line drops the hover highlight but keeps a real selection.
        /// </summary>
        private void Line_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.stateSelect != SymbolSelectState.Selected)
                this.stateSelect = SymbolSelectState.Normal;
        }

        /// <summary>
        /// Hover highlighting applies only with the Select or Line tool and never downgrades a
        /// selected bus.
        /// </summary>
        private void Line_MouseEnter(object sender, MouseEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                case Tools.Line:
                    if (this.stateSelect != SymbolSelectState.Selected)
                        this.stateSelect = SymbolSelectState.Selecting;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ends a resize. If the pointer has been released outside both handles, the arrow cursor
        /// comes back; over a handle, the resize cursor stays.
        /// </summary>
        private void FinishSizing(MouseEventArgs e)
        {
            mainPage.isSizingBus = false;
            Point pnt = e.GetPosition(mainPage.canvasBottom);
            if (!IsPointInEndA(pnt) && !IsPointInEndB(pnt))
                mainPage.ChangeToArrowCursor();
        }

        /// <summary>
        /// Each link attached to this bus re-positions whichever of its ends refers to this bus.
        /// </summary>
        public void AdjustLinks()
        {
            foreach (Link link in links)
            {
                if (link.symbolA == this)
                    link.AdjustPositionA();
                else
                    link.AdjustPositionB();
            }
        }

        /// <summary>
        /// Each handle is a square four units wider than the stroke and centred on its line end.
        /// For example, thickness 2 gives a 6 by 6 square, so with x1 = 100 and y = 50 the left
        /// handle is placed at left 97, top 47 once its rendered size is 6.
        /// </summary>
        public void AdjustEnd()
        {
            rectA.Width = rectA.Height = this.thickness + 4;
            rectA.SetValue(Canvas.LeftProperty, this.x1 - rectA.ActualWidth / 2.0);
            rectA.SetValue(Canvas.TopProperty, this.y - rectA.ActualHeight / 2.0);
            rectB.Width = rectB.Height = this.thickness + 4;
            rectB.SetValue(Canvas.LeftProperty, this.x2 - rectB.ActualWidth / 2.0);
            rectB.SetValue(Canvas.TopProperty, this.y - rectB.ActualHeight / 2.0);
        }

        /// <summary>
        /// While dragging the right handle, x is snapped to the grid, and the move is accepted only
        /// if the handle's left edge stays right of the left handle's right edge. For example, with
        /// rectA at left 97, width 6 (right edge 103) and a handle width of 6, a snapped x2 of 110
        /// gives 107 &gt; 103 and is accepted.
        /// </summary>
        private void RectB_MouseMove(object sender, MouseEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    if (isDragRectB)
                    {
                        double x2 = mainPage.FitIntoGrid(e.GetPosition(mainPage.canvasBottom).X);
                        if (x2 - rectB.ActualWidth / 2.0 > (double)rectA.GetValue(Canvas.LeftProperty) + rectA.ActualWidth)
                        {
                            this.x2 = x2;
                            AdjustLinks();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ending the drag releases capture and sends the bus's position to the server through a
        /// command built by mainPage.
        /// </summary>
        private void RectB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    isDragRectB = false;
                    rectB.ReleaseMouseCapture();
                    this.FinishSizing(e);
                    Command cmd = mainPage.MakePositBusCommand(this);
                    mainPage.SendCommandToServer(cmd);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events coming to the handle even when the pointer
        /// outruns it.
        /// </summary>
        private void RectB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    isDragRectB = true;
                    mainPage.isSizingBus = true;
                    rectB.CaptureMouse();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror of the right-handle rule: the left handle's right edge must stay left of the
        /// right handle's left edge. For example, with rectB at left 147 and a handle width of 6, a
        /// snapped x1 of 140 gives 143 &lt; 147 and is accepted.
        /// </summary>
        private void RectA_MouseMove(object sender, MouseEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    if (isDragRectA)
                    {
                        double x1 = mainPage.FitIntoGrid(e.GetPosition(mainPage.canvasBottom).X);
                        if (x1 + rectA.ActualWidth / 2.0 < (double)rectB.GetValue(Canvas.LeftProperty))
                        {

                            this.x1 = x1;
                            AdjustLinks();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void RectA_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    isDragRectA = false;
                    rectA.ReleaseMouseCapture();
                    this.FinishSizing(e);

                    Command cmd = mainPage.MakePositBusCommand(this);
                    mainPage.SendCommandToServer(cmd);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The left handle starts a drag only when the bus is already selected.
        /// </summary>
        private void RectA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    if (this.stateSelect == SymbolSelectState.Selected)
                    {
                        isDragRectA = true;
                        mainPage.isSizingBus = true;
                        rectA.CaptureMouse();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows a horizontal-resize cursor over either handle and tells mainPage its custom cursor
        /// is no longer in use.
        /// </summary>
        private void HandleMouseEnterEnd()
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    rectA.Cursor = Cursors.SizeWE;
                    rectB.Cursor = Cursors.SizeWE;
                    mainPage.isCustomCursor = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// During a resize the pointer can slip off the small handle; returning early keeps the
        /// resize cursor until the button is released.
        /// </summary>
        private void HandleMouseLeaveEnd()
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    if (mainPage.isSizingBus)
                        return;
                    else
                    {
                        rectA.Cursor = Cursors.None;
                        rectB.Cursor = Cursors.None;
                        mainPage.ChangeToArrowCursor();
                    }
                    break;
                default:
                    break;
            }
        }

        private void RectA_MouseEnter(object sender, MouseEventArgs e)
        {
            HandleMouseEnterEnd();
        }

        private void RectA_MouseLeave(object sender, MouseEventArgs e)
        {
            HandleMouseLeaveEnd();
        }

        private void RectB_MouseEnter(object sender, MouseEventArgs e)
        {
            HandleMouseEnterEnd();
        }

        private void RectB_MouseLeave(object sender, MouseEventArgs e)
        {
            HandleMouseLeaveEnd();
        }

        /// <summary>
        /// With the Select tool, a click selects the bus and records it as the hit symbol, and a
        /// double-click then opens its properties and clears the hit. With the Line tool, the bus
        /// becomes the first endpoint of a new link.
        /// </summary>
        private void Line_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    this.stateSelect = SymbolSelectState.Selected;
                    mainPage.symbolHit = this;
                    if (e.ClickCount == 2)
                    {
                        mainPage.ShowProperty(this);
                        mainPage.ClearHit();
                    }
                    break;
                case Tools.Line:
                    mainPage.SetSymbolA(this);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// A right-click selects the bus and opens the context menu at the pointer position
        /// relative to the top canvas.
        /// </summary>
        private void Line_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (mainPage.tool)
            {
                case Tools.Select:
                    this.stateSelect = SymbolSelectState.Selected;
                    mainPage.symbolHit = this;
                    mainPage.ShowContextMenu(this, e.GetPosition(mainPage.canvasTop));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Hit test against the left handle's bounds; the comparisons are strict, so points exactly
        /// on an edge count as outside.
        /// </summary>
        private bool IsPointInEndA(Point pnt)
        {
            return pnt.X > (double)rectA.GetValue(Canvas.LeftProperty)
                && pnt.X < (double)rectA.GetValue(Canvas.LeftProperty) + rectA.ActualWidth
                && pnt.Y > (double)rectA.GetValue(Canvas.TopProperty)
                && pnt.Y < (double)rectA.GetValue(Canvas.TopProperty) + rectA.ActualHeight;
        }
        private bool IsPointInEndB(Point pnt)
        {
            return pnt.X > (double)rectB.GetValue(Canvas.LeftProperty)
                && pnt.X < (double)rectB.GetValue(Canvas.LeftProperty) + rectB.ActualWidth
                && pnt.Y > (double)rectB.GetValue(Canvas.TopProperty)
                && pnt.Y < (double)rectB.GetValue(Canvas.TopProperty) + rectB.ActualHeight;
        }
        /// <summary>
        /// True for points strictly inside the bus's stroke band. For example, y = 50 and thickness
        /// 4 give 48 &lt; Y &lt; 52, and X must lie strictly between x1 and x2, which the drag
        /// rules keep in that order.
        /// </summary>
        public bool Contains(Point pnt)
        {
            return pnt.X > x1 && pnt.X < x2 && pnt.Y > y - thickness / 2.0 && pnt.Y < y + thickness / 2.0;
        }
    }
}
