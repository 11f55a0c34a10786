using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The zones of the GPS positions and the shapes (circles, polygons) that make them.
    public class Zones : MainObject
    {
        // The zones of the given state; with a name, only the zones of that name.
        public DataSet GetZones(string name, bool active)
        {
            return GetFromDB("SELECT * FROM Zones WHERE deletedAt IS NULL AND active = @active AND (COALESCE(@name, '') = '' OR name = @name) ORDER BY name",
                new SqlParameter("@active", active), Parameter("@name", name));
        }

        // One row per point of each shape of the zone, the points of a shape in their order.
        public DataSet GetPolygons(string idZones)
        {
            return GetFromDB("SELECT p.idPolygons, p.idZones, p.type, p.radius, pc.coordinates FROM Polygons p INNER JOIN PolygonsCoordinates pc ON pc.idPolygons = p.idPolygons WHERE p.deletedAt IS NULL AND p.idZones = @id ORDER BY p.idPolygons, pc.orderNumber",
                Parameter("@id", idZones));
        }
    }
}
