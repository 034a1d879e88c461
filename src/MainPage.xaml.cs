/*
 * Shows a network map of nodes, buses and links and keeps it in step with a server through JSON
 * commands. SendCommandToServer posts one command, and client_UploadStringCompleted applies the
 * reply, a list of commands, in order: it adds symbols to canvasBottom or passes results to
 * whichever dialog is open. The mouse handlers act by the current tool. Select selects a symbol,
 * opens its properties on a double click and a context menu on a right click. Line links two
 * symbols clicked in turn. Bus puts a new bus on the grid. Each change made here is also sent to
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;

namespace NetPalp
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Set only by rdbtnTool_Checked; every symbol and canvas mouse handler branches on it.
        /// </summary>
        public Tools tool = Tools.Select;
        public bool isSizingBus = false;
        /// <summary>
        /// True while the Line or Bus tool has set the hand cursor; ChangeToArrowCursor sets it
        /// back to false.
        /// </summary>
        public bool isCustomCursor = false;
        /// <summary>
        /// Keyed by node name. AddSymbol overwrites an entry that has the same name, and
        /// DeleteSymbol removes the entry by name.
        /// </summary>
        public Dictionary<string, Node> dicNameToNode = new Dictionary<string, Node>();
        public List<Event> events = new List<Event>();

        private Symbol _symbolHit = null;
        /// <summary>
        /// The first end of a link under the Line tool, or null when no link has been started. It
        /// is reset when the tool changes.
        /// </summary>
        private Symbol symbolA = null;
        /// <summary>
        /// The symbol the context menu was opened on. btnProperty_Click and btnDelete_Click act on
        /// it, not on symbolHit.
        /// </summary>
        private Symbol symbolMenu = null;
        private double sizeGrid = 10;
        /// <summary>
        /// Width of a bus drawn with the Bus tool, measured from its snapped left end.
        /// </summary>
        private double lenBus = 200;
        /// <summary>
        /// This dialog is created once and reused. dlgEvent and dlgRegister are replaced on each
        /// opening, so server replies reach only the latest one.
        /// </summary>
        private DlgDiscover dlgDiscover = null;
        private DlgEvent dlgEvent = null;
        private DlgRegister dlgRegister = null;

        public MainPage()
        {
            InitializeComponent();
            // The reply arrives later through client_UploadStringCompleted and builds the whole
            // map.
            SendCommandToServer(new Command("load"));
        }

        // the selected symbol; a new one leaves the old one unselected
        public Symbol symbolHit
        {
            get
            {
                return _symbolHit;
            }

            set
            {
                // The value is compared first so that selecting the same symbol again keeps it
                // Selected. The setter never marks the new symbol; callers set its stateSelect
                // themselves.
                if (_symbolHit != null && _symbolHit != value)
                    _symbolHit.stateSelect = SymbolSelectState.Normal;
                _symbolHit = value;
            }
        }

        public void SendCommandToServer(Command command)
        {
            WebClient client = new WebClient();
            client.UploadStringCompleted += new UploadStringCompletedEventHandler(client_UploadStringCompleted);
            client.UploadStringAsync(new Uri(Application.Current.Host.Source, "command"), JsonConvert.SerializeObject(command));
        }

        private void client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // a command the server did not take has no result: its error goes to the page
            if (e.Error != null)
            {
                ((App)Application.Current).ReportErrorToDOM(new ApplicationUnhandledExceptionEventArgs(e.Error, true));
                return;
            }
            // Commands are applied in the order listed. A link looks up its ends on the canvas
            // when it is applied, so they must have been added earlier, in this reply or a
            // previous one.
            foreach (Command command in JsonConvert.DeserializeObject<List<Command>>(e.Result))
            {
                switch (command.name)
                {
                    case "addNode":
                        AddSymbol(JsonConvert.DeserializeObject<Node>(command.content));
                        break;
                    case "addBus":
                        AddSymbol(JsonConvert.DeserializeObject<Bus>(command.content));
                        break;
                    case "addLink":
                        Link link = JsonConvert.DeserializeObject<Link>(command.content);
                        // FindSymbol gives null for a name that is not on the canvas yet.
                        link.Join(FindSymbol(link.nameA), FindSymbol(link.nameB));
                        AddSymbol(link);
                        break;
                    case "discoverEnd":
                        // Setting DialogResult closes the ChildWindow. This reply ends a discovery
                        // started from that dialog.
                        if (dlgDiscover != null)
                            dlgDiscover.DialogResult = true;
                        break;
                    case "events":
                        // Each page is appended after the events already held, and the open event
                        // dialog redraws from the list.
                        events.AddRange(JsonConvert.DeserializeObject<List<Event>>(command.content));
                        if (dlgEvent != null)
                            dlgEvent.ReloadEvent();
                        break;
                    case "noMoreEvent":
                        if (dlgEvent != null)
                            dlgEvent.NoMoreEvent();
                        break;
                    case "registerOK":
                        dlgRegister.RegisterOK();
                        break;
                    case "registerFail":
                        dlgRegister.RegisterFail();
                        break;
                    // Command names not listed here, including ones the server might add, are
                    // ignored.
                    default:
                        break;
                }
            }
        }

        private Symbol FindSymbol(string name)
        {
            // Linear scan of the canvas in child order. The first Symbol with a matching name
            // wins, and elements that are not a Symbol are skipped.
            foreach (FrameworkElement element in canvasBottom.Children)
            {
                Symbol symbol = element as Symbol;
                if (symbol != null && symbol.name == name)
                    return symbol;
            }
            return null;
        }

        // puts a symbol on the map; buses handle their mouse themselves
        private void AddSymbol(Symbol symbol)
        {
            // Any symbol that is not a Node is cast to LineSymbol, so another kind of Symbol would
            // throw InvalidCastException here.
            Node node = symbol as Node;
            if (node != null)
            {
                node.mainPage = this;
                dicNameToNode[node.name] = node;
            }
            else
            {
                ((LineSymbol)symbol).mainPage = this;
            }
            if (!(symbol is Bus))
            {
                symbol.MouseEnter += new MouseEventHandler(Symbol_MouseEnter);
                symbol.MouseLeave += new MouseEventHandler(Symbol_MouseLeave);
                symbol.MouseLeftButtonDown += new MouseButtonEventHandler(Symbol_MouseLeftButtonDown);
                symbol.MouseRightButtonDown += new MouseButtonEventHandler(Symbol_MouseRightButtonDown);
            }
            canvasBottom.Children.Add(symbol);
        }

        private void Symbol_MouseEnter(object sender, MouseEventArgs e)
        {
            Symbol symbol = (Symbol)sender;
            // Hover highlighting is off under the Bus tool. A symbol that is already Selected
            // keeps that state when the pointer enters or leaves.
            if (tool != Tools.Bus && symbol.stateSelect != SymbolSelectState.Selected)
                symbol.stateSelect = SymbolSelectState.Selecting;
        }

        private void Symbol_MouseLeave(object sender, MouseEventArgs e)
        {
            Symbol symbol = (Symbol)sender;
            if (symbol.stateSelect != SymbolSelectState.Selected)
                symbol.stateSelect = SymbolSelectState.Normal;
        }

        private void Symbol_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Symbol symbol = (Symbol)sender;
            switch (tool)
            {
                case Tools.Select:
                    symbol.stateSelect = SymbolSelectState.Selected;
                    symbolHit = symbol;
                    // On a double click the symbol is first selected and then deselected again
                    // once its property dialog is open.
                    if (e.ClickCount == 2)
                    {
                        ShowProperty(symbol);
                        ClearHit();
                    }
                    break;
                case Tools.Line:
                    // Only nodes and buses can be the ends of a link. Clicks on links are ignored
                    // under the Line tool.
                    if (!(symbol is Link))
                        SetSymbolA(symbol);
                    break;
                default:
                    break;
            }
        }

        private void Symbol_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Symbol symbol = (Symbol)sender;
            if (tool == Tools.Select)
            {
                symbol.stateSelect = SymbolSelectState.Selected;
                symbolHit = symbol;
                // The menu's Canvas.Left and Top are set to this point, so it is measured against
                // canvasTop rather than the canvas holding the symbols.
                ShowContextMenu(symbol, e.GetPosition(canvasTop));
            }
        }

        private void canvasBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reacts only to clicks on empty canvas. Clicks that bubble up from a symbol have
            // another OriginalSource.
            if (e.OriginalSource != canvasBottom)
                return;
            menuContext.Visibility = Visibility.Collapsed;
            Point pnt = e.GetPosition(canvasBottom);
            switch (tool)
            {
                case Tools.Select:
                    ClearHit();
                    break;
                case Tools.Bus:
                    // Example: a click at (123, 287) gives x 120, a right end at 320 (120 + 200)
                    // and y 290.
                    double x = FitIntoGrid(pnt.X);
                    Bus bus = new Bus(x, x + lenBus, FitIntoGrid(pnt.Y), 2, Colors.Black, false);
                    AddSymbol(bus);
                    Command command = new Command("addBus");
                    command.content = JsonConvert.SerializeObject(bus);
                    // The bus is shown before the server answers; the server's reply to addBus is
                    // not needed.
                    SendCommandToServer(command);
                    break;
                default:
                    break;
            }
        }

        public void ClearHit()
        {
            symbolHit = null;
        }

        public void ChangeToArrowCursor()
        {
            this.Cursor = Cursors.Arrow;
            isCustomCursor = false;
        }

        public double FitIntoGrid(double value)
        {
            // Math.Round rounds halves to even, so 123 gives 120, 125 gives 120 and 135 gives 140
            // with a grid of 10.
            return Math.Round(value / sizeGrid) * sizeGrid;
        }

        /// <summary>
        /// Only builds the command; the caller sends it.
        /// </summary>
        public Command MakePositBusCommand(Bus bus)
        {
            Command command = new Command("positBus");
            command.content = JsonConvert.SerializeObject(bus);
            return command;
        }

        // the first symbol of a link, then the second: two different symbols not linked yet make a link
        public void SetSymbolA(Symbol symbol)
        {
            // The first click only remembers and highlights the symbol; nothing is sent.
            if (symbolA == null)
            {
                symbolA = symbol;
                symbol.stateSelect = SymbolSelectState.Selected;
                return;
            }
            // A second click on the same symbol, or on a symbol already linked to the first, makes
            // no link. Clicking the same pair twice therefore gives one link.
            if (symbol != symbolA && !symbolA.IsLinkedTo(symbol))
            {
                Link link = new Link();
                link.thickness = 1;
                link.color = Colors.Black;
                link.Join(symbolA, symbol);
                AddSymbol(link);
                Command command = new Command("addLink");
                command.content = JsonConvert.SerializeObject(link);
                SendCommandToServer(command);
            }
            // After any second click the pending end is cleared, so the next click starts a new
            // link.
            symbolA.stateSelect = SymbolSelectState.Normal;
            symbolA = null;
        }

        public void ShowProperty(Symbol symbol)
        {
            menuContext.Visibility = Visibility.Collapsed;
            if (symbol is Node)
                new DlgNodeProperty((Node)symbol).Show();
            else
                new DlgLineProperty((LineSymbol)symbol).Show();
        }

        public void ShowContextMenu(Symbol symbol, Point pnt)
        {
            symbolMenu = symbol;
            // Placed at the click point; menuContext stays visible until a canvas click, a
            // property dialog or Delete collapses it.
            menuContext.SetValue(Canvas.LeftProperty, pnt.X);
            menuContext.SetValue(Canvas.TopProperty, pnt.Y);
            menuContext.Visibility = Visibility.Visible;
        }

        private void btnProperty_Click(object sender, RoutedEventArgs e)
        {
            ShowProperty(symbolMenu);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            menuContext.Visibility = Visibility.Collapsed;
            // The symbol is captured now because symbolMenu can change while the confirmation
            // dialog is open. Anything other than DialogResult true leaves the map as it is.
            Symbol symbol = symbolMenu;
            DlgConfirmDelete dlg = new DlgConfirmDelete();
            dlg.Closed += delegate
            {
                if (dlg.DialogResult == true)
                    DeleteSymbol(symbol);
            };
            dlg.Show();
        }

        // takes the symbol and its links off the map and the server
        private void DeleteSymbol(Symbol symbol)
        {
            Command command = new Command("delete");
            command.content = symbol.name;
            // The server gets the symbol's name and drops the symbol itself; removing the links is
            // left to it.
            SendCommandToServer(command);

            // The list is copied because the loop removes these links from symbol.links. A deleted
            // link is added so that it too is detached from both of its ends.
            List<Link> links = new List<Link>(symbol.links);
            if (symbol is Link)
                links.Add((Link)symbol);
            foreach (Link link in links)
            {
                link.symbolA.links.Remove(link);
                link.symbolB.links.Remove(link);
                canvasBottom.Children.Remove(link);
            }
            canvasBottom.Children.Remove(symbol);
            // Removing a name that is not in the dictionary does nothing, so this also runs for
            // buses and links.
            dicNameToNode.Remove(symbol.name);
            if (symbolHit == symbol)
                ClearHit();
        }

        private void rdbtnTool_Checked(object sender, RoutedEventArgs e)
        {
            // Any radio button other than rdbtnLine and rdbtnBus selects the Select tool.
            tool = sender == rdbtnLine ? Tools.Line : sender == rdbtnBus ? Tools.Bus : Tools.Select;
            ClearHit();
            // Changing the tool drops a link that was started and its highlight.
            if (symbolA != null)
                symbolA.stateSelect = SymbolSelectState.Normal;
            symbolA = null;
            if (tool == Tools.Select)
            {
                ChangeToArrowCursor();
            }
            else
            {
                this.Cursor = Cursors.Hand;
                isCustomCursor = true;
            }
        }

        private void btnMenu_Checked(object sender, RoutedEventArgs e)
        {
            menuTools.Visibility = Visibility.Visible;
        }

        private void btnMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            menuTools.Visibility = Visibility.Collapsed;
        }

        private void btnDiscover_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the toggle raises btnMenu_Unchecked, which hides the tool menu before the
            // dialog opens.
            btnMenu.IsChecked = false;
            if (dlgDiscover == null)
                dlgDiscover = new DlgDiscover(this);
            dlgDiscover.Show();
        }

        private void btnEvents_Click(object sender, RoutedEventArgs e)
        {
            btnMenu.IsChecked = false;
            // Only this newest dialog gets the events and noMoreEvent replies from now on.
            dlgEvent = new DlgEvent(this);
            dlgEvent.Show();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            btnMenu.IsChecked = false;
            dlgRegister = new DlgRegister(this);
            dlgRegister.Show();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            btnMenu.IsChecked = false;
            new DlgAbout().Show();
        }
    }
}
