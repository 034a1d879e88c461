/*
 * Draws a link between two symbols and keeps its ends in step with them. Join stores both ends and
 * passes the link to each symbol's AddLink. OnApplyTemplate takes the main line and two border
 * lines from the template, then positions both ends, so Join must come first: with an end unset,
 * Centre dereferences null. Calling AdjustPositionA or AdjustPositionB recomputes that end through
 * PositionOn and refits both border lines beside the line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Newtonsoft.Json;

namespace NetPalp
{
    // A line joining two symbols (nodes or buses): at a node's centre, on a bus's line.
    [JsonObject(MemberSerialization.OptIn)]
    public class Link : LineSymbol
    {
        private string _nameA;
        private string _nameB;
        private Line lineBorderA = null;
        private Line lineBorderB = null;

        public Symbol symbolA = null;
        public Symbol symbolB = null;

        public Link()
        {
            this.DefaultStyleKey = typeof(Link);
            // ZIndex 1 is below Node's 3, so nodes are drawn over the link's ends.
            this.SetValue(Canvas.ZIndexProperty, 1);
        }

        [JsonProperty]
        public string nameA
        {
            // While an end is joined, the symbol's current name is reported, so a renamed symbol
            // is serialized under its new name. Unjoined, as just after deserializing, the stored
            // name is used instead. The setter never touches symbolA.
            get { return symbolA != null ? symbolA.name : _nameA; }
            set { _nameA = value; }
        }

        [JsonProperty]
        public string nameB
        {
            get { return symbolB != null ? symbolB.name : _nameB; }
            set { _nameB = value; }
        }

        public override SymbolSelectState stateSelect
        {
            get
            {
                return _stateSelect;
            }

            set
            {
                _stateSelect = value;
                // Needs the template applied first, since lineBorderA and lineBorderB are null
                // before OnApplyTemplate. Normal hides both borders, Selecting shows them light
                // grey and Selected shows them black.
                lineBorderA.Visibility = lineBorderB.Visibility = value == SymbolSelectState.Normal ? Visibility.Collapsed : Visibility.Visible;
                lineBorderA.Stroke = lineBorderB.Stroke = new SolidColorBrush(value == SymbolSelectState.Selecting ? Colors.LightGray : Colors.Black);
            }
        }

        public void Join(Symbol symbolA, Symbol symbolB)
        {
            this.symbolA = symbolA;
            this.symbolB = symbolB;
            symbolA.AddLink(this);
            symbolB.AddLink(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            line = GetTemplateChild("line") as Line;
            lineBorderA = GetTemplateChild("lineBorderA") as Line;
            lineBorderB = GetTemplateChild("lineBorderB") as Line;
            this.thickness = _thickness;
            this.color = _color;
            this.isDashed = _isDashed;
            AdjustPositionA();
            AdjustPositionB();
        }

        public void AdjustPositionA()
        {
            Point pnt = PositionOn(symbolA, symbolB);
            line.X1 = pnt.X;
            line.Y1 = pnt.Y;
            AdjustBorderLines();
        }

        public void AdjustPositionB()
        {
            Point pnt = PositionOn(symbolB, symbolA);
            line.X2 = pnt.X;
            line.Y2 = pnt.Y;
            AdjustBorderLines();
        }

        // the border lines run beside the line, outside its thickness
        public void AdjustBorderLines()
        {
            double dx = line.X2 - line.X1;
            double dy = line.Y2 - line.Y1;
            // The length is floored at 1, so ends that coincide give zero offsets instead of a
            // division by zero. Example: a line from (0,0) to (10,0) with thickness 2 gives len
            // 10, offX 0 and offY 10/10*(1+2)=3, so border A runs at y=3 and border B at y=-3.
            double len = Math.Max(Math.Sqrt(dx * dx + dy * dy), 1);
            double offX = -dy / len * (this.thickness / 2.0 + 2);
            double offY = dx / len * (this.thickness / 2.0 + 2);
            PlaceBorderLine(lineBorderA, offX, offY);
            PlaceBorderLine(lineBorderB, -offX, -offY);
        }

        private void PlaceBorderLine(Line border, double offX, double offY)
        {
            border.X1 = line.X1 + offX;
            border.Y1 = line.Y1 + offY;
            border.X2 = line.X2 + offX;
            border.Y2 = line.Y2 + offY;
        }

        // a node's centre, or the point of a bus's line nearest to the other end
        private static Point PositionOn(Symbol symbol, Symbol other)
        {
            Bus bus = symbol as Bus;
            Point pntOther = Centre(other);
            if (bus == null)
                return Centre(symbol);
            // The other end's centre x is clamped into bus.x1..bus.x2. For a bus from 100 to 200
            // at y 50, an other centre with x 250 gives (200, 50).
            return new Point(Math.Min(Math.Max(pntOther.X, bus.x1), bus.x2), bus.y);
        }

        private static Point Centre(Symbol symbol)
        {
            // Canvas.Left and Top are the top-left corner, so a 40x40 node at (100, 60) has its
            // centre at (120, 80). A bus's centre is the middle of x1..x2 at its y.
            Bus bus = symbol as Bus;
            if (bus != null)
                return new Point((bus.x1 + bus.x2) / 2.0, bus.y);
            return new Point((double)symbol.GetValue(Canvas.LeftProperty) + symbol.ActualWidth / 2.0,
                (double)symbol.GetValue(Canvas.TopProperty) + symbol.ActualHeight / 2.0);
        }
    }
}
