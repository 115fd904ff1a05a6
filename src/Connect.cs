/*
 * Registers four named commands with the development environment on loading and places each one on
 * the Tools submenu, the ASPX Context bar, a Context bar and, when found, the Context bar that
 * holds Merge Cells. The host then calls QueryStatus to decide whether each command is offered and
 * Exec when one is chosen. Both lazily create one shared FoxProInterop and send the source-code
 * commands to LoadActiveDocumentClass and the browse commands to BrowseActivePage. Commands are
 * enabled only for documents whose text mentions the Westwind.WebConnection.WebControls namespace,
 * and OnDisconnection removes all four on host shutdown or user unload.
 */
using System;
using Microsoft.VisualStudio.CommandBars;
using System.Resources;
using System.Reflection;
using System.Globalization;
using EnvDTE;
using Extensibility;
using System.Windows.Forms;
using Westwind.Tools.Addins;

namespace WebConnectionAddin
{
  /// <summary>
  /// The object for implementing an Add-in.
  /// </summary>
  /// <seealso class='IDTExtensibility2' />
  public class Connect : Extensibility.IDTExtensibility2 , IDTCommandTarget
  {
    /// <summary>
    /// Created on first need by QueryStatus or Exec and kept for the add-in's lifetime, so the same
    /// instance and its settings serve every status check and execution.
    /// </summary>
    private FoxProInterop Fox;
    /// <summary>
    /// Set in OnConnection before any other member runs; command creation, command removal and
    /// reading the active document's text all go through it.
    /// </summary>
    private vsAddInHelper AddinHelper;

   /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
    public Connect()
    {
    }

    /// <summary>
    /// Host root object cast from the OnConnection argument; the diagnostic listing below also
    /// walks its Commands and CommandBars.
    /// </summary>
    private EnvDTE80.DTE2 _applicationObject;
    private EnvDTE.AddIn _addInInstance;

