// The example's MetaTrader 4 terminal: a stand-in, not MetaTrader. It keeps a terminal's orders in
// memory so that the example's expert advisor can hand them to DorleVan's exports and carry out
// the orders DorleVan queues, as the terminal would.
using System;
using System.Collections.Generic;
using octMT4.Management.Protocol;
using octMT4.Structs;

namespace MetaTraderExample
{
    public class Terminal
    {
        private int _nextTicket = 1;
        private readonly List<MqlOrder> _orders = new List<MqlOrder>();

        public IReadOnlyList<MqlOrder> Orders => _orders;

        /// <summary>Opens an order at the given price and returns its ticket.</summary>
        public int OrderSend(string symbol, OrderOperation operation, double lots, double price,
            double stopLoss, double takeProfit, string comment, int magic, int openTime)
        {
            var order = new MqlOrder
            {
                Ticket = _nextTicket++,
                Type = operation,
                Symbol = symbol,
                Lots = lots,
                OpenPrice = price,
                StopLoss = stopLoss,
                TakeProfit = takeProfit,
                Comment = comment ?? "",
                MagicNumber = magic,
                OpenTime = openTime
            };
            _orders.Add(order);
            return order.Ticket;
        }

        /// <summary>Closes (or deletes, when pending) the order with this ticket; false when there is none.</summary>
        public bool OrderClose(int ticket)
        {
            return _orders.RemoveAll(o => o.Ticket == ticket) > 0;
        }

        /// <summary>Moves the market: each market order's profit follows the price change.</summary>
        public void Quote(string symbol, double price, double pointValue)
        {
            foreach (var o in _orders)
            {
                if (o.Symbol != symbol) continue;
                if (o.Type == OrderOperation.Buy) o.Profit = (price - o.OpenPrice) * o.Lots * pointValue;
                if (o.Type == OrderOperation.Sell) o.Profit = (o.OpenPrice - price) * o.Lots * pointValue;
            }
        }
    }
}
