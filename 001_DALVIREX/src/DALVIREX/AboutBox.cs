using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace DALVIREX
{
    internal partial class AboutBox : Form
    {
        /// <summary>
        /// Replaced by the process started for each clicked link; Process.Start can return null
        /// when it starts no new process.
        /// </summary>
        public Process LinkProcess = new System.Diagnostics.Process();  
        public AboutBox(string DescTest)
        {
            InitializeComponent();
            // The title uses the AssemblyDescription attribute, so an assembly without one shows
            // only "About ".
            this.Text = String.Format("About {0}", AssemblyDescription);

            richTextBox1.Text = DescTest;
            // The handler is attached here rather than in the designer file and fires for links
            // the rich text box detects in the text.
            richTextBox1.LinkClicked+=new LinkClickedEventHandler(RichTextBox1_LinkClicked);

        }
        private void RichTextBox1_LinkClicked(Object sender, LinkClickedEventArgs e)
        {
           
            // The link text is started through the shell, which opens it with the system's
            // association for it, such as a browser for a web address.
            LinkProcess=System.Diagnostics.Process.Start(e.LinkText);
        }


        #region Assembly Attribute Accessors

        public static string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty title counts as missing, so the assembly file name without its
                    // extension is used instead.
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public static string AssemblyVersion
        {
             get
            {

                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string AssemblyDescription
        {
             get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // This accessor and the ones after it return an empty string when the attribute is
                // absent.
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public static string AssemblyProduct
        {
             get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public static string AssemblyCopyright
        {
             get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public static string AssemblyCompany
        {
             get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        private void btnCopy_Click(object sender, EventArgs e)
        {
            this.richTextBox1.SelectAll();
            this.richTextBox1.Copy();
            // Clearing the selection after the copy leaves the text unhighlighted.
            this.richTextBox1.SelectionLength = 0;
        }

        private void btnMail_Click(object sender, EventArgs e)
        {
            SendFileTo.MAPI ml = new SendFileTo.MAPI();
            // The subject line is fixed and the body is the full text shown in the box.
            ml.SendMailPopup("MCSCE3 Information", this.richTextBox1.Text);
        }
        
    }
}
