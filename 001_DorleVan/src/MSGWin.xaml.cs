/*
 * A draggable message window whose content comes either from RTF bytes (AddMsg) or from a
 * paragraph with an optional hyperlink (AddMsgText). Links open through the shell's default
 * handler, and the exit button only hides the window while OK closes it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Controls;

namespace DorleVan
{
    /// <summary>
    /// Interaction logic for MSGWin.xaml
    /// </summary>
    public partial class MSGWin : Window
    {
        public string Activiti = "";
        public MSGWin()
        {
            InitializeComponent();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the same instance can be shown again.
            Visibility = System.Windows.Visibility.Hidden;
        }
        private void Turn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        
        }

        public void AddMsg(byte[] B)
        {
            Stream stream = new MemoryStream(B);
            TextRange textRange = new TextRange(MSG.Document.ContentStart, MSG.Document.ContentEnd);
            // Load replaces the whole document, from ContentStart to ContentEnd, with the RTF
            // content.
            textRange.Load(stream, DataFormats.Rtf);
        }
        public void AddMsgText(string text = "", Uri url = null, bool add = false)
        {
            var doc = new FlowDocument();

            var para = new Paragraph();

            para.Inlines.Add(new Run(text));
            if (url != null)
            {
                var link = new Hyperlink(new Run(url.AbsoluteUri)) { NavigateUri = url };
                link.RequestNavigate += Hyperlink_RequestNavigate;
                para.Inlines.Add(link);
            }
            // With add false, the paragraph is used only when text is non-empty, so text "" with a
            // url clears the window and drops the link.
            if (text != "" && !add)
               doc.Blocks.Add(para);
            // With add true, the paragraph is appended to the current document even when text is
            // empty. Autorize uses one replacing call and then one appending call to show two
            // links.
            if (add == true)
            {
                MSG.Document.Blocks.Add(para);
                return;
            }
            MSG.Document = doc;


        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
