// Stand-in for the MetaTrader 4 terminal (octMT4): not the real library. The terminal's order
// type codes, the 0 to 5 that DorleVan's order panel sorts on.
namespace octMT4.Management.Protocol
{
    public enum OrderOperation
    {
        Buy = 0,
        Sell = 1,
        BuyLimit = 2,
        SellLimit = 3,
        BuyStop = 4,
        SellStop = 5
    }
}
