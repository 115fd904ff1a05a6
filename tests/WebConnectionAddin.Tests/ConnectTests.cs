using System;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using VsHost;
using WebConnectionAddin;
using Xunit;

namespace WebConnectionAddin.Tests
{
    /// <summary>
    /// Each job of the add-in, run through Connect as the host start joins it, on a small web
    /// project written into a temporary folder.
    /// </summary>
    public class ConnectTests
    {
        /// <summary>
        /// Expected registration order; the context bars are expected to hold the controls in this
        /// order too, while the Tools bar is compared sorted.
        /// </summary>
        static readonly string[] Names = { "ShowSourceCode", "ShowSourceCodeExternal", "BrowsePage", "BrowsePageAlternate" };

        /// <summary>
        /// Writes Web.config with the given appSettings, the page at pagePath with its code file, and
        /// the script "record" that writes its arguments to args.txt. Returns the page's full path.
        /// </summary>
        static string Site(string appSettings, string pagePath = "Default.aspx", string page = null)
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string pageFile = Path.Combine(root, pagePath);
            Directory.CreateDirectory(Path.GetDirectoryName(pageFile));
            // RECORD inside appSettings becomes the script's full path, so a setting can name it
            // as editor or browser.
            File.WriteAllText(Path.Combine(root, "Web.config"),
                "<configuration><appSettings>" + appSettings.Replace("RECORD", Path.Combine(root, "record")) + "</appSettings></configuration>");
            File.WriteAllText(pageFile, page ?? "<%@ Page Language=\"C#\" CodeFile=\"Default.aspx.cs\" %>\n" +
                "<%@ Register TagPrefix=\"ww\" Namespace=\"Westwind.WebConnection.WebControls\" %>\n<html></html>");
            // The code file is the page's path with .cs appended; for a page named Default.aspx
            // this is the file the default Page directive names.
            File.WriteAllText(pageFile + ".cs", "public partial class _Default { }");
            File.WriteAllText(Path.Combine(root, "record"), "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            // The execute bit is needed because the configured paths are started directly as
            // programs, not through a shell.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(root, "record")).WaitForExit();
            return pageFile;
        }

        const string Alternates = "<add key=\"FoxProEditorAlternate\" value=\"RECORD\"/><add key=\"WebBrowserAlternate\" value=\"RECORD\"/>";
        const string Url = "<add key=\"WebProjectUrl\" value=\"http://localhost/sample\"/>";

        /// <summary>
        /// Connects as at startup; OnStartupComplete is not called here.
        /// </summary>
        static Connect Load(Dte dte)
        {
            Connect connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(StandIn.Of<DTE2>(dte), ext_ConnectMode.ext_cm_Startup, StandIn.Of<AddIn>(dte.AddIn), ref custom);
            return connect;
        }

