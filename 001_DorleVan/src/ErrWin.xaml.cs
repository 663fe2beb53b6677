/*
 * Shows a draggable message window with an error title and its text in a rich-text box. When Err
 * is true, the text is preceded by a line asking the user to report the problem, with a clickable
 * link that opens in the default browser. The constructor builds the content through AddMsg, whose
 * add flag chooses between appending a paragraph and replacing the whole document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DorleVan
{
    /// <summary>
    /// Логика взаимодействия для ErrWin.xaml
    /// </summary>
    public partial class ErrWin : Window
    {
        #region Constructor
        public ErrWin(string MSG, string title,bool Err = true)
        {
            InitializeComponent();
            Title = "Error " + title;
            HeadTitle.Text = "Error " + title;
            // An empty document is set first so that, when Err is false, the first AddMsg call
            // with add set to true has a document to append to.
            FlowDocument document = new FlowDocument();
            Msg.Document = document;
            if (Err)
            {
                // This call has add set to false, so it replaces the document, which makes the
                // link line the first paragraph.
                AddMsg("Сообщите разработчикам о проблеме по ссылке: ", new Uri("http://sellevo.net/forum/index"), false, 15);
                // Empty text with add set to true still appends a paragraph, which gives a blank
                // spacer line.
                AddMsg("", null, true, 12);
            }
            AddMsg(title + ":", null, true, 12);
            AddMsg(MSG, null, true, 12);
        }
        #endregion Constructor
        #region Initialize Window

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the URL in its default handler. Marking the
            // event handled stops further routing of the navigation request.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        public void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion Initialize Window
        #region Window Method
        /// <summary>
        /// With add set to false and empty text, the box is cleared, because the paragraph only
        /// goes into the new document when the text is non-empty.
        /// </summary>
        public void AddMsg(string text = "", Uri url = null, bool add = false, int size = 12)
        {
            FlowDocument document = new FlowDocument();
            System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
            paragraph.Inlines.Add(new Run(text) { FontSize = size });
            Hyperlink hyperlik;
            if (url != null)
            { 
                hyperlik = new Hyperlink(new Run(url.AbsoluteUri));
                hyperlik.NavigateUri = url;
                hyperlik.FontSize = size;
                hyperlik.RequestNavigate += Hyperlink_RequestNavigate;
                paragraph.Inlines.Add(hyperlik);
            }
            if (text != "")
            {
                document.Blocks.Add(paragraph);
            }
            // Appending ignores the text check, so an empty paragraph is still added.
            if (add)
            {
                Msg.Document.Blocks.Add(paragraph);
            }
            else
            {
                Msg.Document = document;
            }
        }       
        #endregion Window Method
        #region Window events
        private void Turn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }     

       
        #endregion Window events

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
