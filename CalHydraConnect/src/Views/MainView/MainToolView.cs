/*
 * Builds the main dockable pane and wires its buttons to actions. Command only queues an action on
 * the shared TransactionEventHandler and raises the one ExternalEvent, so the document-bound
 * actions run later in the host's API context. ClearCache and the license manager run at once
 * instead. Client looks up the client of the active document; the first time it meets a client, it
 * subscribes so that finished calculations of the active trade queue a results refresh, and it
 * attaches the client to the messages pane. The results rows are rebuilt after every transfer into
 * the model, and they feed the show, redimension and selection-sync commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalHydraConnect.Commands;
using CalHydraConnect.Properties;
using CalHydraConnect.Services;
using CalHydraConnect.Services.FamilyInsertionService.FamilyDropHandler;
using CalHydraConnect.Transactions;
using CalHydraConnect.Ui.Controls.MainView;
using CalHydraConnect.Ui.Controls.ReDimensioning;
using Dendrit.Ui.Wpf.Commands;
using Dendrit.Utils.Common;

namespace CalHydraConnect.Views.MainView
{
    /// <summary>
    /// The dockable pane with the main control: its commands run in the host's API context on the
    /// client of the active document and the active trade; the results tab compares the calculated
    /// sizes with the model.
    /// </summary>
    public class MainToolView
    {
        /// <summary>
        /// The pane is registered under this id in the constructor and found again by it in Show,
        /// so both calls must use the same value.
        /// </summary>
        private const string ViewId = "3E6B2D71-94C8-4F0A-B5E2-7C1D9A6F4B28";
        private readonly MainCtrl _mainCtrl = new MainCtrl();
        private readonly LicenseService _licenseService;
        /// <summary>
        /// This one handler and one external event are shared by every queued command; each command
        /// enqueues its action and raises the event so the host calls the handler.
        /// </summary>
        private readonly TransactionEventHandler _eventHandler = new TransactionEventHandler();
        private readonly ExternalEvent _externalEvent;
        /// <summary>
        /// Clients already subscribed to; the set keeps a client reached again through Client from
        /// being subscribed twice, which would queue every refresh twice.
        /// </summary>
        private readonly HashSet<CalHydraClient> _clients = new HashSet<CalHydraClient>();
        /// <summary>
        /// Stays null until Show or the first queued action; until then the drag handler does
        /// nothing.
        /// </summary>
        private UIApplication _uiApplication;

        public MainToolView(UIControlledApplication application, LicenseService licenseService)
        {
            _licenseService = licenseService;
            _externalEvent = ExternalEvent.Create(_eventHandler);

            // The license state is copied only here and again after the license manager closes.
            _mainCtrl.IsLicenseAvailable = licenseService.IsLicenseAvailable;
            // The lambdas read the active document, trade and room mode when the host runs them,
            // not when the command is built.
            _mainCtrl.Import2CalHydraCommand = Command(app => Client(app).ImportNetwork(app.ActiveUIDocument.Document, TradeSelector.Instance.ActiveTrade, _mainCtrl.SelectedRoomImportMode));
            // Runs at once, not through the external event, because it only sets flags.
            _mainCtrl.ClearCacheCommand = new DelegateCommand(ClearCache);
            _mainCtrl.ShowPipeSystemMappingCommand = Command(app => Client(app).ShowPipeSystemMappingDialog(app.ActiveUIDocument.Document, TradeSelector.Instance.ActiveTrade));
            _mainCtrl.ShowFamilyMappingsCommand = Command(app => Client(app).ShowComponentsDialog(app.ActiveUIDocument.Document, TradeSelector.Instance.ActiveTrade));
            _mainCtrl.ShowAreaMappingCommand = Command(app => Client(app).ShowAreaMappingDialog(app.ActiveUIDocument.Document, TradeSelector.Instance.ActiveTrade));
            _mainCtrl.ShowPipeTypeMappingCommand = Command(app => Client(app).ShowPipeTypeMappingDialog(app.ActiveUIDocument.Document, TradeSelector.Instance.ActiveTrade));
            // An empty ignore set transfers every element of the result.
            _mainCtrl.Import2RevitCommand = Command(app => Import2Revit(app, new HashSet<long>()));
            _mainCtrl.ShowMessagesToolViewCommand = Command(app => ShowMessagesToolViewCommand.ShowMessages(app));
            _mainCtrl.FlipElementCommand = Command(app => SelectionChangedWatcher.Instance.SelectedElements.ToList()
                .ForEach(e => MepModelFlipService.TryFlipElement(app.ActiveUIDocument.Document, e)));
            _mainCtrl.LoadLabelFamiliesUiCommand = Command(LoadLabelFamiliesService.LoadLabelFamilies);
            // Runs at once; the license flag is read again after the dialog returns, so the
            // control shows whatever the dialog changed.
            _mainCtrl.ShowLicenseManagerCommand = new DelegateCommand(() =>
            {
                _licenseService.ShowLicenseManager();
                _mainCtrl.IsLicenseAvailable = _licenseService.IsLicenseAvailable;
            });

            // Trade changes go from the control to the shared TradeSelector, and TradeSelector's
            // change event pushes them back into the control through SelectTrade.
            _mainCtrl.SelectedTradeChanged += (s, e) => TradeSelector.Instance.ActiveTrade = e.NewActiveTrade;
            TradeSelector.Instance.ActiveTradeChanged += (s, e) => SelectTrade();
            _mainCtrl.BeginDragFamilyTreeItem += (s, e) => _uiApplication?.DoDragDrop(e, new FamilyDropHandler());
            // No change event has fired yet, so the control is given the current trade here.
            SelectTrade();

            var results = _mainCtrl.ReDimensioningCtrl;
            results.SyncSectionsUiCommand = Command(RefreshResults);
            results.ShowSelectionsUiCommand = Command(app => ShowElements(app, SelectedResults().SelectMany(r => r.ElementIds)));
            // Before the first results nothing is selected, so there is nothing to adjust or mark.
            results.RedimSelectionsUiCommand = Command(app =>
            {
                if (results.AvailableReDimItems == null)
                    return;
                // The ignore set is the elements of all rows minus those of the selected rows. For
                // example, with row A {1,2} selected and row B {2,3} not, the set is {3}: element
                // 2 is still transferred because a selected row holds it.
                Import2Revit(app, results.AvailableReDimItems.SelectMany(r => r.ElementIds)
                    .Except(SelectedResults().SelectMany(r => r.ElementIds)).ToHashSet());
            });
            results.SelectionsToCheckboxUiCommand = Command(app =>
            {
                if (results.AvailableReDimItems == null)
                    return;
                // ElementId.Value is a long, matching the ids the rows hold.
                var selection = app.ActiveUIDocument.Selection.GetElementIds().Select(id => id.Value).ToHashSet();
                // A row becomes selected when any of its elements is selected in the model; every
                // other row is deselected.
                results.AvailableReDimItems.ForEach(r => r.IsSelected = r.ElementIds.Overlaps(selection));
                // Toggled rather than set to a fixed value, so each sync changes the property even
                // though the row list itself is the same object.
                results.RefreshRedimItems = !results.RefreshRedimItems;
            });

            RevitApiAbstraction.RevitApiAbstraction.CreateView(application, _mainCtrl, ViewId, Resources.MainToolView_Titel, DockPosition.Right);
        }

        public void Show(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            RevitApiAbstraction.RevitApiAbstraction.ShowView(uiApplication, ViewId);
        }

        /// <summary>
        /// A command whose action runs at the host's next idle time, when the model may be changed.
        /// </summary>
        private ICommand Command(Action<UIApplication> action)
        {
            return new DelegateCommand(() =>
            {
                _eventHandler.Enqueue(action);
                _externalEvent.Raise();
            });
        }

        /// <summary>
        /// The client of the active document; the results follow its calculations and the messages
        /// view its messages.
        /// </summary>
        private CalHydraClient Client(UIApplication app)
        {
            // The application is refreshed on every call, so the drag handler uses the latest one.
            _uiApplication = app;
            // GetInstance gives the document's client; Add returns true only the first time that
            // client is seen.
            var client = CalHydraClient.GetInstance(app.ActiveUIDocument.Document);
            if (_clients.Add(client))
            {
                client.CalculationStateChanged += args =>
                {
                    // The trade is compared when the event arrives, so calculations of another
                    // trade cause no refresh.
                    if (args.Trade == TradeSelector.Instance.ActiveTrade)
                    {
                        // The refresh reads the document, so it is queued to run in the API
                        // context rather than called from the event.
                        _eventHandler.Enqueue(RefreshResults);
                        _externalEvent.Raise();
                    }
                };
                ShowMessagesToolViewCommand.MessagesToolView.Attach(client);
            }

            return client;
        }

        private void SelectTrade()
        {
            _mainCtrl.SetSelectedTrade(TradeSelector.Instance.ActiveTrade);
            _mainCtrl.UpdatePredefinedFamilies(TradeSelector.Instance.ActiveTrade);
        }

        private static void ClearCache()
        {
            // Only marks the three dictionaries to be cleared; nothing is cleared here.
            Globals.Instance.ClearPipeSystemDict = true;
            Globals.Instance.ClearFlexPipeSystemDict = true;
            Globals.Instance.ClearFamilyInstanceDict = true;
        }

        /// <summary>
        /// Transfers the result of the active trade into the model, leaving out the given elements.
        /// </summary>
        private void Import2Revit(UIApplication app, HashSet<long> elementIdsToIgnore)
        {
            new Import2RevitService().Execute(app, Client(app), elementIdsToIgnore);
            // Refreshing after the transfer lets the comparison show the sizes now in the model.
            RefreshResults(app);
        }

        private void RefreshResults(UIApplication app)
        {
            var result = Client(app).GetCalculationResult(TradeSelector.Instance.ActiveTrade);
            // Every row is a new object, so selections made on the old rows do not carry over.
            _mainCtrl.ReDimensioningCtrl.AvailableReDimItems = SectionComparingService.Compare(app.ActiveUIDocument.Document, result)
                .Select(i => new RedimItemViewModel(i)).ToList();
        }

        private IEnumerable<RedimItemViewModel> SelectedResults()
        {
            // The list is a snapshot of the selected rows; it is empty before the first results.
            return _mainCtrl.ReDimensioningCtrl.AvailableReDimItems?.Where(r => r.IsSelected).ToList() ?? new List<RedimItemViewModel>();
        }

        private static void ShowElements(UIApplication app, IEnumerable<long> elementIds)
        {
            // Rows may share elements, so duplicates are removed before selecting.
            var ids = elementIds.Distinct().Select(id => new ElementId(id)).ToList();
            app.ActiveUIDocument.Selection.SetElementIds(ids);
            app.ActiveUIDocument.ShowElements(ids);
        }
    }
}
