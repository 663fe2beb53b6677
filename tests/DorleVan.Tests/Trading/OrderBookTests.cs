using System.Globalization;
using System.Linq;
using DorleVan;
using Xunit;

namespace DorleVan.Tests.Trading
{
    /// <summary>The order book that MetaTrader fills through Snifer's exports, one per symbol and status.</summary>
    public class OrderBookTests
    {
        public OrderBookTests()
        {
            Snifer.runned = true; // the login window is not opened by these tests
            Snifer.SBase.Clear();
        }

        private static void Feed(string sym, string status, int i, int ticket, int type, string orderSymbol) =>
            Snifer.OrdersBase(sym, status, i, 0, ticket, type, orderSymbol, 0.1, 5, 0, 0, 7, 0, 1.1, "c");

        [Fact]
        public void OrdersAreKeptPerSymbolAndPublishedOnlyOnUpdate()
        {
            Snifer.Initilize("EURUSD", "Live");
            Snifer.Initilize("EURUSD", "Tester");
            Snifer.Initilize("EURUSD", "Live"); // a second call adds no second book
            Assert.Equal(2, Snifer.SBase.Count);

            Feed("EURUSD", "Live", 0, 1, 0, "EURUSD");
            Feed("EURUSD", "Live", 1, 2, 3, "EURUSD");
            Feed("EURUSD", "Live", 2, 2, 3, "EURUSD"); // the same ticket twice in one pass is kept once
            Feed("EURUSD", "Tester", 0, 9, 1, "EURUSD");
            var live = Snifer.SBase[Snifer.BaseSearth("EURUSD", "Live")];
            Assert.Empty(live.OrdersAllForManagment);

            Snifer.OrdersBaseUpdate("EURUSD", "Live");
            Assert.Equal(new[] { 0, 3 }, live.OrdersAllForManagment.Select(o => o.OrderType));
            Assert.Empty(Snifer.SBase[Snifer.BaseSearth("EURUSD", "Tester")].OrdersAllForManagment);

            // A new pass (i == 0) starts a fresh buffer; the published set stays until the next update.
            Feed("EURUSD", "Live", 0, 5, 1, "EURUSD");
            Assert.Equal(2, live.OrdersAllForManagment.Count);
            Snifer.OrdersBaseUpdate("EURUSD", "Live");
            Assert.Equal(5, Assert.Single(live.OrdersAllForManagment).OrderTicket);
        }

        [Fact]
        public void PanelOrdersAndClosesReachTheExpertThroughTheExports()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US"); // a decimal-point machine: the lot reads as typed, "." or ","
            Snifer.Initilize("GBPUSD", "Live");
            var book = Snifer.SBase[Snifer.BaseSearth("GBPUSD", "Live")];

            book.OpenOrders.Add(new OpenOrder().OrderConverter(2, "100", "200", "0.5", "300"));
            book.OpenOrders.Add(new OpenOrder().OrderConverter(0, "-5", "0", "1", "0"));
            Assert.Equal(2, Snifer.OrdersOpenCount("GBPUSD", "Live"));
            Assert.Equal(0.5, Snifer.OrdersOpenLot("GBPUSD", "Live", 0));
            Assert.Equal(0.25, new OpenOrder().OrderConverter(1, "0", "0", "0,25")._LOT);
            Assert.Equal(300, Snifer.OrdersOpenRange("GBPUSD", "Live", 0));
            Assert.Equal(200, Snifer.OrdersOpenTP("GBPUSD", "Live", 0));
            // A negative S/L is refused with a message: the order keeps its type but no values.
            Assert.Equal(0, Snifer.OrdersOpenType("GBPUSD", "Live", 1));
            Assert.Equal(0.0, Snifer.OrdersOpenLot("GBPUSD", "Live", 1));
            Assert.Contains(ErrWin.Shown, m => m.Contains("S/L"));
            Snifer.OrdersOpenBaseDel("GBPUSD", "Live", 0);
            Assert.Equal(1, Snifer.OrdersOpenCount("GBPUSD", "Live"));

            book.CloseOrder.Add(41);
            Assert.Equal(1, Snifer.CloseOrderCount("GBPUSD", "Live"));
            Assert.Equal(41, Snifer.CloseOrderTicket("GBPUSD", "Live", 0));
            Snifer.CloseOrderBaseDel("GBPUSD", "Live");
            Assert.Equal(0, Snifer.CloseOrderCount("GBPUSD", "Live"));
            // An unknown symbol has no book: counts are zero and nothing throws.
            Assert.Equal(0, Snifer.OrdersOpenCount("USDJPY", "Live"));
        }

        [Fact]
        public void ClosingOneOfTwoChartsKeepsTheOtherBookAndTellsTheClosedOne()
        {
            Snifer.Initilize("EURUSD", "Live");
            Snifer.Initilize("GBPUSD", "Live");
            var eur = Snifer.SBase[Snifer.BaseSearth("EURUSD", "Live")];
            eur.Window = new DorleVanWin("EURUSD", "Live");
            eur.StartWinActiv = true; // its panel is open
            Feed("GBPUSD", "Live", 0, 3, 1, "GBPUSD");
            Snifer.OrdersBaseUpdate("GBPUSD", "Live");
            Assert.Equal(0, Snifer.PBDeInit("EURUSD", "Live"));

            Snifer.PowerBoolShutDown("EURUSD", "Live");
            Assert.Equal(1, Snifer.PBDeInit("EURUSD", "Live"));
            Assert.Equal(0, Snifer.PBDeInit("GBPUSD", "Live"));
            Assert.Equal(3, Assert.Single(Assert.Single(Snifer.SBase).OrdersAllForManagment).OrderTicket);
        }
    }
}
