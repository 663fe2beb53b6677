using System;
using System.Collections.Generic;
using DorleVan.My;
using DorleVan.My.Resources;

namespace DorleVan
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726")]
    public class LoginForm : global::System.Windows.Forms.Form
    {
        // Form overrides dispose to clean up the component list.
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is not null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private global::System.ComponentModel.IContainer components;

        private global::System.Windows.Forms.Label _UsernameLabel;

        internal virtual global::System.Windows.Forms.Label UsernameLabel
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _UsernameLabel;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _UsernameLabel = value;
            }
        }

        private global::System.Windows.Forms.Label _PasswordLabel;

        internal virtual global::System.Windows.Forms.Label PasswordLabel
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _PasswordLabel;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _PasswordLabel = value;
            }
        }

        private global::System.Windows.Forms.TextBox _UsernameTextBox;

        internal virtual global::System.Windows.Forms.TextBox UsernameTextBox
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _UsernameTextBox;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _UsernameTextBox = value;
            }
        }

        private global::System.Windows.Forms.TextBox _PasswordTextBox;

        internal virtual global::System.Windows.Forms.TextBox PasswordTextBox
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _PasswordTextBox;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _PasswordTextBox = value;
            }
        }

        private global::System.Windows.Forms.Button _OK;

        internal virtual global::System.Windows.Forms.Button OK
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _OK;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(OK_Click);
                if (_OK is not null)
                {
                    _OK.Click -= handler;
                }

                _OK = value;
                if (_OK is not null)
                {
                    _OK.Click += handler;
                }
            }
        }

        private global::System.Windows.Forms.Button _Cancel;

        internal virtual global::System.Windows.Forms.Button Cancel
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Cancel;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(Cancel_Click);
                if (_Cancel is not null)
                {
                    _Cancel.Click -= handler;
                }

                _Cancel = value;
                if (_Cancel is not null)
                {
                    _Cancel.Click += handler;
                }
            }
        }

        private string strServerName;
        private string strAuthenticationType;
        private string strSQLUserverName;
        private string strSQLPassword;
        private bool boolIsApplyToAll;

        private static List<WeakReference> __ENCList = new List<WeakReference>();
        [global::System.Diagnostics.DebuggerNonUserCode()]
        private static void __ENCAddToList(object value)
        {
            lock (__ENCList)
            {
                if (__ENCList.Count == __ENCList.Capacity)
                {
                    int _NewIndex = 0;
                    int loopTo = global::System.Convert.ToInt32(__ENCList.Count - 1);
                    for (int i = 0; i <= loopTo; i++)
                    {
                        var _WeakRef = __ENCList[i];
                        if (_WeakRef.IsAlive)
                        {
                            if (i != _NewIndex)
                            {
                                __ENCList[_NewIndex] = __ENCList[i];
                            }

                            _NewIndex += 1;
                        }
                    }

                    __ENCList.RemoveRange(_NewIndex, __ENCList.Count - _NewIndex);
                    __ENCList.Capacity = __ENCList.Count;
                }

                __ENCList.Add(new WeakReference(global::System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(value)));
            }
        }

        public LoginForm()
        {
            Load += LoginForm_Load;
            __ENCAddToList(this);
            strServerName = "";
            strAuthenticationType = "";
            strSQLUserverName = "";
            strSQLPassword = "";
            InitializeComponent();
        }

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            UsernameLabel = new global::System.Windows.Forms.Label();
            PasswordLabel = new global::System.Windows.Forms.Label();
            UsernameTextBox = new global::System.Windows.Forms.TextBox();
            PasswordTextBox = new global::System.Windows.Forms.TextBox();
            OK = new global::System.Windows.Forms.Button();
            Cancel = new global::System.Windows.Forms.Button();
            PictureBox1 = new global::System.Windows.Forms.PictureBox();
            txtServerName = new global::System.Windows.Forms.TextBox();
            Label1 = new global::System.Windows.Forms.Label();
            chkApplyAll = new global::System.Windows.Forms.CheckBox();
            Label2 = new global::System.Windows.Forms.Label();
            cmbAuthenticationType = new global::System.Windows.Forms.ComboBox();
            Label3 = new global::System.Windows.Forms.Label();
            GroupBox1 = new global::System.Windows.Forms.GroupBox();
            ((global::System.ComponentModel.ISupportInitialize)PictureBox1).BeginInit();
            SuspendLayout();
            // 
            // UsernameLabel
            // 
            UsernameLabel.Location = new global::System.Drawing.Point(159, 90);
            UsernameLabel.Name = "UsernameLabel";
            UsernameLabel.Size = new global::System.Drawing.Size(66, 23);
            UsernameLabel.TabIndex = 0;
            UsernameLabel.Text = "&User name";
            UsernameLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PasswordLabel
            // 
            PasswordLabel.Location = new global::System.Drawing.Point(165, 121);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new global::System.Drawing.Size(57, 23);
            PasswordLabel.TabIndex = 2;
            PasswordLabel.Text = "&Password";
            PasswordLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UsernameTextBox
            // 
            UsernameTextBox.BackColor = global::System.Drawing.SystemColors.MenuBar;
            UsernameTextBox.Location = new global::System.Drawing.Point(228, 90);
            UsernameTextBox.Name = "UsernameTextBox";
            UsernameTextBox.Size = new global::System.Drawing.Size(152, 20);
            UsernameTextBox.TabIndex = 1;
            // 
            // PasswordTextBox
            // 
            PasswordTextBox.Location = new global::System.Drawing.Point(228, 121);
            PasswordTextBox.Name = "PasswordTextBox";
            PasswordTextBox.PasswordChar = '*';
            PasswordTextBox.Size = new global::System.Drawing.Size(152, 20);
            PasswordTextBox.TabIndex = 3;
            // 
            // OK
            // 
            OK.Location = new global::System.Drawing.Point(194, 208);
            OK.Name = "OK";
            OK.Size = new global::System.Drawing.Size(94, 23);
            OK.TabIndex = 4;
            OK.Text = "&OK";
            // 
            // Cancel
            // 
            Cancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            Cancel.Location = new global::System.Drawing.Point(295, 208);
            Cancel.Name = "Cancel";
            Cancel.Size = new global::System.Drawing.Size(94, 23);
            Cancel.TabIndex = 5;
            Cancel.Text = "&Cancel";
            // 
            // PictureBox1
            // 
            PictureBox1.Image = (global::System.Drawing.Image)global::DorleVan.My.Resources.Resources.sqlserver_510_314;
            PictureBox1.Location = new global::System.Drawing.Point(1, -2);
            PictureBox1.Name = "PictureBox1";
            PictureBox1.Size = new global::System.Drawing.Size(145, 245);
            PictureBox1.SizeMode = global::System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            PictureBox1.TabIndex = 6;
            PictureBox1.TabStop = false;
            // 
            // txtServerName
            // 
            txtServerName.Location = new global::System.Drawing.Point(228, 35);
            txtServerName.Name = "txtServerName";
            txtServerName.Size = new global::System.Drawing.Size(152, 20);
            txtServerName.TabIndex = 8;
            // 
            // Label1
            // 
            Label1.Location = new global::System.Drawing.Point(152, 32);
            Label1.Name = "Label1";
            Label1.Size = new global::System.Drawing.Size(79, 23);
            Label1.TabIndex = 7;
            Label1.Text = "&Server Name";
            Label1.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkApplyAll
            // 
            chkApplyAll.AutoSize = true;
            chkApplyAll.Location = new global::System.Drawing.Point(228, 153);
            chkApplyAll.Name = "chkApplyAll";
            chkApplyAll.Size = new global::System.Drawing.Size(15, 14);
            chkApplyAll.TabIndex = 9;
            chkApplyAll.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
            chkApplyAll.UseVisualStyleBackColor = true;
            // 
            // Label2
            // 
            Label2.AutoSize = true;
            Label2.Location = new global::System.Drawing.Point(159, 153);
            Label2.Name = "Label2";
            Label2.Size = new global::System.Drawing.Size(63, 13);
            Label2.TabIndex = 10;
            Label2.Text = "Apply To All";
            // 
            // cmbAuthenticationType
            // 
            cmbAuthenticationType.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbAuthenticationType.FormattingEnabled = true;
            cmbAuthenticationType.Items.AddRange(new object[] {
            "Windows Authentication",
            "SQL Server Authentication"});
            cmbAuthenticationType.Location = new global::System.Drawing.Point(228, 63);
            cmbAuthenticationType.Name = "cmbAuthenticationType";
            cmbAuthenticationType.Size = new global::System.Drawing.Size(152, 21);
            cmbAuthenticationType.TabIndex = 11;
            // 
            // Label3
            // 
            Label3.AutoSize = true;
            Label3.Location = new global::System.Drawing.Point(147, 66);
            Label3.Name = "Label3";
            Label3.Size = new global::System.Drawing.Size(75, 13);
            Label3.TabIndex = 12;
            Label3.Text = "Authentication";
            // 
            // GroupBox1
            // 
            GroupBox1.Location = new global::System.Drawing.Point(150, 192);
            GroupBox1.Name = "GroupBox1";
            GroupBox1.Padding = new global::System.Windows.Forms.Padding(0);
            GroupBox1.Size = new global::System.Drawing.Size(253, 10);
            GroupBox1.TabIndex = 13;
            GroupBox1.TabStop = false;
            // 
            // LoginForm
            // 
            AcceptButton = OK;
            AutoScaleDimensions = new global::System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = Cancel;
            ClientSize = new global::System.Drawing.Size(401, 243);
            Controls.Add(GroupBox1);
            Controls.Add(Label3);
            Controls.Add(cmbAuthenticationType);
            Controls.Add(Label2);
            Controls.Add(chkApplyAll);
            Controls.Add(txtServerName);
            Controls.Add(Label1);
            Controls.Add(PictureBox1);
            Controls.Add(Cancel);
            Controls.Add(OK);
            Controls.Add(PasswordTextBox);
            Controls.Add(UsernameTextBox);
            Controls.Add(PasswordLabel);
            Controls.Add(UsernameLabel);
            FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Hide;
            StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Connect To Server";
            ((global::System.ComponentModel.ISupportInitialize)PictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private global::System.Windows.Forms.PictureBox _PictureBox1;

        internal virtual global::System.Windows.Forms.PictureBox PictureBox1
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _PictureBox1;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _PictureBox1 = value;
            }
        }

        private global::System.Windows.Forms.TextBox _txtServerName;

        internal virtual global::System.Windows.Forms.TextBox txtServerName
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _txtServerName;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtServerName = value;
            }
        }

        private global::System.Windows.Forms.Label _Label1;

        internal virtual global::System.Windows.Forms.Label Label1
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label1;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        private global::System.Windows.Forms.CheckBox _chkApplyAll;

        internal virtual global::System.Windows.Forms.CheckBox chkApplyAll
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _chkApplyAll;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _chkApplyAll = value;
            }
        }

        private global::System.Windows.Forms.Label _Label2;

        internal virtual global::System.Windows.Forms.Label Label2
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label2;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }

        private global::System.Windows.Forms.ComboBox _cmbAuthenticationType;

        internal virtual global::System.Windows.Forms.ComboBox cmbAuthenticationType
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _cmbAuthenticationType;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(cmbAuthenticationType_SelectedIndexChanged);
                if (_cmbAuthenticationType is not null)
                {
                    _cmbAuthenticationType.SelectedIndexChanged -= handler;
                }

                _cmbAuthenticationType = value;
                if (_cmbAuthenticationType is not null)
                {
                    _cmbAuthenticationType.SelectedIndexChanged += handler;
                }
            }
        }

        private global::System.Windows.Forms.Label _Label3;

        internal virtual global::System.Windows.Forms.Label Label3
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label3;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label3 = value;
            }
        }

        private global::System.Windows.Forms.GroupBox _GroupBox1;

        internal virtual global::System.Windows.Forms.GroupBox GroupBox1
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _GroupBox1;
            }

            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _GroupBox1 = value;
            }
        }

        public string ServerName
        {
            get
            {
                return strServerName;
            }

            set
            {
                strServerName = value;
            }
        }

        public string AuthenticationType
        {
            get
            {
                return strAuthenticationType;
            }

            private set
            {
                strAuthenticationType = value;
            }
        }

        public string SQLUserverName
        {
            get
            {
                return strSQLUserverName;
            }

            private set
            {
                strSQLUserverName = value;
            }
        }

        public string SQLPassword
        {
            get
            {
                return strSQLPassword;
            }

            private set
            {
                strSQLPassword = value;
            }
        }

        public bool IsApplyToAll
        {
            get
            {
                return boolIsApplyToAll;
            }

            private set
            {
                boolIsApplyToAll = value;
            }
        }

        private void OK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(cmbAuthenticationType.Text))
            {
                global::Microsoft.VisualBasic.Interaction.MsgBox("Please select Authentication Type!", global::Microsoft.VisualBasic.MsgBoxStyle.Information, "Warning!");
                cmbAuthenticationType.Focus();
            }
            else
            {
                ServerName = txtServerName.Text;
                AuthenticationType = cmbAuthenticationType.Text;
                if (cmbAuthenticationType.Text != "Windows Authentication")
                {
                    if (string.IsNullOrEmpty(UsernameTextBox.Text))
                    {
                        global::Microsoft.VisualBasic.Interaction.MsgBox("Please type User Name !", global::Microsoft.VisualBasic.MsgBoxStyle.Information, "Warning!");
                        UsernameTextBox.Focus();
                        return;
                    }

                    if (string.IsNullOrEmpty(PasswordTextBox.Text))
                    {
                        global::Microsoft.VisualBasic.Interaction.MsgBox("Please type Password!", global::Microsoft.VisualBasic.MsgBoxStyle.Information, "Warning!");
                        PasswordTextBox.Focus();
                        return;
                    }

                    SQLPassword = PasswordTextBox.Text;
                    SQLUserverName = UsernameTextBox.Text;
                }

                if (chkApplyAll.Checked)
                {
                    IsApplyToAll = true;
                }
                else
                {
                    IsApplyToAll = false;
                }

                Close();
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            cmbAuthenticationType.Text = "Windows Authentication";
        }

        private void cmbAuthenticationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbAuthenticationType.Text == "Windows Authentication")
            {
                AuthenticationType = "Windows Authentication";
                UsernameTextBox.BackColor = global::System.Drawing.Color.LightGray;
                UsernameTextBox.Enabled = false;
                PasswordTextBox.BackColor = global::System.Drawing.Color.LightGray;
                PasswordTextBox.Enabled = false;
            }
            else
            {
                AuthenticationType = "SQL Server Authentication";
                UsernameTextBox.BackColor = global::System.Drawing.Color.White;
                UsernameTextBox.Enabled = true;
                PasswordTextBox.BackColor = global::System.Drawing.Color.White;
                PasswordTextBox.Enabled = true;
            }
        }
    }
}
namespace DorleVan.My.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::Microsoft.VisualBasic.HideModuleNameAttribute(), global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute()]
    internal sealed class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    var temp = new global::System.Resources.ResourceManager("DorleVan.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }

            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Add_72_50
        {
            get
            {
                object obj = ResourceManager.GetObject("Add_72_50", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Add_75_54
        {
            get
            {
                object obj = ResourceManager.GetObject("Add_75_54", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap delete
        {
            get
            {
                object obj = ResourceManager.GetObject("delete", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap delete_40_50
        {
            get
            {
                object obj = ResourceManager.GetObject("delete_40_50", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap DownArrow_40_50
        {
            get
            {
                object obj = ResourceManager.GetObject("DownArrow_40_50", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap modify_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("modify-icon", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap paste_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("paste-icon", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap selectedRow
        {
            get
            {
                object obj = ResourceManager.GetObject("selectedRow", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sqlserver
        {
            get
            {
                object obj = ResourceManager.GetObject("sqlserver", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sqlserver_510_314
        {
            get
            {
                object obj = ResourceManager.GetObject("sqlserver_510_314", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap UpArrow_40_50
        {
            get
            {
                object obj = ResourceManager.GetObject("UpArrow_40_50", resourceCulture);
                return (global::System.Drawing.Bitmap)obj;
            }
        }
    }
}
namespace DorleVan.My
{
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal sealed class MySettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static bool addedHandler;

        private static MySettings defaultInstance = (MySettings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new MySettings());

        private static object addedHandlerLockObject = new object();

        /// <summary>
        /// A new instance of this type cannot be created directly. To get the single instance of this class, use
        /// <see cref="global::DorleVan.My.MySettingsProperty.Settings"/>.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public MySettings()
        {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private static void AutoSaveSettings(object sender, global::System.EventArgs e)
        {
            if (MyProject.Application.SaveMySettingsOnExit)
            {
                MySettingsProperty.Settings.Save();
            }
        }

        public static MySettings Default
        {
            get
            {
                if (!addedHandler)
                {
                    lock (addedHandlerLockObject)
                    {
                        if (!addedHandler)
                        {
                            MyProject.Application.Shutdown += AutoSaveSettings;
                            addedHandler = true;
                        }
                    }
                }

                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"D:\Release\Scripts")]
        public string ServerScriptFolderLocation
        {
            get
            {
                return global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this["ServerScriptFolderLocation"]);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"D:\Release\Logs")]
        public string ServerScriptLogFolderLocation
        {
            get
            {
                return global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this["ServerScriptLogFolderLocation"]);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"D:\Release\")]
        public string ServerBatchFileLocation
        {
            get
            {
                return global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this["ServerBatchFileLocation"]);
            }
        }
    }
}
namespace DorleVan.My
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    [global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute()]
    internal sealed class MySettingsProperty
    {
        [global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
        internal static global::DorleVan.My.MySettings Settings
        {
            get
            {
                return global::DorleVan.My.MySettings.Default;
            }
        }
    }
}
