/*
 * Holds the state for one symbol and status pair: the panel window run on its own STA thread, and
 * the current orders for that pair, split by order type. Orders arrive one call at a time through
 * UpdateBase and collect in buffer lists. Once the number received equals OrdersTotal, the buffers
 * become the ForManagment lists that readers and the count properties use, and fresh buffers start
 * the next round. OpenOrders holds converted orders, and LogWin lists both OpenOrders and the
 * published orders in its dump.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
namespace DorleVan
{
   public class SymbolBase
    {
      public void RegBase(string symbol,string symbolStatus)
        {
            Symbol = symbol;
            SymbolStatus = symbolStatus;
        }
      public string Symbol { get; set; }
      public string SymbolStatus { get; set; }
        #region Window    
      /// <summary>
      /// Starts the panel only when neither a window nor a thread exists yet, so repeated calls do
      /// not open a second panel.
      /// </summary>
      public void RunWindow()
        {
            if (Window == null && WinThread == null)
            {
                WinThread = new Thread(new ThreadStart(this.StartWin));
                // WPF windows need a single-threaded apartment.
                WinThread.SetApartmentState(ApartmentState.STA);
                WinThread.Start();
            }
        }
      public DorleVanWin Window = null;
      public Test Window1 = null;
      public Thread WinThread;
      public bool StartWinActiv = false;
      public bool StartWinDeinit = false;
        int gh;
        [STAThread]
      public void StartWin()
        {
            ThreadStart ts = new ThreadStart(() => {
                try
                {
                    if (Window == null)
                    {
                        // Set before the window is constructed, so it is already true while the
                        // constructor runs.
                        StartWinActiv = true;
                        DorleVanWin tempwindow = new DorleVanWin(Symbol, SymbolStatus);
                        // Window is assigned before ShowDialog blocks, so the open panel is
                        // reachable (PowerBoolShutDown, OrderManager) while it runs.
                        Window = tempwindow;
                        tempwindow.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                   Snifer. ErrWindow(e.ToString(), "Sn Start", true);
                }
            });
            WinThread = new Thread(ts);
            WinThread.SetApartmentState(ApartmentState.STA);
            WinThread.Start();
        }
        #endregion
        #region Orders       
        /// <summary>
        /// The number of orders expected in the current round. It must be set before that round's
        /// UpdateBase calls, because reaching it is what publishes the buffers.
        /// </summary>
        public int OrdersTotal {get;set;}       
         public List<Order> OrdersAllBuff = new List<Order>();
         public List<Order> OrdersAllForManagment = new List<Order>();
         string gg = "";
        #region Buy
        public List<Order> OrdersBuyBuff = new List<Order>();
        public List<Order> OrdersBuyForManagment = new List<Order>();
        /// <summary>
        /// Counts come from the published lists, so they reflect the last complete round and not
        /// the partly filled buffers.
        /// </summary>
        public int OrdersBuy { get { return OrdersBuyForManagment.Count; } }
        #endregion
        #region Sell
        public List<Order> OrdersSellBuff = new List<Order>();
        public List<Order> OrdersSellForManagment = new List<Order>();
        public int OrdersSell { get { return OrdersSellForManagment.Count; } }
        #endregion
        #region BuyLimit
        public List<Order> OrdersBuyLimitBuff = new List<Order>();
        public List<Order> OrdersBuyLimitForManagment = new List<Order>();
        public int OrdersBuyLimit { get { return OrdersBuyLimitForManagment.Count; } }
        #endregion
        #region SellLimit
        public List<Order> OrdersSellLimitBuff = new List<Order>();
        public List<Order> OrdersSellLimitForManagment = new List<Order>();
        public int OrdersSellLimit { get { return OrdersSellLimitForManagment.Count; } }
        #endregion
        #region BuyStop
        public List<Order> OrdersBuyStopBuff = new List<Order>();
        public List<Order> OrdersBuyStopForManagment = new List<Order>();
        public int OrdersBuyStop { get { return OrdersBuyStopForManagment.Count; } }
        #endregion
        #region SellStop
        public List<Order> OrdersSellStopBuff = new List<Order>();
        public List<Order> OrdersSellStopForManagment = new List<Order>();
        public int OrdersSellStop { get { return OrdersSellStopForManagment.Count; } }
        #endregion

        /// <summary>
        /// True while UpdateBase is running and reset when it ends.
        /// </summary>
        public bool UpdateStatus = false;
        public void UpdateBase(Order ord,int index)
        {
            UpdateStatus = true;
            try
            {
                // Only types 0 to 5 reach a per-type buffer; any other type ends up only in
                // OrdersAllBuff.
                if (ord.OrderType == 0) { OrdersBuyBuff.Add(ord); }
                if (ord.OrderType == 1) { OrdersSellBuff.Add(ord); }
                if (ord.OrderType == 2) { OrdersBuyLimitBuff.Add(ord); }
                if (ord.OrderType == 3) { OrdersSellLimitBuff.Add(ord); }
                if (ord.OrderType == 4) { OrdersBuyStopBuff.Add(ord); }
                if (ord.OrderType == 5) { OrdersSellStopBuff.Add(ord); }
                OrdersAllBuff.Add(ord);
                
                // With OrdersTotal set to 3, the first two calls only buffer, and the third makes
                // the counts equal. The lists are then handed over by reference and replaced with
                // new buffers, so the next round does not change the published lists.
                if (OrdersTotal == OrdersAllBuff.Count)
                {
                   
                    OrdersBuyForManagment = OrdersBuyBuff;
                    OrdersSellForManagment = OrdersSellBuff;
                    OrdersBuyLimitForManagment = OrdersBuyLimitBuff;
                    OrdersSellLimitForManagment = OrdersSellLimitBuff;
                    OrdersBuyStopForManagment = OrdersBuyStopBuff;
                    OrdersSellStopForManagment = OrdersSellStopBuff;
                    OrdersAllForManagment = OrdersAllBuff;
                    OrdersAllBuff = new List<Order>();
                    OrdersBuyBuff = new List<Order>();
                    OrdersSellBuff = new List<Order>();
                    OrdersBuyLimitBuff = new List<Order>();
                    OrdersSellLimitBuff = new List<Order>();
                    OrdersBuyStopBuff = new List<Order>();
                    OrdersSellStopBuff = new List<Order>();


                }
                // OrdersTotal 0 empties everything, including the order just buffered: the buffer
                // then holds 1, so the publish step above did not run.
                if (OrdersTotal == 0)
                {
                    OrdersBuyForManagment = new List<Order>();
                    OrdersSellForManagment = new List<Order>();
                    OrdersBuyLimitForManagment = new List<Order>();
                    OrdersSellLimitForManagment = new List<Order>();
                    OrdersBuyStopForManagment = new List<Order>();
                    OrdersSellStopForManagment = new List<Order>();
                    OrdersAllForManagment = new List<Order>();

                    OrdersAllBuff = new List<Order>();
                    OrdersBuyBuff = new List<Order>();
                    OrdersSellBuff = new List<Order>();
                    OrdersBuyLimitBuff = new List<Order>();
                    OrdersSellLimitBuff = new List<Order>();
                    OrdersBuyStopBuff = new List<Order>();
                    OrdersSellStopBuff = new List<Order>();
                    
                }
            }
            catch (Exception e) { }
            UpdateStatus = false;
        }
       /// <summary>
       /// Searches OrdersAllBuff, the current round's buffer, not the published list. It returns
       /// the position of the first order whose OrderTicket equals the first argument and whose
       /// symbol equals the second, or -1 if there is none. Right after a round is published the
       /// buffer is empty, so the result is -1.
       /// </summary>
       public int OrderSearth(int ty, string sy)
        {
            int c = -1;
            foreach (Order o in OrdersAllBuff)
            {
                c++;
                if (o.OrderTicket == ty && o.OrderSymbol == sy)
                {
                    return c;
                }
            }
            return -1;
        }
        #endregion Orders

        #region open
        /// <summary>
        /// Converted orders, each with its parsed SL, TP, lot, range and Ty. LogWin's dump lists
        /// them with their symbol, status and Magick.
        /// </summary>
        public List<ConvertetOrder> OpenOrders = new List<ConvertetOrder>();
       
        #endregion open

        #region close
        public List<int> CloseOrder = new List<int>();
        #endregion close
        public int TesterSpeed;
    }
}
