// Stand-in for Autodesk's Revit UI API (RevitAPIUI.dll): external applications and commands,
// the ribbon, dockable panes, external events and drag and drop (see TaskDialog.cs). The host
// drives them through the members marked host side: it raises Idling, which first runs the
// raised external events, and it runs a ribbon button's command itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) => Application = application;

        public UIApplication Application { get; }
    }

    public enum Tab
    {
        AddIns,
        Analyze,
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _panels = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(ControlledApplication controlledApplication) => ControlledApplication = controlledApplication;

        public ControlledApplication ControlledApplication { get; }

        /// <summary>Host side: the registered panes, shown through UIApplication.GetDockablePane.</summary>
        public Dictionary<DockablePaneId, DockablePane> DockablePanes { get; } = new Dictionary<DockablePaneId, DockablePane>();

        /// <summary>Host side: the ribbon, its panels by tab name.</summary>
        public IReadOnlyDictionary<string, List<RibbonPanel>> RibbonTabs => _panels;

        public event EventHandler<IdlingEventArgs> Idling;

        public void CreateRibbonTab(string tabName)
        {
            if (_panels.ContainsKey(tabName))
            {
                throw new ArgumentException("The tab exists already.", nameof(tabName));
            }

            _panels[tabName] = new List<RibbonPanel>();
        }

        /// <summary>
        /// This stub throws here until a panel has been created on the tab, because the tab is not
        /// yet listed, whereas Revit returns the add-in's panels on a built-in tab, as an empty
        /// list if there are none.
        /// </summary>
        public List<RibbonPanel> GetRibbonPanels(Tab tab) => GetRibbonPanels(tab.ToString());

        public List<RibbonPanel> GetRibbonPanels(string tabName)
            => _panels.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new ArgumentException("There is no such tab.", nameof(tabName));

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName)
        {
            _panels.TryAdd(tab.ToString(), new List<RibbonPanel>());
            return CreateRibbonPanel(tab.ToString(), panelName);
        }

        /// <summary>
        /// A panel name already on the tab is not checked here, unlike Revit, which throws an
        /// ArgumentException for a duplicate panel name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            GetRibbonPanels(tabName);
            _panels[tabName].Add(panel);
            return panel;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            DockablePanes.Add(id, new DockablePane(id, title, data));
        }

        /// <summary>Host side: the host is idle; runs the raised external events first.</summary>
        public void RaiseIdling(UIApplication uiApplication)
        {
            ExternalEvent.RunRaised(uiApplication);
            Idling?.Invoke(uiApplication, new IdlingEventArgs());
        }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) => Name = name;

        public string Name { get; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push buttons are made: any other RibbonItemData fails this cast with an
            // InvalidCastException, whereas Revit also builds pulldown buttons, split buttons and
            // other items from their data.
            var item = new PushButton((PushButtonData)itemData);
            Items.Add(item);
            return item;
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) => Name = name;

        public string Name { get; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
        public ImageSource LargeImage { get; set; }
        public ImageSource Image { get; set; }
    }

    public abstract class RibbonItem
    {
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) => Data = data;

        /// <summary>Host side: what the button runs.</summary>
        public PushButtonData Data { get; }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) => Guid = guid;

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public enum DockPosition
    {
        Floating,
        Left,
        Right,
        Top,
        Bottom,
        Tabbed,
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
        public DockablePaneId TabBehind { get; set; }
        public int MinimumHeight { get; set; }
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        internal DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            Title = title;
            Data = data;
        }

        public DockablePaneId Id { get; }
        public string Title { get; }
        public DockablePaneProviderData Data { get; }
        public bool IsShown { get; private set; }

        public void Show() => IsShown = true;
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    /// <summary>Runs its handler in the host's API context, at the next idle time after Raise.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> Raised = new List<ExternalEvent>();
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            if (Raised.Contains(this)) return ExternalEventRequest.Pending;
            Raised.Add(this);
            return ExternalEventRequest.Accepted;
        }

        internal static void RunRaised(UIApplication uiApplication)
        {
            var raised = Raised.ToList();
            Raised.Clear();
            raised.ForEach(e => e._handler.Execute(uiApplication));
        }
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
    }

    public interface IDropHandler
    {
        void Execute(UIDocument document, object data);
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>
    /// These arguments are empty in this stub, unlike Revit, where they also offer
    /// SetRaiseWithoutDelay.
    /// </summary>
    public class IdlingEventArgs : EventArgs
    {
    }
}
