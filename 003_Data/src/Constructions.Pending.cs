// Scaffolding: the methods the facade calls that are not written yet. Each is replaced by its real code; this file goes.
using System;
using System.Collections.Generic;
using System.Data;

namespace Data
{
    public partial class Constructions
    {
        public DataSet GetAllConstructions(bool active)
        {
            throw new NotImplementedException();
        }

        public DataSet GetConstructionsName(string name, bool active)
        {
            throw new NotImplementedException();
        }

        public DataSet GetConstructionsByID(string id)
        {
            throw new NotImplementedException();
        }

        public int closeConstruction(string idConstruction)
        {
            throw new NotImplementedException();
        }
    }
}