    /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface.
    /// Receives notification that the Add-in is being loaded.</summary>
    /// <param term='application'>Root object of the host application.</param>
    /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
    /// <param term='addInInst'>Object representing this Add-in.</param>
    /// <seealso class='IDTExtensibility2' />
      public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
      {
          _applicationObject = (EnvDTE80.DTE2)application;
          _addInInstance = (EnvDTE.AddIn)addInInst;
          // The helper is built in every connect mode, not just at startup, because QueryStatus
          // and OnDisconnection use it whenever the add-in is loaded.
          AddinHelper = new vsAddInHelper(_addInInstance);


          // ADDIN Connection ***
          if (connectMode == Extensibility.ext_ConnectMode.ext_cm_Startup || connectMode == Extensibility.ext_ConnectMode.ext_cm_AfterStartup)
          {
              string toolsMenuName = "Tools";
              // Name of the editor context bar that receives the commands; the plain Context bar
              // is looked up separately below.
              string contextMenusName = "ASPX Context";


              //// Localize the Tools menu name for the proper UI language
              try
              {
                  ResourceManager resourceManager = new ResourceManager("WebConnectionAddin.CommandBar", Assembly.GetExecutingAssembly());
                  CultureInfo cultureInfo = new CultureInfo(_applicationObject.LocaleID);
              
                  // The resource key joins the two-letter language code with Tools, so a host
                  // LocaleID of 1033 (en-US) gives "en" and looks up enTools in the CommandBar
                  // resources.
                  string resourceName = cultureInfo.TwoLetterISOLanguageName + "Tools";
                  toolsMenuName = resourceManager.GetString(resourceName) ?? "Tools";
              }
              catch
              {
                  //We tried to find a localized version of the word Tools, but one was not found. Default to the en-US word, which may work for the current culture.
                  toolsMenuName = "Tools";
              }

              // The top-level bar is indexed by the localized caption, and the cast to
              // CommandBarPopup exposes the Tools submenu's own CommandBar, which AddCommand
              // receives.
              CommandBar oMenuBar = ((CommandBars)_applicationObject.CommandBars)["MenuBar"];
              
              //Place the command on the tools menu. 
              //Find the MenuBar command bar, which is the top-level command bar holding all the main menu items:
              CommandBarControl oControl = oMenuBar.Controls[toolsMenuName];
              
              // This is undocumented, but cast first to CommandBarPopup, which is what Tools returns (undocumented, travel through debugger!)
              CommandBarPopup oCommandBarToolsPopup = (CommandBarPopup)oControl;
              
              
              // find the "ASPX Context" commandbar 
              CommandBars cmdBars = _applicationObject.CommandBars as CommandBars;

              CommandBar oContextCommandBar = cmdBars[contextMenusName];
              // Indexing by name yields one bar called Context; when several bars share that name,
              // the loop below searches all of them for the one whose controls include Merge
              // Cells.
              CommandBar oHtmlEditorCommandBar = cmdBars["Context"];

              CommandBar mergeCells = null;
              foreach (CommandBar cmdbar in cmdBars)
              {
                  if (cmdbar.Name == "Context")
                  {
                      foreach (CommandBarControl ctl in cmdbar.Controls)
                      {
                          // Captions keep the ampersand that marks the keyboard accelerator, so
                          // the match must include it; the first matching bar wins, and the outer
                          // loop stops as well.
                          if (ctl.Caption == "&Merge Cells")
                          {
                              mergeCells = cmdbar;
                              break;
                          }
                      }
                      if (mergeCells != null)
                          break;
                  }
              }


              // All four registrations share one try block, so an ArgumentException from any
              // command skips the registrations that follow it.
              try
              {
                  //Add a command to the Commands collection with the CommandBar helper:
                  AddCommandReturn ret = null;

                  // The returned Command is attached to each context bar at position
                  // Controls.Count, which appends it after the bar's existing items.
                  ret = AddinHelper.AddCommand("ShowSourceCode", "Show Web Connection Code",
                                               "Brings up Web Connection Code for this document", 
                                               101, oCommandBarToolsPopup.CommandBar, 1);
                  CommandBarControl ctlAddedControl = ret.Command.AddControl(oContextCommandBar, oContextCommandBar.Controls.Count) as CommandBarControl; 
                  // Starting a group on the first added control draws a separator, setting the
                  // add-in's commands apart from the bar's existing entries; the later commands
                  // follow inside that group.
                  ctlAddedControl.BeginGroup = true;

                  ctlAddedControl = ret.Command.AddControl(oHtmlEditorCommandBar, oHtmlEditorCommandBar.Controls.Count) as CommandBarControl; 
                  ctlAddedControl.BeginGroup = true;

                  // The Merge Cells bar is optional; when the search above found nothing, the
                  // commands appear only on the other bars.
                  if (mergeCells != null)
                  {
                      ctlAddedControl = ret.Command.AddControl(mergeCells, mergeCells.Controls.Count) as CommandBarControl;
                      ctlAddedControl.BeginGroup = true;
                  }


                  // External Editor
                  ret = AddinHelper.AddCommand("ShowSourceCodeExternal", "Show Web Connection Code in external Editor",
                                               "Brings up Web Connection Code for this document in an external editor", 
                                               102, oCommandBarToolsPopup.CommandBar, 2);
                  ret.Command.AddControl(oContextCommandBar, oContextCommandBar.Controls.Count); 
                  ret.Command.AddControl(oHtmlEditorCommandBar, oHtmlEditorCommandBar.Controls.Count); 

                  if (mergeCells != null)
                      ret.Command.AddControl(mergeCells, mergeCells.Controls.Count);



                  // Browser Execution
                  ret = AddinHelper.AddCommand("BrowsePage", "View in Primary Web Browser",
                                                "Brings up Web Connection Code for this document", 
                                                103, oCommandBarToolsPopup.CommandBar, 3);
                  ret.Command.AddControl(oContextCommandBar, oContextCommandBar.Controls.Count); 
                  ret.Command.AddControl(oHtmlEditorCommandBar, oHtmlEditorCommandBar.Controls.Count); 
                  if (mergeCells != null)
                      ret.Command.AddControl(mergeCells, mergeCells.Controls.Count);


                  // Alternate Web Browser
                  ret = AddinHelper.AddCommand("BrowsePageAlternate", "View in Alternate Web Browser",
                                               "Shows page in secondary Web browser", 
                                               104, oCommandBarToolsPopup.CommandBar, 4);
                  ret.Command.AddControl(oContextCommandBar, oContextCommandBar.Controls.Count); 
                  ret.Command.AddControl(oHtmlEditorCommandBar, oHtmlEditorCommandBar.Controls.Count); 
                  if (mergeCells != null)
                      ret.Command.AddControl(mergeCells, mergeCells.Controls.Count); 
              }
              catch (System.ArgumentException )
              {
                  //If we are here, then the exception is probably because a command with that name
                  //  already exists. If so there is no need to recreate the command and we can 
                  //  safely ignore the exception.
              }
          }
      }
        

