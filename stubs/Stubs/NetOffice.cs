// Stand-in for NetOffice (its Word and Office wrappers) and for Word itself, the add-in's host,
// which can't be had: a plain model of the objects the add-in calls. The application has the
// Standard and Text command bars, a document with a selection where pictures and hyperlinks are
// inserted, and the right-click event. A host raises the add-in's connection and start-up through
// IDTExtensibility2, as Word does, and clicks buttons with CommandBarButton.Execute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NetOffice.Tools
{
    public enum ext_ConnectMode { ext_cm_AfterStartup, ext_cm_Startup, ext_cm_External, ext_cm_CommandLine }

    public delegate void OnConnectionEventHandler(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
    public delegate void OnStartupCompleteEventHandler(ref Array custom);

    /// <summary>What the host calls on a COM add-in.</summary>
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnStartupComplete(ref Array custom);
    }

    /// <summary>Name, description and load behaviour of a COM add-in, read by Word's registration; the stand-in keeps none.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class COMAddinAttribute : Attribute
    {
        public COMAddinAttribute(string name, string description, int loadBehavior)
        {
        }
    }
}

namespace NetOffice.WordApi.Tools
{
    using NetOffice.Tools;

    /// <summary>Base of a Word add-in: the host's calls become the add-in's events.</summary>
    public class COMAddin : IDTExtensibility2
    {
        /// <summary>Word's application, set when the host connects.</summary>
        public NetOffice.WordApi.Application Application { get; private set; }

        public event OnConnectionEventHandler OnConnection;
        public event OnStartupCompleteEventHandler OnStartupComplete;

        void IDTExtensibility2.OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application = (NetOffice.WordApi.Application)application;
            if (OnConnection != null) OnConnection(application, connectMode, addInInst, ref custom);
        }

        void IDTExtensibility2.OnStartupComplete(ref Array custom)
        {
            if (OnStartupComplete != null) OnStartupComplete(ref custom);
        }
    }
}

namespace NetOffice.WordApi
{
    public delegate void Application_WindowBeforeRightClickEventHandler(Selection Sel, ref bool Cancel);

    public class Application
    {
        public Application()
        {
            CommandBars = new OfficeApi.CommandBars(new OfficeApi.CommandBar("Standard"), new OfficeApi.CommandBar("Text"));
            ActiveDocument = new Document();
            Selection = new Selection(ActiveDocument);
            ActiveWindow = new Window();
        }

        public string Name { get { return "Microsoft Word"; } }
        public string Version { get { return "15.0"; } }
        public OfficeApi.CommandBars CommandBars { get; private set; }
        public Document ActiveDocument { get; private set; }
        public Selection Selection { get; private set; }
        public Window ActiveWindow { get; private set; }

        public event Application_WindowBeforeRightClickEventHandler WindowBeforeRightClickEvent;

        /// <summary>Brings Word to the front; the stand-in has no window to show.</summary>
        public void Activate()
        {
        }

        /// <summary>The user right-clicks in the document: the event is raised before the shortcut menu shows.</summary>
        public bool RightClick()
        {
            bool cancel = false;
            if (WindowBeforeRightClickEvent != null) WindowBeforeRightClickEvent(Selection, ref cancel);
            return cancel;
        }
    }

    public class Window
    {
        /// <summary>Brings the document window to the front; the stand-in has no window to show.</summary>
        public void Activate()
        {
        }
    }

    /// <summary>The document's content as the items inserted into it, in order.</summary>
    public class Document
    {
        public Document()
        {
            Content = new List<object>();
            InlineShapes = new InlineShapes(this);
            Hyperlinks = new Hyperlinks(this);
        }

        public List<object> Content { get; private set; }
        public InlineShapes InlineShapes { get; private set; }
        public Hyperlinks Hyperlinks { get; private set; }
    }

    public class Selection
    {
        internal Selection(Document document)
        {
            Document = document;
            Range = new Range(document);
        }

        public Document Document { get; private set; }
        public Range Range { get; private set; }
        public InlineShapes InlineShapes { get { return Document.InlineShapes; } }
    }

