using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using CalHydraConnect.Commands;
using CalHydraConnect.Properties;
using CalHydraConnect.Services;
using CalHydraConnect.Ui;
using CalHydraConnect.Views.MainView;
using CalHydraConnect.Views.Messages;
using Dendrit.Labeling.Data.Persistence;
using Dendrit.pdod.Export.Services;
using Dendrit.Utils.Common;
using Telerik.Licensing;

namespace CalHydraConnect
{
    /// <summary>
    /// Revit add-in entry point; wires document lifecycle events so linked CalHydra data and
    /// mappings follow project open, save, sync and reload.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CalHydraConnectApplication : IExternalApplication
    {
        /// <summary>
        /// Set between DocumentSynchronizingWithCentral and DocumentSynchronizedWithCentral so that
        /// a reload happening inside a sync does not load mappings.
        /// </summary>
        private bool _isSynchronizingWithCentral;

        /// <summary>
        ///     Die UI-Elemente von Revit können über diese Referenz verändert werden.
        /// </summary>
        private UIControlledApplication _application;

        private LicenseService _licenseService;

        public Result OnStartup(UIControlledApplication application)
        {
            // Kept because OnIdling must unsubscribe itself through the same
            // UIControlledApplication.
            _application = application;

            AssemblyRedirector.Init();

            // Set before ConfigureRibbons, which passes Resources.Culture as the preferred
            // translation culture for the ribbon.
            Resources.Culture = CultureInfo.CurrentUICulture;

            // Dieser Dummy-Code ist notwendig, um sicherzustellen, dass die Inhalte der Datei TemplateDataPersistenceConstants beim
            // Nachladen der Abmessunsgvorlagen auch wirklich vorhanden sind.
            var templateDataPersistenceConstants = new LabelingTemplatesConfiguration();

            // Telerik registration and initialisation precede creating the tool views below, which
            // are WPF views built on Telerik UI.
            TelerikLicensing.Register();
            TelerikInitializer.Init();
            _licenseService = new LicenseService();

            SelectionChangedWatcher.Init(application);
            // Assigned before any view or client is created, so later backend calls see the
            // configured URL.
            ConfigurationSettings.BackEndUrl = Settings.Default.PdodBackendUrl;

            // bei Sync-Vorgang den im Moment aktiven Client beenden
            application.ControlledApplication.DocumentSynchronizingWithCentral += ControlledApplication_DocumentSynchronizingWithCentral;
            // Clears _isSynchronizingWithCentral; without it every later reload would skip loading
            // mappings.
            application.ControlledApplication.DocumentSynchronizedWithCentral += ControlledApplication_DocumentSynchronizedWithCentral;

            // einen Client für das bereits geöffnete oder das geöffnet werdende Dokument erstellen
            application.ControlledApplication.DocumentOpened += ControlledApplication_DocumentOpened;

            // Dateien zu den Daten ablegen
            application.ControlledApplication.DocumentSaved += ControlledApplication_DocumentSaved;
            application.ControlledApplication.DocumentSavedAs += ControlledApplication_DocumentSavedAs;

            // die Daten je nach Mapping initial laden
            application.ControlledApplication.DocumentReloadingLatest += ControlledApplication_DocumentReloadingLatest;
            application.ControlledApplication.DocumentReloadedLatest += ControlledApplication_DocumentReloadedLatest;

            // The ribbon is built before the tool views exist, so ribbon construction must not
            // depend on them.
            ConfigureRibbons(application);

            ShowMessagesToolViewCommand.MessagesToolView = new MessagesToolView(application);
            ShowMainToolViewCommand.MainToolView = new MainToolView(application, _licenseService);
            // Removed again on the first idle call; it only hands the UIApplication to the
            // messages view.
            application.Idling += OnIdling;

            // Any argument equal to "/useCache", ignoring case, turns the cache on; when absent,
            // UseCache is never touched here.
            var args = Environment.GetCommandLineArgs();
            foreach (var arg in args)
            {
                if (arg.Equals("/useCache", StringComparison.OrdinalIgnoreCase))
                {
                    Globals.Instance.UseCache = true;
                }
            }

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // License released before clients shut down; MessagesToolView is created in OnStartup,
            // so it is never null here after a successful startup.
            _licenseService.ReleaseLicense();
            CalHydraClient.ShutdownAllClients();
            ShowMessagesToolViewCommand.MessagesToolView.Dispose();
            return Result.Succeeded;
        }

        private void ConfigureRibbons(UIControlledApplication application)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var assemblyFile = assembly.Location;
            var assemblyDirectory = Path.GetDirectoryName(assemblyFile);
            // Ribbon.xml and its images are expected in a "Ribbon" folder beside the add-in
            // assembly.
            var ribbonFile = Path.Combine(assemblyDirectory,"Ribbon", "Ribbon.xml");
            var ribbonDirectory = Path.Combine(assemblyDirectory, "Ribbon");
            var ribbonFactory = new RibbonFactory();
            // German is the fallback culture when a text has no translation for the current UI
            // culture.
            ribbonFactory.CreateRibbon(application, ribbonFile, ribbonDirectory, assemblyFile, new CultureInfo("de"));
        }

        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // einen Client erstellen, wenn das neu geöffnete Dokument ein Projekt ist
            var doc = e.Document;
            // Family documents get no client; only projects are linked to the calculation tool.
            if (doc != null && doc.IsFamilyDocument == false)
            {
                var filenameServices = CalHydraClient.DocumentFilenameServices;
                // If no filename service is available, no client is created for this document.
                if (filenameServices != null)
                {
                    var revitProjectFileName = filenameServices.GetLocalRevitFullFileName(doc);
                    CalHydraClient.CreateCalHydraClient(doc, revitProjectFileName);
                }
            }
        }

        private void ControlledApplication_DocumentSaved(object sender, DocumentSavedEventArgs e)
        {
            SaveCalhydraConnectFiles(e.Document);
        }

        private void ControlledApplication_DocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            SaveCalhydraConnectFiles(e.Document);
        }

        private void ControlledApplication_DocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
        {
            _isSynchronizingWithCentral = true;
            // Files are written before the sync starts so the saved state goes along with it.
            SaveCalhydraConnectFiles(e.Document);
        }

        private void ControlledApplication_DocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            _isSynchronizingWithCentral = false;
        }

        private void ControlledApplication_DocumentReloadingLatest(object sender, DocumentReloadingLatestEventArgs e)
        {
            // wird beim Nachladen ausgeführt, aber nicht nach einen Sync-Vorgang (auch nicht beim server merging nach einem Sync-Vorgang), erst im ControlledApplication_DocumentReloadedLatest
        }

        private void ControlledApplication_DocumentReloadedLatest(object sender, DocumentReloadedLatestEventArgs e)
        {
            // nachladen der Daten
            if (_isSynchronizingWithCentral == false) // lade die History nicht im Sync-Vorgang (erzeugt Fehler beim merging)
            {
                var calHydraClient = CalHydraClient.GetInstance(e.Document);
                // The family mapping is reloaded because after a sync the shared parameter file
                // path can point into Revit's file cache.
                calHydraClient.LoadFamilyMapping(); // bei shared parameter file im revit projektverzeichnis wird der pfad nach dem sync-vorgang verloren, der revit UpdateManager verschiebt die Datei in das FileCache-Verzeichnis
                calHydraClient.LoadOrCreatePipeSystemMapping(e.Document);
                calHydraClient.LoadOrCreateCommonMapping(e.Document);
            }
        }

        private void SaveCalhydraConnectFiles(Document revitDocument)
        {
            // Family documents are skipped, matching DocumentOpened, which creates clients only
            // for projects.
            if (revitDocument.IsFamilyDocument == false)
            {
                var calHydraClient = CalHydraClient.GetInstance(revitDocument);
                // For workshared models the client's stored local file name is used instead of the
                // document's PathName.
                var filename = revitDocument.IsWorkshared ? calHydraClient.RevitProjectFileName : revitDocument.PathName;
                calHydraClient.SaveProject(revitDocument, filename);
            }
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // IdlingArgs ausschließlich für den ersten Idle benutzen, um den CalHydraClient zu erstellen, wenn das Dokument beim Laden von Revit bereits geöffnet ist
            _application.Idling -= OnIdling;

            // The sender of Idling is the UI application; it is only reachable here, not in
            // OnStartup.
            var uiApplication = sender as UIApplication;
            ShowMessagesToolViewCommand.MessagesToolView.SetUiApplication(uiApplication);
        }
    }
}
