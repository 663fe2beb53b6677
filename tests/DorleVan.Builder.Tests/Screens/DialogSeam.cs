// The Builder's message dialog does not run here (WPF needs Windows): the view models' calls reach
// this dialog, which records each message and gives the answer the test set.
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }

    public enum MessageBoxImage { None, Question, Warning, Information, Error }

    public enum MessageBoxResult { None, OK, Cancel, Yes, No }
}

namespace DorleVan.Builder.Views
{
    using System.Windows;

    public static class DorleVanDialog
    {
        public static readonly List<string> Shown = new();

        /// <summary>The answer to a Yes/No question; an OK box always answers OK.</summary>
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.Yes;

        public static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            Shown.Add(message);
            return buttons == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }
}
