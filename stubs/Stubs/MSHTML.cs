// Stand-in for the MSHTML interop assembly (not available): the members of Internet Explorer's
// document that the project calls, declared as dispatch interfaces, and the document's
// context-menu event, received through the document's connection point.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MSHTML
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        /// <summary>
        /// Only parentWindow is declared, whereas the interop IHTMLDocument2 carries the document's
        /// full set of properties and methods; because the interface is IDispatch-based, calls are
        /// made by DispId, so the absent members do not shift this one.
        /// </summary>
        [DispId(1034)]
        IHTMLWindow2 parentWindow { get; }
    }

    [ComImport, Guid("332C4427-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLWindow2
    {
        [DispId(1165)]
        object execScript(string code, string language);
    }

    [ComImport, Guid("3050F260-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocumentEvents
    {
        [DispId(1023)]
        bool oncontextmenu();
    }

    public delegate bool HTMLDocumentEvents_oncontextmenuEventHandler();

    [ComEventInterface(typeof(HTMLDocumentEvents), typeof(HTMLDocumentEvents_EventProvider))]
    public interface HTMLDocumentEvents_Event
    {
        event HTMLDocumentEvents_oncontextmenuEventHandler oncontextmenu;
    }

    [ClassInterface(ClassInterfaceType.None)]
    public sealed class HTMLDocumentEvents_SinkHelper : HTMLDocumentEvents
    {
        internal HTMLDocumentEvents_oncontextmenuEventHandler Handler;
        internal int Cookie;

        public bool oncontextmenu()
        {
            return Handler == null || Handler();
        }
    }

    /// <summary>Advises one sink on the document's HTMLDocumentEvents connection point per handler.</summary>
    public sealed class HTMLDocumentEvents_EventProvider : HTMLDocumentEvents_Event
    {
        private readonly IConnectionPoint point;
        private readonly List<HTMLDocumentEvents_SinkHelper> sinks = new List<HTMLDocumentEvents_SinkHelper>();

        public HTMLDocumentEvents_EventProvider(object source)
        {
            Guid iid = typeof(HTMLDocumentEvents).GUID;
            ((IConnectionPointContainer)source).FindConnectionPoint(ref iid, out point);
        }

        public event HTMLDocumentEvents_oncontextmenuEventHandler oncontextmenu
        {
            add
            {
                lock (sinks)
                {
                    var sink = new HTMLDocumentEvents_SinkHelper { Handler = value };
                    point.Advise(sink, out sink.Cookie);
                    sinks.Add(sink);
                }
            }
            remove
            {
                lock (sinks)
                {
                    var sink = sinks.Find(s => s.Handler == value);
                    if (sink != null)
                    {
                        point.Unadvise(sink.Cookie);
                        sinks.Remove(sink);
                    }
                }
            }
        }
    }
}
