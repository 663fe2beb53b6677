/*
 * A log window that shows the latest message handed to AddLog. A 300 ms System.Timers.Timer copies
 * the pending text into textBox1 on the UI thread and clears the box once it passes 3000
 * characters. Closing only hides the window, so the instance and its timer stay alive. The Run
 * button replaces the box contents with a dump of every SymbolBase in Snifer.SBase, listing its
 * managed orders and its queued open orders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Timers;
namespace DorleVan
{
    /// <summary>
    /// Логика взаимодействия для LogWin.xaml
    /// </summary>
    public partial class LogWin : Window
    {
        #region Constructor
        public LogWin()
        {
            InitializeComponent();
            MainTitle.Text = "Log Win";
        }
        #endregion Constructor
        #region Initialize Window

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing keeps this instance usable and leaves the timer running.
            this.Visibility = Visibility.Hidden;
        }

        #endregion Initialize Window
        #region Window events
        private void Turn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
       
        #endregion Window events
        public string Activiti = "";
        public Plugins plug;
          public int TimerMS = 300;
        #region LuaMethodStuff
        public System.Timers.Timer Timer = new System.Timers.Timer();

        /// <summary>
        /// The timer starts only once the window has loaded, and TimerMS is read at this point, so
        /// changing it later does not alter the interval.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer.Elapsed += new ElapsedEventHandler(TimerEvent);
            Timer.Interval = TimerMS;
            Timer.Start();
        }


       /// <summary>
       /// Pending text shared between AddLog callers and the timer callback. An empty string means
       /// nothing new to show.
       /// </summary>
       public string loged = "";
        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the box is touched only inside
        /// Dispatcher.Invoke. That call blocks until the delegate has run at ApplicationIdle
        /// priority.
        /// </summary>
        public void TimerEvent(Object source, ElapsedEventArgs e)
        {
            ThreadStart ClDeinStartThreadAvtoLots = null;
            try
            {
                Dispatcher.Invoke(ClDeinStartThreadAvtoLots = new ThreadStart(() =>
                {
                    // This matters on ticks with no new message. For example, a 5000-character
                    // dump from Run_Click is wiped within one interval.
                    if (textBox1.Text.Length > 3000)
                    {
                        textBox1.Text = "";
                    }
                    if (loged != "")
                    {
                        // The box is replaced, not appended to. Resetting loged keeps the same
                        // message from being written again on the next tick.
                        textBox1.Text = loged;
                        loged = "";
                    }
                }), DispatcherPriority.ApplicationIdle);
            }
            catch (Exception exp)
            {
                Snifer.ErrWindow(exp.ToString(), "log", true);
            }
            Timer.Start();
        }
        #endregion LuaMethodStuff
        #region Log
        public void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
           
        }

        
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            textBox1.Text = "";
            loged = "";
        }

        /// <summary>
        /// Each call overwrites the pending text, so only the last message before a tick is shown.
        /// For example, if "A" and then "B" arrive within 300 ms, the box shows only "B".
        /// </summary>
        public void AddLog(string txt )
        {
            loged = txt;
        
        }
        #endregion Log

        private void button2_Click(object sender, RoutedEventArgs e)
        {
        }
       
        private void Run_Click(object sender, RoutedEventArgs e)
        {
            List<SymbolBase> TestSymbol = Snifer.SBase;
            string t = "";
            // For each symbol, writes a header, then the published order list with type, symbol,
            // magic number, SL and TP, then the queued OpenOrders with their parsed values.
            for (int i = 0, iCount = TestSymbol.Count; i < iCount; i++)
            {
                t = t + "База " + TestSymbol[i].Symbol + " " + TestSymbol[i].SymbolStatus + "\n";
                t = t + "  OrdersAllForManagment.Count " + TestSymbol[i].OrdersAllForManagment.Count + "\n";
                for (int j = 0; j < TestSymbol[i].OrdersAllForManagment.Count; j++)
                {
                    t = t + "       OrderType " + TestSymbol[i].OrdersAllForManagment[j].OrderType +
                    " OrderSymbol " + TestSymbol[i].OrdersAllForManagment[j].OrderSymbol +
                    " OrderMagicNumber " + TestSymbol[i].OrdersAllForManagment[j].OrderMagicNumber +
                    " StopLoss " + TestSymbol[i].OrdersAllForManagment[j].OrderStopLoss +
                    " TakeProfit " + TestSymbol[i].OrdersAllForManagment[j].OrderTakeProfit + "\n";
                }
                t = t + "  OpenOrders.Count " + TestSymbol[i].OpenOrders.Count + "\n";
                for (int j = 0; j < TestSymbol[i].OpenOrders.Count; j++)
                {
                    t = t + "       _LOT " + TestSymbol[i].OpenOrders[j]._LOT +
                    " _Range " + TestSymbol[i].OpenOrders[j]._Range +
                    " Magick " + TestSymbol[i].OpenOrders[j].Magick +
                    " symbol " + TestSymbol[i].OpenOrders[j].symbol +
                    " symbolStatus " + TestSymbol[i].OpenOrders[j].symbolStatus +
                    " Ty" + TestSymbol[i].OpenOrders[j].Ty + " \n";
                }
            }
            // The dump goes straight into the box. It stays only until a tick brings new log text
            // or finds the text longer than 3000 characters.
            textBox1.Text = t;
        }
    }
}
