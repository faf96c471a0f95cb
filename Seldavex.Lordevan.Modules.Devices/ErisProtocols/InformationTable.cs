/*
 * Holds a titled table of four-column string rows: one header row and any number of data rows.
 */
using System;
using System.Collections.Generic;

namespace Seldavex.Lordevan.Modules.Devices.ErisProtocols
{
    public class InformationTable
    {
        public string Title { get; set; }
        public Tuple<string, string, string, string> HeaderRow { get; set; } 
        public IEnumerable<Tuple<string, string, string, string>> Rows { get; set; }
    }
}
