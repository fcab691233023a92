// Plays the part of Revit, which is not available here, for the add-in: it starts the add-in
// through OnStartup, opens a small project with one piping system, shows the ribbon buttons the
// add-in created and the panes it registered, runs a button's command when it is clicked, lets
// the raised external events run when idle, saves the project and calls OnShutdown on closing.
// It needs the stand-ins in stubs/ and WPF, so it runs on Windows only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using CalHydraConnect;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var wpf = new System.Windows.Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var controlledApplication = new ControlledApplication();
            var uiControlledApplication = new UIControlledApplication(controlledApplication);
            var uiApplication = new UIApplication(uiControlledApplication);
            var addIn = new CalHydraConnectApplication();
            addIn.OnStartup(uiControlledApplication);

            var document = OpenProject();
            uiApplication.ActiveUIDocument = new UIDocument(document);
            controlledApplication.OpenDocument(document);

            var ribbon = new WrapPanel();
            foreach (var button in uiControlledApplication.RibbonTabs.Values.SelectMany(p => p).SelectMany(p => p.Items).OfType<PushButton>())
            {
                var ribbonButton = new Button { Content = button.Data.Text, ToolTip = button.Data.ToolTip, Margin = new Thickness(4) };
                ribbonButton.Click += (s, e) => RunCommand(button.Data, uiApplication);
                ribbon.Children.Add(ribbonButton);
            }

            var panes = new TabControl();
            var window = new Window { Title = "Revit (Stand-in) - " + document.Title, Width = 1200, Height = 800, Content = new DockPanel { Children = { ribbon, panes } } };
            DockPanel.SetDock(ribbon, Dock.Top);

            var idling = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            idling.Tick += (s, e) =>
            {
                uiControlledApplication.RaiseIdling(uiApplication);
                foreach (var pane in uiControlledApplication.DockablePanes.Values.Where(p => p.IsShown && !panes.Items.OfType<TabItem>().Any(t => t.Tag == p)))
                {
                    panes.Items.Add(new TabItem { Header = pane.Title, Content = pane.Data.FrameworkElement, Tag = pane });
                }
            };
            idling.Start();

            window.Closed += (s, e) =>
            {
                controlledApplication.SaveDocument(document);
                document.Close();
                addIn.OnShutdown(uiControlledApplication);
            };
            wpf.Run(window);
        }

        /// <summary>
        /// Runs the command class of a ribbon button, if it is available now.
        /// </summary>
        private static void RunCommand(PushButtonData button, UIApplication uiApplication)
        {
            var assembly = Assembly.LoadFrom(button.AssemblyName);
            var available = button.AvailabilityClassName == null
                ? uiApplication.ActiveUIDocument != null
                : ((IExternalCommandAvailability)assembly.CreateInstance(button.AvailabilityClassName)).IsCommandAvailable(uiApplication, new CategorySet());
            if (!available)
            {
                return;
            }

            var message = string.Empty;
            var command = (IExternalCommand)assembly.CreateInstance(button.ClassName);
            if (command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet()) == Result.Failed && message != string.Empty)
            {
                TaskDialog.Show(button.Text, message);
            }
        }

        /// <summary>
        /// A project in the temporary folder: a cold-water system of two copper pipes joined by an
        /// elbow, with a valve at the end.
        /// </summary>
        private static Document OpenProject()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CalHydraConnectBeispiel")).FullName;
            var document = new Document(Path.Combine(folder, "Haus.rvt"));
            var system = new PipingSystem(document, "Kaltwasser 1", PipeSystemType.DomesticColdWater);
            var copper = new PipeType(document, "Kupfer - Pressfittings");
            var elbow = new FamilyInstance(new FamilySymbol(new Family(document, "Bogen Kupfer", Category.GetCategory(document, BuiltInCategory.OST_PipeFitting)), "Standard"),
                new XYZ(10, 0, 0), new MechanicalFitting(PartType.Elbow));
            var elbowIn = elbow.MEPModel.ConnectorManager.AddConnector(1, new XYZ(9.9, 0, 0), FlowDirectionType.Bidirectional, system);
            var elbowOut = elbow.MEPModel.ConnectorManager.AddConnector(2, new XYZ(10, 0.1, 0), FlowDirectionType.Bidirectional, system);
            var valve = new FamilyInstance(new FamilySymbol(new Family(document, "Kugelhahn", Category.GetCategory(document, BuiltInCategory.OST_PipeAccessory)), "DN 20"),
                new XYZ(10, 5, 0), new MEPModel());
            var valveIn = valve.MEPModel.ConnectorManager.AddConnector(1, new XYZ(10, 4.9, 0), FlowDirectionType.In, system);
            valve.MEPModel.ConnectorManager.AddConnector(2, new XYZ(10, 5.1, 0), FlowDirectionType.Out, system);

            var supply = new Pipe(copper, system, new XYZ(0, 0, 0), elbowIn.Origin, 20 / 304.8);
            var branch = new Pipe(copper, system, elbowOut.Origin, valveIn.Origin, 20 / 304.8);
            Connectors(supply)[1].Join(elbowIn);
            Connectors(branch)[0].Join(elbowOut);
            Connectors(branch)[1].Join(valveIn);
            return document;
        }

        private static List<Connector> Connectors(MEPCurve curve) => curve.ConnectorManager.Connectors.Cast<Connector>().ToList();
    }
}
