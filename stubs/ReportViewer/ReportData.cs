// Stand-in for the report data types of Microsoft.Reporting.WinForms (not served): data sources,
// parameters, warnings and the sub-report event, as the SOLRELIO report windows use them.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>A named data set of a report: any enumerable of objects whose public properties are the fields.</summary>
    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new StringCollection();
            Values.Add(value);
        }

        public string Name { get; set; }

        public StringCollection Values { get; private set; }
    }

    /// <summary>A rendering warning; this stand-in's rendering gives none.</summary>
    public class Warning
    {
    }

    /// <summary>Raised for each sub-report a report holds; the plain reports of this stand-in hold none.</summary>
    public class SubreportProcessingEventArgs : EventArgs
    {
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);
}
