/*
 * Shows a machine code and checks the registration code the user types against it. A 44-character
 * input is AES-decoded; if the result splits on '%' into exactly two parts, it is handled as a
 * trial code whose second part is an end date compared with today, and any other result is handled
 * as a full code. An accepted code becomes a list of strings stored through
 * CRegOperation.SetSftCopyrighInfo. RegSuccessfullyCompletedMsg then reports "tryout" or
 * "successfully" and the window closes. Each rejected code takes one attempt through TryTimesDet,
 * and closing before acceptance reports "unsuccessfully".
 */
namespace SelmeTro.RegisterWnd
{
    using SelmeTro.Other;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using System.Windows.Markup;

    public class RegWnd : Window, IComponentConnector
    {
        private string eqtcode;
        /// <summary>
        /// 0 until a code is accepted, 1 after a trial code and 2 after a full code; Window_Closing
        /// reports failure only while it is 0.
        /// </summary>
        private byte regFlag;
        /// <summary>
        /// Values handed to CRegOperation.SetSftCopyrighInfo; cleared at the start of each click so
        /// repeated attempts do not pile up.
        /// </summary>
        private List<string> reginfo = new List<string>();
        internal TextBox tboxSrcCodeCtl;
        internal TextBox tboxDscCodeCtl;
        internal Button btnGenerateCtl;
        private bool _contentLoaded;
        /// <summary>
        /// Raised with a status string as sender and null args: "tryout", "successfully", "error"
        /// or "unsuccessfully".
        /// </summary>
        public event EventHandler RegSuccessfullyCompletedMsg;
        /// <summary>
        /// Attempts left: the first three rejections show a message, and the fourth brings the
        /// count to 0 and closes the window.
        /// </summary>
        private int tryCtn = 4;

        /// <summary>
        /// Shows the machine code in the source box, then focuses the input box with any text
        /// selected so typing replaces it.
        /// </summary>
        public RegWnd(string mechcode)
        {
            this.InitializeComponent();
            this.tboxSrcCodeCtl.Text = mechcode;
            this.eqtcode = mechcode;
            this.tboxDscCodeCtl.SelectAll();
            this.tboxDscCodeCtl.Focus();
        }

