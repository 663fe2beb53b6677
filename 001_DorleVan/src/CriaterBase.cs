using System;
using System.Timers;

namespace DorleVan
{
    public class CriaterBase
    {
        public bool TimerStartFlag;

        /// <summary>
        /// Replaces the timer with a fresh one ticking every 1000 ms; the old timer is only
        /// stopped, and its handler stays attached.
        /// </summary>
        public void TimerStart()
        {
            timer.Stop();
            TimerStartFlag = true;

            timer = new System.Timers.Timer();
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timerTick);
            timer.Interval = 1000; 
            timer.Start();
        }

        public void timerTick(object sender, System.EventArgs e)
        {
            // Count is read once, so symbols added during the loop wait for the next tick.
            int symbolCounter = Snifer.SBase.Count;

            for (int i = 0; i < symbolCounter; i++)
            {
                if (Snifer.SBase[i].Window == null)
                {
                    // A WPF window needs an STA thread, so it is made on one, as Snifer.StartWin does.
                    // Join blocks this tick until the window closes, so the symbols after it wait too.
                    System.Threading.Thread windowThread = new System.Threading.Thread(() =>
                    {
                        Snifer.SBase[i].Window = new DorleVanWin(Snifer.SBase[i].Symbol, Snifer.SBase[i].SymbolStatus);
                        Snifer.SBase[i].Window.ShowDialog();
                    });
                    windowThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    windowThread.Start();
                    windowThread.Join();
                }
            }
            // Cleared only after every missing window has been opened and closed.
            TimerStartFlag = false;
        }

        public Timer timer = new Timer();
    }
   
}
