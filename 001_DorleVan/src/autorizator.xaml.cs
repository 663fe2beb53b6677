/*
 * Handles login for the service. On load it restores the saved login and password and builds a
 * hardware code from the system drive's volume serial. Autoriz_OK opens a basic-HTTP WCF channel
 * to ServiceAddress plus Service.svc and logs in with that code. On success it starts a 3-second
 * timer that opens pending panels and pings the service. It then checks for a newer version and a
 * server message, and it saves the credentials whatever the outcome; closing the window clears
 * Snifer.runned.
 */
using DorleVan.AutorizeServices;
using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace DorleVan
{
    public partial class Autorize : Window
    {
        /// <summary>
        /// Stays empty if Hard_Dvice fails, and the empty value is then sent to the service.
        /// </summary>
        public string Hard_CODE = "";
        /// <summary>
        /// This prefix is 13 characters long, and Gencode1 and Gencode2 drop exactly these
        /// characters with Substring(13).
        /// </summary>
        public static string bild = "PBS - V001 - ";

        public bool procesed = false;
        DispatcherTimer TT = new DispatcherTimer();
        public bool auto_procesed = true;
        /// <summary>
        /// Kept in fields so TimerEvent can ping over the channel that Autoriz_OK creates before it
        /// starts the timer.
        /// </summary>
        private ChannelFactory<IService> factory = null;
        private IService service = null;

        public int LoaderSpawn = 0;
        public Autorize()
        {
            InitializeComponent();

            var doc = new FlowDocument();
            Msg.Document = doc;
        }

        public void Hard_Dvice()
        {
            try
            {
                // The first character of the system folder path is the drive letter: for
                // C:\Windows\system32, the WMI query targets deviceid "C:".
                string drive = Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 1);
                ManagementObject disk =
                new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\"");
                disk.Get();
                string volumeSerial = disk["VolumeSerialNumber"].ToString();
                // Crypt writes its result into AutorizeSystems.Hard_CODE, and the next line
                // replaces it with the plain prefixed serial.
                AutorizeSystems.Crypt(volumeSerial.ToString());
                AutorizeSystems.Hard_CODE = bild + volumeSerial;
                Hard_CODE = bild + volumeSerial;
            }
            catch (Exception)
            {
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Load_Sittings()
        {
            Login.Text = DorleVan.Properties.Settings.Default.Login;
            Password.Password = DorleVan.Properties.Settings.Default.Password;
        }

        private static void MainWin()
        {
        }

        public void Exit_Click(object sender, RoutedEventArgs e)
        {
            Snifer.runned = false;
            Close();
        }
        private void Autoriz_Click(object sender, RoutedEventArgs e)
        {
            Autoriz_OK();
        }
        private void Autoriz_OK()
        {
            string HTTP = DorleVan.Properties.Settings.Default.ServiceAddress;
            try
            {
                Uri address = new Uri(HTTP + "Service.svc");
                EndpointAddress EA = new EndpointAddress(address);
                var binding = new BasicHttpBinding();
                binding.Security.Mode = BasicHttpSecurityMode.None;
                // Buffered transfer requires MaxBufferSize to equal MaxReceivedMessageSize, so
                // both get the same limit.
                binding.MaxBufferSize = 40000000;
                binding.MaxReceivedMessageSize = 40000000;
                factory = new ChannelFactory<IService>(binding, EA);
                service = factory.CreateChannel();

                var getu = service.DoWork();
                // The login also checks the hardware code. DoWork's result appears only in the
                // failure message.
                var getl = service.DoLogin(Login.Text, Password.Password, "DorleVan", Hard_CODE);
                if (getl == true)
                {
                    if (service.DoAuthOpen(Login.Text, Hard_CODE))
                    {
                        if (procesed == false)
                        {
                            procesed = true;
                        }
                        // The window is minimised with its form collapsed, not closed, because
                        // closing would also clear Snifer.runned.
                        TT.Tick += new EventHandler(TimerEvent);
                        TT.Interval = new TimeSpan(0, 0, 0, 3);
                        TT.Start();

                        MainBorder.Visibility = System.Windows.Visibility.Collapsed;
                        WindowState = System.Windows.WindowState.Minimized;
                        auto_procesed = false;
                    }
                    else
                    {
                        AddMsg("Логин и пароль заняты другим компьютером!");
                    }
                }
                else
                {
                    AddMsg(getu + " " + getl + " Логин и пароль не совпадают\nЕсли у вас нет Логина и пароля: Зарегистрируйтесь на сайте ",
                        new Uri("http://service.example/"));
                }
                // The update and message checks run whether or not the login succeeded. A
                // non-empty DoUpdate result is a path fragment placed between ServiceAddress and
                // the file names, which gives one link to the archive and one to the description.
                var ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string A2 = service.DoUpdate("DorleVan",ver);
                if (A2 != "")
                {
                    var update = new MSGWin();
                    // The first call replaces the window's document, and the second call, with add
                    // true, appends below it.
                    update.AddMsgText("\nНовая версия доступна по ссылке: ", 
                        new Uri(HTTP + A2 + "DorleVan.rar"), false);
                    
                    update.AddMsgText("Описание: ", new Uri(HTTP + A2 + "DorleVan.txt"), true);
                    update.Show();
                }
                int retmet = service.DoPostMethod(Login.Text);
                // A result of 1 shows a server message supplied as RTF bytes. A result of 2 opens
                // a server URL, but only if it is an absolute http or https URL.
                if (retmet == 1)
                {
                    var msgbox = new MSGWin();
                    int retMsgboxleng = service.DoMsgBoxLength();
                    msgbox.AddMsg(service.DoMsgBox());
                    msgbox.Show();
                }
                if (retmet == 2)
                {
                    Uri link;
                    if (Uri.TryCreate(service.DoUrlLink(), UriKind.Absolute, out link)
                        && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                        Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true });
                }
            }
            catch (Exception EX)
            {
                // Any exception in the steps above, including the update and message checks, ends
                // up here and replaces the message text.
                AddMsg("" + EX + "Ошибка подключения!");
            }
            // Runs after both success and failure, so the last credentials typed are always
            // stored.
            DorleVan.Properties.Settings.Default.Login = Login.Text;
            DorleVan.Properties.Settings.Default.Password = Password.Password;
            DorleVan.Properties.Settings.Default.Save();
        }

        public void TimerEvent(object sender,EventArgs e)
        {
            // Each tick opens at most one panel: the first entry whose StartWinActiv is false.
            int cnt = Snifer.SBase.Count;
            int LS = LoaderSearth(cnt);
            if(LS > -1)
                Snifer.SBase[LS].StartWin();
            service.DoAuthPing(Login.Text, Hard_CODE);
        }
        public int LoaderSearth(int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                if(Snifer.SBase[i].StartWinActiv == false)
                {
                    return i;
                }
            }
            return -1;
        }
        public void AddMsg(string text = "", Uri url = null, bool add = false)
        {
            var doc = new FlowDocument();
            var para = new Paragraph();
            para.Inlines.Add(new Run(text));

            if (url != null)
            {
                // The link text shows only the authority (the host and any port), while the target
                // is the full URI.
                var link = new Hyperlink(new Run(url.Authority)) { NavigateUri = url };
                link.RequestNavigate += Hyperlink_RequestNavigate;
                para.Inlines.Add(link);
            }
            // With add false, empty text clears the messages; with add true, the paragraph is
            // appended even when its text is empty.
            if (text != "")
                doc.Blocks.Add(para);
            if (add == true)
            {
                Msg.Document.Blocks.Add(para);
                return;
            }
            Msg.Document = doc;
        }

        private void Turn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void Авторизация_Loaded(object sender, RoutedEventArgs e)
        {
            Load_Sittings();
            Hard_Dvice();
        }

        private void Demo_Click(object sender, RoutedEventArgs e)
        {
            AutorizeSystems.autorize = 0;
            // Hides rather than closes, so the closing handlers don't run and Snifer.runned stays
            // set.
            Hide();
            auto_procesed = false;
            Process.Start(new ProcessStartInfo("http://service.example/") { UseShellExecute = true });
        }

        private void Login_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
        }

        private void Авторизация_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both Closing and Closed clear the flag, so Snifer.StartWin can open a new window.
            Snifer.runned = false;
        }

        private void Авторизация_Closed(object sender, EventArgs e)
        {
            Snifer.runned = false;
        }
    }
}
