/*
 * Builds the per-symbol XML settings file for each order type and writes it under the user's
 * application-data folder. SaveDefault fills a new Config with fixed starting values, writes them
 * and returns that Config, while Save writes whatever values the caller passes in. Both methods
 * follow the same steps: build the file name from symbol and symbolStatus, delete any old file,
 * write an empty DorleVanConfig root, reload it as an XmlDocument, append one child element per
 * setting and save. Every call replaces the whole file rather than editing it.
 */
using System;
using System.Xml;

namespace DorleVan
{
    /// <summary>
    /// Holds no fields, so each call works only on its arguments and the file on disk.
    /// </summary>
    public class ConfigSave
    {

        //FIRST TIME DEFAULT SAVE
        public Config SaveDefault(string symbol, string symbolStatus)
        {
            // Set File Configuration
            string symbolName = symbol + symbolStatus;

            // The Config created here is both the source of the values written below and the
            // object returned to the caller, so the file and the returned settings start out
            // identical.
            Config conf = new Config();

            // Document save path
            string CommonAppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The path is built by plain string concatenation, and the file name is appended later
            // with a further separator; for symbol "EURUSD" and status "Live" the file ends up as
            // EURUSDLive.xml in this folder.
            string SettingPath = CommonAppPath + "/SelleVo.net/DorleVan/";
            // Creating the directory first lets the delete and the writer below work on a first
            // run; CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(SettingPath);

            //Market Order
            conf.Sell_TP = "0";
            conf.Sell_SL = "0";
            // The lot default is the literal text "0,1" with a comma, written to the file
            // unchanged.
            conf.Sell_Lot = "0,1";
            conf.Buy_TP = "0";
            conf.Buy_SL = "0";
            conf.Buy_Lot = "0,1";
            // SELL LIMIT
            conf.SellLimit_TP = "0";
            conf.SellLimit_SL = "0";
            conf.SellLimit_Lot = "0,1";
            // Only the pending-order groups (limit and stop) get a Range setting; the market Sell
            // and Buy groups have only TP, SL and Lot.
            conf.SellLimit_Range = "300";

            // BUY LIMIT
            conf.BuyLimit_TP = "0";
            conf.BuyLimit_SL = "0";
            conf.BuyLimit_Lot = "0,1";
            conf.BuyLimit_Range = "300";

            // SELL STOP
            conf.SellStop_TP = "0";
            conf.SellStop_SL = "0";
            conf.SellStop_Lot = "0,1";
            conf.SellStop_Range = "300";

            // BUY STOP
            conf.BuyStop_TP = "0";
            conf.BuyStop_SL = "0";
            conf.BuyStop_Lot = "0,1";
            conf.BuyStop_Range = "300";

            // Removing the old file ensures the new document is not mixed with earlier contents;
            // File.Delete does not throw if the file is missing.
            System.IO.File.Delete(SettingPath + "\\" + symbolName + ".xml");

            // A null encoding makes XmlTextWriter write UTF-8 without an encoding attribute in the
            // declaration.
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(SettingPath + "\\" + symbolName + ".xml", null);

            // Create parent node
            writer.WriteStartDocument();
            // The root element must exist before the reload, because every setting is later
            // appended to doc.DocumentElement, which would be null on an empty document.
            writer.WriteStartElement("DorleVanConfig");
            // The root is closed at once with no children, so the file briefly holds only the
            // declaration and an empty DorleVanConfig element.
            writer.WriteEndElement();

            // Clean up
            writer.Close();

            // Load file and add new node
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Reading the just-written skeleton back gives an XmlDocument whose root can be
            // extended with CreateElement and AppendChild.
            doc.Load(SettingPath + "\\" + symbolName + ".xml");

            // Create system
            System.Xml.XmlElement serverNode;

            //MARKET SELL SELL
            serverNode = doc.CreateElement("Sell_TP");
            serverNode.InnerText = conf.Sell_TP;
            // Each setting becomes a child of the root whose element name equals the Config
            // property name, and the children appear in the file in the order of these AppendChild
            // calls.
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Sell_SL");
            serverNode.InnerText = conf.Sell_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Sell_Lot");
            serverNode.InnerText = conf.Sell_Lot;
            doc.DocumentElement.AppendChild(serverNode);

            //BUY
            serverNode = doc.CreateElement("Buy_TP");
            serverNode.InnerText = conf.Buy_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Buy_SL");
            serverNode.InnerText = conf.Buy_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Buy_Lot");
            serverNode.InnerText = conf.Buy_Lot;
            doc.DocumentElement.AppendChild(serverNode);

            //SELL LIMIT SELL
            serverNode = doc.CreateElement("SellLimit_TP");
            serverNode.InnerText = conf.SellLimit_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellLimit_SL");
            serverNode.InnerText = conf.SellLimit_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellLimit_Lot");
            serverNode.InnerText = conf.SellLimit_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            // Range follows TP, SL and Lot in each pending-order group, so every such group writes
            // four elements and each market group writes three.
            serverNode = doc.CreateElement("SellLimit_Range");
            serverNode.InnerText = conf.SellLimit_Range;
            doc.DocumentElement.AppendChild(serverNode);

            //BUY LIMIT
            serverNode = doc.CreateElement("BuyLimit_TP");
            serverNode.InnerText = conf.BuyLimit_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyLimit_SL");
            serverNode.InnerText = conf.BuyLimit_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyLimit_Lot");
            serverNode.InnerText = conf.BuyLimit_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyLimit_Range");
            serverNode.InnerText = conf.BuyLimit_Range;
            doc.DocumentElement.AppendChild(serverNode);

            //SELL STOP SELL
            serverNode = doc.CreateElement("SellStop_TP");
            serverNode.InnerText = conf.SellStop_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellStop_SL");
            serverNode.InnerText = conf.SellStop_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellStop_Lot");
            serverNode.InnerText = conf.SellStop_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellStop_Range");
            serverNode.InnerText = conf.SellStop_Range;
            doc.DocumentElement.AppendChild(serverNode);

            //BUY STOP
            serverNode = doc.CreateElement("BuyStop_TP");
            serverNode.InnerText = conf.BuyStop_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyStop_SL");
            serverNode.InnerText = conf.BuyStop_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyStop_Lot");
            serverNode.InnerText = conf.BuyStop_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyStop_Range");
            serverNode.InnerText = conf.BuyStop_Range;
            doc.DocumentElement.AppendChild(serverNode);
            // Save file
            doc.Save(SettingPath + "\\" + symbolName + ".xml");

            // The caller gets the same defaults that were written, so no reload is needed after a
            // first-time save.
            return conf;
        }


