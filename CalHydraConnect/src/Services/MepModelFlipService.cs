using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using CalHydraConnect.Commands;
using CalHydraConnect.Extensions;

namespace CalHydraConnect.Services
{
    /// <summary>
    /// This services can flip elements revit model
    /// with two connections, e.g pipes, fittings, junctions
    /// </summary>
    public static class MepModelFlipService
    {
        /// <summary>
        /// Service method that flip an element
        /// </summary>
        /// <param name="document">The active Revit document/model</param>
        /// <param name="element">Element that will be flipped</param>
        /// <returns>Bool value, indicating if the flip went well.</returns>
        public static bool TryFlipElement(Document document, Element element)
        {
            //Flipping only works if it is an FamilyInstance
            if (!(element is FamilyInstance familyInstance))
            {
                return false;
            }

            // A family instance without an MEP model has no connectors to flip.
            var mepModel = familyInstance.MEPModel;
            if (mepModel?.ConnectorManager == null)
            {
                return false;
            }

            var transform = familyInstance.GetTransform();
            var connectorInfos = CreateConnectorInfos(mepModel.ConnectorManager.Connectors);
            // Only elements with exactly two connected physical connectors are flipped; anything
            // else is left untouched and reported as false.
            if (connectorInfos.Count == 2)
            {
                // Connections are removed first and restored last, so the rotation runs on a free
                // element and the neighbours are attached to the swapped ends afterwards.
                DisconnectConnectorInfos(connectorInfos, document);
                FlipElement(connectorInfos, transform, document, element);
                ReconnectFlippedConnectorInfos(connectorInfos, document);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Digconnects the connections before flip
        /// </summary>
        /// <param name="connectorInfos"></param>
        /// <param name="doc"></param>
        private static void DisconnectConnectorInfos(List<ConnectorInfo> connectorInfos, Document doc)
        {
            using (var t = new Transaction(doc))
            {
                t.Start("disconnect");
                foreach (var connectorInfo in connectorInfos)
                {
                    var connector = connectorInfo.PhysicalConnector;
                    foreach (var refConnector in connectorInfo.RefConnectors)
                    {
                        connector.DisconnectFrom(refConnector);
                    }
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Executes the flip action
        /// </summary>
        /// <param name="connectorInfos">List of the conections</param>
        /// <param name="transform">Transforms coordinate system from <paramref name="element"/> coordinate to model coordinate</param>
        /// <param name="doc">The active Revit document/model</param>
        /// <param name="element">Element that will be flipped</param>
        private static void FlipElement(List<ConnectorInfo> connectorInfos, Transform transform, Document doc, Element element)
        {
            var conn0 = connectorInfos[0].PhysicalConnector;
            var conn1 = connectorInfos[1].PhysicalConnector;
            // Throws when both connector origins coincide, because a bound line needs two distinct
            // points.
            var line = Line.CreateBound(conn0.Origin, conn1.Origin);
            var halfway = line.Evaluate(0.5, true);
            // Gives a direction perpendicular to both the connector line and the element's Y axis;
            // if the connector line runs along that axis, the X axis is taken instead.
            var crossLine = line.Direction.Normalize().CrossProduct(transform.BasisY);
            if (crossLine.IsAlmostEqualTo(XYZ.Zero))
            {
                crossLine = line.Direction.Normalize().CrossProduct(transform.BasisX);
            }
            //Model universe
            var crossPoint = halfway + crossLine;

            //For some reason the axis needs be to created along a non-parallel
            //line of the element coordinate system
            Line axis = Line.CreateBound(halfway, crossPoint);
            using (var t = new Transaction(doc))
            {
                t.Start("flip");
                // A half turn about an axis through the midpoint swaps the positions of the two
                // connectors.
                ElementTransformUtils.RotateElement(doc, element.Id, axis, System.Math.PI);
                t.Commit();
            }
        }

        /// <summary>
        /// Connects <paramref name="connectorInfos"/> connectors together again after a move.
        /// Flips connections
        /// </summary>
        /// <param name="connectorInfos">List should only have a length of 2. This implementation only supports 2 connections, and
        /// and an exception will be thrown if there are more than 2.</param>
        /// <param name="doc"></param>
        private static void ReconnectFlippedConnectorInfos(List<ConnectorInfo> connectorInfos, Document doc)
        {
            // With exactly two connectors, each physical connector takes over the neighbours the
            // other one had before the rotation.
            if (connectorInfos.Count != 2)
            {
                throw new System.Exception($"{nameof(ReconnectFlippedConnectorInfos)} only works with 2 connections");
            }

            var connectorInfo0 = connectorInfos[0];
            var connectorInfo1 = connectorInfos[1];
            using (var t = new Transaction(doc))
            {
                t.Start("disconnect");
                foreach (var refConnector in connectorInfo1.RefConnectors)
                {
                    connectorInfo0.PhysicalConnector.ConnectTo(refConnector);
                }
                foreach (var refConnector in connectorInfo0.RefConnectors)
                {
                    connectorInfo1.PhysicalConnector.ConnectTo(refConnector);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Only connectors that are connected get an entry, so the count of two in TryFlipElement
        /// counts connected ends, not all ends.
        /// </summary>
        private static List<ConnectorInfo> CreateConnectorInfos(ConnectorSet connectorSet)
        {
            List<ConnectorInfo> connectorInfos = [];
            foreach (var item in connectorSet)
            {
                if (item is Connector connector && connector.IsPhysicalConnector())
                {
                    List<Connector> refConectors = [];
                    var set = connector.AllRefs;
                    if (connector.IsConnected)
                    {
                        foreach (var item2 in set)
                        {
                            // Non-physical references are dropped, so they are neither
                            // disconnected nor reconnected.
                            if (item2 is Connector connector1 && connector1.IsPhysicalConnector())
                            {
                                refConectors.Add(connector1);
                            }
                        }

                        var connectorInfo = new ConnectorInfo(connector, refConectors);
                        connectorInfos.Add(connectorInfo);
                    }
                }
            }
            return connectorInfos;
        }
    }
}