    public class Range
    {
        internal Range(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    public class InlineShape
    {
        /// <summary>The picture, read when it was inserted.</summary>
        public byte[] Picture { get; internal set; }
        public string FileName { get; internal set; }
    }

    public class InlineShapes : IEnumerable<InlineShape>
    {
        private readonly Document document;

        internal InlineShapes(Document document)
        {
            this.document = document;
        }

        /// <summary>Inserts the picture file at the selection; the document keeps its content.</summary>
        public InlineShape AddPicture(string fileName, object linkToFile = null, object saveWithDocument = null, object range = null)
        {
            InlineShape shape = new InlineShape() { FileName = fileName, Picture = File.ReadAllBytes(fileName) };
            document.Content.Add(shape);
            return shape;
        }

        public int Count { get { return this.Count(); } }
        public IEnumerator<InlineShape> GetEnumerator() { return document.Content.OfType<InlineShape>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Hyperlink
    {
        public string Address { get; internal set; }
        public string TextToDisplay { get; internal set; }
        public string ScreenTip { get; internal set; }
    }

    public class Hyperlinks : IEnumerable<Hyperlink>
    {
        private readonly Document document;

        internal Hyperlinks(Document document)
        {
            this.document = document;
        }

        /// <summary>Inserts a hyperlink to the address at the anchor (the selection's range).</summary>
        public Hyperlink Add(object anchor, object address, object subAddress = null, object screenTip = null, object textToDisplay = null, object target = null)
        {
            Hyperlink link = new Hyperlink() { Address = (string)address, ScreenTip = screenTip as string, TextToDisplay = textToDisplay as string ?? (string)address };
            document.Content.Add(link);
            return link;
        }

        public int Count { get { return this.Count(); } }
        public IEnumerator<Hyperlink> GetEnumerator() { return document.Content.OfType<Hyperlink>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace NetOffice.OfficeApi
{
    public delegate void CommandBarButton_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : IEnumerable<CommandBar>
    {
        private readonly List<CommandBar> bars;

        public CommandBars(params CommandBar[] bars)
        {
            this.bars = bars.ToList();
        }

        /// <summary>The bar of that name; an unknown name throws, as Office does.</summary>
        public CommandBar this[object index]
        {
            get
            {
                CommandBar bar = bars.FirstOrDefault(b => b.Name == (string)index);
                if (bar == null) throw new ArgumentException("没有这个工具栏：" + index);
                return bar;
            }
        }

        /// <summary>The first control of any bar with the tag (type, id and visibility are not compared).</summary>
        public CommandBarControl FindControl(object type, object id, object tag, object visible)
        {
            return bars.SelectMany(b => b.Controls).FirstOrDefault(c => tag is string && c.Tag == (string)tag);
        }

        public IEnumerator<CommandBar> GetEnumerator() { return bars.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CommandBar
    {
        public CommandBar(string name)
        {
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; private set; }
        public CommandBarControls Controls { get; private set; }

        /// <summary>Back to the built-in state: the temporary controls added by add-ins go.</summary>
        public void Reset()
        {
            Controls.RemoveTemporary();
        }
    }

    public class CommandBarControls : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        /// <summary>The control with that caption; an unknown caption throws, as Office does.</summary>
        public CommandBarControl this[object index]
        {
            get
            {
                CommandBarControl control = controls.FirstOrDefault(c => c.Caption == (string)index);
                if (control == null) throw new ArgumentException("没有这个按钮：" + index);
                return control;
            }
        }

        public int Count { get { return controls.Count; } }

        public CommandBarControl Add(Enums.MsoControlType type, object id, object parameter, object before, object temporary)
        {
            CommandBarControl control = new CommandBarButton() { Temporary = temporary is bool && (bool)temporary };
            controls.Add(control);
            return control;
        }

        internal void RemoveTemporary()
        {
            controls.RemoveAll(c => c.Temporary);
        }

        /// <summary>Enumerates a copy, so a bar can be reset while its controls are walked.</summary>
        public IEnumerator<CommandBarControl> GetEnumerator() { return controls.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CommandBarControl
    {
        public CommandBarControl()
        {
            Caption = "";
            Tag = "";
            Visible = true;
        }

        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }
        public bool Temporary { get; internal set; }
    }

    public class CommandBarButton : CommandBarControl
    {
        public Enums.MsoButtonStyle Style { get; set; }
        public Enums.MsoButtonState State { get; set; }
        public stdole.Picture Picture { get; set; }

        public event CommandBarButton_ClickEventHandler ClickEvent;

        /// <summary>The user clicks the button.</summary>
        public void Execute()
        {
            bool cancel = false;
            if (ClickEvent != null) ClickEvent(this, ref cancel);
        }
    }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoControlType { msoControlButton = 1 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1 }
}