    /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.
    /// Receives notification that the Add-in is being unloaded.</summary>
    /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
    /// <param term='custom'>Array of parameters that are host application specific.</param>
    /// <seealso class='IDTExtensibility2' />
    public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
    {
        // Commands are removed only when the host shuts down or the user unloads the add-in; other
        // disconnect modes leave them registered.
        if (disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_HostShutdown ||
            disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_UserClosed)
        {
            AddinHelper.RemoveCommand("ShowSourceCode");
            AddinHelper.RemoveCommand("ShowSourceCodeExternal");
            AddinHelper.RemoveCommand("BrowsePage");
            AddinHelper.RemoveCommand("BrowsePageAlternate");
        }
    }

    /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
    /// Receives notification that the collection of Add-ins has changed.</summary>
    /// <param term='custom'>Array of parameters that are host application specific.</param>
    /// <seealso class='IDTExtensibility2' />		
	public void OnAddInsUpdate(ref System.Array custom)
	{
	}

    /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface.
    /// Receives notification that the host application has completed loading.</summary>
    /// <param term='custom'>Array of parameters that are host application specific.</param>
    /// <seealso class='IDTExtensibility2' />
	public void OnStartupComplete(ref System.Array custom)
	{
	}

    /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
    /// Receives notification that the host application is being unloaded.</summary>
    /// <param term='custom'>Array of parameters that are host application specific.</param>
    /// <seealso class='IDTExtensibility2' />
	public void OnBeginShutdown(ref System.Array custom)
	{
	}

    #region IDTCommandTarget implementation

    /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
    /// <param term='commandName'>The name of the command to determine state for.</param>
    /// <param term='neededText'>Text that is needed for the command.</param>
    /// <param term='status'>The state of the command in the user interface.</param>
    /// <param term='commandText'>Text requested by the neededText parameter.</param>
    /// <seealso class='Exec' />
	public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
	{
        // Only status queries are answered; requests for name or description text fall through
        // with status unchanged.
        if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
        {
            // The host passes names prefixed with WebConnectionAddin.Connect, the add-in's ProgID,
            // ahead of the short names registered in OnConnection.
            if (commandName == "WebConnectionAddin.Connect.ShowSourceCode" || 
                commandName == "WebConnectionAddin.Connect.ShowSourceCodeExternal" ||
                commandName == "WebConnectionAddin.Connect.BrowsePage" ||
                commandName == "WebConnectionAddin.Connect.BrowsePageAlternate" )
            {
                string text = AddinHelper.GetDocumentText();

                
                // Only documents that reference the Westwind.WebConnection.WebControls namespace,
                // compared without regard to case, are enabled; for any other document the method
                // returns and leaves status as the host supplied it.
                if (text.IndexOf("Westwind.WebConnection.WebControls", StringComparison.InvariantCultureIgnoreCase) > -1 )
                    status = vsCommandStatus.vsCommandStatusEnabled + (int)vsCommandStatus.vsCommandStatusSupported;
                else 
                    return;
                
                // *** Get the instance of the object - load Web.config
                if (Fox == null)
                {
                    Fox = new FoxProInterop(_addInInstance);                               
                }
                
                
                // *** Peek for Paths from Web.config
                if (string.IsNullOrEmpty(Fox.WebProjectBasePath))
                {
                    // QueryStatus calls Initialize only while WebProjectBasePath is still empty,
                    // whereas Exec calls it on every run.
                    Fox.Initialize();
                }


                // With no alternate editor configured, the external-source command is marked
                // unsupported, overriding the enabled status set above; the alternate-browser
                // check below works the same way.
                if (string.IsNullOrEmpty(Fox.FoxProEditorAlternate) &&
                    commandName == "WebConnectionAddin.Connect.ShowSourceCodeExternal")
                    status = vsCommandStatus.vsCommandStatusUnsupported;

                if (string.IsNullOrEmpty(Fox.WebBrowserAlternate) &&
                    commandName == "WebConnectionAddin.Connect.BrowsePageAlternate")
                    status = vsCommandStatus.vsCommandStatusUnsupported;
            }
        }
	}
		
