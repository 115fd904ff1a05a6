// Stand-in for the development environment (Visual Studio), for running the add-in here: the plain
// objects behind the interfaces that StandIn hands out, holding only the members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace VsHost
{
    /// <summary>DTE2: the environment's root object.</summary>
    public class Dte
    {
        public Dte(string pageFile, int localeId)
        {
            LocaleID = localeId;
            AddIn = new AddInObject { ProgID = "WebConnectionAddin.Connect", DTE = this };
            ActiveDocument = pageFile == null ? null : new DocumentObject { FullName = Path.GetFullPath(pageFile) };
            Bar tools = new Bar("Tools", "&Options...", "&Add-in Manager...");
            Bar menuBar = new Bar("MenuBar", "&File", "&Edit", "&View", "&Help");
            menuBar.Items.Insert(3, new Control { Caption = localeId == 1031 ? "Extras" : "Tools", CommandBar = tools });
            Bars.Items.AddRange(new[] { menuBar, tools, new Bar("ASPX Context", "Cu&t", "&Copy", "&Paste"),
                new Bar("Context", "&Go To Definition", "&Copy"), new Bar("Context", "&Insert", "&Merge Cells", "&Delete"),
                new Bar("Context", "&Undo") });
        }

        public int LocaleID { get; set; }
        public AddInObject AddIn { get; set; }
        public DocumentObject ActiveDocument { get; set; }
        public readonly BarList Bars = new BarList();
        public object CommandBars { get { return StandIn.Of<CommandBars>(Bars); } }
        public CommandList Commands { get; } = new CommandList();
        public ItemOperationsObject ItemOperations { get; } = new ItemOperationsObject();
    }

    /// <summary>Lookup by name, as the environment's collections do it: an unknown name throws ArgumentException.</summary>
    static class Find
    {
        public static T First<T>(IEnumerable<T> items, Func<T, bool> match, string missing) where T : class
        {
            T found = items.FirstOrDefault(match);
            if (found == null)
                throw new ArgumentException(missing);
            return found;
        }
    }

    public class AddInObject
    {
        public string ProgID { get; set; }
        public Dte DTE { get; set; }
    }

    /// <summary>Commands2: the registered named commands.</summary>
    public class CommandList
    {
        public readonly List<CommandObject> Items = new List<CommandObject>();

        /// <summary>
        /// Bitmap, status, style, control type and context GUIDs are ignored here, unlike Visual
        /// Studio, which stores them with the command.
        /// </summary>
        public CommandObject AddNamedCommand2(AddInObject addIn, string name, string buttonText, string tooltip, bool msoButton,
            object bitmap, ref object[] contextUIGuids, int status, int style, EnvDTE80.vsCommandControlType controlType)
        {
            string fullName = addIn.ProgID + "." + name;
            if (Items.Any(c => c.Name == fullName))
                throw new ArgumentException("A command named " + fullName + " already exists.");
            CommandObject command = new CommandObject { Name = fullName, Caption = buttonText, Owner = this };
            Items.Add(command);
            return command;
        }

        /// <summary>
        /// The id argument is ignored here, unlike Visual Studio, which uses it to pick a command
        /// together with a GUID.
        /// </summary>
        public CommandObject Item(object index, int id)
        {
            return Find.First(Items, c => c.Name == (string)index, "No command named " + index);
        }

        public IEnumerator GetEnumerator() { return Items.Select(c => StandIn.Of<Command>(c)).GetEnumerator(); }
    }

    public class CommandObject
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public CommandList Owner;
        private readonly List<Bar> PlacedOn = new List<Bar>();

        /// <summary>Inserts a control for this command into the bar at the 1-based position.</summary>
        public object AddControl(object owner, int position)
        {
            Bar bar = (Bar)owner;
            Control control = new Control { Caption = Caption, Command = this };
            bar.Items.Insert(Math.Min(Math.Max(position - 1, 0), bar.Items.Count), control);
            PlacedOn.Add(bar);
            return StandIn.Of<CommandBarControl>(control);
        }

        public void Delete()
        {
            Owner.Items.Remove(this);
            foreach (Bar bar in PlacedOn)
                bar.Items.RemoveAll(c => c.Command == this);
        }
    }

    /// <summary>CommandBars: indexed by name, the first bar of that name.</summary>
    public class BarList
    {
        public readonly List<Bar> Items = new List<Bar>();

        public Bar get_Item(object index)
        {
            return Find.First(Items, b => b.Name == (string)index, "No command bar named " + index);
        }

        public IEnumerator GetEnumerator() { return Items.Select(b => StandIn.Of<CommandBar>(b)).GetEnumerator(); }
    }

    /// <summary>CommandBar; a bar serves as its own CommandBarControls, indexed by caption.</summary>
    public class Bar
    {
        public Bar(string name, params string[] captions)
        {
            Name = name;
            Items.AddRange(captions.Select(c => new Control { Caption = c }));
        }

        public string Name { get; set; }
        public readonly List<Control> Items = new List<Control>();
        public int Id { get { return 0; } }
        public Bar Controls { get { return this; } }
        public int Count { get { return Items.Count; } }

        public Control get_Item(object index)
        {
            return Find.First(Items, c => c.Caption == (string)index, "No control captioned " + index + " on " + Name);
        }

        public IEnumerator GetEnumerator() { return Items.Select(c => StandIn.Of<CommandBarControl>(c)).GetEnumerator(); }
    }

    /// <summary>CommandBarControl, and CommandBarPopup when it holds a CommandBar.</summary>
    public class Control
    {
        public string Caption { get; set; }
        public bool BeginGroup { get; set; }
        public int Id { get { return 0; } }
        public Bar CommandBar { get; set; }
        public CommandObject Command;
    }

    /// <summary>Document, whose text is its file's.</summary>
    public class DocumentObject
    {
        public string FullName { get; set; }

        /// <summary>
        /// modelKind is ignored and the saved file is read from disk on each call, unlike Visual
        /// Studio, which gives the editor's buffer with unsaved edits.
        /// </summary>
        public object Object(string modelKind)
        {
            string text = File.ReadAllText(FullName);
            return StandIn.Of<TextDocument>(new TextDocumentObject { StartPoint = new Point(text, 0), EndPoint = new Point(text, text.Length) });
        }
    }

    public class TextDocumentObject
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    /// <summary>TextPoint and EditPoint: an offset into the document's text.</summary>
    public class Point
    {
        private readonly string Text;
        private readonly int Offset;

        public Point(string text, int offset) { Text = text; Offset = offset; }

        public Point CreateEditPoint() { return new Point(Text, Offset); }

        /// <summary>
        /// Only a point is accepted here; a character count, which EditPoint.GetText also takes,
        /// fails the cast.
        /// </summary>
        public string GetText(object pointOrCount) { return Text.Substring(Offset, ((Point)pointOrCount).Offset - Offset); }
    }

    public class ItemOperationsObject
    {
        public readonly List<string> Opened = new List<string>();

        /// <summary>
        /// Returns null here, unlike Visual Studio, which returns the window the file opened in.
        /// </summary>
        public Window OpenFile(string fileName, string viewKind)
        {
            Opened.Add(fileName + " " + viewKind);
            Console.WriteLine("opened in editor: " + fileName);
            Console.WriteLine(File.ReadAllText(fileName));
            return null;
        }
    }
}
