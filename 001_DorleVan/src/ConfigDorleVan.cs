/*
 * Loads the trading settings for one symbol and status pair from an XML file in the user's
 * application-data folder into a Config whose values are all kept as text. There is one TP, SL and
 * lot per order kind, plus a range for the limit and stop kinds. When the file is absent, or
 * reading any part of it throws, Parse returns what ConfigSave.SaveDefault gives for the same pair
 * instead of a partly filled Config.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
namespace DorleVan
{
    public class ConfigParsing
    {
        public Config Parse(string symbol, string symbolStatus)
        {
            Config config = new Config();
            try
            {
                // The file name is the two arguments joined with no separator, so symbol "EURUSD"
                // with status "1" reads "EURUSD1.xml".
                string GetCfg = symbol + symbolStatus;
                string userPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string MyFolder = userPath + "/SelleVo.net/DorleVan/";
                // Creates the folder on first run and does nothing when it already exists.
                Directory.CreateDirectory(MyFolder);
                if (File.Exists(MyFolder + "\\" + GetCfg + ".xml"))
                {
                    XDocument load = XDocument.Load(MyFolder + "\\" + GetCfg + ".xml");
                    // Every element must be present. Element returns null for a missing name, so
                    // .Value throws a NullReferenceException, and the catch below turns that into
                    // the default config.
                    config.Sell_TP = load.Element("DorleVanConfig").Element("Sell_TP").Value;
                    config.Sell_SL = load.Element("DorleVanConfig").Element("Sell_SL").Value;
                    config.Sell_Lot = load.Element("DorleVanConfig").Element("Sell_Lot").Value;
                    config.Buy_TP = load.Element("DorleVanConfig").Element("Buy_TP").Value;
                    config.Buy_SL = load.Element("DorleVanConfig").Element("Buy_SL").Value;
                    config.Buy_Lot = load.Element("DorleVanConfig").Element("Buy_Lot").Value;
                    config.SellLimit_TP = load.Element("DorleVanConfig").Element("SellLimit_TP").Value;
                    config.SellLimit_SL = load.Element("DorleVanConfig").Element("SellLimit_SL").Value;
                    config.SellLimit_Lot = load.Element("DorleVanConfig").Element("SellLimit_Lot").Value;
                    config.SellLimit_Range = load.Element("DorleVanConfig").Element("SellLimit_Range").Value;
                    config.BuyLimit_TP = load.Element("DorleVanConfig").Element("BuyLimit_TP").Value;
                    config.BuyLimit_SL = load.Element("DorleVanConfig").Element("BuyLimit_SL").Value;
                    config.BuyLimit_Lot = load.Element("DorleVanConfig").Element("BuyLimit_Lot").Value;
                    config.BuyLimit_Range = load.Element("DorleVanConfig").Element("BuyLimit_Range").Value;

                    config.SellStop_TP = load.Element("DorleVanConfig").Element("SellStop_TP").Value;
                    config.SellStop_SL = load.Element("DorleVanConfig").Element("SellStop_SL").Value;
                    config.SellStop_Lot = load.Element("DorleVanConfig").Element("SellStop_Lot").Value;
                    config.SellStop_Range = load.Element("DorleVanConfig").Element("SellStop_Range").Value;
                    config.BuyStop_TP = load.Element("DorleVanConfig").Element("BuyStop_TP").Value;
                    config.BuyStop_SL = load.Element("DorleVanConfig").Element("BuyStop_SL").Value;
                    config.BuyStop_Lot = load.Element("DorleVanConfig").Element("BuyStop_Lot").Value;
                    config.BuyStop_Range = load.Element("DorleVanConfig").Element("BuyStop_Range").Value;
                }
                else
                {
                    // A missing file is not an error: the defaults from SaveDefault are returned
                    // directly and no error window is shown.
                    ConfigSave ns = new ConfigSave();
                    return ns.SaveDefault(symbol, symbolStatus);
                }
                
            }
            catch (Exception e)
            {
                // The error is shown first and then the same default path is taken, so a damaged
                // file still yields a config.
                Snifer. ErrWindow(e.ToString(), "Config Parsing", true);
                ConfigSave ns = new ConfigSave();
                return ns.SaveDefault(symbol, symbolStatus);
            }
            return config;
        }
        
    }
    /// <summary>
    /// Plain holder for the settings text. Parse fills the 22 trading fields but leaves Symbol and
    /// SymbolStatus as a new Config has them.
    /// </summary>
    public class Config
    {
        public string Symbol { get; set; }
        public string SymbolStatus { get; set; }
        public string Sell_SL { get; set; }
        public string Sell_TP { get; set; }
        public string Sell_Lot { get; set; }
        public string SellLimit_SL { get; set; }
        public string SellLimit_TP { get; set; }
        public string SellLimit_Lot { get; set; }
        /// <summary>
        /// Only the limit and stop kinds carry a Range; market Buy and Sell have just SL, TP and
        /// lot.
        /// </summary>
        public string SellLimit_Range { get; set; }
        public string SellStop_SL { get; set; }
        public string SellStop_TP { get; set; }
        public string SellStop_Lot { get; set; }
        public string SellStop_Range { get; set; }

        public string Buy_SL { get; set; }
        public string Buy_TP { get; set; }
        public string Buy_Lot { get; set; }
        public string BuyLimit_SL { get; set; }
        public string BuyLimit_TP { get; set; }
        public string BuyLimit_Lot { get; set; }
        public string BuyLimit_Range { get; set; }
        public string BuyStop_SL { get; set; }
        public string BuyStop_TP { get; set; }
        public string BuyStop_Lot { get; set; }
        public string BuyStop_Range { get; set; }
    }
    
}
