/*
 * Keeps one client per open, non-family Revit project document in a static dictionary, and shuts a
 * client down and drops it when its document closes. The remote calculation application starts
 * lazily: RunSafe calls CheckCreateApplication, which under a lock creates the application with
 * language and number-format arguments, polls until it answers, forwards its events and opens the
 * project's .dencalc file. OpenProject loads the pipe system, pipe type, common (area) and family
 * mappings and the labeling data, taking each mapping from document storage where present and
 * otherwise from files in a versioned Talrovel folder beside the project file. SaveProject writes
 * the pipe system, common and family mappings back into the document and deletes the loose files.
 * ImportNetwork turns the document's piping systems and rooms into an UPW document and sends it
 * with a parameter list for the chosen trade.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.Commands;
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using CalHydraConnect.Extensions;
using CalHydraConnect.Services;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.Dimensioning;
using CalHydraConnect.Ui.AreaMapping.Contracts;
using static CalHydraConnect.Ui.AreaMapping.Implementation.Controls.AreaMappingDialog;
using CalHydraConnect.Ui.Contracts;
using CalHydraConnect.Ui.Controls.MainView;
using CalHydraConnect.Ui.FamilyMappingsDialog.Views;
using CalHydraConnect.Ui.PipeSystemMapping.Contracts;
using CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls;
using CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.Views;
using CallHydraConnect.UpwConverter;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using CallHydraConnect.UpwConverter.Services;
using Dendrit.Api.CalHydra;
using Dendrit.Api.CalHydra.IPC.CalculationStateChanged;
using Dendrit.Api.CalHydra.IPC.MessageCollectionChanged;
using Dendrit.Api.CalHydra.Rpc;
using Dendrit.Api.ComponentParameter;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Upw;
using Dendrit.Common.Utilities;
using Dendrit.Common.XmlSerialization;
using Dendrit.Labeling.Data.Persistence;
using Dendrit.pdod.Export;
using Dendrit.Translation;
using Dendrit.Utils.Common;
using Dendrit.Utils.Lic.Licensing;
using CalHydraConnect.Services.ConnectionMappings;
using CalHydraConnect.Services.FamilyMappings.Contract;
using Dendrit.Api.Hydraulic;
using CallHydraConnect.UpwConverter.Extensions;

namespace CalHydraConnect
{
    /// <summary>
    /// Proxy client to access CalHydra functions.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    public class CalHydraClient : INotifyPropertyChanged
    {
        /// <summary>
        /// Gives the versioned folder name, for example "Talrovel2026"; TryGetPreviousVersionDir
        /// searches the fixed numbers 2025 down to 2023 and does not derive them from this
        /// constant.
        /// </summary>
        public const int CalHydraConnectVersion = 2026;
        /// <summary>
        /// Stays null until CheckCreateApplication has seen the application answer; Shutdown sets
        /// it back to null, so the next RunSafe starts a new application.
        /// </summary>
        private ICalHydraApplication _calHydraApplication;
        /// <summary>
        /// Set only when startup fails with a FileLoadException and never cleared here, so from
        /// then on every RunSafe returns false at once, without starting anything or showing a
        /// message.
        /// </summary>
        private bool _calhydraNotReachable;
        /// <summary>
        /// Created by OpenProjectHelper; while it is null, ImportNetwork and ShowComponentsDialog
        /// return false.
        /// </summary>
        private FamilyMappingsController _familyMappingsController;
        private Dendrit.Labeling.Data.Persistence.ParameterMappingConfiguration _parameterMappingConfiguration;
        private LabelingTemplatesConfiguration _labelingTemplatesConfiguration = new LabelingTemplatesConfiguration();
        /// <summary>
        /// A null pipe system mapping makes TryGetPipingSystemConverterItems open the mapping
        /// dialog before any import.
        /// </summary>
        private PipeSystemMapping _pipeSystemMapping;
        private PipeTypeMapping _pipeTypeMapping;
        private CommonMapping _commonMapping;
        /// <summary>
        /// Only CheckCreateApplication takes this lock, so two callers cannot start two
        /// applications for the same client; Shutdown runs without it.
        /// </summary>
        private readonly object _calHydraLock = new object();
        /// <summary>
        /// Entries are added by GetInstance and removed only when their document closes;
        /// ShutdownAllClients shuts clients down but leaves them in the dictionary.
        /// </summary>
        private static readonly Dictionary<Document, CalHydraClient> Clients = new Dictionary<Document, CalHydraClient>();

        /// <summary>
        /// Never reset once set: CreateCalHydraClient returns null from then on, and
        /// DocumentFilenameServices stops creating an instance and returns null if none was made
        /// before.
        /// </summary>
        private static bool _isShuttingDown = false;

        public static DocumentFilenameServices DocumentFilenameServices
        {
            get
            {
                // Created on first access; after ShutdownAllClients an existing instance is still
                // returned.
                if (_documentFilenameServices == null && !_isShuttingDown)
                {
                    _documentFilenameServices = new DocumentFilenameServices();
                }

                return _documentFilenameServices;
            }
        }

        /// <summary>
        /// Checks whether CalHydra has been started.
        /// </summary>
        /// <value>
        /// <c>true</c> if CalHydra is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsCalHydraRunning => _calHydraApplication != null;

        public LabelingTemplatesConfiguration LabelingTemplatesConfiguration
        {
            get => _labelingTemplatesConfiguration;
            set
            {
                // PropertyChanged is raised only when the new value differs under the !=
                // comparison, so assigning the current instance again raises nothing.
                if (_labelingTemplatesConfiguration != value)
                {
                    _labelingTemplatesConfiguration = value;
                    OnPropertyChanged(nameof(LabelingTemplatesConfiguration));
                }
            }
        }

        public Dendrit.Labeling.Data.Persistence.ParameterMappingConfiguration ParameterMappingConfiguration
        {
            get => _parameterMappingConfiguration;
            set
            {
                if (_parameterMappingConfiguration != value)
                {
                    _parameterMappingConfiguration = value;
                    OnPropertyChanged(nameof(ParameterMappingConfiguration));
                }
            }
        }

        /// <summary>
        /// Set by OpenProjectHelper and SaveProject and emptied by NewProject; every Talrovel path
        /// below is derived from it and needs it to hold a directory part.
        /// </summary>
        public string RevitProjectFileName { get; private set; }
        /// <summary>
        /// Each of these path properties calls GetTalrovelDirectory on every access, so reading one
        /// can create the versioned folder or migrate files into it.
        /// </summary>
        private string ComponentsMappingPath => GetTalrovelFileName(ComponentsMappingExtension);
        private string DencalcPath => GetTalrovelFileName(".dencalc");
        private string TalrovelFolderName => $"Talrovel{CalHydraConnectVersion}";
        private string PipeSystemConfigPath => GetTalrovelFileName(PipeSystemMappingExtension);
        private string PipeTypeConfigPath => GetTalrovelFileName(".pipeTypeMapping");
        private string CommonMappingConfigPath => GetTalrovelFileName(CommonMappingExtension);
        public const string ComponentsMappingExtension = ".componentsMapping";
        public const string PipeSystemMappingExtension = ".pipeMapping";
        public const string CommonMappingExtension = ".commonMapping";

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the calculation state is changed.
        /// </summary>
        public event CalculationStateChangedHandler CalculationStateChanged;

        /// <summary>
        /// Occurs when the message collection is changed.
        /// </summary>
        public event MessageCollectionChangedHandler MessageCollectionChanged;

        /// <summary>
        /// Returns null once ShutdownAllClients has run, and for a family document, which gets no
        /// client from GetInstance.
        /// </summary>
        public static CalHydraClient CreateCalHydraClient(Document document, string revitProjectFileName)
        {
            // After ShutdownAllClients no client is handed out, so nothing can start a new
            // application during shutdown.
            if (_isShuttingDown) { return null; }
            // An existing client is reused, so a second call for the same document reopens the
            // project on that client and reloads all of its mappings.
            var client = GetInstance(document);
            client?.OpenProject(document, revitProjectFileName);
            return client;
        }

        public static CalHydraClient GetInstance(Document document)
        {
            // Family documents are never tracked, which also leaves them without a DocumentClosing
            // subscription.
            if (document.IsFamilyDocument)
            {
                return null;
            }

            // The closing handler is subscribed only when the entry is first created, so each
            // tracked document has one subscription; the handler removes the entry, and a later
            // request for the same document subscribes again.
            if (!Clients.ContainsKey(document))
            {
                document.DocumentClosing += Document_DocumentClosing;
                Clients.Add(document, new CalHydraClient());
            }
            return Clients[document];
        }

        private static DocumentFilenameServices _documentFilenameServices;

        private static void Document_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // The client is shut down before its entry is removed, so the remote application does
            // not outlive the document.
            if (Clients.ContainsKey(e.Document))
            {
                Clients[e.Document].Shutdown();
                Clients.Remove(e.Document);
            }
        }

        public static void ShutdownAllClients()
        {
            // The flag is set before the loop, so a CreateCalHydraClient call during shutdown
            // already gets null.
            _isShuttingDown = true;
            foreach (var client in Clients.Values)
            {
                client?.Shutdown();
            }
        }

        private bool CheckCreateApplication()
        {
            // Returns true if the application was already started, or if it started and the
            // project opened; every failure path shows its own message and returns false.
            lock (_calHydraLock)
            {
                if (_calHydraApplication != null)
                {
                    return true;
                }

                try
                {
                    // The application must answer before it is stored in the field, so
                    // IsCalHydraRunning and the null checks elsewhere never see an application
                    // that cannot yet serve calls.
                    var application = CreateApplication();
                    WaitUntilCalHydraIsRunning(application);
                    // make the local variable visible only after CalHydra is fully loaded
                    _calHydraApplication = application;
                    // The remote events are subscribed on the proxy type and passed on to this
                    // client's own events by the two Application_ handlers.
                    var proxy = (CalHydraRpcProxy)application;
                    proxy.CalculationStateChanged += Application_CalculationStateChanged;
                    proxy.MessageCollectionChanged += Application_MessageCollectionChanged;
                }
                catch (FileLoadException fileLoadEx)
                {
                    _calhydraNotReachable = true; // do not bother the user with annoying error-messages, when this is called repeatedly.
                    ExplainFileLoadException(fileLoadEx);
                    return false;
                }
                catch (CalHydraStartupException ex)
                {
                    // A startup error reported by the application is shown by its message alone,
                    // without the exception's stack.
                    MessageBox.Show(ex.Message, Properties.Resources.CC_Fehler_Dialog_Titel, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other startup failure is shown with the full exception text appended to
                    // the resource message.
                    MessageBox.Show(Properties.Resources.CC_Fehler_beim_Start_von_CALHYDRA + ex, Properties.Resources.CC_Fehler_Dialog_Titel, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                try
                {
                    // If opening the project fails, the started application stays in the field, so
                    // a later call returns true at once without trying the open again.
                    OpenProject();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.CC_Fehler_Fehler_beim_Öffnen_der_Zeichnung_in_CALHYDRA + ex, Properties.Resources.CC_Fehler_Dialog_Titel, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                return true;
            }
        }

        private void WaitUntilCalHydraIsRunning(ICalHydraApplication application)
        {
            // This method handles an issue with the startup of CALHYDRA:
            // Since CALHYDRA creates its rpc-host itself, the rpc-client could be initiated and connected before the rpc-host is ready to serve requests.
            // Direct calls would so cause an exception, instead we poll until the server is ready.
            while (!application.CheckIfCalHydraIsRunning())
            {
                // Each poll first asks for a startup error; a non-empty message ends the wait by
                // throwing CalHydraStartupException, which CheckCreateApplication catches. The
                // loop ends only when the application reports running or reports an error.
                var error = application.TryGetStartupErrorMessage();
                if (!string.IsNullOrEmpty(error))
                {
                    throw new CalHydraStartupException(error);
                }

                // Polls every 500 ms while blocking the calling thread.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// A private type, so CheckCreateApplication can tell a startup error reported by the
        /// application apart from other exceptions and show only its message.
        /// </summary>
        private class CalHydraStartupException : Exception
        {
            public CalHydraStartupException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Builds an error text listing the loaded assemblies related to the failed load, so the
        /// versions and locations actually in the process can be compared.
        /// </summary>
        private void ExplainFileLoadException(FileLoadException ex)
        {
            var additionalMessageParts = new List<string>();

            // try to get the assemblies, which might be causing this exception:
            string errorMessage;
            // When the message names Google.Protobuf, every loaded assembly whose name contains
            // "Google.Protobuf" or "Grpc." is listed with its version and location.
            if (ex.Message.IndexOf("Google.Protobuf", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var asmName = asm.GetName().Name;
                    if (asmName?.IndexOf("Google.Protobuf", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        additionalMessageParts.Add($"Google.Protobuf: loaded version: {asm.GetName().Version}. Location: '{asm.Location}'.");
                    }
                    else if (asmName?.IndexOf("Grpc.", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        additionalMessageParts.Add($"'{asmName}': loaded version: {asm.GetName().Version}. Location: '{asm.Location}'.");
                    }
                }

            }
            else if (!string.IsNullOrEmpty(ex.FileName))
            {
                // The file name may be a display name with version and key; its first part is the
                // assembly's short name.
                var failingAssemblyName = Path.GetFileName(ex.FileName).Split(',')[0];
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var asmName = asm.GetName().Name;
                    if (asmName?.IndexOf(failingAssemblyName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        additionalMessageParts.Add($"'{asmName}': loaded version: {asm.GetName().Version}. Location: '{asm.Location}'.");
                    }
                }
            }

            // The message is the resource text, then any assembly lines, then the full exception;
            // when nothing matched, only the text and the exception remain.
            errorMessage = Properties.Resources.CC_Fehler_Fehler_beim_Öffnen_der_Zeichnung_in_CALHYDRA;
            if (additionalMessageParts.Any())
            {
                errorMessage += "\r\n" + string.Join("\r\n", additionalMessageParts);
            }

            errorMessage += "\r\n" + ex;

            MessageBox.Show(errorMessage, Properties.Resources.CC_Fehler_Dialog_Titel, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private ICalHydraApplication CreateApplication()
        {
            return CalHydraApplicationFactory.CreateCalHydraApp(ComputeCalHydraCommandLineArgs());
        }

        private string ComputeCalHydraCommandLineArgs()
        {
            // Produces arguments such as "-l de -m Metric"; only the culture "en-US" gives "-l en
            // -m UsCustomary", while "en-GB" keeps Metric.
            var language = Properties.Resources.Culture.TwoLetterISOLanguageName;
            var result = $"-l {language}";
            var numberFormat = "Metric";
            if (language == "en" && Properties.Resources.Culture.Name.ToLowerInvariant() == "en-us")
                numberFormat = "UsCustomary";

            result += $" -m {numberFormat}";

            return result;
        }

        public CalculationResult GetCalculationResult(CalHydraTrade trade)
        {
            CalculationResult result = null;
            // Starts the application if needed; when it cannot start or the call throws, the error
            // is shown and null is returned.
            RunSafe(application => result = application.GetCalculationResult(trade), Properties.Resources.CC_Fehler_bei_Abfrage_des_Berechnungsergebnisses);
            return result;
        }

        public bool ImportNetwork(Document document, CalHydraTrade trade, RoomImportMode selectedRoomImportMode)
        {
            // Without a controller, which only an opened project creates, nothing is imported.
            if (_familyMappingsController is null)
                return false;

            // Sets the shared TradeSelector, so code that reads the active trade afterwards sees
            // this import's trade.
            TradeSelector.Instance.ActiveTrade = trade;

            var familyMappingsSelector = new FamilyMappingsSelector(trade);
            var upwConverter = new UpwConverter(_familyMappingsController, familyMappingsSelector);

            // Fetches the trade's components ahead of the conversion; the result is discarded
            // here.
            DendritComponentsRetriever.Instance.GetComponents(trade); // preload components

            // May open the pipe system mapping dialog; a cancelled dialog yields null, and the
            // import stops with false.
            var pipingSystemConverterItems = TryGetPipingSystemConverterItems(document, trade);
            if (pipingSystemConverterItems == null)
            {
                return false;
            }

            var unitsConversionService = new UnitsConversionService();
            var revitAreasInRooms = AreaService.GetAllRevitAreas(document, trade);
            // Without a common mapping, rooms are built with the default area mapping, which is
            // not stored on this client.
            var areaMapping = _commonMapping is null ? AreaMapping.CreateDefault() : _commonMapping.AreaMapping;
            var upwRooms = UpwRoomBuilder.BuildUpwRooms(revitAreasInRooms, areaMapping);
            var upwDocument = upwConverter.GetUpwDocument(document, pipingSystemConverterItems, upwRooms, trade, selectedRoomImportMode);
            // A null UPW document from the converter ends the import before the application is
            // started or contacted.
            if (upwDocument == null)
            {
                return false;
            }

            // The parameter list covers the components of the UPW document just built, converted
            // with the same family mappings.
            var parameterListConverter = new ParameterListConverter(_familyMappingsController, upwDocument.Components, document, unitsConversionService);
            var parameterList = parameterListConverter.GetParameterList();

            // This is the first point that may start the application; the result tells whether the
            // import call ran without an exception.
            return RunSafe(application => application.ImportNetwork(trade, upwDocument, parameterList), Properties.Resources.CC_Fehler_beim_Importieren_der_Zeichnung);
        }

        public void NewProject()
        {
            // Resets this client's in-memory state; the family mappings controller is kept, and
            // the mapping setters below raise PropertyChanged.
            RevitProjectFileName = string.Empty;
            _pipeSystemMapping = null;
            _pipeTypeMapping = null;
            _commonMapping = null;
            LabelingTemplatesConfiguration = new LabelingTemplatesConfiguration();
            ParameterMappingConfiguration = new Dendrit.Labeling.Data.Persistence.ParameterMappingConfiguration();
            // A new project does not start the application; only a running one is told to create a
            // new project.
            if (_calHydraApplication != null)
            {
                RunSafe(application => application.NewProject(), Properties.Resources.CC_Fehler_beim_Erzeugen_einer_neuen_Zeichnung);
            }
        }

        private void OpenProjectHelper(Document document, string revitProjectFileName)
        {
            // Must be set first, because every Talrovel path used below is derived from this file
            // name.
            RevitProjectFileName = revitProjectFileName;
            // Only an application that is already running is told to open the .dencalc path;
            // otherwise the file is opened later, once startup reaches the private OpenProject.
            if (_calHydraApplication != null)
            {
                RunSafe(application => application.OpenProject(DencalcPath), Properties.Resources.CC_Fehler_beim_Öffnen_einer_neuen_Zeichnung);
            }

            // If creating the controller throws, the rest of this method is skipped and the public
            // OpenProject shows the error.
            _familyMappingsController = CreateMappingsController(document);

            LoadOrCreatePipeSystemMapping(document);

            // The pipe type mapping comes only from its file; a file that cannot be read shows a
            // message and leaves the mapping null.
            _pipeTypeMapping = null;
            if (File.Exists(PipeTypeConfigPath))
            {
                try
                {
                    _pipeTypeMapping = PipeTypeMapping.LoadFromFile(PipeTypeConfigPath);
                }
                catch (InvalidOperationException ex)
                {
                    MessageBox.Show(string.Format(Properties.Resources.CC_Fehler_beim_Laden_der_Rohrkonfigurationsdatei, PipeTypeConfigPath) + "\n" + ex.Message);
                }
            }

            // Reset before loading, so a common mapping from a previously opened project cannot
            // remain if the load fails.
            _commonMapping = null;
            LoadOrCreateCommonMapping(document);

            // Both calls below resolve the versioned folder, creating or migrating it the first
            // time.
            var talrovelDir = GetTalrovelDirectory();

#pragma warning disable CS0618 // Typ oder Element ist veraltet
            LabelingTemplatesConfiguration = CcLabeling.LoadTemplatesData(talrovelDir);
#pragma warning restore CS0618 // Typ oder Element ist veraltet
            // The setters for both configurations raise PropertyChanged, so bound views refresh
            // after a project is opened.
            ParameterMappingConfiguration = CcParameterMapping.LoadParameterMappingDataFromDirectory(GetTalrovelDirectory());
        }

        public void LoadOrCreatePipeSystemMapping(Document document)
        {
            // Document storage, keyed by the extension string, takes precedence; the file in the
            // Talrovel folder is read only when the document has no entry, and SaveProject later
            // moves that content into the document. A failed document load keeps the previous
            // mapping in the field, because OpenProjectHelper does not reset it first. Errors from
            // LoadFromFile are not caught here and reach the public OpenProject.
            if (CalHydraConnect.Services.Persistence.RevitPersistence.ExistsKey(document, PipeSystemMappingExtension))
            {
                try
                {
                    var xmlDoc = CalHydraConnect.Services.Persistence.RevitPersistence.LoadXmlDoc(document, PipeSystemMappingExtension);
                    var objSerializer = new ObjectSerializer(new[] { typeof(PipeSystemMapping), typeof(PipeSystemMappingItem) });
                    _pipeSystemMapping = objSerializer.DeserializeXmlDocumentObject<PipeSystemMapping>(xmlDoc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("\n" + ex.Message);
                }
            }
            else
            {
                // take a chance to migrate pipe mapping to document
                _pipeSystemMapping = File.Exists(PipeSystemConfigPath) ? PipeSystemMapping.LoadFromFile(PipeSystemConfigPath) : null;
            }
        }

        public void LoadOrCreateCommonMapping(Document document)
        {
            // Same order as for the pipe system mapping; a failed document load leaves the field
            // null, as reset by OpenProjectHelper.
            if (CalHydraConnect.Services.Persistence.RevitPersistence.ExistsKey(document, CommonMappingExtension))
            {
                try
                {
                    var xmlDoc = CalHydraConnect.Services.Persistence.RevitPersistence.LoadXmlDoc(document, CommonMappingExtension);
                    var objSerializer = new ObjectSerializer(new[] { typeof(CommonMapping), typeof(AreaMapping) });
                    _commonMapping = objSerializer.DeserializeXmlDocumentObject<CommonMapping>(xmlDoc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("\n" + ex.Message);
                }
            }
            else
            {
                // take a chance to migrate common mapping to document
                if (File.Exists(CommonMappingConfigPath))
                {
                    try
                    {
                        _commonMapping = CommonMapping.LoadFromFile(CommonMappingConfigPath);
                    }
                    catch (InvalidOperationException ex)
                    {
                        MessageBox.Show(string.Format(Properties.Resources.CC_Fehler_beim_Laden_der_Mappingdatei, CommonMappingConfigPath) + "\n" + ex.Message);
                    }
                }
                else
                {
                    // Neither document storage nor a file exists, so a default mapping is used;
                    // SaveProject then stores it in the document.
                    _commonMapping = CommonMapping.CreateDefault();
                }
            }
        }

        public void LoadFamilyMapping()
        {
             // Needs an opened project, because the controller is created by OpenProjectHelper.
             _familyMappingsController.TryLoadMappingsFromDocument();
        }

        public void SaveProject(Document revitDoc, string filename)
        {
            // Updated before anything is written, so all Talrovel paths follow the name the
            // project is saved under.
            RevitProjectFileName = filename;
            // The .dencalc file is written only by a running application; saving never starts one.
            if (_calHydraApplication != null)
            {
                RunSafe(application => application.SaveProject(DencalcPath), Properties.Resources.CC_Fehler_beim_Speichern_der_Daten);
            }

            // The pipe system, common and family mappings go into document storage, while the pipe
            // type mapping is still written to a file.
            SavePipeSystemMapping(revitDoc);
            PipeTypeMapping.SaveToFile(PipeTypeConfigPath, _pipeTypeMapping);
            SaveCommonMapping(revitDoc);

            if (_familyMappingsController != null)
            {
                SaveFamilyMappings(revitDoc, _familyMappingsController.FamilyMappings.Values);
            }


#pragma warning disable CS0618 // Typ oder Element ist veraltet
            CcLabeling.SaveTemplatesData(LabelingTemplatesConfiguration, GetTalrovelDirectory());
#pragma warning restore CS0618 // Typ oder Element ist veraltet
            // Labeling templates are always saved, while the parameter mapping is saved only when
            // present.
            if (ParameterMappingConfiguration != null)
            {
                CcParameterMapping.SaveParameterMappingDataToDirectory(ParameterMappingConfiguration, GetTalrovelDirectory());
            }
        }

        private void SavePipeSystemMapping(Document revitDoc)
        {
            // With no mapping loaded, the document storage and any loose file are left as they
            // are.
            if (_pipeSystemMapping is null) return;
                
            try
            {
                var objSerializer = new ObjectSerializer(new Type[] { typeof(PipeSystemMapping), typeof(PipeSystemMappingItem) });
                var xmlDoc = objSerializer.SerializeObjectToXmlDocument(_pipeSystemMapping);
                CalHydraConnect.Services.Persistence.RevitPersistence.SaveXmlDoc(revitDoc, PipeSystemMappingExtension, xmlDoc);
            }
            catch (Exception ex) { ShowError(Properties.Resources.CC_Fehler_beim_Speichern_der_Daten, ex); return; }
            
            // delete the file in order to avoid loading it
            if (File.Exists(PipeSystemConfigPath))
            {
                File.Delete(PipeSystemConfigPath);
            }

        }
        
        private void SaveCommonMapping(Document revitDoc)
        {
            // On a failed store the method returns early, so the loose file is kept and is still
            // there for a later load.
            if (_commonMapping is null) return;

            try
            {
                var objSerializer = new ObjectSerializer(new Type[] { typeof(CommonMapping), typeof(AreaMapping) });
                var xmlDoc = objSerializer.SerializeObjectToXmlDocument(_commonMapping);
                CalHydraConnect.Services.Persistence.RevitPersistence.SaveXmlDoc(revitDoc, CommonMappingExtension, xmlDoc);
            }
            catch (Exception ex) { ShowError(Properties.Resources.CC_Fehler_beim_Speichern_der_Daten, ex); return; }
 
            // delete the file in order to avoid loading it
            if (File.Exists(CommonMappingConfigPath))
            {
                File.Delete(CommonMappingConfigPath);
            }
        }

        private void SaveFamilyMappings(Document revitDoc, ICollection<FamilyMapping> familyMappingsValues)
        {
            // FamilyMappings wraps the values, and the serializer's type list names the types in
            // the stored object graph.
            if (familyMappingsValues is null) return;

            try
            {
                var objSerializer = new ObjectSerializer(new[] { typeof(FamilyMappings), typeof(FamilyMapping), typeof(ConnectionMapping), typeof(ParameterMapping) });
                var familyMappings = new FamilyMappings(familyMappingsValues.ToArray());
                var xmlDoc = objSerializer.SerializeObjectToXmlDocument(familyMappings);
                CalHydraConnect.Services.Persistence.RevitPersistence.SaveXmlDoc(revitDoc, ComponentsMappingExtension, xmlDoc);
            }
            catch (Exception ex) { ShowError(Properties.Resources.CC_Fehler_beim_Speichern_der_Daten, ex); return; }

            // delete the file in order to avoid loading it
            if (File.Exists(ComponentsMappingPath))
            {
                File.Delete(ComponentsMappingPath);
            }
        }

        private static void ShowError(string actionsName, Exception ex)
        {
            // The message shows the prefix, the action name and the full exception text.
            MessageBox.Show(Properties.Resources.CC_Fehler_Prefix + actionsName + ":\r\n" + ex, Properties.Resources.CC_Fehler_Dialog_Titel, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void Show()
        {
            // Starts the application if necessary; the message view is refreshed only when Show
            // ran without an exception.
            if (RunSafe(application => application.Show(), Properties.Resources.CC_Fehler_beim_Anzeigen_von_CALHYDRA))
            {
                ShowMessagesToolViewCommand.MessagesToolView.UpdateMessages((MessageCollectionChangedEventArgs)null);
            }
        }

        public bool ShowComponentsDialog(Document document, CalHydraTrade trade)
        {
            if (_familyMappingsController is null)
                return false;

            var pipingSystemConverterItems = TryGetPipingSystemConverterItems(document, trade);
            if (pipingSystemConverterItems == null)
                return false;

            // Collects the family instances of every mapped medium and keeps one of each group
            // that FamilyInstanceWrapperEqualFamilyComparer treats as equal.
            var revitComponentsWrapper =
                pipingSystemConverterItems
                .GetMediumFamilyInstances()
                .SelectMany(kv => kv.Value)
                .Distinct(new FamilyInstanceWrapperEqualFamilyComparer())
                .ToArray();

            var familyMappingsSelector = new FamilyMappingsSelector(trade);

            // Default mappings are added to the controller before the dialog opens, and they stay
            // even if the dialog is cancelled.
            _familyMappingsController.AddDefaultMappings(revitComponentsWrapper);
            var unitsConversionService = new UnitsConversionService();
            var revitFamilies = revitComponentsWrapper.Select(f => f.FamilyInstance.ConvertToRevitFamily(unitsConversionService)).ToArray();
            // The dialog starts from the controller's mappings; a null result means it was
            // cancelled, and the existing mappings are kept.
            var newFamilyMappings = familyMappingsSelector.SelectFamilyMappings(revitFamilies, _familyMappingsController.FamilyMappings.Values);

            if (newFamilyMappings is null)
            {
                return false;
            }

            // The chosen mappings exist only in memory until SaveProject writes them to the
            // document.
            _familyMappingsController.UpdateMappings(newFamilyMappings);

            return true;
        }

        public bool ShowPipeSystemMappingDialog(Document document, CalHydraTrade calHydraTrade)
        {
            var pipingSystems = document.GetDistinctPipingSystems();

            // Without a mapping, the proposal maps every piping system whose medium is not
            // OtherMedium to its own medium, while the dialog still lists every system.
            var pipeSystemMapping = _pipeSystemMapping ?? new PipeSystemMapping(pipingSystems
                .Where(p => p.SystemType.GetMedium() != UpwMedium.OtherMedium)
                .Select(p => new PipeSystemMappingItem(p.Name, p.SystemType.GetMedium())).ToArray());

            var newPipeSystemMapping = PipeSystemMappingDialogFactory.Execute(pipingSystems.Select(p => new PipingSystemStoreItem(p.Name, p.SystemType.ToString())), pipeSystemMapping, calHydraTrade);

            // On cancel the old mapping, possibly null, is kept and false is returned.
            if (newPipeSystemMapping is null)
            {
                return false;
            }

            _pipeSystemMapping = newPipeSystemMapping;

            return true;
        }


        /// <summary>
        /// Always returns true. Without a common mapping the dialog result becomes a new one.
        /// </summary>
        public bool ShowAreaMappingDialog(Document document, CalHydraTrade calHydraTrade)
        {
            var revitAreaOccurrences = AreaService.GetAllRevitAreas(document, calHydraTrade);
            // The current area mapping, or a default one, seeds the dialog.
            var areaMapping = _commonMapping is null ? AreaMapping.CreateDefault() : _commonMapping.AreaMapping;
            var newAreaMapping = AreaMappingDialogFactory.Execute(revitAreaOccurrences, areaMapping);

            // The dialog result replaces only the area part of an existing common mapping;
            // otherwise it becomes a new common mapping.
            if (_commonMapping != null)
            {
                _commonMapping.AreaMapping = newAreaMapping;
            }
            else
            {
                _commonMapping = new CommonMapping(newAreaMapping);
            }

            return true;
        }

        public bool ShowPipeTypeMappingDialog(Document document, CalHydraTrade calHydraTrade)
        {
            // Every pipe type in the document is offered by name.
            var pipeTypes = new FilteredElementCollector(document).OfClass(typeof(PipeType)).OfType<PipeType>().ToList();
            var existingMapping = _pipeTypeMapping ?? PipeTypeMapping.CreateDefault();
            // GetCalculationResult may start the application, and on failure it gives null, which
            // is passed on to the dialog.
            var pipeTypeMapping = PipeTypesDialogFactory.Execute(pipeTypes.Select(pt => pt.Name), existingMapping, GetCalculationResult(calHydraTrade), LabelingTemplatesConfiguration, ParameterMappingConfiguration, LicenseService.GetUserConfigurationDirectory());

            if (pipeTypeMapping is null)
            {
                return false;
            }

            _pipeTypeMapping = pipeTypeMapping;

            return true;
        }

        public void Shutdown()
        {
            // Not guarded by the startup lock; the field is cleared so the next RunSafe starts a
            // fresh application, while the not-reachable flag stays as it was.
            _calHydraApplication?.Shutdown();
            _calHydraApplication = null;
        }

        private static void CopyFilesRecursively(string sourcePath, string targetPath)
        {

            // Mirrors the tree by replacing the source prefix in each path, overwriting existing
            // files: "…\Talrovel2025\a\x.xml" becomes "…\Talrovel2026\a\x.xml".
            Directory.CreateDirectory(targetPath);

            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*",
                SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*",
                SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
        }

        public PipingSystemConverterItem[] TryGetPipingSystemConverterItems(Document document, CalHydraTrade trade)
        {
            // Piping systems are matched to mapping items by name only.
            var pipingSystems = document.GetDistinctPipingSystems();

            var requestNew = false;
            // The dialog is required when no mapping exists, or when any item of this trade names
            // a system the document no longer has; renaming a mapped system, for example, reopens
            // the dialog.
            if (_pipeSystemMapping is null)
            {
                requestNew = true;
            }
            else if (_pipeSystemMapping.Items.Where(it => it.UpwMedium.GetTrade() == trade).ToArray()
                .Any(it => pipingSystems.SingleOrDefault(ps => ps.Name == it.PipingSystemId) is null))
            {
                requestNew = true;
            }

            if (requestNew)
            {
                if (!ShowPipeSystemMappingDialog(document, trade))
                {
                    return null;
                }
            }

            // Single needs exactly one document system per mapped name; a trade with no mapped
            // items yields an empty array rather than null, so callers go on with no systems.
            var pipingSystemConverterItems = _pipeSystemMapping.Items.Where(it => it.UpwMedium.GetTrade() == trade)
                .Select(it => new PipingSystemConverterItem(pipingSystems.Single(ps => ps.Name == it.PipingSystemId), it.UpwMedium)).ToArray();

            return pipingSystemConverterItems;
        }

        public PipeTypeMapping TryGetValidPipeTypeMapping(CalculationResult calculationResult, bool validate = true)
        {
            // Without validation the current mapping is returned as it is, even when it is null.
            if (!validate)
            {
                // no mapping required
                return _pipeTypeMapping;
            }

            // A null mapping skips the check and returns null; an existing mapping needs a
            // non-null calculation result.
            if (_pipeTypeMapping != null)
            {
                var mappedPipeTypes = _pipeTypeMapping.PipeTypeMappingItems.Select(i => i.CalhydraPipeTypeId).ToHashSet();
                // Every distinct Rohrfolge in the sections must have a mapping item: with sections
                // "A", "B", "A" and only "A" mapped, "B" is missing and null is returned.
                foreach (var calculatedPipeType in calculationResult.Sections.Select(s => s.Rohrfolge).Distinct())
                {
                    if (!mappedPipeTypes.Contains(calculatedPipeType))
                    {
                        return null;
                    }
                }
            }

            return _pipeTypeMapping;
        }

        public void OpenProject(Document document, string revitProjectFileName)
        {
            try
            {
                // Any exception is shown with the file name, and the client keeps whatever state
                // was loaded before the failure.
                OpenProjectHelper(document, revitProjectFileName);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{string.Format(Properties.Resources.OpenProject_Unerwarteter_Fehler_beim_Öffnen, revitProjectFileName)}\n{ex}");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the caller's name when no name is given; the setters here
            // pass it explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Application_CalculationStateChanged(CalculationStateChangedEventArgs args)
        {
            // Passes the remote event on unchanged, so subscribers of this client need no
            // knowledge of the proxy.
            CalculationStateChanged?.Invoke(args);
        }

        private void Application_MessageCollectionChanged(MessageCollectionChangedEventArgs args)
        {
            MessageCollectionChanged?.Invoke(args);
        }

        private void ConvertFromOldStructure()
        {
            // Runs from GetTalrovelDirectory right after it creates the new folder. Each file
            // moves from the project folder into it under the same name, for example
            // "C:\P\House.rvt.dencalc" to "C:\P\Talrovel2026\House.rvt.dencalc".
            MoveOldTalrovelFile2NewStructure(DencalcPath);
            MoveOldTalrovelFile2NewStructure(PipeSystemConfigPath);
            MoveOldTalrovelFile2NewStructure(PipeTypeConfigPath);
            MoveOldTalrovelFile2NewStructure(ComponentsMappingPath);

            // Labeling template files lying next to the project are moved into the Talrovel folder
            // as well.
            var files = Directory.GetFiles(Path.GetDirectoryName(RevitProjectFileName), "*.beschriftungsvorlage");

            foreach (var file in files)
            {
                // File.Copy without overwrite throws when the target exists, and the source is
                // deleted only after a successful copy.
                File.Copy(file, Path.Combine(GetTalrovelDirectory(), Path.GetFileName(file)));
                File.Delete(file);
            }
        }

        private FamilyMappingsController CreateMappingsController(Document document)
        {
            try
            {
                var backendUrl = "https://componentmapper.example/";
                // The same backend address is given to the component retriever singleton, the
                // default mappings retriever and the connections mapper, all of them static, so
                // each project opening sets them again.
                DendritComponentsRetriever.CreateSingleton(backendUrl, Properties.Resources.Culture);
                DefaultMappingsRetriever.BackendUrl = backendUrl;
                ConnectionsMapper.BackendUrl = backendUrl;
                // The controller gets both the file path and the storage key, so it can read
                // mappings from the document or from the file.
                return new FamilyMappingsController(document, ComponentsMappingPath, ComponentsMappingExtension);
            }
            catch (Exception ex)
            {
                // Shows the error and rethrows, so OpenProjectHelper stops and OpenProject shows a
                // second message.
                MessageBox.Show(Properties.Resources.CC_Fehler_beim_Initialisieren + ex, Properties.Resources.CC_Fehler_Dialog_Titel, MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Needs RevitProjectFileName to contain a directory part. This call has side effects: the
        /// first time, it creates the versioned folder, either by copying an older versioned
        /// folder, by moving the unversioned "Talrovel" folder, or by creating it empty and
        /// migrating loose files into it.
        /// </summary>
        private string GetTalrovelDirectory()
        {
              
            var path = Path.GetDirectoryName(RevitProjectFileName);
            var dVersion = Path.Combine(path, TalrovelFolderName);

            // Only the first call does work; once the versioned folder exists, its path is
            // returned directly.
            if (!Directory.Exists(dVersion))
            {
                var dNoVersion = Path.Combine(path, "Talrovel");
                // Order of preference: the newest older versioned folder is copied, else the
                // unversioned "Talrovel" folder is moved, else an empty folder is created and
                // loose files are migrated.
                var prevVersionDir = TryGetPreviousVersionDir();

                // Copying leaves the older versioned folder unchanged for that version's own use.
                if (prevVersionDir != null)
                {
                    CopyFilesRecursively(prevVersionDir, dVersion);
                }
                else if (Directory.Exists(dNoVersion) && !IsSubFolderOfDocumentFolder(dNoVersion))
                {
                    // Not taken when the unversioned folder's parent is the user's Documents
                    // folder; the new folder is then created empty, as below.
                    Directory.Move(dNoVersion, dVersion);
                }
                else
                {
                    Directory.CreateDirectory(dVersion);
                    // The directory must exist before this call. The path properties used here
                    // call GetTalrovelDirectory again, and with the folder already in place they
                    // return at once instead of recursing.
                    ConvertFromOldStructure();
                }
            }

            return dVersion;
        }

        private string GetTalrovelFileName(string extension)
        {
            // Keeps the project's full file name and appends the extension: "C:\P\House.rvt" with
            // ".dencalc" gives "C:\P\Talrovel2026\House.rvt.dencalc".
            return Path.Combine(GetTalrovelDirectory(), Path.GetFileName(RevitProjectFileName) + extension);
        }

        private bool IsSubFolderOfDocumentFolder(string subFolder)
        {
            // Compares the folder's direct parent with the Documents path, ignoring case.
            var documentFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var documentFolderSub = Path.GetDirectoryName(subFolder);
            // For a project in "<Documents>\House.rvt", the folder "<Documents>\Talrovel" has
            // Documents as its parent and gives true, whereas "<Documents>\Work\Talrovel" gives
            // false.
            if (String.Compare(documentFolder, documentFolderSub, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        private void MoveOldTalrovelFile2NewStructure(string filename)
        {
            // The old location is the project folder itself, with the same file name as the new
            // path.
            var oldFile = Path.Combine(Path.GetDirectoryName(RevitProjectFileName), Path.GetFileName(filename));

            if (File.Exists(oldFile))
            {
                // The file is copied, and deleted only if the copy succeeded, so a failed copy
                // leaves the old file in place.
                File.Copy(oldFile, filename);
                File.Delete(oldFile);
            }
        }

        private void OpenProject()
        {
            // A new or unsaved project, or one without a .dencalc file, leaves the started
            // application with its empty project.
            if (!string.IsNullOrEmpty(RevitProjectFileName) && !string.IsNullOrEmpty(DencalcPath) &&
                File.Exists(DencalcPath))
            {
                // Called inside the startup lock right after the field is set.
                _calHydraApplication?.OpenProject(DencalcPath);
            }
        }

        private bool RunSafe(Action<ICalHydraApplication> action, string actionsName)
        {
            // Set after a FileLoadException, so repeated calls stay silent.
            if (_calhydraNotReachable)
            {
                return false; // do not bother the user with annoying error-messages, when this is called repeatedly.
            }

            try
            {
                // Startup failures have already shown their own message inside
                // CheckCreateApplication.
                if (CheckCreateApplication())
                {
                    action.Invoke(_calHydraApplication);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A null action name suppresses the error message entirely.
                if (actionsName != null)
                {
                    ShowError(actionsName, ex);
                }
            }

            // True means that the action ran; a failed start, project opening or action gives
            // false.
            return false;
        }

        private string TryGetPreviousVersionDir()
        {
            var path = Path.GetDirectoryName(RevitProjectFileName);
            // Returns the newest existing folder among Talrovel2025, Talrovel2024 and
            // Talrovel2023; older numbers are not searched.
            for (var version = 2025; version >= 2023; version--)
            {
                var versionDir = Path.Combine(path, $"Talrovel{version}");
                if (Directory.Exists(versionDir))
                {
                    return versionDir;
                }
            }

            return null;
        }
    }
}
