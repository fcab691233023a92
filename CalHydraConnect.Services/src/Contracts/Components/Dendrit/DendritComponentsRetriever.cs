/*
 * Loads the component catalogue from the component mapper service, keeps the visible components
 * that have a category in a given trade, and caches the result per trade. A single process-wide
 * instance has to be created with CreateSingleton before Instance is read, because Instance throws
 * until then. GetComponents fetches on the first request for a trade and serves later requests
 * from the cache, and TryGetComponent looks up an id in that same cache. Each trade's table also
 * holds a built-in pipe segment component that is added locally rather than taken from the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalHydraConnect.Services.Extensions;
using Dendrit.Api.CalHydra;
using Dendrit.ComponentMapperWrapper.Api;
using Dendrit.ComponentMapperWrapper.Client;
using Autodesk.Revit.UI;
using CalHydraConnect.Services.Properties;

namespace CalHydraConnect.Services.Contracts.Components.Dendrit
{
    public class DendritComponentsRetriever
    {
        private readonly CultureInfo _cultureInfo;
        private readonly string _backendUrl;
        private readonly ComponentMapperApi _componentMapper;

        /// <summary>
        /// Keyed by trade; each value maps component id to component and is filled once per trade
        /// by GetComponentsHelper.
        /// </summary>
        private readonly Dictionary<CalHydraTrade, Dictionary<string, DendritComponent>> _tradeComponents = new Dictionary<CalHydraTrade, Dictionary<string, DendritComponent>>();

        private static readonly object SyncObject = new object();

        private static DendritComponentsRetriever _instance;
        public static DendritComponentsRetriever Instance
        {
            get
            {
                lock (SyncObject)
                {
                    if (_instance == null)
                    {
                        throw new InvalidOperationException($"'{nameof(DendritComponentsRetriever)}' is not yet initialized.");
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// A second call returns the existing instance and ignores the backend URL and culture
        /// passed to it.
        /// </summary>
        public static DendritComponentsRetriever CreateSingleton(string backendUrl, CultureInfo cultureInfo)
        {
            lock (SyncObject)
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = new DendritComponentsRetriever(backendUrl, cultureInfo);
                return _instance;
            }
        }

        private DendritComponentsRetriever(string backendUrl, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            _backendUrl = backendUrl;
            var config = new Configuration { BasePath = backendUrl };
            _componentMapper = new ComponentMapperApi(config);
        }

        public IReadOnlyDictionary<string, DendritComponent> GetComponents(CalHydraTrade trade)
        {

            // A failed fetch throws before Add, so nothing is cached and the next call for that
            // trade tries again.
            if (!_tradeComponents.TryGetValue(trade, out var components))
            {
                components = GetComponentsHelper(trade, _componentMapper);
                _tradeComponents.Add(trade, components);
            }

            return components;
        }

        public DendritComponent TryGetComponent(CalHydraTrade trade, string componentId)
        {
            if (GetComponents(trade).TryGetValue(componentId, out var c))
            {
                return c;
            }

            // Returns null for an id that is absent from the trade's table.
            return null;
        }

        private static Dictionary<string, DendritComponent> GetComponentsHelper(CalHydraTrade trade, ComponentMapperApi componentMapper)
        {
            var dendritTrade = trade.ToDendritTrade();
            global::Dendrit.ComponentMapperWrapper.Model.Component[] components;
            try
            {
                // The whole catalogue is requested in the singleton's language and filtered by
                // trade below, so each newly requested trade costs one full request.
                components = componentMapper.ApiV20MapGetComponentsPost(Instance._cultureInfo.TwoLetterISOLanguageName).ToArray();
            }
            catch (Exception)
            {
                // The user is shown a dialog first, then the original exception propagates to the
                // caller.
                TaskDialog.Show(Resources.CC_Fehler_Achtung, Resources.CC_Fehler_InternetverbindungErforderlich);
                throw;
            }

            var dendritComponents = new List<DendritComponent>();
            foreach (var component in components)
            {
                // A component with no symbol, or with a symbol not marked visible, is skipped.
                if (component.Symbol?.Visible != true)
                {
                    continue;
                }

                var category = component.Trades.FirstOrDefault(t => t.Id == dendritTrade)?.Category;
                if (category == null)
                {
                    continue;
                }

                var isEmbeddable = false;
                var connections = new List<DendritComponentConnection>();
                if (component.Symbol?.Connections?.Items != null)
                {
                    foreach (var connection in component.Symbol.Connections.Items)
                    {
                        connections.Add(new DendritComponentConnection(connection.Id, connection.Type.ToString(), connection.Layers.ToArray(), connection.Name));
                    }

                    // Embeddable when the symbol has exactly one connection, or when any
                    // connection lists the layer "self"; for example two connections with layers
                    // Neutral and self give true, two with only Neutral give false, and an empty
                    // list gives false.
                    if (component.Symbol.Connections.Items.ToArray().Length == 1)
                    {
                        isEmbeddable = true;
                    }
                    else if (component.Symbol.Connections.Items.Any(c => c.Layers.Any(l => l == "self")))
                    {
                        isEmbeddable = true;
                    }
                }



                dendritComponents.Add(new DendritComponent(component.Id, component.Name, category, connections.ToArray(), isEmbeddable));
            }

            // Added last, so in the id table below it replaces any service component that also has
            // the id PipeSegment.
            dendritComponents.Add(new DendritComponent("PipeSegment", Resources.Rohr_Bauteil, Resources.Rohre_Kategorie,
                new[] {
                    new DendritComponentConnection("1", "Bidirectional" , new[] {"Neutral"}, Resources.Rohr_Anschluss_1),
                    new DendritComponentConnection("2", "Bidirectional" , new[] {"Neutral"}, Resources.Rohr_Anschluss_2),
                },
                false));

            var result = new Dictionary<string, DendritComponent>();

            foreach (var component in dendritComponents)
            {
                // Indexer assignment instead of Add, so a repeated id keeps the later component
                // rather than throwing.
                result[component.Id] = component;
            }

            return result;
        }
    }
}
