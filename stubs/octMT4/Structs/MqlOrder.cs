// Stand-in for the MetaTrader 4 terminal (octMT4): not the real library. One order as the
// terminal's order pool gives it.
using octMT4.Management.Protocol;

namespace octMT4.Structs
{
    public class MqlOrder
    {
        public int Ticket { get; set; }
        public OrderOperation Type { get; set; }
        public string Symbol { get; set; }
        public double Lots { get; set; }
        public double Profit { get; set; }
        public double StopLoss { get; set; }
        public double TakeProfit { get; set; }
        public int MagicNumber { get; set; }
        public int OpenTime { get; set; }
        public double OpenPrice { get; set; }
        public string Comment { get; set; }
    }
}
