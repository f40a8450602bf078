// TEMPORARY, until 011 builds its report windows: 011 (MVSnapOnDB) leaves MVReportWindow and
// SaveReport out of its build until the widget framework is in 001. The report step of an MV run
// (MVTaskExecuter.SaveReport) names them; these declarations let the service build meanwhile and make
// that step fail as it fails under Mono anyway (the real ones are WPF windows). Delete this file once
// 011 compiles src/MVReportWindow.xaml.cs and src/SaveReport.xaml.cs.
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Localization;

namespace MVSnapOnDB
{
    internal class MVReportWindow : IDisposable
    {
        public MVReportWindow()
        {
            throw new NotSupportedException("The MV report window is not built (011 leaves MVReportWindow out of its build).");
        }

        public FDADeviceConfiguration FDADeviceConfiguration { get; set; }
        public IResourceProvider ResourceProvider;
        public void Load(MVReport mvReport) { }
        public bool SaveReportToPDF(string filePath) { return false; }
        public void ExportCSV(string filePath) { }
        public void UnloadReport() { }
        public void Dispose() { }
    }

    internal class SaveReport : IDisposable
    {
        public SaveReport(MVReportWindow reportWindow) { }
        public bool SaveMVReport() { return false; }
        public void Close() { }
        public void Dispose() { }
    }
}
