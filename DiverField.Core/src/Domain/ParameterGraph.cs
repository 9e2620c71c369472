/*
 * Groups one parameter's chart points with its unit text and type id. DataSeriesGraph.Parameters
 * holds lists of these.
 */
using System.Collections.Generic;

namespace DiverField.Core.Domain
{
    public class ParameterGraph
    {
        public string ParameterUnit { get; set; }

        public int ParameterTypeId { get; set; }

        public IList<DataPointGraph> DataPoints { get; set; }
    }
}
