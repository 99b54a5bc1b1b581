/*
 * Table-shaped summary results: column names, plus values exposed as rows of cells.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.KS6800A
{
    public class GlobalTableResponse
    {
        public List<string> ColumnNames { get; set; }
    }

    public class TableResponse
    {
        public JArray Values { get; set; }

        /// <summary>
        /// Evaluated lazily on each enumeration. A null Values throws, and an element that is not a
        /// JSON array throws while enumerating.
        /// </summary>
        public IEnumerable<TableResponseRow> Rows => 
            Values.Cast<JArray>().Select(arr => new TableResponseRow {Cells = arr});
    }

    public class TableResponseRow
    {
        public JArray Cells { get; set; }
    }
}