    /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
    /// <param term='commandName'>The name of the command to execute.</param>
    /// <param term='executeOption'>Describes how the command should be run.</param>
    /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
    /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
    /// <param term='handled'>Informs the caller if the command was handled or not.</param>
    /// <seealso class='Exec' />
	public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
	{
        // Starts as unhandled, so unmatched commands and non-default execute options are reported
        // back to the host as not handled.
        handled = false;
        if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
        {
            // The prefix matches both source commands:
            // WebConnectionAddin.Connect.ShowSourceCodeExternal contains External, so
            // LoadActiveDocumentClass receives true, while plain ShowSourceCode passes false.
            if (commandName.StartsWith( "WebConnectionAddin.Connect.ShowSourceCode"))
            {
                // *** Get the instance of the object - load Web.config
                if (Fox == null)
                {
                    Fox = new FoxProInterop(_addInInstance);
                }

                Fox.Initialize();
                Fox.LoadActiveDocumentClass(commandName.Contains("External") );
                handled = true;
                    
                return;
            }


            // Same prefix scheme: BrowsePageAlternate contains Alternate and passes true, while
            // BrowsePage passes false.
            if (commandName.StartsWith("WebConnectionAddin.Connect.BrowsePage"))
            {
                // *** Get the instance of the object - load Web.config
                if (Fox == null)
                {
                    Fox = new FoxProInterop(_addInInstance);
                }

                Fox.Initialize();
                // A false result from BrowseActivePage is shown to the user as a warning, and the
                // command is still marked handled.
                if (!Fox.BrowseActivePage(commandName.Contains("Alternate")))
                {
                    MessageBox.Show("Unable to browse - please check your Web.config file settings.",
                        "Web Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                handled = true;
                return;
            }
        }
	}


	#endregion
	
	#region utility methods

    /// <summary>
    /// Diagnostic listing of every named command and every command bar with its control captions
    /// and ids, copied to the clipboard; a message box reports the bar and id of any control whose
    /// caption equals SearchCaption.
    /// </summary>
    private void ShowCommandBarByName(string SearchCaption)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        foreach (Command c in _applicationObject.Commands)
        {
            // Commands with no name or only whitespace are left out of the listing.
            if (c.Name != null && c.Name.Trim() != "")
            {
                sb.Append(c.Name + "\r\n");
            }
        }


        sb.Append("\r\n---------------------------------------------------------\r\n");

        CommandBars cmd = (CommandBars)_applicationObject.CommandBars;
        foreach (CommandBar bar in cmd)
        {

            sb.Append(bar.Name + "  " + bar.Id + " " + bar.ToString() + "\r\n");

            foreach (CommandBarControl ctl in bar.Controls)
            {
                // Null controls and blank captions are skipped before their Caption or Id is
                // appended.
                if (ctl == null ||
                    ctl.Caption.Trim() == "")
                    continue;


                sb.Append("\t" + ctl.Caption + " - " + ctl.Id.ToString() + "\r\n");
                // The comparison is exact and case-sensitive, so the search text must include any
                // ampersand accelerator, as AddInDebug's &Add-in Manager... does; every match
                // produces its own message box.
                if (SearchCaption == ctl.Caption)
                {
                    MessageBox.Show("Search for: " + SearchCaption +
                        "\r\nComamndBar: " + bar.Name + " " + bar.Id +
                        "\r\nID: " + ctl.Id.ToString());

                }
            }

        }

        // The clipboard receives the whole listing, whether or not any caption matched.
        Clipboard.SetDataObject(sb.ToString());
    }


    /// <summary>
    /// Runs the command-bar listing while searching for the Add-in Manager menu caption.
    /// </summary>
    private void AddInDebug()
    {
        ShowCommandBarByName("&Add-in Manager...");
     
    }

    #endregion
  }
}
