/*
 * Fills a ProEssentials Pego chart with meter verification results and then saves a picture of it.
 * OnlineSupport and OfflineDevice each call GraphSettings first, which sizes the chart to one
 * point per report and sets styles, titles, the ±4 spec-limit annotations and the null marker
 * 10000. They then write Y values for each report, widen the Y range when a value goes past ±4,
 * refresh the chart and call SaveAsBMP. Online mode plots normalized lead values in four subsets,
 * split by the report's SourceType. Offline mode plots two computed percent stiffness drifts. All
 * values come from named MVData lists in the MeterVerificationContext, matched to each report by
 * ReportID.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace MVSnapOnDB
{
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Localization;
    using SOLRELIO.DortaTro;
    using SOLRELIO.Util;
    using Gigasoft.ProEssentials.Enums;
    using VariableDefinition = SOLRELIO.Common.VariableDefinition;

    /// <summary>
    /// IsOnlineMV is set by the two public entry points before they call GraphSettings, which reads
    /// it to choose four or two subsets. Calling GraphSettings with a stale flag would size the
    /// chart for the wrong mode.
    /// </summary>
    public class MVGraphSetting : IDisposable
    {
        #region VARIABLE DECLARATION

        /// <summary>
        /// The chart that every method writes into. Close disposes it; Dispose only drops the
        /// reference.
        /// </summary>
        private Gigasoft.ProEssentials.Pego mvGraph;
        private IResourceProvider ResourceProvider;
        private FDADeviceConfiguration _FDADeviceConfiguration;
        public MVReport _MVReport;
        public bool IsOnlineMV = false;
        /// <summary>
        /// Supplies the MVData lists by name, the device info for the subtitle, and the Report
        /// whose sensor serial number goes into the subtitle.
        /// </summary>
        private MeterVerificationContext MeterVerificationContext;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Only stores the references without checking them, so a null argument surfaces only when
        /// a method first uses it.
        /// </summary>
        public MVGraphSetting(Gigasoft.ProEssentials.Pego pegoGraphCtrl, IResourceProvider resourceProvider, FDADeviceConfiguration fdaDeviceConfiguration, MeterVerificationContext mvContext)
        {
            this.mvGraph = pegoGraphCtrl;
            this.ResourceProvider = resourceProvider;
            this._FDADeviceConfiguration = fdaDeviceConfiguration;
            this.MeterVerificationContext = mvContext;
        }

        #endregion

        #region DISPOSE

        /// <summary>
        /// Dispose only clears references and never disposes the chart. To release the control,
        /// call Close before Dispose, because once mvGraph is null Close does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool IsDisposable)
        {
            if (IsDisposable == true)
            {
                _MVReport = null;
                _FDADeviceConfiguration = null;
                MeterVerificationContext = null;
                ResourceProvider = null;
                mvGraph = null;
            }
        }

        #endregion

        #region ONLINE MV

        /// <summary>
        /// Plots the normalized LPO and RPO values per run, hides aborted runs, fits the Y range
        /// and saves the image. Each report becomes the X point at its position in
        /// resultCollection.
        /// </summary>
        public void OnlineSupport(List<MVReport> resultCollection)
        {
            IsOnlineMV = true;
            GraphSettings(resultCollection);
            // Any of these lists may be null or empty; every lookup below checks that before
            // searching by ReportID.
            var DataLog1 = this.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_LPONormalizedData");
            var DataLog2 = this.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_RPONormalizedData");
            var DataLog3 = this.MeterVerificationContext.GetMVDataListForName("AbortCode");

            //Displaying Graph for 20 points only
            //For X axis points Numbers, 0 based index
            int index = 0;

            float MaxValue = 0f;
            float MaxSecondValue = 0f;

            float MinValue = 0f;
            float MinSecondValue = 0f;

            StatusCode Status = StatusCode.Bad;

            foreach (var mvReport in resultCollection)
            {
                // Status is overwritten by every GetDataItemValue call and is not read afterwards
                // in this loop.
                Status = StatusCode.Bad;
                MVData dataSetValue = null;
                if (DataLog3 != null && DataLog3.Count > 0)
                {
                    dataSetValue = DataLog3.Where(I => I.ReportID == mvReport.ID).FirstOrDefault();
                }
                // When no AbortCode entry exists for the report, or its value is empty,
                // GetDataItemValue returns -1. That is nonzero, so the run is treated as aborted.
                // A value that cannot convert to int throws here, outside any try.
                var abortCode = GetDataItemValue<int>(mvReport, dataSetValue, out Status);

                if (abortCode == 0)
                {
                    try
                    {
                        dataSetValue = null;
                        if (DataLog1 != null && DataLog1.Count > 0)
                        {
                            dataSetValue = DataLog1.Where(I => I.ReportID == mvReport.ID).FirstOrDefault();
                        }
                        // A missing or empty lead value comes back as -1 with Bad status and is
                        // plotted as -1.
                        var tempLead1 = GetDataItemValue<float>(mvReport, dataSetValue, out Status);
                        dataSetValue = null;
                        if (DataLog2 != null && DataLog2.Count > 0)
                        {
                            dataSetValue = DataLog2.Where(I => I.ReportID == mvReport.ID).FirstOrDefault();
                        }
                        var tempLead2 = GetDataItemValue<float>(mvReport, dataSetValue, out Status);
                        // SourceType 0 goes to subsets 0 and 1 (device-initiated labels); any
                        // other value goes to subsets 2 and 3 (SnapOn-initiated labels). The
                        // unused pair gets 10000, which matches the NullDataValue set in
                        // GraphSettings, so each run shows in one pair only.
                        if (mvReport.SourceType == 0 && (mvReport.SourceType != null))
                        {
                            this.mvGraph.PeData.Y[0, index] = tempLead1;
                            this.mvGraph.PeData.Y[1, index] = tempLead2;
                            this.mvGraph.PeData.Y[2, index] = 10000;
                            this.mvGraph.PeData.Y[3, index] = 10000;
                        }
                        else
                        {
                            this.mvGraph.PeData.Y[2, index] = tempLead1;
                            this.mvGraph.PeData.Y[3, index] = tempLead2;

                            this.mvGraph.PeData.Y[0, index] = 10000;
                            this.mvGraph.PeData.Y[1, index] = 10000;
                        }
                        // The min and max start at 0, so MinValue never rises above 0 and MaxValue
                        // never drops below 0. The range rule below only needs their magnitudes.
                        MinValue = Math.Min(MinValue, tempLead1);
                        MaxValue = Math.Max(MaxValue, tempLead1);
                        MinSecondValue = Math.Min(MinSecondValue, tempLead2);
                        MaxSecondValue = Math.Max(MaxSecondValue, tempLead2);
                    }
                    catch (Exception ex)
                    {
                        // If a conversion throws, the error is logged and this index's Y cells
                        // keep whatever they held before. The run label is still written below.
                        Log.Error("Exception", ex);
                    }
                }
                else
                {
                    try
                    {

                        // Normalized Lead Flow for aborted MV verification.
                        this.mvGraph.PeData.Y[0, index] = 10000;   //Lead1 Sub-set
                        this.mvGraph.PeData.Y[1, index] = 10000;   //Lead2 Sub-set
                        this.mvGraph.PeData.Y[2, index] = 10000;   //Lead1 Sub-set
                        this.mvGraph.PeData.Y[3, index] = 10000;   //Lead2 Sub-set
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception", ex);
                    }
                }
                // The label is the run number. The zero-based index stays below PeData.Points
                // because GraphSettings set Points to the collection count.
                this.mvGraph.PeString.PointLabels[index] = Convert.ToString(mvReport.RunNumber);
                index++;
            }

            // setting the spec range to 4% if the graph is below 4% and beyound 4% + 1 if the point is 
            // above 4
            //ManualMaximum though 4.3% will be set
            double FinalMax = Math.Max(Math.Max(Math.Abs(MinValue), MaxValue), 4);
            // Worked example: if lead1 reaches -5.2 and lead2 peaks at 3, FinalMax is 5.2,
            // FinalMin is 4 and mxValue is 5.2, so the axis runs from -6.2 to 6.2.
            double FinalMin = Math.Max(Math.Max(Math.Abs(MinSecondValue), MaxSecondValue), 4);
            double mxValue = Math.Max(FinalMax, FinalMin);
            // When nothing exceeds 4, the default ±4.3 is kept so the ±4 limit lines sit just
            // inside the plot. Otherwise one unit of headroom is added on both sides.
            this.mvGraph.PeGrid.Configure.ManualMinY = mxValue == 4 ? -4.3d : (-mxValue - 1);
            this.mvGraph.PeGrid.Configure.ManualMaxY = mxValue == 4 ? 4.3 : mxValue + 1;
            // Together with PointsToGraph = 20 from GraphSettings, the first view shows the last
            // 20 runs and earlier ones are reached by scrolling.
            this.mvGraph.PeUserInterface.Scrollbar.PointsToGraphInit = PointsToGraphInit.Last;
            // Refresh must come before SaveAsBMP so the saved image holds the new data and range.
            this.mvGraph.Refresh();
            // Used to persist Image into path for Desktop Application. 
            // For Force Device Graph will be persisted in the different path

            SaveAsBMP(this.mvGraph);
        }

        #endregion

        #region OFFLINE DEVICE

        /// <summary>
        /// Computes a percent stiffness drift per lead for each report, sorted by run, and plots
        /// them as two subsets.
        /// </summary>
        public void OfflineDevice(List<MVReport> reportCollection)
        {
            IsOnlineMV = false;
            List<MVReport> results = new List<MVReport>();
            var DataLog1 = this.MeterVerificationContext.GetMVDataListForName("StiffnessLPO_0");
            var DataLog2 = this.MeterVerificationContext.GetMVDataListForName("StiffnessLPO_2");
            var DataLog3 = this.MeterVerificationContext.GetMVDataListForName("StiffnessLPO_3");
            var DataLog4 = this.MeterVerificationContext.GetMVDataListForName("StiffnessRPO_0");
            var DataLog5 = this.MeterVerificationContext.GetMVDataListForName("StiffnessRPO_2");
            var DataLog6 = this.MeterVerificationContext.GetMVDataListForName("StiffnessRPO_3");
            // The second OrderBy re-sorts the whole list. Because LINQ ordering is stable, the
            // result is ordered by run number, and runs with equal numbers stay in date order. A
            // RunNumber that Convert.ToInt32 cannot parse throws here.
            results = reportCollection.OrderBy(Date => Date.DateTime).OrderBy(Run => Convert.ToInt32(Run.RunNumber)).ToList();

            // GraphSettings gets the sorted list, so its subtitle uses the device info of the
            // highest-numbered run.
            GraphSettings(results);

            //Displaying Graph for 20 points only
            //For X axis points Numbers, 0 based index
            int index = 0;

            float MaxValue = 0;
            float MaxSecondValue = 0;

            float MinValue = 0;
            float MinSecondValue = 0f;

            foreach (var report in results)
            {
                // Each GetDataSetValue returns 0 when its entry or definition is missing, so the
                // sum counts only the samples that were found.
                float AverageNormalizedLFValue = GetDataSetValue(report, DataLog2) + GetDataSetValue(report, DataLog3);
                float AverageNormalizedLFValueLead1 = AverageNormalizedLFValue == 0 ? 0 : AverageNormalizedLFValue / 2;
                double PercentStiffnessLeadFactorDrift = 0;
                float DeviceInitiatedLead1StiffnessLeadfactor = GetDataSetValue(report, DataLog1);
                if (DeviceInitiatedLead1StiffnessLeadfactor != 0)
                {
                    // Worked example: LPO_0 = 1.02 with LPO_2 = LPO_3 = 1.0 gives an average of
                    // 1.0 and a drift of (1.02 / 1.0 - 1) * 100 = 2%. A zero device value or zero
                    // average leaves the drift at 0.
                    PercentStiffnessLeadFactorDrift = (float)(AverageNormalizedLFValueLead1 == 0 ? 0 : (DeviceInitiatedLead1StiffnessLeadfactor / AverageNormalizedLFValueLead1 - 1f) * 100f);
                }

                // Lead2 - % Stiffness Lead Factor Drift Calculation -Sample based calculation from software
                float DeviceInitiatedLead2StiffnessLeadfactor = GetDataSetValue(report, DataLog4);
                // Lead2 repeats the lead1 formula on the StiffnessRPO lists.
                float AverageNormalizedLFValue1 = GetDataSetValue(report, DataLog5) + GetDataSetValue(report, DataLog6);
                float AverageNormalizedLFValueLead2 = AverageNormalizedLFValue1 == 0 ? 0 : AverageNormalizedLFValue1 / 2;
                double PercentStiffnessLeadFactorDrift1 = 0;
                if (DeviceInitiatedLead2StiffnessLeadfactor != 0)
                {
                    PercentStiffnessLeadFactorDrift1 = (float)(AverageNormalizedLFValueLead2 == 0 ? 0 : (DeviceInitiatedLead2StiffnessLeadfactor / AverageNormalizedLFValueLead2 - 1f) * 100f);
                }

                // Lead1 (LPO) drift goes to subset 0 and lead2 (RPO) drift to subset 1, matching
                // the two subsets that GraphSettings sets up when IsOnlineMV is false.
                this.mvGraph.PeData.Y[0, index] = (float)PercentStiffnessLeadFactorDrift;   //Lead1 Sub-set
                this.mvGraph.PeData.Y[1, index] = (float)PercentStiffnessLeadFactorDrift1;   //Lead2 Sub-set

                MinValue = Math.Min(MinValue, (float)PercentStiffnessLeadFactorDrift);
                MaxValue = Math.Max(MaxValue, (float)PercentStiffnessLeadFactorDrift);
                MinSecondValue = Math.Min(MinSecondValue, (float)PercentStiffnessLeadFactorDrift1);
                MaxSecondValue = Math.Max(MaxSecondValue, (float)PercentStiffnessLeadFactorDrift1);
                this.mvGraph.PeString.PointLabels[index] = Convert.ToString(report.RunNumber);
                index++;
            }

            // setting the spec range to 4% if the graph is below 4% and beyound 4% + 1 if the point is 
            // above 4
            //ManualMaximum though 4.3% will be set
            double FinalMax = Math.Max(Math.Max(Math.Abs(MinValue), MaxValue), 4);
            // Same range rule as in OnlineSupport, applied to the two drift series.
            double FinalMin = Math.Max(Math.Max(Math.Abs(MinSecondValue), MaxSecondValue), 4);
            double mxValue = Math.Max(FinalMax, FinalMin);
            
            this.mvGraph.PeGrid.Configure.ManualMinY = mxValue == 4 ? -4.3d : (-mxValue - 1);
            this.mvGraph.PeGrid.Configure.ManualMaxY = mxValue == 4 ? 4.3 : mxValue + 1;
            this.mvGraph.PeUserInterface.Scrollbar.PointsToGraphInit = PointsToGraphInit.Last;
            this.mvGraph.Refresh();
            // Used to persist Image into path for Desktop Application. 
            // For Force Device Graph will be persisted in the different path

            SaveAsBMP(this.mvGraph);
        }

        #endregion
        #region COMMON METHOD

        /// <summary>
        /// Must run before any Y value is written, because it sets Subsets and Points, which size
        /// the data grid. It also resets the manual Y range to ±4.3; the callers widen it
        /// afterwards if needed.
        /// </summary>
        private void GraphSettings(List<MVReport> reportCollection)
        {
            //Overall Setting
            if (IsOnlineMV)
                this.mvGraph.PeData.Subsets = 4;
            else
                this.mvGraph.PeData.Subsets = 2;
            this.mvGraph.PeConfigure.PrepareImages = false;
            this.mvGraph.PeConfigure.CacheBmp = true;
            this.mvGraph.PeColor.TableForeground = Color.Red;
            this.mvGraph.PeColor.QuickStyle = QuickStyle.LightInset;
            this.mvGraph.PePlot.Methods[0] = GraphPlottingMethods.Point;
            this.mvGraph.PePlot.Methods[1] = GraphPlottingMethods.Point;
            if (IsOnlineMV)
            {
                this.mvGraph.PePlot.Methods[2] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.Methods[3] = GraphPlottingMethods.Point;
            }
            this.mvGraph.PeColor.BitmapGradientMode = true;
            this.mvGraph.PeColor.QuickStyle = QuickStyle.LightInset;

            this.mvGraph.PePlot.DataShadows = DataShadows.None;
            this.mvGraph.PeColor.Text = Color.DimGray;
            this.mvGraph.PeFont.Label.Bold = true;
            // One X position per report. An empty list gives zero points and makes Last() below
            // throw.
            this.mvGraph.PeData.Points = reportCollection.Count;
            this.mvGraph.PeData.Precision = DataPrecision.FourDecimals;
            this.mvGraph.PeGrid.Configure.AltFreqThreshold = 25;
            this.mvGraph.PeUserInterface.Scrollbar.HorzScrollPos = 1;
            this.mvGraph.PeData.SubsetByPoint = true;
            this.mvGraph.PeGrid.Style = GridStyle.Dash;
            this.mvGraph.PeGrid.LineControl = GridLineControl.Both;
            this.mvGraph.PeGrid.ForceVerticalPoints = ForceVerticalPoints.Horizontal;
            this.mvGraph.PeLegend.SubsetsToLegend[0] = 0;
            this.mvGraph.PeLegend.SubsetsToLegend[1] = 1;
            if (IsOnlineMV)
            {
                this.mvGraph.PeLegend.SubsetsToLegend[2] = 2;
                this.mvGraph.PeLegend.SubsetsToLegend[3] = 3;
            }
            this.mvGraph.PeLegend.SimpleLine = true;
            this.mvGraph.PeLegend.SimplePoint = true;
            this.mvGraph.PeLegend.Style = LegendStyle.OneLine;
            // Only 20 points are visible at once; the rest are reached with the horizontal
            // scrollbar.
            this.mvGraph.PeUserInterface.Scrollbar.PointsToGraph = 20;
            this.mvGraph.PeUserInterface.Allow.Maximization = false;
            this.mvGraph.PeUserInterface.Allow.FocalRect = false;
            this.mvGraph.PePlot.PointSize = PointSize.Large;

            // Online mode draws the device-initiated pair (0, 1) as hollow shapes and the SnapOn
            // pair (2, 3) as solid shapes. Within each pair, lead1 is a blue square and lead2 a
            // red triangle.
            if (IsOnlineMV)
            {
                this.mvGraph.PePlot.SubsetPointTypes[1] = Gigasoft.ProEssentials.Enums.PointType.UpTriangle;
                this.mvGraph.PePlot.Methods[1] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.SubsetColors[1] = Color.Red;
                this.mvGraph.PePlot.SubsetPointTypes[0] = Gigasoft.ProEssentials.Enums.PointType.Square;
                this.mvGraph.PePlot.Methods[0] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.SubsetColors[0] = Color.Blue;

                this.mvGraph.PePlot.SubsetPointTypes[3] = Gigasoft.ProEssentials.Enums.PointType.UpTriangleSolid;
                this.mvGraph.PePlot.Methods[3] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.SubsetColors[3] = Color.Red;
                this.mvGraph.PePlot.SubsetPointTypes[2] = Gigasoft.ProEssentials.Enums.PointType.SquareSolid;
                this.mvGraph.PePlot.Methods[2] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.SubsetColors[2] = Color.Blue;
            }
            else
            {
                this.mvGraph.PePlot.SubsetPointTypes[1] = Gigasoft.ProEssentials.Enums.PointType.UpTriangleSolid;
                this.mvGraph.PePlot.Methods[1] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.SubsetColors[1] = Color.Red;
                this.mvGraph.PePlot.SubsetPointTypes[0] = Gigasoft.ProEssentials.Enums.PointType.SquareSolid;
                this.mvGraph.PePlot.Methods[0] = GraphPlottingMethods.Point;
                this.mvGraph.PePlot.SubsetColors[0] = Color.Blue;
            }
            // These assignments override the grid style and line control set earlier in this
            // method, because the later value wins.
            this.mvGraph.PeGrid.LineControl = GridLineControl.None;
            this.mvGraph.PeGrid.Style = GridStyle.OnePixel;
            this.mvGraph.PePlot.Allow.Ribbon = true;
            this.mvGraph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
            this.mvGraph.PeUserInterface.Allow.ZoomStyle = Gigasoft.ProEssentials.Enums.ZoomStyle.FilledRect;
            this.mvGraph.PeString.MainTitle = ResourceProvider.GetString("MVGraphTitle");

            // Fill Sub Title with required values - Meter Verification
            MVReport mvReport;
            // The subtitle describes the device of the last report in the list, which in offline
            // mode is the highest run after sorting.
            mvReport = reportCollection.Last();
            MVDeviceInfo mvDeviceInfo = this.MeterVerificationContext.GetDeviceInfo(mvReport);
            string SubTitle = ResourceProvider.GetString("TransModel") + ": ";
            if (!string.IsNullOrEmpty(mvDeviceInfo.TransmitterModel))
            {
                SubTitle = SubTitle + mvDeviceInfo.TransmitterModel;
            }
            SubTitle = SubTitle + ", " + ResourceProvider.GetString("TranSerialNum") + ": ";
            if (!string.IsNullOrEmpty(mvDeviceInfo.TransmitterSerialNumber))
            {
                SubTitle = SubTitle + mvDeviceInfo.TransmitterSerialNumber;
            }
            SubTitle = SubTitle + ", " + ResourceProvider.GetString("SensorModel") + ": ";
            if (!string.IsNullOrEmpty(mvDeviceInfo.SensorModel))
            {
                SubTitle = SubTitle + mvDeviceInfo.SensorModel;
            }

            //Added for sub title to have Sensor serial number
            if (this.MeterVerificationContext.Report != null)
            {
                SubTitle = SubTitle + ", " + ResourceProvider.GetString("SensorSerialNum") + ": ";
                if (!string.IsNullOrEmpty(this.MeterVerificationContext.Report.SensorSerialNumber))
                {
                    SubTitle = SubTitle + this.MeterVerificationContext.Report.SensorSerialNumber.Trim();
                }
                this.mvGraph.PeString.SubTitle = SubTitle;

            }
            this.mvGraph.PeFont.MainTitle.Bold = true;
            this.mvGraph.PeFont.SubTitle.Bold = true;
            this.mvGraph.PeString.YAxisLabel = ResourceProvider.GetString("Uncertainity") +
                                        " (" + ResourceProvider.GetString("DriveGainUnit") + ")";

            if (IsOnlineMV)
            {

                this.mvGraph.PeString.XAxisLabel = ResourceProvider.GetString("MVRunCounter");
            }
            else
            {
                this.mvGraph.PeString.XAxisLabel = ResourceProvider.GetString("MeterVeriCounter");
            }

            this.mvGraph.PeString.SubsetLabels[0] = ResourceProvider.GetString("DeviceInitiatedOutletStiffness");
            this.mvGraph.PeString.SubsetLabels[1] = ResourceProvider.GetString("DeviceInitiatedInletStiffness");
            if (IsOnlineMV)
            {
                this.mvGraph.PeString.SubsetLabels[2] = ResourceProvider.GetString("SnapOnInitiatedOutletStiffness");
                this.mvGraph.PeString.SubsetLabels[3] = ResourceProvider.GetString("SnapOnInitiatedInletStiffness");
            }
            // MinMax makes the chart use the manual limits instead of autoscaling, so every caller
            // must set ManualMinY and ManualMaxY itself after this.
            this.mvGraph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
            this.mvGraph.PeGrid.Configure.ManualMinY = -4.3;
            this.mvGraph.PeGrid.Configure.ManualMaxY = 4.3;

            //Creating spec limit line
            this.mvGraph.PeAnnotation.InFront = false;
            this.mvGraph.PeAnnotation.Show = true;
            this.mvGraph.PeFont.GraphAnnotationTextSize = 92;
            this.mvGraph.PeUserInterface.Menu.AnnotationControl = true;

            //Creating line for Upper Spec Limit
            this.mvGraph.PeAnnotation.Graph.X[0] = 0.55;
            this.mvGraph.PeAnnotation.Graph.Y[0] = 4f;
            this.mvGraph.PeAnnotation.Graph.Type[0] = 72;
            this.mvGraph.PeAnnotation.Graph.Color[0] = Color.FromArgb(198, 0, 0); //value=198-red
            this.mvGraph.PeAnnotation.Graph.Text[0] = ResourceProvider.GetString("UpperSpecLimit");

            int ct = 0;
            int ct1 = 10000;

            //Creating line for Lower Spec Limit
            this.mvGraph.PeAnnotation.Graph.X[ct1] = 0.55;
            this.mvGraph.PeAnnotation.Graph.Y[ct1] = -4f;
            this.mvGraph.PeAnnotation.Graph.Type[ct1] = 72;
            this.mvGraph.PeAnnotation.Graph.Color[ct1] = Color.FromArgb(198, 0, 0); //value=198-red
            this.mvGraph.PeAnnotation.Graph.Text[ct1] = ResourceProvider.GetString("LowerSpecLimit");
            var clientUICulture = new CultureInfo("en-US");

            // Cells holding 10000 count as empty data; OnlineSupport writes this value into the
            // subsets a run does not use.
            this.mvGraph.PeData.NullDataValue = 10000;
            // The loop runs from i = 0 through Points inclusive, so the limit marks extend one
            // step past the last data point.
            for (int i = 0; i < this.mvGraph.PeData.Points + 1; i++)
            {
                // The step is 0.2 when there are 10 or more points and 0.1 otherwise. For example,
                // with Points = 5 there are 6 × 10 = 60 marks per limit (indices 1..60 and
                // 10001..10060); with Points = 20 there are 21 × 5 = 105.
                for (int j = 0; j < 10; j += (this.mvGraph.PeData.Points >= 10 ? 2 : 1))
                {
                    ct++;
                    // The x value is built as text "i.j" and passed through the system-locale
                    // converter, so float.TryParse reads it with the local decimal separator. For
                    // example, i = 3 and j = 4 gives x = 3.4. If the parse fails, str2 stays 0 and
                    // the mark lands at x = 0.
                    var str1 = i + "." + j;
                    float str2 = 0;
                    try
                    {
                        object output = LanguageNeutralConvertor.ConvertValueToSystemLocale(str1);
                        float.TryParse(output.ToString(), out str2);
                    }
                    catch (Exception Ex)
                    {
                        SOLRELIO.Log.Error("Error: GraphSettings()", Ex);
                    }
                    this.mvGraph.PeAnnotation.Graph.X[ct] = str2;
                    this.mvGraph.PeAnnotation.Graph.Y[ct] = 4f;
                    this.mvGraph.PeAnnotation.Graph.Type[ct] = 72;
                    this.mvGraph.PeAnnotation.Graph.Color[ct] = Color.FromArgb(198, 0, 0); //value=198-red
                    this.mvGraph.PeAnnotation.Graph.Text[ct] = "";

                    ct1++;
                    this.mvGraph.PeAnnotation.Graph.X[ct1] = str2;
                    this.mvGraph.PeAnnotation.Graph.Y[ct1] = -4f;
                    this.mvGraph.PeAnnotation.Graph.Type[ct1] = 72;
                    this.mvGraph.PeAnnotation.Graph.Color[ct1] = Color.FromArgb(198, 0, 0); //value=198-red
                    this.mvGraph.PeAnnotation.Graph.Text[ct1] = "";
                }
            }

            //FINAL
            this.mvGraph.PeUserInterface.Cursor.PromptTracking = true;
            this.mvGraph.PeUserInterface.Cursor.PromptStyle = CursorPromptStyle.YValue;
            this.mvGraph.PeUserInterface.HotSpot.Data = true;
            this.mvGraph.PeUserInterface.Cursor.MouseCursorControl = true;
            // With gaps turned off, null cells are skipped without breaking the plotted series.
            this.mvGraph.PePlot.Option.NullDataGaps = false;
        }

        /// <summary>
        /// Returns the report's data value as T and sets statusCode. A null entry or empty value
        /// gives Bad and -1 converted to T. When a variable definition exists, the value is first
        /// normalized to its native type and written back into data.Value, which changes the shared
        /// MVData object held by the context.
        /// </summary>
        public T GetDataItemValue<T>(MVReport report, MVData data, out StatusCode statusCode) where T : IConvertible
        {
            statusCode = StatusCode.Good;

            if (data == null || string.IsNullOrEmpty(data.Value))
            {
                statusCode = StatusCode.Bad;
                return ConvertTo<T>(-1);
            }

            if (data != null)
            {
                var definition = GetVariableDefinition(data.Name);

                if (definition != null)
                {
                    object outputVal;
                    LanguageNeutralConvertor.ConvertValueToNativeType(definition.DataType, data.Value, out outputVal);
                    data.Value = outputVal.ToString();
                }
                else
                {
                    // With no definition, the raw string goes straight to Convert.ChangeType,
                    // which parses it using the current culture.
                    return ConvertTo<T>(data.Value);
                }
            }

            return ConvertTo<T>(data.Value);
        }

        /// <summary>
        /// Convert.ChangeType throws when the value cannot be converted; for example, "abc" to int
        /// raises a FormatException, and the callers decide whether that is caught.
        /// </summary>
        public T ConvertTo<T>(object sourceValue) where T : IConvertible
        {
            return (T)Convert.ChangeType(sourceValue, typeof(T));
        }

        /// <summary>
        /// Returns 0 when the list is null or empty, when no entry matches the report's ID, when no
        /// variable definition exists, or when the locale-converted text fails float.TryParse. A
        /// real zero and a missing value therefore look the same to callers.
        /// </summary>
        private float GetDataSetValue(MVReport report, List<MVData> mvDatas)
        {
            //Check whether any values exists in the Lists
            float tempData = 0f;
            if (mvDatas == null || mvDatas.Count <= 0)
                return tempData;
            var DataresultCollection = mvDatas.Where(r => r.ReportID == report.ID).FirstOrDefault();

            if (DataresultCollection != null)
            {
                var definition = GetVariableDefinition(DataresultCollection.Name);

                if (definition != null)
                {
                    float Value = 0f;
                    object outputVal = null;
                    outputVal = LanguageNeutralConvertor.ConvertValueToSystemLocale(DataresultCollection.Value);
                    float.TryParse(outputVal.ToString(), out Value);
                    return Value;
                }
            }
            return tempData;
        }

        /// <summary>
        /// Renders the control at its current size into a bitmap, copies it, and saves the copy as
        /// MVReportChart.png under SnapOnApplication.Path. Both public entry points call this after
        /// Refresh.
        /// </summary>
        private void SaveAsBMP(System.Windows.Forms.Control control)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            Bitmap btm = new Bitmap(bmp, bmp.Width, bmp.Height);
            btm.Save(System.IO.Path.Combine(SnapOnApplication.Path, "MVReportChart.png"));
            btm.Dispose();
        }

        /// <summary>
        /// Looks the name up in the device configuration's "variableSection". Any exception during
        /// the lookup is logged and returns null. An element that is not a VariableDefinition also
        /// yields null through the as cast.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            try
            {
                Guard.StringNotNullOrEmpty(name, "name");

                var variableSection = _FDADeviceConfiguration.GetSection("variableSection");

                var element = variableSection.GetElement(name);

                return element as VariableDefinition;
            }
            catch (Exception Ex)
            {
                Log.Error("Terminal Image Could not found" + Ex);
            }

            return null;
        }

        #endregion
        #region CLOSE
        /// <summary>
        /// Disposes the chart control. This works only while mvGraph is still set, so call it
        /// before Dispose.
        /// </summary>
        public void Close()
        {
            if (this.mvGraph != null)
            {
                this.mvGraph.Dispose();
            }
        }
        #endregion
    }
}
