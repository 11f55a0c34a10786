using System;
using System.Collections.Generic;

namespace time.track.logic
{
    // A shape of a zone: a circle (one centre and a radius) or a polygon (its vertices), coordinates as "lat,lng".
    public class Polygons
    {
        public Guid idPolygons { get; set; }

        public string idZones { get; set; }

        public string type { get; set; }

        public List<Coordinates> coordinates { get; set; }

        public string radius { get; set; }
    }

    public class Coordinates
    {
        public string coordinates { get; set; }
    }
}