        /// <summary>
        /// Status starts at the given value, so a test can tell what QueryStatus leaves in it.
        /// </summary>
        static vsCommandStatus Query(Connect connect, string name, vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported)
        {
            object text = null;
            connect.QueryStatus("WebConnectionAddin.Connect." + name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            return status;
        }

        static bool Exec(Connect connect, string name)
        {
            object varIn = null, varOut = null;
            bool handled = false;
            connect.Exec("WebConnectionAddin.Connect." + name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            return handled;
        }

        /// <summary>The arguments the record script was started with, once it has written them.</summary>
        static string Recorded(string pageFile)
        {
            string root = Path.GetDirectoryName(pageFile);
            // Walks up from the page's folder, because pages may sit in subfolders such as orders
            // while the script sits at the site's root.
            while (!File.Exists(Path.Combine(root, "record")))
                root = Path.GetDirectoryName(root);
            string file = Path.Combine(root, "args.txt");
            // The started process runs on its own, so this polls up to 100 times at 50 ms, about
            // five seconds; the extra sleep gives the script time to finish writing once the file
            // appears.
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                System.Threading.Thread.Sleep(50);
            System.Threading.Thread.Sleep(50);
            return File.ReadAllText(file).Trim();
        }

        static string[] Placed(Bar bar)
        {
            // Controls without a command are the bar's own captions and are skipped; the rest keep
            // bar order.
            return bar.Items.Where(c => c.Command != null).Select(c => c.Command.Name.Substring("WebConnectionAddin.Connect.".Length)).ToArray();
        }

        [Theory]
        [InlineData(1033, "Tools")]
        [InlineData(1031, "Extras")]
        [InlineData(1043, "Tools")]
        public void OnConnectionPlacesTheFourCommandsOnEachBar(int locale, string toolsCaption)
        {
            Dte dte = new Dte(Site(""), locale);
            Load(dte);

            Assert.Equal(Names.Select(n => "WebConnectionAddin.Connect." + n), dte.Commands.Items.Select(c => c.Name));
            // The Tools bar is reached through the MenuBar control that holds it, whose caption
            // depends on the locale: the stub names it "Extras" only for 1031.
            Bar tools = dte.Bars.get_Item("MenuBar").get_Item(toolsCaption).CommandBar;
            Assert.Equal(Names.OrderBy(n => n), Placed(tools).OrderBy(n => n));
            Assert.Equal(Names, Placed(dte.Bars.get_Item("ASPX Context")));
            // Several bars share the name Context; lookup gets the first, and the next assertion
            // picks another by one of its captions, so every one of them is expected to get the
            // commands.
            Assert.Equal(Names, Placed(dte.Bars.Items.First(b => b.Name == "Context")));
            Assert.Equal(Names, Placed(dte.Bars.Items.First(b => b.Items.Any(c => c.Caption == "&Merge Cells"))));
        }

        [Fact]
        public void OnConnectionAgainLeavesTheRegisteredCommands()
        {
            Dte dte = new Dte(Site(""), 1033);
            Load(dte);
            // A second connection on the same environment is expected to leave exactly four
            // commands, without failing on the stub's duplicate-name ArgumentException.
            Load(dte);

            Assert.Equal(4, dte.Commands.Items.Count);
        }

        [Fact]
        public void QueryStatusOffersCommandsOnlyForWebConnectionPages()
        {
            Dte dte = new Dte(Site(Alternates), 1033);
            Connect connect = Load(dte);
            foreach (string name in Names)
                Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, Query(connect, name));

            // A plain .htm page in an otherwise configured site; starting from Invisible, every
            // command is expected to stay Invisible.
            dte = new Dte(Site(Alternates, "Plain.htm", "<html>plain</html>"), 1033);
            connect = Load(dte);
            foreach (string name in Names)
                Assert.Equal(vsCommandStatus.vsCommandStatusInvisible, Query(connect, name, vsCommandStatus.vsCommandStatusInvisible));

            // With no appSettings, the external editor and alternate browser commands are expected
            // Unsupported (status 0), while ShowSourceCode stays enabled.
            dte = new Dte(Site(""), 1033);
            connect = Load(dte);
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, Query(connect, "ShowSourceCodeExternal"));
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, Query(connect, "BrowsePageAlternate"));
            Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, Query(connect, "ShowSourceCode"));
        }

        [Fact]
        public void ShowSourceCodeOpensTheCodeFileInTheEditor()
        {
            // Web.config is found one folder up, and the code file is resolved beside the page;
            // the stub records path and view kind joined by a space.
            string page = Site("", Path.Combine("orders", "Default.aspx"));
            Dte dte = new Dte(page, 1033);

            Assert.True(Exec(Load(dte), "ShowSourceCode"));
            Assert.Equal(new[] { page + ".cs " + EnvDTE.Constants.vsViewKindCode }, dte.ItemOperations.Opened);
        }

        [Fact]
        public void ShowSourceCodeExternalStartsTheConfiguredEditor()
        {
            string page = Site(Alternates);

            Assert.True(Exec(Load(new Dte(page, 1033)), "ShowSourceCodeExternal"));
            // The quotes LoadActiveDocumentClass puts around the path are consumed in argument
            // splitting, so args.txt holds the bare path.
            Assert.Equal(page + ".cs", Recorded(page));
        }

        [Fact]
        public void BrowseActivePageNeedsTheProjectUrl()
        {
            Dte dte = new Dte(Site(Alternates), 1033);
            FoxProInterop fox = new FoxProInterop(StandIn.Of<AddIn>(dte.AddIn));
            fox.Initialize();

            // Alternates are set but WebProjectUrl is not, so the call returns false before any
            // browser starts.
            Assert.False(fox.BrowseActivePage(false));
        }

        [Fact]
        public void BrowsePageAlternateShowsThePageUrlInTheConfiguredBrowser()
        {
            string page = Site(Alternates + Url, Path.Combine("orders", "List.aspx"));

            Assert.True(Exec(Load(new Dte(page, 1033)), "BrowsePageAlternate"));
            Assert.Equal("http://localhost/sample/orders/List.aspx", Recorded(page));
        }

        [Fact]
        public void InitializeFollowsTheActiveDocument()
        {
            Dte dte = new Dte(Site(Alternates + Url), 1033);
            FoxProInterop fox = new FoxProInterop(StandIn.Of<AddIn>(dte.AddIn));
            fox.Initialize();
            Assert.Equal(Path.GetDirectoryName(dte.ActiveDocument.FullName), fox.WebProjectBasePath);

            // This file lies directly in the temporary folder, where no Web.config is expected on
            // the way up.
            string outside = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".aspx");
            File.WriteAllText(outside, "");
            dte.ActiveDocument.FullName = outside;
            fox.Initialize();

            // Initialize clears its fields before searching, so values from the earlier site don't
            // survive.
            Assert.Equal(new[] { "", "", "" }, new[] { fox.WebProjectBasePath, fox.FoxProEditorAlternate, fox.WebBrowserAlternate });
            Assert.False(fox.BrowseActivePage(true));
        }

        [Fact]
        public void OnDisconnectionAtShutdownRemovesTheCommands()
        {
            Dte dte = new Dte(Site(""), 1033);
            Connect connect = Load(dte);
            Array custom = new object[0];

            connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Assert.Empty(dte.Commands.Items);
            Assert.DoesNotContain(dte.Bars.Items.SelectMany(b => b.Items), c => c.Command != null);
            // A second disconnection, with nothing left to remove, is expected not to throw.
            connect.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
        }
    }
}
