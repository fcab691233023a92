using System.Collections.Generic;
using System.Linq;
using CalHydraConnect.Ui.AreaMapping.Contracts;
using RevitArea = CalHydraConnect.Services.Contracts.Components.Revit.RevitArea;
using Dendrit.Api.Upw;

namespace CallHydraConnect.UpwConverter.Services
{
    public static class UpwRoomBuilder
    {
        /// <summary>
        /// Each area becomes a room of the network document: a roof or open area when the area
        /// mapping assigns it so, else a plain room.
        /// </summary>
        public static UpwRoom[] BuildUpwRooms(IReadOnlyList<RevitArea> revitAreas, AreaMapping areaMapping)
        {
            return revitAreas.Select(a => new UpwRoom(a.UniqueId, a.IndexAndName,
                    areaMapping.DachflächenIds.Contains(a.UniqueId) ? UpwRoomType.RoofArea
                    : areaMapping.FreiflächenIds.Contains(a.UniqueId) ? UpwRoomType.OpenArea
                    : UpwRoomType.Room,
                    a.Positions.ToArray()))
                .ToArray();
        }
    }
}
