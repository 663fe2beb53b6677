// The desktop side that the linked MetaTrader files name does not run here (WPF and WinForms
// need Windows): the windows they open are empty shells here, except that the order panel's
// SaveAndExit takes its entry out of Snifer's list as the panel does; an error window records its
// message, and the WinForms start folder is a setting of the test.
using System;
using System.Collections.Generic;

namespace DorleVan
{
    public class Autorize
    {
        public bool? ShowDialog() => true;
    }

    public class ErrWin
    {
        public static readonly List<string> Shown = new List<string>();
        private readonly string _text;
        public ErrWin(string msg, string title, bool err) { _text = title + ": " + msg; }
        public bool? ShowDialog() { lock (Shown) Shown.Add(_text); return true; }
    }

    public class DorleVanWin
    {
        private readonly string _symbol, _status;
        public DorleVanWin(string symbol, string symbolStatus) { _symbol = symbol; _status = symbolStatus; }
        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
        public bool? ShowDialog() => true;
        public void SaveAndExit() { int i = Snifer.BaseSearth(_symbol, _status); if (i > -1) Snifer.SBase.RemoveAt(i); }
    }

    public class Test
    {
    }
}

namespace System.Windows.Threading
{
    public enum DispatcherPriority { ApplicationIdle }

    public class Dispatcher
    {
        public object Invoke(Delegate method, DispatcherPriority priority) => method.DynamicInvoke();
    }
}

namespace System.Windows.Controls
{
}

namespace System.Windows.Forms
{
    public static class Application
    {
        public static string StartupPath { get; set; } = AppContext.BaseDirectory;
    }
}
