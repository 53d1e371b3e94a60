// Stands in for FastReport .NET's Report: it loads the data sources and parameters of a .frx template and takes data; there is no renderer, so printing puts nothing on paper.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using FastReport.Data;

namespace FastReport
{
    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }

    public class EnvironmentSettings
    {
        public ReportSettings ReportSettings { get; } = new ReportSettings();
    }

    public class PrintSettings
    {
        public string Printer { get; set; }
        public bool ShowDialog { get; set; } = true;
    }

    public class Report
    {
        readonly Dictionary<string, DataSourceBase> sources = new Dictionary<string, DataSourceBase>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public PrintSettings PrintSettings { get; } = new PrintSettings();

        /// <summary>Reads the template's data sources (elements named *DataSource) and parameters.</summary>
        public void Load(string fileName)
        {
            XDocument doc = XDocument.Load(fileName);
            sources.Clear();
            parameters.Clear();
            foreach (XElement e in doc.Descendants().Where(e => e.Name.LocalName.EndsWith("DataSource") && e.Attribute("Name") != null))
                sources[(string)e.Attribute("Name")] = new DataSourceBase { Enabled = (string)e.Attribute("Enabled") != "false" };
            foreach (XElement e in doc.Descendants("Parameter").Where(e => e.Attribute("Name") != null))
                parameters[(string)e.Attribute("Name")] = (string)e.Attribute("Expression");
        }

        /// <summary>Each table becomes a data source of its name, kept off until enabled.</summary>
        public void RegisterData(DataSet data)
        {
            foreach (DataTable t in data.Tables)
                if (!sources.ContainsKey(t.TableName)) sources[t.TableName] = new DataSourceBase();
        }

        public DataSourceBase GetDataSource(string alias) => sources.TryGetValue(alias, out DataSourceBase ds) ? ds : null;

        public void SetParameterValue(string complexName, object value) => parameters[complexName] = value;

        public void Print() { }
    }
}

namespace FastReport.Data
{
    public class DataSourceBase
    {
        public bool Enabled { get; set; }
    }
}
