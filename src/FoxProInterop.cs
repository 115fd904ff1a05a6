/*
 * Finds the active page's web project and its settings in the project's Web.config, shows the code
 * file that the page's Page directive names in the environment's editor or in an external editor,
 * and views the page at its project URL in the primary or the alternate browser.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using Westwind.Tools.Addins;

namespace WebConnectionAddin
{
    /// <summary>
    /// Connects the active page with its Web Connection project.
    /// </summary>
    public class FoxProInterop
    {
        /// <summary>
        /// Folder of the Web.config that governs the active page; "" when none was found.
        /// </summary>
        public string WebProjectBasePath = "";
        /// <summary>
        /// Path of the external editor from Web.config.
        /// </summary>
        public string FoxProEditorAlternate = "";
        /// <summary>
        /// Path of the alternate browser from Web.config.
        /// </summary>
        public string WebBrowserAlternate = "";
        /// <summary>
        /// URL at which WebProjectBasePath is served.
        /// </summary>
        private string WebProjectUrl = "";

        private AddIn AddIn;
        private DTE DTE;
        /// <summary>
        /// Created on first use of the primary browser and kept, so later pages reuse its window.
        /// </summary>
        private IEAutomation IE;

        public FoxProInterop(AddIn addIn)
        {
            this.AddIn = addIn;
            this.DTE = addIn.DTE;
        }

        /// <summary>
        /// Loads the settings from the first Web.config found from the active document's folder upwards.
        /// </summary>
        public void Initialize()
        {
            WebProjectBasePath = "";
            FoxProEditorAlternate = "";
            WebBrowserAlternate = "";
            WebProjectUrl = "";

            if (DTE.ActiveDocument == null)
                return;

            DirectoryInfo dir = new FileInfo(DTE.ActiveDocument.FullName).Directory;
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Web.config")))
                dir = dir.Parent;
            if (dir == null)
                return;

            WebProjectBasePath = dir.FullName;

            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(dir.FullName, "Web.config"));
            foreach (XmlElement add in config.SelectNodes("/*[local-name()='configuration']/*[local-name()='appSettings']/*[local-name()='add']"))
            {
                string value = add.GetAttribute("value");
                switch (add.GetAttribute("key"))
                {
                    case "FoxProEditorAlternate":
                        FoxProEditorAlternate = value;
                        break;
                    case "WebBrowserAlternate":
                        WebBrowserAlternate = value;
                        break;
                    case "WebProjectUrl":
                        WebProjectUrl = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the code file named by the active page's CodeFile attribute, in the environment's
        /// editor or, when external is true, in FoxProEditorAlternate.
        /// </summary>
        public void LoadActiveDocumentClass(bool external)
        {
            string page = DTE.ActiveDocument.FullName;
            Match match = Regex.Match(new vsAddInHelper(AddIn).GetDocumentText(),
                "<%@\\s*Page\\b[^%]*?\\bCodeFile\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                MessageBox.Show("This page names no CodeFile in its Page directive.",
                    "Web Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string codeFile = Path.Combine(Path.GetDirectoryName(page), match.Groups[1].Value);
            if (!File.Exists(codeFile))
            {
                MessageBox.Show("The code file " + codeFile + " can't be found.",
                    "Web Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!external)
            {
                DTE.ItemOperations.OpenFile(codeFile, EnvDTE.Constants.vsViewKindCode);
                return;
            }

            System.Diagnostics.Process editor = new System.Diagnostics.Process();
            editor.StartInfo.FileName = FoxProEditorAlternate;
            editor.StartInfo.Arguments = '"' + codeFile + '"';
            editor.StartInfo.UseShellExecute = false;
            editor.Start();
        }

        /// <summary>
        /// Views the active page at WebProjectUrl in the primary browser, or in WebBrowserAlternate
        /// when alternate is true. Returns false when the settings needed are missing.
        /// </summary>
        public bool BrowseActivePage(bool alternate)
        {
            if (string.IsNullOrEmpty(WebProjectBasePath) || string.IsNullOrEmpty(WebProjectUrl) ||
                (alternate && string.IsNullOrEmpty(WebBrowserAlternate)))
                return false;

            string relativePath = DTE.ActiveDocument.FullName.Substring(WebProjectBasePath.Length)
                .TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
            string url = WebProjectUrl.TrimEnd('/') + "/" + relativePath;

            if (alternate)
            {
                IEAutomation.NavigateShellBrowser(url, WebBrowserAlternate);
                return true;
            }

            if (IE == null)
                IE = new IEAutomation();
            IE.Navigate(url);
            return true;
        }
    }
}
