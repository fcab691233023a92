// Stand-in for the calculation program CalHydra and its remote-call client
// (Dendrit.Api.CalHydra, .Rpc, .IPC.*): a plain in-process stand-in, no process and no network.
// It keeps the networks imported per trade, saves them to and opens them from the project file
// (.dencalc), and calculates on import with this simple rule:
// - A section is a run of pipe segments between parts, branch points and open ends; its handles
//   are the ids of the imported segments.
// - The first imported segment of a network is its supply. The load of a section is the number
//   of parts (components that are no pipe segments) behind it, seen from the supply.
// - Nominal size: DN 15 for a load up to 1, 20 up to 3, 25 up to 6, 32 up to 10, 40 up to 16,
//   else 50. Pipe series by trade: "Kupfer", "HT", "Geschweißte Stahlrohre DIN EN 10220".
// - A part gets the largest size of its sections and its catalogue id as article number.
// - Heated media get an insulation as thick as the nominal size.
// - Roof and open areas drain 0.03 l/(s·m²) of their plan area, open areas with a runoff
//   coefficient of 0.5.
// - Every connection that meets no other one is reported as an open end, and every part that
//   is reached from the supply through a connection of the catalogue type "Out" while it has
//   one of type "In" as turned against the flow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Dendrit.Api.CalHydra.IPC.CalculationStateChanged;
using Dendrit.Api.CalHydra.IPC.MessageCollectionChanged;
using Dendrit.Api.CalHydra.Rpc;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Identifiers;
using Dendrit.Api.Upw;
using Dendrit.ComponentMapperWrapper.Api;
using Dendrit.ComponentMapperWrapper.Client;
using ConnectionType = Dendrit.ComponentMapperWrapper.Model.ConnectionType;
using Dendrit.Common.XmlSerialization;
using Dendrit.Utils.Common.Messages;

namespace Dendrit.Api.CalHydra
{
    public interface ICalHydraApplication
    {
        bool CheckIfCalHydraIsRunning();

        string TryGetStartupErrorMessage();

        void OpenProject(string fileName);

        void NewProject();

        void SaveProject(string fileName);

        void Show();

        void Shutdown();

        CalculationResult GetCalculationResult(CalHydraTrade trade);

        void ImportNetwork(CalHydraTrade trade, UpwDocument upwDocument, UpwParameter[] parameterList);
    }

    public static class CalHydraApplicationFactory
    {
        /// <summary>Arguments as the program takes them, e.g. "-l de -m Metric".</summary>
        public static ICalHydraApplication CreateCalHydraApp(string commandLineArgs) => new CalHydraRpcProxy(commandLineArgs);
    }
}

namespace Dendrit.Api.CalHydra.IPC.CalculationStateChanged
{
    public enum CalculationState
    {
        NotCalculated,
        Calculated,
    }

    public class CalculationStateChangedEventArgs : EventArgs
    {
        public CalculationStateChangedEventArgs(CalHydraTrade trade, CalculationState state)
        {
            Trade = trade;
            State = state;
        }

        public CalHydraTrade Trade { get; }
        public CalculationState State { get; }
    }

    public delegate void CalculationStateChangedHandler(CalculationStateChangedEventArgs args);
}

namespace Dendrit.Api.CalHydra.IPC.MessageCollectionChanged
{
    public class MessageCollectionChangedEventArgs : EventArgs
    {
        public MessageCollectionChangedEventArgs(string collectionId, IMessageCollection messages)
        {
            CollectionId = collectionId;
            Messages = messages;
        }

        public string CollectionId { get; }
        public IMessageCollection Messages { get; }
    }

    public delegate void MessageCollectionChangedHandler(MessageCollectionChangedEventArgs args);
}

namespace Dendrit.Api.CalHydra.Rpc
{
    public class CalHydraRpcProxy : ICalHydraApplication
    {
        private static readonly int[] Sizes = { 15, 20, 25, 32, 40, 50 };
        private static readonly int[] MaximumLoads = { 1, 3, 6, 10, 16, int.MaxValue };
        private readonly Dictionary<CalHydraTrade, UpwDocument> _networks = new Dictionary<CalHydraTrade, UpwDocument>();

        public CalHydraRpcProxy(string commandLineArgs) => CommandLineArgs = commandLineArgs;

        public string CommandLineArgs { get; }
        public string ProjectFileName { get; private set; }
        public bool IsVisible { get; private set; }

        public event CalculationStateChangedHandler CalculationStateChanged;

        public event MessageCollectionChangedHandler MessageCollectionChanged;

        public bool CheckIfCalHydraIsRunning() => true;

        public string TryGetStartupErrorMessage() => null;

        public void Show() => IsVisible = true;

        public void Shutdown() => IsVisible = false;

        public void NewProject()
        {
            ProjectFileName = null;
            _networks.Clear();
        }

