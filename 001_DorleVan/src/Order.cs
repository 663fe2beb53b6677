/*
 * Holds one order's ticket, type, symbol, lots, prices, stop-loss, take-profit, magic number, open
 * time, profit and comment. SymbolBase.UpdateBase files each order by OrderType, where 0 to 5
 * stand for buy, sell, buy limit, sell limit, buy stop and sell stop.
 */
namespace DorleVan
{
    public class Order
    {
        public int OrderTicket { get; set; }       
        public int OrderType { get; set; }
        public string OrderSymbol { get; set; }
        public double OrderLots { get; set; }
        public double OrderProfit { get; set; }
        public double OrderStopLoss { get; set; }
        public double OrderTakeProfit { get; set; }
        public int OrderMagicNumber { get; set; }
        public int OrderOpenTime { get; set; }
        public double OrderOpenPrice { get; set; }
        public string OrderComment { get; set; }
    }
}
