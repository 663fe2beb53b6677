/*
 * A plain row record for the order grid. OrderManager.DataGridUpdate builds one per order, and
 * OrdersGridColor_LoadingRow paints its Color as the row background.
 */
using System.Windows.Media;

namespace DorleVan
{
    public class GridOrders
    {
        public int Ticket { get; set; }
        public string Symbol { get; set; }
        public string OrderType { get; set; }
        public double Profit { get; set; }
        public double SL { get; set; }
        public double TP { get; set; }
        public double Price { get; set; }
        public int Magick { get; set; }
        public string Comment { get; set; }
        public double Lot { get; set; }
        public Color Color { get; set; }

    }
}
