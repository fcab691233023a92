/*
 * Turns the pipes, flex pipes and fittings of a Revit piping system into an array of UpwComponent
 * entries, each of kind "PipeSegment" and carrying the given medium. GetPipes is the entry point:
 * it collects each group of elements and sends each fitting to a private converter chosen by its
 * part type and connector count. Pipes, transitions and tees with fewer than three connectors
 * become one segment between their first two connectors. Flex pipes become a chain of segments
 * through their interior points. Elbows, tees and crosses are split into spokes running from each
 * connector to the family's location point. Ids reuse the Revit element id, with "*n" added when
 * one element yields several segments.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.DimensioningService.Extensions;
using Dendrit.Api.Upw;
using CallHydraConnect.UpwConverter.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Connector = Autodesk.Revit.DB.Connector;


namespace CallHydraConnect.UpwConverter.Implementation
{
    class UpwPipeConverter
    {
        /// <summary>
        /// Output order is fixed: pipes, flex pipes, transitions, two-connector elbows,
        /// three-connector elbows, three-connector tees, tees with fewer connectors, then crosses
        /// and four-connector multiports. A family instance that matches none of these filters adds
        /// nothing.
        /// </summary>
        public UpwComponent[] GetPipes(PipingSystem pipingSystem, UpwMedium upwMedium)
        {
           List<UpwComponent> upwComponents = new List<UpwComponent> ();
            upwComponents.AddRange(pipingSystem.GetPipes().Select(p => ConvertPipe2UpwComponent(p, upwMedium)));
            upwComponents.AddRange(pipingSystem.GetFlexPipes().SelectMany(p => ConvertFlexPipe2UpwComponent(p, upwMedium)));
            // Materialised once so that the several filters below do not query the piping system
            // again.
            var familyInstances = pipingSystem.GetPipingSystemFamilyInstances().ToArray();
            upwComponents.AddRange(familyInstances.Where(fi => fi.MEPModel is MechanicalFitting mf && mf.PartType == PartType.Transition).Select(fi => ConvertTransition2UpwComponent(fi, upwMedium)));
            upwComponents.AddRange(familyInstances.Where(fi => fi.MEPModel is MechanicalFitting mf && mf.PartType == PartType.Elbow && mf.ConnectorManager.Connectors.Size == 2).SelectMany(fi => ConvertElbow2UpwComponent(fi, upwMedium)));
            // A three-connector elbow goes through the tee converter and is split into three
            // spokes.
            upwComponents.AddRange(familyInstances.Where(fi => fi.MEPModel is MechanicalFitting mf && mf.PartType == PartType.Elbow && mf.ConnectorManager.Connectors.Size == 3).SelectMany(fi => ConvertTee2UpwComponent(fi, upwMedium)));
            upwComponents.AddRange(familyInstances.Where(fi => fi.MEPModel is MechanicalFitting mf && mf.PartType == PartType.Tee && mf.ConnectorManager.Connectors.Size == 3).SelectMany(fi => ConvertTee2UpwComponent(fi, upwMedium)));
            // The instance is treated as a straight piece, so it needs at least two connectors for
            // ConvertFamilyAsPipe2UpwComponent to index cons[1].
            upwComponents.AddRange(familyInstances.Where(fi => fi.MEPModel is MechanicalFitting mf && mf.PartType == PartType.Tee && fi.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Count() < 3).Select(f => ConvertFamilyAsPipe2UpwComponent(f, upwMedium)));
            // Every Cross is sent regardless of its connector count, while
            // ConvertCross2UpwComponent reads four connector positions.
            upwComponents.AddRange(familyInstances.Where(fi => fi.MEPModel is MechanicalFitting mf && (mf.PartType == PartType.Cross || (mf.PartType == PartType.MultiPort && mf.ConnectorManager.Connectors.Size == 4))).SelectMany(fi => ConvertCross2UpwComponent(fi, upwMedium)));
            return upwComponents.ToArray();
        }

        /// <summary>
        /// Builds one spoke from each of the four connectors to the location point. A connector
        /// whose converted position equals the location point is skipped, and the other spokes keep
        /// their slot suffix. For example, if connector 2 sits on the centre, the ids are *1, *3
        /// and *4. The cast requires a point-based family location.
        /// </summary>
        private UpwComponent[] ConvertCross2UpwComponent(FamilyInstance familyInstance, UpwMedium upwMedium)
        {
            List<UpwComponent> upwComponents = new List<UpwComponent>();
            var cons = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Select(c => c.GetUpwPosition()).ToArray();
            var ptNorm = ((LocationPoint)familyInstance.Location).Point.ToUpwPosition();
            if (!Equals(cons[0], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*1", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[0]), new UpwConnection("2", ptNorm) }));
            }
            if (!Equals(cons[1], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*2", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[1]), new UpwConnection("2", ptNorm) }));
            }
            if (!Equals(cons[2], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*3", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[2]), new UpwConnection("2", ptNorm) }));
            }
            if (!Equals(cons[3], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*4", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[3]), new UpwConnection("2", ptNorm) }));
            }
            return upwComponents.ToArray();
        }

        /// <summary>
        /// Always yields two spokes from connectors 0 and 1 to the location point. Unlike the tee
        /// and cross converters, it makes no coincidence check here.
        /// </summary>
        private UpwComponent[] ConvertElbow2UpwComponent(FamilyInstance familyInstance, UpwMedium upwMedium)
        {
            List<UpwComponent> upwComponents = new List<UpwComponent>();
            var conns = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ToArray();
            upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*1", "PipeSegment", upwMedium, new[] { new UpwConnection("1", conns[0].GetUpwPosition()),  new UpwConnection("2", ((LocationPoint)familyInstance.Location).Point.ToUpwPosition()) }));
            upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*2", "PipeSegment", upwMedium, new[] { new UpwConnection("1", conns[1].GetUpwPosition()), new UpwConnection("2", ((LocationPoint)familyInstance.Location).Point.ToUpwPosition()) }));
            return upwComponents.ToArray();
        }

        /// <summary>
        /// Any connectors beyond the first two are ignored, and the id carries no suffix.
        /// </summary>
        private UpwComponent ConvertFamilyAsPipe2UpwComponent(FamilyInstance familyInstance, UpwMedium upwMedium)
        {
            var cons = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ToArray();
            return new UpwComponent($"{familyInstance.Id}", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[0].GetUpwPosition()), new UpwConnection("2", cons[1].GetUpwPosition()) });
        }

        /// <summary>
        /// Builds an ordered list of connections: connector 1 first, then the interior Points, then
        /// connector 0. Each consecutive pair of connections becomes one segment. For example, with
        /// four Points the connections are 1 (cons[1]), 2, 3 and 4 (cons[0]), giving segments *1
        /// (1–2), *2 (2–3) and *3 (3–4).
        /// </summary>
        private UpwComponent[] ConvertFlexPipe2UpwComponent(FlexPipe flexPipe, UpwMedium upwMedium)
        {
            var cons = flexPipe.ConnectorManager.Connectors.OfType<Connector>().ToArray();
            var connectionNumber = 2;
            List<UpwConnection> upwConnections = new List<UpwConnection>() { new UpwConnection("1", cons[1].GetUpwPosition()) };
            // The first and last Points are dropped because the connectors stand in for the ends.
            // With exactly two Points, Take(0) yields nothing and a single segment results.
            foreach (var fePoint in flexPipe.Points.Skip(1).Take(flexPipe.Points.Count - 2))
            {
                upwConnections.Add(new UpwConnection(connectionNumber.ToString(), fePoint.ToUpwPosition()));
                connectionNumber += 1;
            }
            upwConnections.Add(new UpwConnection(connectionNumber.ToString(), cons[0].GetUpwPosition()));
            UpwConnection start = null;
            List<UpwComponent> upwComponents = new List<UpwComponent>();
            var segmentNumber = 1;
            // The first connection only sets start. Each later connection closes a segment with
            // the previous one, so neighbouring segments share the same UpwConnection instance.
            foreach (var upwc in upwConnections)
            {
                if (start is null)
                {
                    start = upwc;
                    continue;
                }
                upwComponents.Add(new UpwComponent($"{flexPipe.Id}*{segmentNumber}", "PipeSegment", upwMedium, new[] { start, upwc }));
                start = upwc;
                segmentNumber += 1;
            }
            return upwComponents.ToArray();
        }

        /// <summary>
        /// Produces one segment between connectors 0 and 1, using the element id without a suffix.
        /// </summary>
        private UpwComponent ConvertPipe2UpwComponent(Pipe pipe, UpwMedium upwMedium)
        {
            var cons = pipe.ConnectorManager.Connectors.OfType<Connector>().ToArray();
            return new UpwComponent($"{pipe.Id}", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[0].GetUpwPosition()), new UpwConnection("2", cons[1].GetUpwPosition()) });
        }

        /// <summary>
        /// Works like the cross converter but for three connectors, so it can return zero to three
        /// spokes and keeps the gaps in the suffix numbering.
        /// </summary>
        private UpwComponent[] ConvertTee2UpwComponent(FamilyInstance familyInstance, UpwMedium upwMedium)
        {
            List<UpwComponent> upwComponents = new List<UpwComponent>();
            var cons = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Select(c => c.GetUpwPosition()).ToArray();
            var ptNorm = ((LocationPoint)familyInstance.Location).Point.ToUpwPosition();
            if (!Equals(cons[0], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*1", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[0]), new UpwConnection("2",  ptNorm) }));
            }
            if (!Equals(cons[1], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*2", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[1]), new UpwConnection("2", ptNorm) }));
            }
            if (!Equals(cons[2], ptNorm))
            {
                upwComponents.Add(new UpwComponent($"{familyInstance.Id?.ToString()}*3", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[2]), new UpwConnection("2",ptNorm) }));
            }
            return upwComponents.ToArray();
        }

        /// <summary>
        /// Produces one segment between the first two connectors with an unsuffixed id, in the same
        /// way as ConvertFamilyAsPipe2UpwComponent.
        /// </summary>
        private UpwComponent ConvertTransition2UpwComponent(FamilyInstance familyInstance, UpwMedium upwMedium)
        {
            var cons = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ToArray();
            return new UpwComponent($"{familyInstance.Id}", "PipeSegment", upwMedium, new[] { new UpwConnection("1", cons[0].GetUpwPosition()), new UpwConnection("2", cons[1].GetUpwPosition()) });
        }


    }
}