        public void OpenProject(string fileName)
        {
            NewProject();
            ProjectFileName = fileName;
            foreach (var network in XElement.Load(fileName).Elements("Network"))
            {
                var document = new XmlDocument();
                document.LoadXml(network.Elements().Single().ToString());
                _networks[Enum.Parse<CalHydraTrade>((string)network.Attribute("Trade"))] = Serializer().DeserializeXmlDocumentObject<UpwDocument>(document);
            }
        }

        public void SaveProject(string fileName)
        {
            ProjectFileName = fileName;
            new XElement("CalHydraProject", _networks.Select(n => new XElement("Network", new XAttribute("Trade", n.Key),
                XElement.Parse(Serializer().SerializeObjectToXmlDocument(n.Value).DocumentElement.OuterXml)))).Save(fileName);
        }

        public void ImportNetwork(CalHydraTrade trade, UpwDocument upwDocument, UpwParameter[] parameterList)
        {
            _networks[trade] = upwDocument;
            var messages = new MessageCollection();
            var positions = upwDocument.Components.SelectMany(c => c.Connections).GroupBy(c => c.Position).ToDictionary(g => g.Key, g => g.Count());
            foreach (var component in upwDocument.Components)
            {
                foreach (var connection in component.Connections.Where(c => positions[c.Position] == 1))
                {
                    messages.Add(new Message(MessageSeverity.Warning, $"Offenes Leitungsende an {component.Id} ({connection.Position}).", new[] { component.Id.Split('*')[0] }, MessageCodes.OpenEnd));
                }
            }

            var connectionTypes = new ComponentMapperApi(new Configuration()).ApiV20MapGetComponentsPost(null)
                .SelectMany(c => c.Symbol.Connections.Items.Select(i => (Key: (c.Id, i.Id), i.Type))).ToDictionary(c => c.Key, c => c.Type);
            foreach (var (part, entry) in EntryConnections(upwDocument))
            {
                if (connectionTypes.GetValueOrDefault((part.Type, entry.Id)) == ConnectionType.Out
                    && part.Connections.Any(c => connectionTypes.GetValueOrDefault((part.Type, c.Id)) == ConnectionType.In))
                {
                    messages.Add(new Message(MessageSeverity.Error, $"{part.Type} {part.Id} ist gegen die Fließrichtung eingebaut.", new[] { part.Id }, MessageCodes.FlowDirection));
                }
            }

            MessageCollectionChanged?.Invoke(new MessageCollectionChangedEventArgs(trade.ToString(), messages));
            CalculationStateChanged?.Invoke(new CalculationStateChangedEventArgs(trade, CalculationState.Calculated));
        }

        public CalculationResult GetCalculationResult(CalHydraTrade trade)
        {
            return _networks.TryGetValue(trade, out var network) ? Calculate(trade, network) : null;
        }

        /// <summary>For each part, the connection through which it is first reached from the supply.</summary>
        private static IEnumerable<(UpwComponent Part, UpwConnection Entry)> EntryConnections(UpwDocument network)
        {
            var reached = new HashSet<UpwComponent>();
            var open = new Queue<UpwPosition>(network.Components.Where(c => c.Type == "PipeSegment").Take(1).SelectMany(c => c.Connections).Select(c => c.Position));
            while (open.Count > 0)
            {
                var position = open.Dequeue();
                foreach (var component in network.Components.Where(c => !reached.Contains(c) && c.Connections.Any(n => n.Position.Equals(position))).ToList())
                {
                    reached.Add(component);
                    if (component.Type != "PipeSegment")
                    {
                        yield return (component, component.Connections.First(n => n.Position.Equals(position)));
                    }

                    foreach (var next in component.Connections.Select(n => n.Position)) open.Enqueue(next);
                }
            }
        }

        private static ObjectSerializer Serializer()
            => new ObjectSerializer(typeof(UpwDocument), typeof(UpwComponent), typeof(UpwConnection), typeof(UpwPosition), typeof(UpwRoom));

