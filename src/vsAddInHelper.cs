/*
 * Helper for the add-in's dealings with the development environment: registers a named command and
 * places it on a command bar, removes a command by its short name, and reads the active document's
 * text.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace Westwind.Tools.Addins
{
    /// <summary>
    /// Wraps command registration and document access for an Add-in.
    /// </summary>
    public class vsAddInHelper
    {
        private AddIn AddIn;
        private DTE2 DTE;

        public vsAddInHelper(AddIn addIn)
        {
            this.AddIn = addIn;
            this.DTE = (DTE2)addIn.DTE;
        }

        /// <summary>
        /// Registers a named command and places it on the command bar at the given position.
        /// An ArgumentException from a command that is already registered is left to the caller.
        /// </summary>
        public AddCommandReturn AddCommand(string name, string caption, string tooltip, int iconId, CommandBar commandBar, int position)
        {
            Commands2 commands = (Commands2)this.DTE.Commands;
            object[] contextGuids = new object[] { };

            AddCommandReturn ret = new AddCommandReturn();
            ret.Command = commands.AddNamedCommand2(this.AddIn, name, caption, tooltip, true, iconId, ref contextGuids,
                (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
            ret.CommandBarControl = ret.Command.AddControl(commandBar, position) as CommandBarControl;
            return ret;
        }

        /// <summary>
        /// Deletes the add-in's command of this name; a name that is not registered is skipped.
        /// </summary>
        public void RemoveCommand(string name)
        {
            Command command;
            try
            {
                command = this.DTE.Commands.Item(this.AddIn.ProgID + "." + name, -1);
            }
            catch (ArgumentException)
            {
                return;
            }
            command.Delete();
        }

        /// <summary>
        /// Returns the whole text of the active document, or "" when there is none or it holds no text.
        /// </summary>
        public string GetDocumentText()
        {
            Document doc = this.DTE.ActiveDocument;
            if (doc == null)
                return "";

            TextDocument textDoc = doc.Object("TextDocument") as TextDocument;
            if (textDoc == null)
                return "";

            return textDoc.StartPoint.CreateEditPoint().GetText(textDoc.EndPoint);
        }
    }

    /// <summary>
    /// The command that AddCommand registered and the control it placed.
    /// </summary>
    public class AddCommandReturn
    {
        public Command Command;
        public CommandBarControl CommandBarControl;
    }
}
