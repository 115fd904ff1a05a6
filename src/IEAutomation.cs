/*
 * Drives a browser instance created from the InternetExplorer.Application ProgID through
 * late-bound COM calls, exposing its window position, size, bars and visibility as properties.
 * Most members read through Application, which recreates the instance whenever IsAlive finds it
 * missing or unresponsive, so a closed browser is replaced on next use. Navigate loads, shows and
 * raises a new window when needed before navigating, and Dispose hides, quits and releases the COM
 * object. The static NavigateShellBrowser instead starts a given browser executable directly, with
 * the URL as its argument.
 */
using System;
using System.Runtime.InteropServices;

namespace WebConnectionAddin
{
  /// <summary>
  /// Class that encapsulates IE Automation via it's COM interface
  /// </summary>
    public class IEAutomation : IDisposable
    {
        /// <summary>
        /// Late-bound COM object; null until Load runs and reset to null by Dispose.
        /// </summary>
        private object IE = null;
        /// <summary>
        /// Window handle read from the browser's hwnd property; while it is 0, BringToFront does
        /// nothing.
        /// </summary>
        private int IEHwnd = 0;

        /// <summary>
        /// Win32 call that BringToFront uses to raise the browser window by its handle.
        /// </summary>
        [DllImport("user32.dll")]
        static public extern int SetForegroundWindow(int hwnd);

        /// <summary>
        /// The actual IE object being automated.
        /// </summary>
        public object Application
        {
            get
            {
                // Because of this check, any property access through Application starts a new
                // browser when the previous one no longer responds.
                if (!this.IsAlive())
                    this.Load();

                return this.IE;
            }
        }

