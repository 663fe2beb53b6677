/*
 * A WinForms form that shows the orders in Base as text lines in a list box, refreshed by a 1600
 * ms timer. The timer starts when the form loads. Each tick starts a new thread that formats one
 * line per order and hands the finished list to the list box's own thread. Dispose stops and
 * unhooks the timer before the form is released. The type name and colour lookups repeat the WPF
 * order manager's mapping, with System.Drawing colours.
 */
#region Using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
#endregion

namespace DorleVan
{
    public class Test : System.Windows.Forms.Form
    {
        #region OldCode
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox listBox1;
        public List<Order> Base = new List<Order>();


        public int TimerMS = 1600;
        public System.Timers.Timer Timer = new System.Timers.Timer();

        public Test(string symbol, string symbolStatus)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Codes 0 to 5 map to type names, and anything else gives "None".
        /// </summary>
        public String OType(int T)
        {
            if (T == 0) return "Buy";
            if (T == 1) return "Sell";
            if (T == 2) return "BuyLimit";
            if (T == 3) return "SellLimit";
            if (T == 4) return "BuyStop";
            if (T == 5) return "SellStop";
            return "None";
        }
        /// <summary>
        /// Same colour table as the WPF window: 2 and 4 share LightGreen, 3 and 5 share Khaki, and
        /// others are White.
        /// </summary>
        public System.Drawing.Color Col(int T)
        {
            if (T == 0) return System.Drawing.Color.CornflowerBlue;
            if (T == 1) return System.Drawing.Color.IndianRed;
            if (T == 2) return System.Drawing.Color.LightGreen;
            if (T == 3) return System.Drawing.Color.Khaki;
            if (T == 4) return System.Drawing.Color.LightGreen;
            if (T == 5) return System.Drawing.Color.Khaki;
            return System.Drawing.Color.White;
        }

        public void baseup()
        {
            DataGridView dataGridView1 = new DataGridView();
            try
            {
                if (dataGridView1.Columns.Count > 0)
                {
                    List<Order> b = Base;
                    if (dataGridView1.Rows.Count != b.Count + 1) dataGridView1.RowCount = b.Count + 1;

                    for (int i = 0; i < b.Count; i++)
                    {
                        String type = OType(b[i].OrderType);
                        System.Drawing.Color tcol = Col(b[i].OrderType);
                        for (int e = 0; e <= 7; e++)
                        {
                            dataGridView1.Rows[i].Cells[e].Style.BackColor = tcol;
                        }
                        dataGridView1.Rows[i].Cells[0].Value = b[i].OrderTicket;
                        dataGridView1.Rows[i].Cells[1].Value = b[i].OrderSymbol;
                        dataGridView1.Rows[i].Cells[2].Value = type;
                        dataGridView1.Rows[i].Cells[3].Value = b[i].OrderProfit;
                        dataGridView1.Rows[i].Cells[4].Value = b[i].OrderStopLoss;
                        dataGridView1.Rows[i].Cells[5].Value = b[i].OrderTakeProfit;
                        dataGridView1.Rows[i].Cells[6].Value = b[i].OrderOpenPrice;
                    }
                }
            }
            catch (Exception ex)
            {
                Snifer.ErrWindow(ex + "", "!!@", true);
            }
        }

        public void DataGridUpdate()
        {
            List<String> Comm = new List<string>();
            List<Order> b = Base;

            for (int i = 0; i < b.Count; i++)
            {
                // Fields are joined with single spaces plus a trailing one, in the current
                // culture's number format. For example, ticket 7, symbol XYZ, type 1, profit -2.5,
                // price 1.2, SL 0 and TP 0 give "7 XYZ Sell -2.5 1.2 0 0 ".
                Comm.Add(b[i].OrderTicket + " " + b[i].OrderSymbol + " " + OType(b[i].OrderType) + " " + b[i].OrderProfit + " " + b[i].OrderOpenPrice + " " + b[i].OrderStopLoss + " " + b[i].OrderTakeProfit + " ");
            }
            // From the timer's worker thread InvokeRequired is true, so the assignment is queued
            // on the UI thread without waiting. BeginInvoke needs a live handle, so a disposed or
            // not-yet-created list box skips that update.
            if (listBox1.InvokeRequired)
            {
                if (listBox1.IsDisposed || !listBox1.IsHandleCreated) return;
                // Comm is a fresh list on every call, so the list box is given a new source rather
                // than a list changed under it.
                listBox1.BeginInvoke(new Action(() => listBox1.DataSource = Comm));
            }
            else
            {
                listBox1.DataSource = Comm;
            }
        }
      
        /// <summary>
        /// Unhooking the timer stops new ticks. A worker thread already started can still reach
        /// DataGridUpdate, so that thread swallows ObjectDisposedException and
        /// InvalidOperationException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Timer.Stop();
                Timer.Elapsed -= TimerEvent;
                Timer.Dispose();
            }
            // components is disposed only when it has been assigned.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout: a single list box filling most of the client area, plus the Load
        /// handler that starts the timer.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(3, 13);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(680, 238);
            this.listBox1.TabIndex = 0;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // Test
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(687, 261);
            this.Controls.Add(this.listBox1);
            this.Name = "Test";
            this.Text = "Test";
            this.Load += new System.EventHandler(this.Test_Load);
            this.ResumeLayout(false);

        }
        #endregion

        #region Event
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
        #region TimerEvent
        public void TimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            Thread thread;
            try
            {
                // Each tick starts its own thread, and none is joined. If formatting takes longer
                // than the interval, updates from several ticks can overlap and finish out of
                // order.
                thread = new Thread(() =>
                {
                    // Builds the list here; DataGridUpdate hands the DataSource assignment to the
                    // thread that created the control.
                    try
                    {
                        DataGridUpdate();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                Snifer.ErrWindow(ex + "", "Timer test", true);
            }

            Timer.Start();
        }
        #endregion

        private void Test_Load(object sender, EventArgs e)
        {
            // Subscribing on Load means the first tick comes once the form exists. Before the
            // handle is created, DataGridUpdate returns early anyway.
            Timer.Elapsed += new ElapsedEventHandler(TimerEvent);
            Timer.Interval = TimerMS;
            Timer.Start();
        }
        #endregion

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