        //User Save
        public void Save(string symbol, string symbolStatus, Config conf)
        {
            // Set File Configuration
            string symbolName = symbol + symbolStatus;

            // Document save path
            string CommonAppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Uses the same folder and naming rule as SaveDefault, so a user save for a given
            // symbol and status replaces the default file made for that pair.
            string SettingPath = CommonAppPath + "/SelleVo.net/DorleVan/";
            System.IO.Directory.CreateDirectory(SettingPath);

            // The old file is deleted even though the caller's values may match it; the method
            // always rewrites from scratch.
            System.IO.File.Delete(SettingPath + "\\" + symbolName + ".xml");

            // If anything after this point throws, the file may be left holding only the empty
            // root, since the old contents are already gone.
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(SettingPath + "\\" + symbolName + ".xml", null);

            // Create parent node
            writer.WriteStartDocument();
            writer.WriteStartElement("DorleVanConfig");
            writer.WriteEndElement();

            // Clean up
            writer.Close();

            // Load file and add new node
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The same reload step as in SaveDefault; the root created just above is the parent
            // for all elements added below.
            doc.Load(SettingPath + "\\" + symbolName + ".xml");

            // Create system
            System.Xml.XmlElement serverNode;

            //MARKET SELL SELL
            serverNode = doc.CreateElement("Sell_TP");
            // Values come straight from the caller's Config; a null property gives an empty
            // element, because setting InnerText to null clears the text.
            serverNode.InnerText = conf.Sell_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Sell_SL");
            serverNode.InnerText = conf.Sell_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Sell_Lot");
            serverNode.InnerText = conf.Sell_Lot;
            doc.DocumentElement.AppendChild(serverNode);

            //BUY
            serverNode = doc.CreateElement("Buy_TP");
            serverNode.InnerText = conf.Buy_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Buy_SL");
            serverNode.InnerText = conf.Buy_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("Buy_Lot");
            serverNode.InnerText = conf.Buy_Lot;
            doc.DocumentElement.AppendChild(serverNode);

            //SELL LIMIT SELL
            serverNode = doc.CreateElement("SellLimit_TP");
            serverNode.InnerText = conf.SellLimit_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellLimit_SL");
            serverNode.InnerText = conf.SellLimit_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellLimit_Lot");
            serverNode.InnerText = conf.SellLimit_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellLimit_Range");
            serverNode.InnerText = conf.SellLimit_Range;
            doc.DocumentElement.AppendChild(serverNode);

            //BUY LIMIT
            serverNode = doc.CreateElement("BuyLimit_TP");
            serverNode.InnerText = conf.BuyLimit_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyLimit_SL");
            serverNode.InnerText = conf.BuyLimit_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyLimit_Lot");
            serverNode.InnerText = conf.BuyLimit_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyLimit_Range");
            serverNode.InnerText = conf.BuyLimit_Range;
            doc.DocumentElement.AppendChild(serverNode);

            //SELL STOP SELL
            serverNode = doc.CreateElement("SellStop_TP");
            serverNode.InnerText = conf.SellStop_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellStop_SL");
            serverNode.InnerText = conf.SellStop_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("SellStop_Lot");
            serverNode.InnerText = conf.SellStop_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            // The stop groups follow the same four-element pattern as the limit groups, keeping
            // the layout of a user save identical to the default save.
            serverNode = doc.CreateElement("SellStop_Range");
            serverNode.InnerText = conf.SellStop_Range;
            doc.DocumentElement.AppendChild(serverNode);

            //BUY STOP
            serverNode = doc.CreateElement("BuyStop_TP");
            serverNode.InnerText = conf.BuyStop_TP;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyStop_SL");
            serverNode.InnerText = conf.BuyStop_SL;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyStop_Lot");
            serverNode.InnerText = conf.BuyStop_Lot;
            doc.DocumentElement.AppendChild(serverNode);
            serverNode = doc.CreateElement("BuyStop_Range");
            serverNode.InnerText = conf.BuyStop_Range;
            // This is the last child appended; the element set and order here match SaveDefault
            // exactly.
            doc.DocumentElement.AppendChild(serverNode);
            // Save file
            doc.Save(SettingPath + "\\" + symbolName + ".xml");
        }
    }
}
