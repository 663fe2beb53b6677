/*
 * A borderless, draggable WPF window that lists the open orders for one symbol and status pair. A
 * 300 ms timer on a pool thread marshals each tick onto the UI thread. That tick looks up the pair
 * in Snifer.SBase and copies the entry's order list into Base. DataGridUpdate then rebuilds the
 * grid rows in place. Row colours and type names come from the OType and Col lookups by order type
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Timers;

namespace DorleVan
{
    public partial class OrderManager : System.Windows.Window
    {
        #region oldCode
        private String Symbol { get; set; }
        private String SymbolStatus { get; set; }
        /// <summary>
        /// Replaced on each qualifying tick by the SBase entry's own list reference, not a copy.
        /// </summary>
        public List<Order> Base = new List<Order>();
        public String Activiti = "";

        public int TimerMS = 300;
        public System.Timers.Timer Timer = new System.Timers.Timer();

        public OrderManager(String symbol, String symbolStatus)
        {
            InitializeComponent();

            SymbolStatus = symbolStatus;
            Symbol = symbol;

            this.Title = "Order Manager " + Symbol + " " + SymbolStatus;
            // Activiti is still empty here, so the heading ends in a trailing space after the
            // status.
            this.MainTitle.Text = "Order Manager " + Symbol + " " + SymbolStatus + " " + Activiti;
        }
        #endregion

        #region OldEvent
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check guards it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the window object and its running timer alive, so ticks continue while
            // it is hidden.
            this.Hide();
        }
        private void Turn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer is subscribed on Loaded, so ticks begin only once the grid exists.
            Timer.Elapsed += new ElapsedEventHandler(TimerEvent);
            Timer.Interval = TimerMS;
            Timer.Start();
        }

        public void TimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            ThreadStart start = null;
            try
            {
                // Elapsed runs on a thread-pool thread, so the body is sent to the window's
                // dispatcher. Invoke waits for it at ApplicationIdle priority, and exceptions
                // thrown inside reach the catch below.
                base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, start = () =>
                {
                    // A return of -1 means the pair is not in SBase. Rows refresh only while that
                    // entry's Window is active and its UpdateStatus is false.
                    int symbolCounter = Snifer.BaseSearth(Symbol, SymbolStatus);
                    if ((symbolCounter != -1) && (Snifer.SBase[symbolCounter].Window.IsActive) && (!Snifer.SBase[symbolCounter].UpdateStatus))
                    {
                        Base = Snifer.SBase[symbolCounter].OrdersAllForManagment;
                        DataGridUpdate();
                    }
                }
                );
            }
            catch (System.Exception ex)
            {
                Snifer.ErrWindow(ex + "", "om", true);
            }

            Timer.Start();
        }
        public void DataGridUpdate()
        {
            try
            {
                // n is the current row count. Existing rows are overwritten, missing ones appended
                // and surplus ones dropped. For example, with 5 rows and 3 orders, rows 0 to 2 are
                // replaced and rows 4 then 3 are removed. With 2 rows and 4 orders, rows 0 and 1
                // are replaced and rows 2 and 3 are added.
                int n = AccountGrid.Items.Count;

                List<Order> b = Base;
                List<int> Comm = new List<int>();

                for (int i = 0; i < b.Count; i++)
                {
                    string type = OType(b[i].OrderType);
                    Color col = Col(b[i].OrderType);

                    GridOrders go = new GridOrders
                    {
                        Ticket = b[i].OrderTicket,
                        Symbol = b[i].OrderSymbol,
                        OrderType = type,
                        Profit = b[i].OrderProfit,
                        Price = b[i].OrderOpenPrice,
                        SL = b[i].OrderStopLoss,
                        TP = b[i].OrderTakeProfit,
                        Magick = b[i].OrderMagicNumber,
                        Comment = b[i].OrderComment,
                        Color = col,
                    };

                    // Exactly one of these two lines applies for each i: replace when the row
                    // exists, append when it does not.
                    if (i <= n - 1) AccountGrid.Items[i] = go;
                    if (n - 1 < i) AccountGrid.Items.Add(go);
                }
                if (n > b.Count)
                {
                    // Removing from the highest index down keeps the lower indices from shifting
                    // during the loop.
                    for (int i = n - 1; i >= b.Count; i--)
                    {
                        AccountGrid.Items.RemoveAt(i);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Snifer.ErrWindow(ex + "", "om GridUpdate", true);
            }
        }

        /// <summary>
        /// Maps codes 0 to 5 to type names. Any other code, negative ones included, gives "None".
        /// </summary>
        public String OType(int T)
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
        /// Limit and Stop orders of the same side share a colour: 2 and 4 are LightGreen, and 3 and
        /// 5 are Khaki. Unknown codes are White.
        /// </summary>
        public Color Col(int T)
        {
            if (T == 0) return Colors.CornflowerBlue;
            if (T == 1) return Colors.IndianRed;
            if (T == 2) return Colors.LightGreen;
            if (T == 3) return Colors.Khaki;
            if (T == 4) return Colors.LightGreen;
            if (T == 5) return Colors.Khaki;
            return Colors.White;
        }

        #endregion

        #region NewEvent
        private void OrdersGrid_CheckBoxChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Object Prognoz = ((System.Windows.Controls.CheckBox)sender).Tag;
            // Shows the check box's Tag through the error window as a message.
            Snifer.ErrWindow(Prognoz + "", "G CheckBox", true);
        }
        private void OrdersGrid_CheckBoxUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OrdersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        private void OrdersGridColor_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // The row's DataContext is the GridOrders item DataGridUpdate put into Items. The cast
            // throws if any other type is placed there.
            GridOrders go = (GridOrders)e.Row.DataContext;

            // A new brush is made each time a row loads, so rows that WPF reuses are recoloured
            // from their current item.
            SolidColorBrush tmp = new SolidColorBrush(go.Color);
            e.Row.Background = tmp;
        }

        private void OrdersGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        private void OrdersGridRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void OrdersGridBtn_Click(object sender, RoutedEventArgs e)
        {
            // Shows the clicked button's Tag through the error window.
            Object Prognoz = ((System.Windows.Controls.Button)sender).Tag;
            Snifer.ErrWindow(Prognoz + "", "GridBt", true);
        }
        #endregion


    }
}