        private static CalculationResult Calculate(CalHydraTrade trade, UpwDocument network)
        {
            var segments = network.Components.Where(c => c.Type == "PipeSegment").ToList();
            var parts = network.Components.Where(c => c.Type != "PipeSegment").ToList();
            var partPositions = new HashSet<UpwPosition>(parts.SelectMany(p => p.Connections).Select(c => c.Position));
            var degree = segments.SelectMany(s => s.Connections).GroupBy(c => c.Position).ToDictionary(g => g.Key, g => g.Count());

            // Runs: segments joined where exactly two segments meet and no part sits.
            var runOf = new Dictionary<UpwComponent, List<UpwComponent>>();
            foreach (var segment in segments.Where(s => !runOf.ContainsKey(s)))
            {
                var run = new List<UpwComponent>();
                var open = new Stack<UpwComponent>(new[] { segment });
                while (open.Count > 0)
                {
                    var s = open.Pop();
                    if (runOf.ContainsKey(s)) continue;
                    runOf[s] = run;
                    run.Add(s);
                    foreach (var p in s.Connections.Select(c => c.Position).Where(p => degree[p] == 2 && !partPositions.Contains(p)))
                    {
                        foreach (var next in segments.Where(n => n != s && n.Connections.Any(c => c.Position.Equals(p)))) open.Push(next);
                    }
                }
            }

            // Loads: parts behind each run, walking the network from the supply.
            var runs = runOf.Values.Distinct().ToList();
            var nodes = runs.Cast<object>().Concat(parts).ToList();
            var neighbours = nodes.ToDictionary(n => n, n => nodes.Where(o => o != n && Positions(o).Overlaps(Positions(n))).ToList());
            var load = new Dictionary<object, int>();
            var visited = new HashSet<object>();
            foreach (var root in nodes.Where(n => !visited.Contains(n)).ToList())
            {
                Load(root, visited, neighbours, load);
            }

            var sections = runs.Select((run, i) =>
            {
                var size = Sizes[Array.FindIndex(MaximumLoads, m => load[run] <= m)];
                var medium = ToMedium(run[0].Medium);
                var heated = medium == Medium.PWH || medium == Medium.PWH_C || medium == Medium.HW_VL || medium == Medium.HW_RL;
                return new Section("TS" + (i + 1), i + 1, run.Select(s => new CadHandle(s.Id)).ToArray(), size, PipeSeries(trade), medium,
                    load[run] > 1 ? "Verteilleitung" : "Einzelzuleitung") { Daemmdicke = heated ? size : 0 };
            }).ToArray();

            var components = segments.Select(s => (Component)new Rohr(new CadHandle(s.Id), sections[runs.IndexOf(runOf[s])].Nennweite)
                {
                    Laenge = s.Connections.Length == 2 ? Distance(s.Connections[0].Position, s.Connections[1].Position) : 0,
                })
                .Concat(parts.Select(p => new Armatur(new CadHandle(p.Id), neighbours[p].OfType<List<UpwComponent>>().Select(r => sections[runs.IndexOf(r)].Nennweite).DefaultIfEmpty(Sizes[0]).Max(), p.Type)
                {
                    ArticleNumber = new ArticleNumber(p.Type),
                }))
                .ToArray();

            var areas = network.Rooms.Where(r => r.Type != UpwRoomType.Room)
                .Select(r => new AreaResult(new CadHandle(r.Id), PlanArea(r.Boundary), PlanArea(r.Boundary) * 0.03 * (r.Type == UpwRoomType.RoofArea ? 1 : 0.5)))
                .ToArray();
            return new CalculationResult(sections, components, areas);
        }

        private static int Load(object node, HashSet<object> visited, Dictionary<object, List<object>> neighbours, Dictionary<object, int> load)
        {
            visited.Add(node);
            load[node] = (node is UpwComponent ? 1 : 0) + neighbours[node].Where(n => !visited.Contains(n)).ToList()
                .Sum(n => visited.Contains(n) ? 0 : Load(n, visited, neighbours, load));
            return load[node];
        }

        private static HashSet<UpwPosition> Positions(object node)
            => new HashSet<UpwPosition>((node is UpwComponent part ? new List<UpwComponent> { part } : (List<UpwComponent>)node).SelectMany(c => c.Connections).Select(c => c.Position));

        private static double Distance(UpwPosition a, UpwPosition b) => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));

        private static double PlanArea(UpwPosition[] boundary)
            => Math.Abs(boundary.Select((p, i) => p.X * boundary[(i + 1) % boundary.Length].Y - boundary[(i + 1) % boundary.Length].X * p.Y).Sum()) / 2;

        private static string PipeSeries(CalHydraTrade trade)
            => trade == CalHydraTrade.WasteWater ? "HT" : trade == CalHydraTrade.Heating ? "Geschweißte Stahlrohre DIN EN 10220" : "Kupfer";

        private static Medium ToMedium(UpwMedium medium)
        {
            switch (medium)
            {
                case UpwMedium.ColdWater: return Medium.PWC;
                case UpwMedium.HotWater: return Medium.PWH;
                case UpwMedium.HotWaterCirculation: return Medium.PWH_C;
                case UpwMedium.RainWater: case UpwMedium.PluvialDrainage: return Medium.RW;
                case UpwMedium.HeatingWater: return Medium.HW_VL;
                case UpwMedium.HeatingReturnWater: return Medium.HW_RL;
                case UpwMedium.SanitaryWaste: case UpwMedium.WasteWater: case UpwMedium.BlackWater: case UpwMedium.GreyWater: case UpwMedium.BlackAndGreyWater: return Medium.SW;
                default: return Medium.Undefiniert;
            }
        }
    }
}
