/*
 * Keeps a static registry of SymbolBase entries keyed by a Symbol and SymbolStatus pair. The
 * exported methods find their entry through BaseSearth and then read or change it. Initilize
 * registers a pair and opens the authorization window on its own STA thread, and that window's
 * timer later starts each entry's panel. Orders arrive one per call into a buffer that
 * OrdersBaseUpdate publishes, while the open- and closed-order queues are read by index and then
 * deleted. PowerBoolShutDown runs the entry's SaveAndExit on that window's thread.
 */
using octMT4;
using octMT4.Management.Protocol;
using octMT4.Structs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DorleVan
{
    public class Snifer
    {
        private static ThreadStart d;
        public static CriaterBase c = new CriaterBase();
        /// <summary>
        /// Entries are kept in registration order; an index from BaseSearth stays valid only until
        /// an entry is removed.
        /// </summary>
        public static List<SymbolBase> SBase = new List<SymbolBase>();
        /// <summary>
        /// StartWin sets this flag, and the authorization window clears it on exit, closing and
        /// close, so StartWin opens a new window only after the previous one is gone.
        /// </summary>
        public static bool runned = false;

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void Initilize(string Symbol, string SymbolStatus)
        {
            try
            {
                // A pair that is already present is not added twice, but StartWin is still called.
                // Any exception is swallowed, so the caller never sees a failure.
                int BS = BaseSearth(Symbol, SymbolStatus);
                if (BS == -1)
                {
                    SymbolBase B = new SymbolBase();
                    B.RegBase(Symbol, SymbolStatus);
                    SBase.Add(B);
                }
                StartWin();
            }
            catch (Exception)
            {

            }
        }

        public static int BaseSearth(string Symbol, string SymbolStatus)
        {
            // A linear scan that returns the first index where both strings match exactly
            // (case-sensitive), or -1.
            for (int i = 0; i < SBase.Count; i++)
            {
                if (SBase[i].Symbol == Symbol && SBase[i].SymbolStatus == SymbolStatus)
                {
                    return i;
                }
            }
            return -1;
        }

        public static void StartWin()
        {
            if (!runned)
            {
                runned = true;
                // ShowDialog runs its own message loop and blocks this thread until the window
                // closes. WPF windows need the STA apartment, which must be set before Start.
                ThreadStart winWPF = (ThreadStart)delegate
                {
                    Autorize Startwin = new Autorize();
                    Startwin.ShowDialog();
                };
                Thread loaderApp = new Thread(winWPF);
                loaderApp.SetApartmentState(ApartmentState.STA);
                loaderApp.Start();
            }
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void Pulse(string Symbol, string SymbolStatus)
        {

        }

        public static List<Order> OBaseBuff = new List<Order>();
        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void OrdersBase(
            string Symbol,
            string SymbolStatus,
            int i,
            int ordersTotal,
            int orderTicket,
            int orderType,
            string orderSymbol,
            double orderLots,
            double orderProfit,
            double orderStopLoss,
            double orderTakeProfit,
            int orderMagicNumber,
            int orderOpenTime,
            double orderOpenPrice,
            string orderComment)
        {
            try
            {
                Order order = new Order
                {
                    OrderTicket = orderTicket,
                    OrderType = orderType,
                    OrderSymbol = orderSymbol,
                    OrderLots = orderLots,
                    OrderProfit = orderProfit,
                    OrderStopLoss = orderStopLoss,
                    OrderTakeProfit = orderTakeProfit,
                    OrderMagicNumber = orderMagicNumber,
                    OrderOpenTime = orderOpenTime,
                    OrderOpenPrice = orderOpenPrice,
                    OrderComment = orderComment
                };
                int BS = BaseSearth(Symbol, SymbolStatus);
                if (BS != -1)
                    if (SBase.Count > BS && SBase[BS].Symbol == Symbol && SBase[BS].SymbolStatus == SymbolStatus)
                    {
                        // i is the caller's loop position: i == 0 starts a fresh buffer, so each
                        // full pass rebuilds the list rather than growing it.
                        if (i == 0)
                            SBase[BS].OrdersAllBuff = new List<Order>();
                        // Orders with an empty symbol, and orders that OrderSearth reports as
                        // present (not -1), are skipped. Calls for an unregistered pair do
                        // nothing.
                        if (orderSymbol != "" && SBase[BS].OrderSearth(orderTicket, orderSymbol) == -1)
                            SBase[BS].OrdersAllBuff.Add(order);
                    }
            }
            catch (Exception E)
            {
                // ErrWindow is modal, so the calling thread waits until the user dismisses it.
                ErrWindow(E.ToString(), "Orders Base", true);
            }

        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void OrdersBaseUpdate(string Symbol, string SymbolStatus)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            // Publishes the buffer list itself, not a copy. The next pass with i == 0 assigns a
            // new buffer, so the published list keeps the finished pass.
            if (BS != -1 && SBase.Count > BS && SBase[BS].Symbol == Symbol && SBase[BS].SymbolStatus == SymbolStatus)
                SBase[BS].OrdersAllForManagment = SBase[BS].OrdersAllBuff;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void BarsBase(string Symbol, string SymbolStatus)
        {
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void IMaBase(string Symbol, string SymbolStatus)
        {
        }

        #region Управление MQL Базой Открытых ордеров
        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int OrdersOpenCount(string Symbol, string SymbolStatus)
        {
            // An unknown pair yields the empty list, so the count is 0.
            List<ConvertetOrder> RES = new List<ConvertetOrder>();
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                RES = SBase[BS].OpenOrders;
            return RES.Count;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static double OrdersOpenLot(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            // i is not range-checked here or in the other open-order getters, except
            // OrdersOpenMagickNumber, so callers must keep 0 <= i < OrdersOpenCount. An unknown
            // pair returns 0, which looks the same as a real zero.
            if (BS > -1)
                return SBase[BS].OpenOrders[i]._LOT;
            return 0.0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int OrdersOpenSL(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                return SBase[BS].OpenOrders[i]._SL;
            return 0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int OrdersOpenTP(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                return SBase[BS].OpenOrders[i]._TP;
            return 0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int OrdersOpenType(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                return SBase[BS].OpenOrders[i].Ty;
            return 0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static string OrdersOpenComment(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                return SBase[BS].OpenOrders[i].Comment;
            return "";
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int OrdersOpenMagickNumber(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                if (SBase[BS].OpenOrders.Count > i)
                    return SBase[BS].OpenOrders[i].Magick;
            return 0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int OrdersOpenRange(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                return SBase[BS].OpenOrders[i]._Range;
            return 0;
        }


        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void OrdersOpenBaseDel(string Symbol, string SymbolStatus, int i)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                if (SBase[BS].OpenOrders.Count > i)
                    SBase[BS].OpenOrders.RemoveAt(i);
        }
        #endregion 


        #region Управление MQL Базой Закрытых ордеров
        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int CloseOrderCount(string Symbol, string SymbolStatus)
        {
            List<int> RES = new List<int>();
            int BS = BaseSearth(Symbol, SymbolStatus);
            // Closed orders are a list of tickets. The caller reads the count and each ticket,
            // then clears the whole list with CloseOrderBaseDel.
            if (BS > -1)
                RES = SBase[BS].CloseOrder;
            return RES.Count;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int CloseOrderTicket(string Symbol, string SymbolStatus, int i)
        {
            // Returns -1 for an unknown pair; i itself is not range-checked.
            int RES = -1;
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                RES = SBase[BS].CloseOrder[i];
            return RES;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void CloseOrderBaseDel(string Symbol, string SymbolStatus)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
                SBase[BS].CloseOrder.Clear();
        }
        #endregion

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int TestSpeed(string Symbol, string SymbolStatus)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
            {
                return SBase[BS].TesterSpeed;
            }
            return 0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int PBDeInit(string Symbol, string SymbolStatus)
        {
            int BS = BaseSearth(Symbol, SymbolStatus);
            // Returns 1 when the entry's StartWinDeinit is set, and 0 while the entry exists
            // without it.
            if (BS > -1)
            {
                if (SBase[BS].StartWinDeinit)
                {
                    return 1;
                }
            }
            // The panel's SaveAndExit removes its entry: a symbol with no entry has been closed.
            return BS == -1 ? 1 : 0;
        }

        [System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void PowerBoolShutDown(string Symbol, string SymbolStatus)
        {
            ThreadStart shutDown = null;
            int BS = BaseSearth(Symbol, SymbolStatus);
            if (BS > -1)
            {
                if (SBase.Count > BS)
                {
                    // Only an entry whose window is active gets shut down; otherwise the call does
                    // nothing.
                    if (SBase[BS].StartWinActiv)
                    {
                        Dispatcher disp = SBase[BS].Window.Dispatcher;
                        if (shutDown == null)
                            shutDown = delegate
                            {
                                SBase[BS].Window.SaveAndExit();
                            };
                        // Invoke is synchronous, so the caller blocks until SaveAndExit has run on
                        // the window's thread at ApplicationIdle priority. The delegate reads
                        // SBase[BS] when it runs, not when it is created.
                        disp.Invoke(shutDown, DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        public static void ErrWindow(string MSG,string Title, bool err = true)
        {
            // ShowDialog blocks the calling thread until the error window is closed.
            ErrWin errwin = new ErrWin(MSG, Title,err);
            errwin.ShowDialog();
        }
    }
}