        /// <summary>
        /// Top position of the IE window.
        /// </summary>
        public int Top
        {
            get
            {
                return (int)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "Top");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "Top", value);
            }
        }

        /// <summary>
        /// Left position of the IE window.
        /// </summary>
        public int Left
        {
            get
            {
                return (int)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "Left");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "Left", value);
            }
        }

        /// <summary>
        /// Height of the IE window.
        /// </summary>
        public int Height
        {
            get
            {
                return (int)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "Height");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "Height", value);
            }
        }

        /// <summary>
        /// Width of the IE window.
        /// </summary>
        public int Width
        {
            get
            {
                return (int)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "Width");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "Width", value);
            }
        }

        /// <summary>
        /// Determines whether the IE address bar is shown.
        /// </summary>
        public bool AddressBar
        {
            get
            {
                return (bool)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "AddressBar");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "AddressBar", value);
            }
        }

        /// <summary>
        /// Determines whether the IE toolbar is shown.
        /// </summary>
        public bool Toolbar
        {
            get
            {
                return (bool)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "Toolbar");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "Toolbar", value);
            }
        }


        /// <summary>
        /// Determines whether the IE status bar is shown.
        /// </summary>
        public bool StatusBar
        {
            get
            {
                return (bool)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "StatusBar");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "StatusBar", value);
            }
        }

        /// <summary>
        /// Determines whether the IE window should be visible.
        /// Set to false for invisible automation
        /// </summary>
        public bool Visible
        {
            get
            {
                return (bool)Westwind.Tools.wwUtils.GetPropertyCom(this.Application, "Visible");
            }
            set
            {
                Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "Visible", value);
            }
        }

        public IEAutomation()
        {
        }

        /// <summary>
        /// Creates a new IE instance and retrieves its window handle
        /// </summary>
        private void Load()
        {
            // Resolves the COM class by ProgID and creates a new instance of it.
            Type typIE = Type.GetTypeFromProgID("InternetExplorer.Application");
            if (IE != null)
                Marshal.ReleaseComObject(IE);
            IE = Activator.CreateInstance(typIE);

            try
            {
                // IE is already assigned here, so Application's IsAlive check passes and does not
                // call Load again; a failure reading hwnd is swallowed and leaves IEHwnd
                // unchanged.
                this.IEHwnd = (int) Westwind.Tools.wwUtils.GetPropertyCom(Application, "hwnd");                
            }
            catch {}
        }

        /// <summary>
        /// Check if the IE Object is still valid and didn't die on us already
        /// </summary>
        /// <returns>bool</returns>
        public bool IsAlive()
        {
            if ( IE == null )
                return false;
            
            
            // Liveness is probed by reading Top, and any exception from that COM call counts as
            // dead.
            try
            {
                Westwind.Tools.wwUtils.GetPropertyCom(this.IE, "Top");                
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Navigate to a specific link
        /// </summary>
        /// <param name="Url"></param>
        public void Navigate(string Url)
        {
            // A dead or never-created browser is created and made visible before navigating, so a
            // first call always shows a window.
            if (!this.IsAlive())
            {
                this.Load();
                this.Show();
            }

            // Navigate is invoked late-bound with the URL as its only argument.
            Westwind.Tools.wwUtils.CallMethodCom(Application, "Navigate", Url);
        }

        /// <summary>
        /// Makes the IE window visible and brings it to the front
        /// </summary>
        public void Show()
        {
            // Visibility is set before raising the window, and BringToFront relies on the handle
            // captured in Load.
            Westwind.Tools.wwUtils.SetPropertyCom(this.Application, "visible", true);
            this.BringToFront();
        }

        /// <summary>
        /// Brings the window of the Web browser to the Front.
        /// Unfortunately IE sometimes doesn't obey to InvokingMethod
        /// "Focus". So we use Raw Window Interop instead
        /// </summary>
        public void BringToFront()
        {
            if (this.IEHwnd != 0)
                SetForegroundWindow(this.IEHwnd);
        }



        /// <summary>
        /// Creates a Shell Browser instance with an explicit URL.
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="WebBrowserExe"></param>
        public static void NavigateShellBrowser(string Url, string WebBrowserExe)
        {            
            try
            {
                System.Diagnostics.Process ExeProcess = new System.Diagnostics.Process();

                // Program filename and parameters
                ExeProcess.StartInfo.FileName = WebBrowserExe;
                ExeProcess.StartInfo.Arguments = '"' + Url + '"';

                // Do not redirect the output - WebBrowsers display HTML, not Stdout
                // Capturing it would cause the browser not to render output.
                ExeProcess.StartInfo.RedirectStandardOutput = false;

                // We don't need InputStream Either
                ExeProcess.StartInfo.RedirectStandardInput = false;

                // Don't use shell execution
                ExeProcess.StartInfo.UseShellExecute = false;

                // Show it in a normal window
                ExeProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;

                // Start the Process
                ExeProcess.Start();
                ExeProcess.Dispose();
            }
            catch (Exception e)
            {
                // Start failures, such as a WebBrowserExe path that does not exist, are shown to
                // the user rather than thrown, so callers cannot detect them.
                System.Windows.Forms.MessageBox.Show("Sorry, I can't navigate your selected browser:\r\n\r\n" 
                                  + e.Message,
                                 "Browser Execution", System.Windows.Forms.MessageBoxButtons.OK, 
                                 System.Windows.Forms.MessageBoxIcon.Warning );
            }

            
        }

        /// <summary>
        /// Cleans up IE instance
        /// </summary>
        public void Dispose()
        {
            // The browser is hidden and quit before release, and an error from a browser that has already
            // gone away is ignored.
            if (IE != null)
            {
                try
                {
                    Westwind.Tools.wwUtils.SetPropertyCom(this.IE, "Visible", false);
                    Westwind.Tools.wwUtils.CallMethodCom(this.IE, "Quit");
                }
                catch {}

                // ReleaseComObject drops the runtime callable wrapper's reference, and nulling IE
                // afterwards makes IsAlive false, so later use of Application creates a new
                // browser.
                Marshal.ReleaseComObject(this.IE);                
                this.IE = null;
                
            }
        }


    }
}
