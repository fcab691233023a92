/*
 * Converts Revit plumbing data into CalHydra terms: a pipe system type becomes a medium, and a
 * medium becomes a trade. The two mappings are meant to be chained, so a pipe system type reaches
 * its trade in two steps; for example, SupplyHydronic gives HeatingWater, which then gives
 * Heating. A connector set can also be turned into an array that can be indexed.
 */
using Dendrit.Api.CalHydra;
using Dendrit.Api.Upw;
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;

namespace CalHydraConnect
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Maps Revit pipe system types to a medium; any type not listed becomes OtherMedium.
        /// </summary>
        public static UpwMedium GetMedium (this Autodesk.Revit.DB.Plumbing.PipeSystemType pipeSystemType)
        {
            // Each mapped type has exactly one medium; for example, DomesticHotWater yields
            // HotWater, which GetTrade then places under PlumbingWater.
            switch (pipeSystemType)
            {
                case PipeSystemType.DomesticColdWater:
                    return UpwMedium.ColdWater;

                case PipeSystemType.DomesticHotWater:
                    return UpwMedium.HotWater;

                case PipeSystemType.SupplyHydronic:
                    return UpwMedium.HeatingWater;

                case PipeSystemType.ReturnHydronic:
                    return UpwMedium.HeatingReturnWater;

                case PipeSystemType.Sanitary:
                    return UpwMedium.SanitaryWaste;

                case PipeSystemType.Vent:
                    return UpwMedium.SanitaryVent;

                // Falling back here instead of throwing lets GetMedium accept every pipe system
                // type; the failure is put off until GetTrade is called on OtherMedium.
                default:
                    return UpwMedium.OtherMedium;
            }
        }

        /// <summary>
        /// Groups media into trades, the media of the pipe-system dialog as the dialog groups them.
        /// OtherMedium and every value not listed throw, so GetMedium(...).GetTrade() throws for
        /// unmapped pipe system types.
        /// </summary>
        public static CalHydraTrade GetTrade(this UpwMedium upwMedium)
        {
            // Every medium that GetMedium can return, except OtherMedium, has a case here:
            // ColdWater and HotWater land in PlumbingWater, SanitaryWaste and SanitaryVent in
            // WasteWater, and HeatingWater and HeatingReturnWater in Heating.
            switch (upwMedium)
            {
                case UpwMedium.ColdWater:
                case UpwMedium.HotWater:
                case UpwMedium.HotWaterCirculation:
                case UpwMedium.TenantSupplyColdWater:
                case UpwMedium.TenantSupplyHotWater:
                case UpwMedium.HumidificationWater:
                case UpwMedium.ConstructionWater:
                case UpwMedium.CoolingWater:
                case UpwMedium.FireExtinguishingWater:
                case UpwMedium.Special:
                    return CalHydraTrade.PlumbingWater;

                case UpwMedium.SanitaryWaste:
                case UpwMedium.WasteWater:
                case UpwMedium.WastewaterDomestic:
                case UpwMedium.WastewaterIndustrial:
                case UpwMedium.SanitaryVent:
                case UpwMedium.RainWater:
                case UpwMedium.CondensateWater:
                case UpwMedium.IndustrialWater:
                case UpwMedium.LakeWater:
                case UpwMedium.RiverWater:
                case UpwMedium.SeaWater:
                case UpwMedium.BlackAndGreyWater:
                case UpwMedium.BlackWater:
                case UpwMedium.GreyWater:
                // The secondary drainage variants get the same trade as their primary
                // counterparts.
                case UpwMedium.OtherDrainage:
                case UpwMedium.BlackAndGreyWaterSecondary:
                case UpwMedium.BlackWaterSecondary:
                case UpwMedium.GreyWaterSecondary:
                case UpwMedium.OtherDrainageSecondary:
                case UpwMedium.CondensateDrainage:
                case UpwMedium.PluvialDrainage:
                case UpwMedium.DrainableWater:
                    return CalHydraTrade.WasteWater;

                case UpwMedium.HeatingWater:
                case UpwMedium.HeatingReturnWater:
                case UpwMedium.ChilledWater:
                case UpwMedium.CondenserWater:
                case UpwMedium.NaturalGas:
                case UpwMedium.Propane:
                case UpwMedium.Butane:
                // Other is a different value from OtherMedium: Other maps to Heating, whereas
                // OtherMedium falls through to the default and throws.
                case UpwMedium.Other:
                    return CalHydraTrade.Heating;

                // The exception message names the medium; a caller that passes arbitrary media has
                // to catch it or filter the media beforehand.
                default:
                    throw new InvalidOperationException($"Das Medium {upwMedium} kann keinem Gewerk zugeordnet werden.");
            }
        }

        /// <summary>
        /// Copies the set into an array so callers can index connectors.
        /// </summary>
        public static Connector[] ToConnectorArray(this ConnectorSet connectorSet) => connectorSet.Cast<Connector>().ToArray();
    }
}
