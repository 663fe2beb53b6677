/*
 * Runs a per-instrument trading window, keyed by a Symbol and SymbolStatus pair that finds this
 * window's entry in the shared Snifer.SBase list through Snifer.BaseSearth. Order buttons turn the
 * text box values into a ConvertetOrder and add it to that entry's OpenOrders, and close buttons
 * add tickets to its CloseOrder list. A 60 ms DispatcherTimer copies the entry's
 * OrdersAllForManagment into Base and calls DataGridUpdate. DataGridUpdate filters Base by Symbol,
 * splits the orders by type, updates counters, button labels and the order grid, and stores the
 * per-type lists that the close buttons read. Window_Loaded fills the text boxes from the saved
 * config, and SaveAndExit writes them back before the entry is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DorleVan
{
    /// <summary>
    /// Interaction logic for DorleVan.xaml
    /// </summary>
    public partial class DorleVanWin : Window
    {
        /// <summary>
        /// Snapshot of every order for this Symbol from the last DataGridUpdate pass.
        /// CloseALL_Click reads it, so it can lag the shared list by up to one timer tick.
        /// </summary>
        private List<GridOrders> BaseALL = new List<GridOrders>();    /// полный список ордеров GridOrders
        /// <summary>
        /// Per-type snapshots, filled by DataGridUpdate from order type codes 0 to 5 (Buy, Sell,
        /// BuyLimit, SellLimit, BuyStop, SellStop). Each list backs the matching Close*_Click
        /// handler.
        /// </summary>
        private List<GridOrders> BaseBuy = new List<GridOrders>();    /// Buy
        private List<GridOrders> BaseSell = new List<GridOrders>();    /// Sell
        private List<GridOrders> BaseBuylim = new List<GridOrders>();    /// Buylim
        private List<GridOrders> BaseSelllim = new List<GridOrders>();    /// Selllim
        private List<GridOrders> BaseBuyst = new List<GridOrders>();    /// Buyst
        private List<GridOrders> BaseSellst = new List<GridOrders>();    /// Sellst
        /// <summary>
        /// Replaced on each timer tick by the list object held in the shared entry. It is a List,
        /// so this is a reference to that list and not a copy of it.
        /// </summary>
        public List<Order> Base = new List<Order>();          /// дефолтная база ордеров (в основном используется для получения данных)
        /// <summary>
        /// Totals written at the end of DataGridUpdate. AllTotall counts only market Buy and Sell
        /// orders (types 0 and 1), and each profit value is rounded to 3 decimals.
        /// </summary>
        public int AllTotall;
        public double AllProfit;
        public int BuyTotal;
        public double BuyProfit;
        public int SellTotal;
        public double SellProfit;
        /// <summary>
        /// Symbol and SymbolStatus together form the key passed to Snifer.BaseSearth in every
        /// handler. Every command and the timer refresh depend on that lookup succeeding.
        /// </summary>
        public string Symbol { get; set; }
        public string SymbolStatus { get; set; }
        public Thread ThLua;
        /// <summary>
        /// Added to the title texts in the constructor and in OCViseble_Click. It is empty at
        /// construction, so the title then ends with a trailing space.
        /// </summary>
        public string Activiti = "";
        
        public LogWin log;
        public Plugins plug;

        Thread LogT;
        /// <summary>
        /// Refresh timer, started in Window_Loaded and stopped in SaveAndExit. A DispatcherTimer
        /// raises Tick on the window's dispatcher thread.
        /// </summary>
        DispatcherTimer TT = new DispatcherTimer();
        public DorleVanWin(string symbol, string symbolStatus)
        {
            // InitializeComponent must run before the title assignments below, because MainTitle
            // and ManagerTitle are created by it.
            InitializeComponent();
            SymbolStatus = symbolStatus;
            Symbol = symbol;
            this.Title = "DorleVan " + Symbol + " " + SymbolStatus;
            MainTitle.Text = "DorleVan " + Symbol + " " + SymbolStatus + " " + Activiti;
            ManagerTitle.Text = "Order Manager " + Symbol + " " + SymbolStatus + " " + Activiti;
        }
       

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is held, which is why the state check
            // comes first.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove(); //to move the window
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            SaveAndExit();
        }
        /// <summary>
        /// Set by OCViseble_Click when the main border is collapsed. While true, DataGridUpdate
        /// rebuilds MainTitle as a coloured profit summary instead of leaving the plain title.
        /// </summary>
        public Boolean DorleVanCOllapset=false;
        public void Save()
        {
            // Copies every text box value into a Config as raw text, with no parsing or
            // validation, and hands it to ConfigSave keyed by Symbol and SymbolStatus.
            // Window_Loaded reads the same fields back through ConfigParsing, so the two field
            // lists must stay in step.
            ConfigSave sav = new ConfigSave();
            Config con = new Config();
            con.Sell_Lot = Sell_Lot.Text;
            con.Sell_TP = Sell_TP.Text;
            con.Sell_SL = Sell_SL.Text;
            
            con.Buy_Lot = Buy_Lot.Text;
            con.Buy_TP = Buy_TP.Text;
            con.Buy_SL = Buy_SL.Text;

            con.SellLimit_Lot = SellLimit_Lot.Text;
            con.SellLimit_TP = SellLimit_TP.Text;
            con.SellLimit_SL = SellLimit_SL.Text;
            con.SellLimit_Range = SellLimit_Range.Text;

            con.BuyLimit_Lot = BuyLimit_Lot.Text;
            con.BuyLimit_TP = BuyLimit_TP.Text;
            con.BuyLimit_SL = BuyLimit_SL.Text;
            con.BuyLimit_Range = BuyLimit_Range.Text;

            con.SellStop_Lot = SellStop_Lot.Text;
            con.SellStop_TP = SellStop_TP.Text;
            con.SellStop_SL = SellStop_SL.Text;
            con.SellStop_Range = SellStop_Range.Text;

            con.BuyStop_Lot = BuyStop_Lot.Text;
            con.BuyStop_TP = BuyStop_TP.Text;
            con.BuyStop_SL = BuyStop_SL.Text;
            con.BuyStop_Range = BuyStop_Range.Text;

            sav.Save(Symbol, SymbolStatus, con);
        }
        public void SaveAndExit()
        {
            // Save comes first so the text boxes are read while the window still exists. The timer
            // is stopped before the entry is removed, so no later tick can look up the entry.
            Save();
            TT.Stop();
            Close();
            // After the window closes, the shared entry is flagged (StartWinActiv false,
            // StartWinDeinit true) and then removed from Snifer.SBase. If the lookup returns -1,
            // nothing is flagged or removed.
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index > -1)
            {
                Snifer.SBase[Index].StartWinActiv = false;
                Snifer.SBase[Index].StartWinDeinit = true;

                Snifer.SBase.RemoveAt(Index);
            }
        }

        private void Turn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Called on every timer tick after DataGridUpdate. The body is empty, so the call has no
        /// effect.
        /// </summary>
        public void Pulsar()
        {
                       
        }
        public void PluginsLoad()
        {
            // Each call replaces plug with a new Plugins and rebinds dgMain to the Lua file list
            // from SearchLua. In this file it is reached only from PlugReload_Click.
            plug = new Plugins();
            List<LuaFile> lu = plug.SearchLua();
            dgMain.ItemsSource = lu;
        }
           
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // log is created here, so Loging_Click depends on the window having loaded first.
            log = new LogWin();
            ConfigParsing pars = new ConfigParsing();
            // Fills each text box from the Config parsed for this Symbol and SymbolStatus,
            // mirroring the field order in Save.
            Config con = pars.Parse(Symbol,SymbolStatus);
            Sell_Lot.Text = con.Sell_Lot;
            Sell_TP.Text = con.Sell_TP;
            Sell_SL.Text = con.Sell_SL;

            Buy_Lot.Text = con.Buy_Lot;
            Buy_TP.Text = con.Buy_TP;
            Buy_SL.Text = con.Buy_SL;

            SellLimit_Lot.Text = con.SellLimit_Lot;
            SellLimit_TP.Text = con.SellLimit_TP;
            SellLimit_SL.Text = con.SellLimit_SL;
            SellLimit_Range.Text = con.SellLimit_Range;

            BuyLimit_Lot.Text = con.BuyLimit_Lot;
            BuyLimit_TP.Text = con.BuyLimit_TP;
            BuyLimit_SL.Text = con.BuyLimit_SL;
            BuyLimit_Range.Text = con.BuyLimit_Range;

            SellStop_Lot.Text = con.SellStop_Lot;
            SellStop_TP.Text = con.SellStop_TP;
            SellStop_SL.Text = con.SellStop_SL;
            SellStop_Range.Text = con.SellStop_Range;

            BuyStop_Lot.Text = con.BuyStop_Lot;
            BuyStop_TP.Text = con.BuyStop_TP;
            BuyStop_SL.Text = con.BuyStop_SL;
            BuyStop_Range.Text = con.BuyStop_Range;
            // The speed slider is shown only when SymbolStatus is exactly "Tester". Otherwise it
            // keeps whatever visibility the XAML gives it.
            if (SymbolStatus == "Tester")
            {
                TesterSpeed.Visibility = Visibility.Visible;
            }
            TT.Tick += new EventHandler(TimerEvent);
            // TimeSpan(days, hours, minutes, seconds, milliseconds) with 60 in the last slot gives
            // a 60 ms refresh period.
            TT.Interval = new TimeSpan(0, 0, 0, 0, 60);
            TT.Start();

            // Marks the shared entry as having an active window. SaveAndExit clears the flag
            // again.
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
                if (Index != -1)
                {                    
                    Snifer.SBase[Index].StartWinActiv = true;
               }
        }
        public void TimerEvent(object sender, EventArgs e)
        {
            try
            {
                    // The tick already arrives on the dispatcher thread, so Invoke runs the lambda
                    // synchronously there. This lets DataGridUpdate touch the controls directly.
                    Dispatcher.Invoke((ThreadStart)(() => 
                {
                    int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
                    // If the entry is not found, Base keeps the list from the previous tick, and
                    // the grid is redrawn from that older data.
                    if (Index != -1)
                    {                        
                        Base = Snifer.SBase[Index].OrdersAllForManagment;
                    }
                    DataGridUpdate();
                    Pulsar();                    
                }));
             }
            catch(Exception ie)
            {
                // Any exception that escapes is reported through Snifer.ErrWindow, and the timer
                // keeps running, so a repeating error is reported again on later ticks.
                Snifer.ErrWindow(ie.ToString(), "Timer Event oc", true);
            }
        }
         
        /// в этом блоке содержатся методы обработки событий основного окна которые вызываются при нажатии кнопки или кликав по элементу мышью или клавиатуры    
        private void Sell_Click_Click(object sender, RoutedEventArgs e)
        {
            OpenOrder d1 = new OpenOrder();
            // Code 1 is a market Sell. Market orders pass "0" as the range argument, while the
            // pending-order handlers below pass their Range box.
            ConvertetOrder orderType = d1.OrderConverter(1, Sell_SL.Text, Sell_TP.Text, Sell_Lot.Text,"0");
            // The order is only queued in the shared entry's OpenOrders. Nothing is sent from this
            // window, and if the lookup fails the order is dropped without notice.
            orderType.symbol = this.Symbol; // заполняю поля что бы обработчик ордеров смог присвоить ордер нужному обработчику // 
            orderType.symbolStatus = this.SymbolStatus;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {                
                Snifer.SBase[Index].OpenOrders.Add(orderType);
            }
        }
        private void SellLimit_Click_Click(object sender, RoutedEventArgs e)
        {
            OpenOrder d1 = new OpenOrder();
            // Code 3 is SellLimit, the same code that OType and DataGridUpdate use for that order
            // type.
            ConvertetOrder orderType = d1.OrderConverter(3, SellLimit_SL.Text, SellLimit_TP.Text, SellLimit_Lot.Text, SellLimit_Range.Text);
            orderType.symbol = this.Symbol;// заполняю поля что бы обработчик ордеров смог присвоить ордер нужному обработчику // 
            orderType.symbolStatus = this.SymbolStatus;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {              
                Snifer.SBase[Index].OpenOrders.Add(orderType);
            }
        }
        private void SellStop_Click_Click(object sender, RoutedEventArgs e)
        {
            OpenOrder d1 = new OpenOrder();
            // Code 5 is SellStop. Here the index lookup comes before the symbol fields are set,
            // but both happen before the order is queued.
            ConvertetOrder orderType = d1.OrderConverter(5, SellStop_SL.Text, SellStop_TP.Text, SellStop_Lot.Text, SellStop_Range.Text);
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            orderType.symbol = this.Symbol;// заполняю поля что бы обработчик ордеров смог присвоить ордер нужному обработчику // 
            orderType.symbolStatus = this.SymbolStatus;
            if (Index != -1)
            {
                Snifer.SBase[Index].OpenOrders.Add(orderType);
            }
        }
        private void Buy_Click_Click(object sender, RoutedEventArgs e)
        {
            OpenOrder d1 = new OpenOrder();
            // Code 0 is a market Buy, with "0" as the range.
            ConvertetOrder orderType = d1.OrderConverter(0, Buy_SL.Text, Buy_TP.Text, Buy_Lot.Text,"0");
            orderType.symbol = this.Symbol;// заполняю поля что бы обработчик ордеров смог присвоить ордер нужному обработчику // 
            orderType.symbolStatus = this.SymbolStatus;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            { 
                Snifer.SBase[Index].OpenOrders.Add(orderType);
            }
        }
        private void BuyLimit_Click_Click(object sender, RoutedEventArgs e)
        {
            OpenOrder d1 = new OpenOrder();
            // Code 2 is BuyLimit.
            ConvertetOrder orderType = d1.OrderConverter(2, BuyLimit_SL.Text, BuyLimit_TP.Text, BuyLimit_Lot.Text , BuyLimit_Range.Text);
            orderType.symbol = this.Symbol; // заполняю поля что бы обработчик ордеров смог присвоить ордер нужному обработчику // 
            orderType.symbolStatus = this.SymbolStatus;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                Snifer.SBase[Index].OpenOrders.Add(orderType);
            }
        }
        private void BuyStop_Click_Click(object sender, RoutedEventArgs e)
        {
            OpenOrder d1 = new OpenOrder();
            // Code 4 is BuyStop.
            ConvertetOrder orderType = d1.OrderConverter(4, BuyStop_SL.Text, BuyStop_TP.Text, BuyStop_Lot.Text, BuyStop_Range.Text);
            orderType.symbol = this.Symbol;// заполняю поля что бы обработчик ордеров смог присвоить ордер нужному обработчику // 
            orderType.symbolStatus = this.SymbolStatus;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                Snifer.SBase[Index].OpenOrders.Add(orderType);
            }
        }
        /// <summary>
        /// The TextChanged handlers below do nothing. Values are read from the text boxes only when
        /// an order button is clicked or Save runs.
        /// </summary>
        private void Sell_SL_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void Sell_TP_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void Sell_Lot_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellLimit_SL_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellLimit_TP_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellLimit_lot_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellLimit_Range_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellStop_SL_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellStop_TP_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellStop_Lot_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void SellStop_Range_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void Buy_SL_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void Buy_TP_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void Buy_Lot_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyLimit_SL_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyLimit_TP_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyLimit_Lot_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyLimit_Range_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyStop_SL_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyStop_TP_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyStop_Lot_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void BuyStop_Range_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// Метод который соединяет базу GridOrders и DataGrid, тоесть отображает полученую базу в DataGrid
        public void DataGridUpdate()
        {
            try
            {
                // The locals below have the same names as the fields, which is why the final
                // copies and the totals use this. Until those copies, the close handlers still see
                // the previous pass's lists.
                List<Order> Base1 = Base;                          /// сохраняю дефолтную базу ордеров в локальную переменную и работаю с ней  
                List<GridOrders> BaseGrid = new List<GridOrders>();
                List<GridOrders> BaseBuy = new List<GridOrders>();
                List<GridOrders> BaseSell = new List<GridOrders>();
                List<GridOrders> BaseBuylim = new List<GridOrders>();
                List<GridOrders> BaseSelllim = new List<GridOrders>();
                List<GridOrders> BaseBuyst = new List<GridOrders>();
                List<GridOrders> BaseSellst = new List<GridOrders>();
                int AllTotal = 0;
                int BuyTotal = 0;
                int SellTotal = 0;
                double AllP = 0; double BuyP = 0; double SellP = 0;
                // Only orders whose OrderSymbol equals Symbol are kept. Orders for other symbols
                // in the shared list are skipped entirely.
                for (int i = 0; i < Base1.Count; i++)              /// в цитле перебираю дефолтную базу и отбираю ордера по текущему инструменту             
                {
                    if (Base1[i].OrderSymbol == Symbol)
                    {
                        // OType and Col turn the numeric type into a display name and a row
                        // colour. An unknown type gets "None" and white, is added to BaseGrid, and
                        // joins no per-type list.
                        GridOrders BAse = new GridOrders
                        {
                            Ticket = Base1[i].OrderTicket,
                            Symbol = Base1[i].OrderSymbol,
                            OrderType = OType(Base1[i].OrderType),
                            Profit = Base1[i].OrderProfit,
                            Price = Base1[i].OrderOpenPrice,
                            SL = Base1[i].OrderStopLoss,
                            TP = Base1[i].OrderTakeProfit,
                            Magick = Base1[i].OrderMagicNumber,
                            Comment = Base1[i].OrderComment,
                            Color = Col(Base1[i].OrderType)
                        };
                        // Buy and Sell counts and profits feed the button labels. Limit and stop
                        // orders are only collected into their lists, with no count or profit.
                        if (Base1[i].OrderType == 0)
                        {
                            BuyTotal = BuyTotal + 1; 
                            BuyP = BuyP + Base1[i].OrderProfit; 
                            BaseBuy.Add(BAse);
                        }
                        if (Base1[i].OrderType == 1)
                        {
                            SellTotal = SellTotal + 1;
                            SellP = SellP + Base1[i].OrderProfit; 
                            BaseSell.Add(BAse);
                        }
                        if (Base1[i].OrderType == 2)
                        {
                            BaseBuylim.Add(BAse);
                        }
                        if (Base1[i].OrderType == 3)
                        {
                            BaseSelllim.Add(BAse);
                        }
                        if (Base1[i].OrderType == 4)
                        {
                            BaseBuyst.Add(BAse);
                        }
                        if (Base1[i].OrderType == 5)
                        {
                            BaseSellst.Add(BAse);
                        }
                        // The All figures sum only market orders (types 0 and 1), so pending
                        // orders never affect AllTotal or AllProfit.
                        if (Base1[i].OrderType == 0 || Base1[i].OrderType == 1)
                        {
                            AllTotal = AllTotal + 1;
                            AllP = AllP + Base1[i].OrderProfit;
                        }
                        BaseGrid.Add(BAse);
                    }
                }
                AllTotall = AllTotal;
                // Worked example: two buys with profits 1.5 and -0.25 give BuyTotal 2 and
                // BuyProfit 1.25. The Buy button then shows "2xBuy" on one line and "1.25" on the
                // next.
                AllProfit = Math.Round(AllP, 3); 
                this.BuyTotal = BuyTotal;
                BuyProfit = Math.Round(BuyP, 3);
                this.SellTotal = SellTotal;
                SellProfit = Math.Round(SellP, 3);
                
                // With no open buys or sells, the buttons return to their plain captions.
                if (BuyTotal > 0)Buy_Click.Content = BuyTotal + "xBuy\n" + BuyProfit;
                else             Buy_Click.Content = "Buy"; 
                if (SellTotal > 0) Sell_Click.Content = SellTotal + "xSell\n" + SellProfit;
                else               Sell_Click.Content = "Sell"; 


                // In collapsed mode the title is rebuilt from scratch on each tick. A positive
                // profit adds the Blue element and a negative one adds the Red element, so a group
                // whose profit is exactly zero adds no segment.
                if (DorleVanCOllapset)
                {
                    // Clearing first keeps segments from piling up across ticks. The same named
                    // elements are re-added each time rather than new ones created.
                    MainTitle.Inlines.Clear();
                    Head.Text = Symbol + " " + SymbolStatus + " ";
                    MainTitle.Inlines.Add(Head);
                    if (SellProfit > 0)
                    {
                        SellBlue.Text = SellTotal + "xSell " + SellProfit + " ";
                        MainTitle.Inlines.Add(SellBlue);
                    }
                    if (SellProfit < 0)
                    {
                        SellRed.Text = SellTotal + "xSell " + SellProfit + " ";
                        MainTitle.Inlines.Add(SellRed);
                    }
                    if (BuyProfit > 0)
                    {
                        BuyBlue.Text = BuyTotal + "xBuy " + BuyProfit + " ";
                        MainTitle.Inlines.Add(BuyBlue);
                    }
                    if (BuyProfit < 0)
                    {
                        BuyRed.Text = BuyTotal + "xBuy " + BuyProfit + " ";
                        MainTitle.Inlines.Add(BuyRed);
                    }
                    if (AllProfit > 0)
                    {
                        AllBlue.Text = " All " + AllProfit + " ";
                        MainTitle.Inlines.Add(AllBlue);
                    }
                    if (AllProfit < 0)
                    {
                        AllRed.Text = " All " + AllProfit + " ";
                        MainTitle.Inlines.Add(AllRed);
                    }
                }
                /// замысел был в том что бы обновлять базу на экране, пока Manager открыт
                if (Manager.Visibility == Visibility.Visible)
                {                    
                    // The grid is updated row by row in place: existing rows are overwritten by
                    // index and missing ones appended. Example: with 2 rows shown and 4 orders,
                    // rows 0 and 1 are replaced and rows 2 and 3 are added.
                    for (int i = 0; i < BaseGrid.Count; i++)
                    {                        
                        if (i <= AccountGrid.Items.Count - 1)
                        {                            
                            AccountGrid.Items[i] = BaseGrid[i];
                        }
                        if (AccountGrid.Items.Count - 1 < i)
                        {                            
                            AccountGrid.Items.Add(BaseGrid[i]);
                        }                        
                    }
                    // Surplus rows are removed from the end backwards so the remaining indices
                    // stay valid. Example: 5 rows and 3 orders remove row 4, then row 3.
                    if (AccountGrid.Items.Count > BaseGrid.Count)
                    {
                        for (int i = AccountGrid.Items.Count - 1; i >= BaseGrid.Count; i--)
                        {
                            if (i > -1)
                            AccountGrid.Items.RemoveAt(i);
                        }
                    }
                }
                /// если ничего не произошло, то обнуляет таблицу. к примеру если истек срок ордера, в Manaer будет отображаться пустая таблица
                if (Base1.Count == 0)
                {                    
                      AccountGrid.Items.Clear();                    
                }
                // The fields now point to this pass's lists, so the close handlers act on orders
                // as of the latest tick.
                this.BaseALL = BaseGrid;
                this.BaseBuy = BaseBuy;
                this.BaseSell = BaseSell;
                this.BaseBuylim = BaseBuylim;
                this.BaseSelllim = BaseSelllim;
                this.BaseBuyst = BaseBuyst;
                this.BaseSellst = BaseSellst;
            }            
            catch (Exception e)
            {
                Snifer.ErrWindow(e.ToString(), "GridUpdate", true);
            }            
        }

        private void OrdersGrid_CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // Tag must hold a boxed int ticket for this cast. Checking a box queues that ticket
            // for closing in the shared entry's CloseOrder.
            int Tic = (int)((CheckBox)sender).Tag;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                Snifer.SBase[Index].CloseOrder.Add(Tic);
            }
        }
        /// <summary>
        /// Unchecking does nothing, so a ticket already added by checking stays queued.
        /// </summary>
        private void OrdersGrid_CheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
        }
        private void OrdersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void OrdersGridColor_LoadingRow(object sender, DataGridRowEventArgs e)
        {            
            // Each row's DataContext is the GridOrders built in DataGridUpdate, and its background
            // comes from the Color that Col assigned.
            GridOrders order = (GridOrders)e.Row.DataContext;
            SolidColorBrush c = new SolidColorBrush(order.Color);
            e.Row.Background =  c;
        }
        private void OrdersGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        private void OrdersGridRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
        private void OrdersGridBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same path as the checkbox: the button's Tag holds the row's ticket, which is added
            // to CloseOrder if the entry is found.
            int Tic = (int)((Button)sender).Tag;
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                Snifer.SBase[Index].CloseOrder.Add(Tic);
            }
        }
        /// <summary>
        /// Maps the order type codes used across this window to display names. Codes outside 0 to 5
        /// return "None".
        /// </summary>
        public string OType(int T)
        {
            if (T == 0) return "Buy";
            if (T == 1) return "Sell";
            if (T == 2) return "BuyLimit";
            if (T == 3) return "SellLimit";
            if (T == 4) return "BuyStop";
            if (T == 5) return "SellStop";
            return "None";
        }
        /// <summary>
        /// Limit and stop orders in the same direction share a colour: 2 and 4 are LightGreen, 3
        /// and 5 are Khaki. Unknown codes return White.
        /// </summary>
        public Color Col(int T)
        {
            if (T == 0)  return Colors.CornflowerBlue;
            if (T == 1)  return Colors.IndianRed; 
            if (T == 2)  return Colors.LightGreen;  
            if (T == 3)  return Colors.Khaki; 
            if (T == 4)  return Colors.LightGreen;
            if (T == 5)  return Colors.Khaki; 
            return Colors.White; 
        }

        private void Open_Control_Click(object sender, RoutedEventArgs e)
        {
            // While the Manager is collapsed, DataGridUpdate skips its row sync, so the grid
            // catches up on the first tick after it is reopened.
            if (Manager.Visibility == Visibility.Visible)
            {
                Manager.Visibility = Visibility.Collapsed;
                Open_Control.Content = ">>";
            }
            else
            {
                Manager.Visibility = Visibility.Visible;
                Open_Control.Content = "<<";
            }
        }

        private void Plugins_Click(object sender, RoutedEventArgs e)
        {
            // Only the Hidden state switches to Visible. Any other state, including Collapsed,
            // switches to Hidden.
            if (PluginsWin.Visibility == Visibility.Hidden)
            {
                PluginsWin.Visibility = Visibility.Visible;
            }
            else
            {
                PluginsWin.Visibility = Visibility.Hidden;
            }
        }

        private void StartPlug_Click(object sender, RoutedEventArgs e)
        {
              
        }

        private void StopPlug_Click(object sender, RoutedEventArgs e)
        {
 
        }

        private void dgMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        private void TesterSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to int and written to the shared entry. If the lookup
            // fails, the change is not passed on.
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
                if (Index != -1)
                {
                    Snifer.SBase[Index].TesterSpeed = (int)TesterSpeed.Value;                   
                }
        }

        private void CloseBuy_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                // Closes use the BaseBuy snapshot from the last tick, so an order opened since
                // then is not included. A second click queues the same tickets again.
                for (int i = 0; i < BaseBuy.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseBuy[i].Ticket);
                }
            }
        }

        private void CloseSell_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                for (int i = 0; i < BaseSell.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseSell[i].Ticket);
                }
            }
        }

        private void CloseSellLimit_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                // Each of these close handlers follows the same pattern, differing only in which
                // per-type snapshot list is walked.
                for (int i = 0; i < BaseSelllim.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseSelllim[i].Ticket);
                }
            }
        }

        private void CloseBuyLimit_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                for (int i = 0; i < BaseBuylim.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseBuylim[i].Ticket);
                }
            }
        }

        private void CloseSellStop_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                for (int i = 0; i < BaseSellst.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseSellst[i].Ticket);
                }
            }
        }

        private void CloseBuyStop_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                for (int i = 0; i < BaseBuyst.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseBuyst[i].Ticket);
                }
            }
        }

        private void CloseALL_Click(object sender, RoutedEventArgs e)
        {
            int Index = Snifer.BaseSearth(Symbol, SymbolStatus);
            if (Index != -1)
            {
                // BaseALL holds every order for this Symbol from the last pass, including pending
                // ones and any with an unknown type.
                for (int i = 0; i < BaseALL.Count; i++)
                {
                    Snifer.SBase[Index].CloseOrder.Add(BaseALL[i].Ticket);
                }
            }
        }



        private void Loging_Click(object sender, RoutedEventArgs e)
        {
            // Like Plugins_Click, only Hidden switches to Visible, and any other state switches to
            // Hidden.
            if (log.Visibility == Visibility.Hidden)
            {
                log.Visibility = Visibility.Visible;
            }
            else
            {
                log.Visibility = Visibility.Hidden;
            }
        }

        private void PlugReload_Click(object sender, RoutedEventArgs e)
        {
            // Rescans the Lua files and rebinds dgMain, replacing the previous list.
            PluginsLoad();
        }

        private void LuaTest_Click(object sender, RoutedEventArgs e)
        {
             
        }

        private void OCViseble_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing sets DorleVanCOllapset, so the next tick rebuilds MainTitle as a profit
            // summary. Expanding resets the plain title text at once, because DataGridUpdate does
            // not touch MainTitle when not collapsed.
            if (DorleVanBorder.Visibility == Visibility.Visible)
            {
                DorleVanBorder.Visibility = Visibility.Collapsed;
                OCViseble.Content = ">";
                MainTitle.TextAlignment = TextAlignment.Left;
                DorleVanCOllapset = true;
            }
            else
            {
                DorleVanBorder.Visibility = Visibility.Visible;
                OCViseble.Content = "<";
                MainTitle.TextAlignment = TextAlignment.Center;
                DorleVanCOllapset = false;
                MainTitle.Text = "DorleVan " + Symbol + " " + SymbolStatus + " " + Activiti;
            }
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            // Toggles only OptionsBoard between Collapsed and Visible. No other state depends on
            // it here.
            if (OptionsBoard.Visibility == Visibility.Visible)
            {
                OptionsBoard.Visibility = Visibility.Collapsed;
            }
            else
            {
                OptionsBoard.Visibility = Visibility.Visible;               
            }
        }
    }
}