        private void btnGenerateCtl_Click(object sender, RoutedEventArgs e)
        {
            this.reginfo.Clear();
            // Only input of exactly 44 characters is decoded; anything else counts as an invalid
            // attempt without calling AES.
            if ((this.tboxDscCodeCtl.Text == "") || (this.tboxDscCodeCtl.Text.Length != 0x2c))
            {
                this.TryTimesDet(0);
            }
            else
            {
                string str = CCommAES.AesDecode(this.tboxDscCodeCtl.Text);
                char[] separator = new char[] { '%' };
                string[] source = str.Split(separator);
                // Today as yyyyMMdd digits with the dashes removed, so it can be compared as an
                // integer with the end date of a trial code.
                string s = DateTime.Now.ToString("yyyy-MM-dd").Replace("-", "");
                // Exactly two '%'-separated parts mark a trial code; any other part count takes
                // the full-code path.
                if (source.Count<string>() == 2)
                {
                    int num4;
                    int.TryParse(s, out num4);
                    int num5;
                    int.TryParse(source[1], out num5);
                    // A later date gives a larger yyyyMMdd number, so today above the end date
                    // means expired. An end date that fails to parse leaves num5 at 0, and that
                    // code is always treated as expired.
                    if (num4 > num5)
                    {
                        this.TryTimesDet(1);
                    }
                    else
                    {
                        // The decoded text without its '%' separators is Base64-decoded and each
                        // byte is raised by one, with the byte cast wrapping 255 to 0 in an
                        // unchecked context.
                        byte[] bytes = Convert.FromBase64String(str.Replace("%", ""));
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            bytes[i] = (byte) (bytes[i] + 1);
                        }
                        string item = Encoding.Default.GetString(bytes);
                        // Trial record order: transformed text, flag "1", then AES-encoded today,
                        // end date, and the two joined.
                        this.reginfo.Add(item);
                        this.reginfo.Add("1");
                        this.reginfo.Add(CCommAES.AesEncode(s));
                        this.reginfo.Add(CCommAES.AesEncode(source[1]));
                        this.reginfo.Add(CCommAES.AesEncode(s + source[1]));
                        new CRegOperation().SetSftCopyrighInfo(this.reginfo);
                        // regFlag is set before Close so that Window_Closing does not also report
                        // failure.
                        this.regFlag = 1;
                        if (this.RegSuccessfullyCompletedMsg != null)
                        {
                            this.RegSuccessfullyCompletedMsg("tryout", null);
                        }
                        base.Close();
                    }
                }
                else
                {
                    string str3 = CCommAES.AesDecode(this.tboxDscCodeCtl.Text);
                    if (str != str3)
                    {
                        this.TryTimesDet(2);
                    }
                    else
                    {
                        // The full path Base64-decodes the raw input text rather than the AES
                        // result before applying the same add-one transform.
                        byte[] buffer2 = Convert.FromBase64String(this.tboxDscCodeCtl.Text);
                        for (int j = 0; j < buffer2.Length; j++)
                        {
                            buffer2[j] = (byte) (buffer2[j] + 1);
                        }
                        string str5 = Encoding.Default.GetString(buffer2);
                        // A full record holds only the transformed text and the flag "0".
                        this.reginfo.Add(str5);
                        this.reginfo.Add("0");
                        new CRegOperation().SetSftCopyrighInfo(this.reginfo);
                        if (this.RegSuccessfullyCompletedMsg != null)
                        {
                            this.RegSuccessfullyCompletedMsg("successfully", null);
                        }
                        // Set after the event but before Close, which is what keeps Window_Closing
                        // from reporting "unsuccessfully".
                        this.regFlag = 2;
                        base.Close();
                    }
                }
            }
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((RegWnd) target).Closing += new CancelEventHandler(this.Window_Closing);
                    return;

                case 2:
                    this.tboxSrcCodeCtl = (TextBox) target;
                    return;

                case 3:
                    this.tboxDscCodeCtl = (TextBox) target;
                    return;

                case 4:
                    this.btnGenerateCtl = (Button) target;
                    this.btnGenerateCtl.Click += new RoutedEventHandler(this.btnGenerateCtl_Click);
                    return;
            }
            this._contentLoaded = true;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/NET-5 CONTROL;component/registerwnd/regwnd.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Counts one failed attempt. At zero it raises "error", warns and closes; because regFlag
        /// is still 0, Window_Closing then also raises "unsuccessfully". Otherwise it shows the
        /// expired message for type 1 or the invalid message for any other type, and reselects the
        /// input for a retry.
        /// </summary>
        private void TryTimesDet(int infoType)
        {
            this.tryCtn--;
            if (this.tryCtn == 0)
            {
                if (this.RegSuccessfullyCompletedMsg != null)
                {
                    this.RegSuccessfullyCompletedMsg("error", null);
                }
                MessageBox.Show(this.TryFindResource("strUserRegInfoOT") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                base.Close();
            }
            else
            {
                if (infoType == 1)
                {
                    MessageBox.Show(this.TryFindResource("strUserRegInfoot") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MessageBox.Show(this.TryFindResource("strUserRegInfoInval") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                this.tboxDscCodeCtl.SelectAll();
                this.tboxDscCodeCtl.Focus();
            }
        }

        /// <summary>
        /// Reports "unsuccessfully" for any close before a code was accepted, including the
        /// title-bar button.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if ((this.regFlag == 0) && (this.RegSuccessfullyCompletedMsg != null))
            {
                this.RegSuccessfullyCompletedMsg("unsuccessfully", null);
            }
        }
    }
}
