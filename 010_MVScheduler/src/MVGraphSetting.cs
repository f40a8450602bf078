/*
 * Fills a ProEssentials Pego chart with one point per meter-verification report, styles it, and
 * writes a snapshot image to disk. Each public entry point first calls GraphSettings to size and
 * format the chart for the given reports. It then fetches named MVData lists from
 * Global.MeterVerificationContext and matches their entries to each MVReport by ReportID,
 * labelling every point with the report's run number. OnlineSupport fills four subsets and
 * OfflineDevice fills two, so IsOnlineMV must match the method being called. Close disposes the
 * chart that all other methods draw on.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DortaTro;
using SOLRELIO.Util;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using MVSnapOnDB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MVScheduler
{
    public class MVGraphSetting
    {
        #region Private Members

        /// <summary>
        /// Selects the four-subset layout (true) or the two-subset layout (false); GraphSettings
        /// reads it, so it has to be set before OnlineSupport or OfflineDevice is called.
        /// </summary>
        public bool IsOnlineMV;
        /// <summary>
        /// Chart supplied by the caller rather than created here; every drawing method writes to it
        /// and Close disposes it.
        /// </summary>
        private Pego mvGraph;
        public MVReport _MVReport;
        #endregion
        #region Constructor

        public MVGraphSetting(Pego pegoGraphCtrl)
        {
            mvGraph = pegoGraphCtrl;
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Reports are plotted in the order given, with no sorting. Each report fills one slot in
        /// each of four subsets, and every slot it does not use gets 10000. GraphSettings registers
        /// 10000 as the null value, so those slots are not drawn. This method relies on IsOnlineMV
        /// being true, since only then does GraphSettings create subsets 2 and 3.
        /// </summary>
        public void OnlineSupport(List<MVReport> resultCollection)
        {
            // Must run first: it sets PeData.Points to the report count, which bounds the index i
            // used below.
            GraphSettings(resultCollection);
            int i = 0;
            #region LOGFILE Analysis
            // The lists are fetched once and then searched per report by ReportID.
            List<MVData> mvData = Global.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_LPONormalizedData");
            List<MVData> mvData1 = Global.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_RPONormalizedData");
            List<MVData> abortData = Global.MeterVerificationContext.GetMVDataListForName("AbortCode");

            #endregion
            StatusCode statusCode;
            MVData abortCodeMvData;
            foreach (MVReport report in resultCollection)
            {
                statusCode = StatusCode.Bad;
                abortCodeMvData = null;
                // A null or empty list leaves abortCodeMvData null, which GetDataItemValue turns
                // into -1 with a Bad status.
                if (abortData != null && abortData.Count > 0)
                    abortCodeMvData = abortData.Where(I => I.ReportID == report.ID).FirstOrDefault();

                // This read sits outside the try blocks, so a conversion exception here leaves the
                // method.
                int abortCode = GetDataItemValue<int>(report, abortCodeMvData, out statusCode);
                // Only a zero abort code plots data; -1 from a missing entry, or any other nonzero
                // code, takes the all-null branch.
                if (abortCode == 0)
                {
                    try
                    {
                        abortCodeMvData = null;
                        if (mvData != null && mvData.Count > 0)
                            abortCodeMvData = mvData.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        // statusCode is overwritten by each call and not read here, so a missing
                        // entry arrives as -1f and is plotted as that value.
                        float LPONormalizedData = GetDataItemValue<float>(report, abortCodeMvData, out statusCode);

                        abortCodeMvData = null;
                        if (mvData1 != null && mvData1.Count > 0)
                            abortCodeMvData = mvData1.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        float RPONormalizedData = GetDataItemValue<float>(report, abortCodeMvData, out statusCode);

                        // SourceType 0 fills subsets 0 and 1 (the DeviceInitiated labels); any
                        // other value fills subsets 2 and 3 (the other two labels).
                        if (report.SourceType == 0)
                        {
                            mvGraph.PeData.Y[0, i] = RPONormalizedData;
                            mvGraph.PeData.Y[1, i] = LPONormalizedData;
                            mvGraph.PeData.Y[2, i] = 10000;
                            mvGraph.PeData.Y[3, i] = 10000;
                        }
                        else
                        {
                            mvGraph.PeData.Y[2, i] = RPONormalizedData;
                            mvGraph.PeData.Y[3, i] = LPONormalizedData;
                            mvGraph.PeData.Y[0, i] = 10000;
                            mvGraph.PeData.Y[1, i] = 10000;
                        }
                    }
                    catch (Exception er)
                    {
                        // An exception leaves this point's Y values unchanged, but the label is
                        // still written and i still advances, so later reports keep their
                        // positions.
                        Log.Error("Exception", er);
                    }
                }
                else
                {
                    try
                    {
                        mvGraph.PeData.Y[0, i] = 10000;
                        mvGraph.PeData.Y[1, i] = 10000;
                        mvGraph.PeData.Y[2, i] = 10000;
                        mvGraph.PeData.Y[3, i] = 10000;
                    }
                    catch (Exception er)
                    {
                        Log.Error("Exception", er);
                    }
                }
                // Labels use the same index i as the Y values, so label and point stay paired.
                mvGraph.PeString.PointLabels[i] = Convert.ToString(report.RunNumber);
                i += 1;

            }
            // Opens the scroll window on the last 20 points (PointsToGraph), so the end of the
            // list is visible when there are more reports.
            mvGraph.PeUserInterface.Scrollbar.PointsToGraphInit = PointsToGraphInit.Last;

            mvGraph.Refresh();
            // Refresh comes before the snapshot so the saved image contains the new values.
            SaveAsBMP(mvGraph);

        }
        /// <summary>
        /// Plots one stiffness deviation percentage per side for each report, in subsets 0 and 1.
        /// Each side compares its _0 value with the mean of its _2 and _3 values, as (v0 / mean -
        /// 1) * 100. Zero is plotted when v0 or the mean is 0. This includes reports with no
        /// matching entries, because GetDataSetValue returns 0 for them.
        /// </summary>
        public void OfflineDevice(List<MVReport> reportCollection)
        {
            List<MVReport> Report = new List<MVReport>();

            #region LOGFILE Analysis

            // These lists go straight into GetDataSetValue, which calls Where on them, so a null
            // list throws ArgumentNullException.
            List<MVData> mvDatasLPO0 = Global.MeterVerificationContext.GetMVDataListForName("StiffnessLPO_0");
            List<MVData> mvDatasLPO1 = Global.MeterVerificationContext.GetMVDataListForName("StiffnessLPO_2");

            List<MVData> mvDatasLPO2 = Global.MeterVerificationContext.GetMVDataListForName("StiffnessLPO_3");

            List<MVData> mvDatasRPO0 = Global.MeterVerificationContext.GetMVDataListForName("StiffnessRPO_0");
            List<MVData> mvDatasRPO1 = Global.MeterVerificationContext.GetMVDataListForName("StiffnessRPO_2");

            List<MVData> mvDatasRPO2 = Global.MeterVerificationContext.GetMVDataListForName("StiffnessRPO_3");
            #endregion

            // The second OrderBy replaces the first as the primary key, and LINQ ordering is
            // stable, so the result is by run number with DateTime breaking ties. For example, run
            // 2 dated earlier and run 1 dated later come out as 1, 2. RunNumber must convert to
            // Int32, or Convert throws.
            Report = reportCollection.OrderBy<MVReport, DateTime?>(Date => Date.DateTime).OrderBy<MVReport, int>(Run => Convert.ToInt32(Run.RunNumber)).ToList();;
            // GraphSettings uses only the count; point index i follows this sorted order.
            GraphSettings(Report);
            int i = 0;
            foreach (MVReport report in Report)
            {
                float LPODatasum = GetDataSetValue(report, mvDatasLPO1) + GetDataSetValue(report, mvDatasLPO2);
                // Mean of the _2 and _3 values: 99 + 101 = 200 gives 100. A zero sum, such as 5
                // and -5, gives 0, which the next step treats as no data.
                float LPODataCal = LPODatasum == 0 ? 0 : LPODatasum / 2.0f;

                float LPOValueSet = 0f;
                float LPOValue = GetDataSetValue(report, mvDatasLPO0);
                if (LPOValue != 0)
                {
                    // Example: v0 102 against a mean of 100 gives (1.02 - 1) * 100 = 2; v0 98
                    // gives -2.
                    LPOValueSet = (float)(LPODataCal == 0 ? 0 : ((float)LPOValue / LPODataCal - 1) * 100);
                }



                float RPODatasum = GetDataSetValue(report, mvDatasRPO1) + GetDataSetValue(report, mvDatasRPO2);
                float RPODataCal = RPODatasum == 0 ? 0 : RPODatasum / 2.0f;

                float RPOValueSet = 0f;
                float RPOValue = GetDataSetValue(report, mvDatasRPO0);
                if (RPOValue != 0)
                {
                    // Same formula for the other side: v0 97 against a mean of 100 gives -3.
                    RPOValueSet = (float)(RPODataCal == 0 ? 0 : ((float)RPOValue / RPODataCal - 1) * 100);
                }
                // No 10000 null marker is written here, so a report without data is drawn at 0
                // rather than hidden.
                mvGraph.PeData.Y[0, i] = LPOValueSet;
                mvGraph.PeData.Y[1, i] =RPOValueSet;

                mvGraph.PeString.PointLabels[i] = Convert.ToString(report.RunNumber);
                i += 1;
            }
            mvGraph.PeUserInterface.Scrollbar.PointsToGraphInit = PointsToGraphInit.Last;
            mvGraph.Refresh();
            SaveAsBMP(mvGraph);
        }

        #endregion
        #region private Methods

        /// <summary>
        /// Only reportCollection.Count is read from the list. Several properties are assigned more
        /// than once, and the last assignment is the one in effect. For example, the grid ends with
        /// LineControl None and style OnePixel, and plot methods are set to Point repeatedly.
        /// </summary>
        private void GraphSettings(List<MVReport> reportCollection)
        {
            //No of Subsets
            if (IsOnlineMV)
                mvGraph.PeData.Subsets = 4;
            else
                mvGraph.PeData.Subsets = 2;

            mvGraph.PeConfigure.PrepareImages = false;
            mvGraph.PeConfigure.CacheBmp = true;

            mvGraph.PeColor.TableForeground = Color.Red;
            mvGraph.PeColor.QuickStyle = QuickStyle.LightInset;

            mvGraph.PePlot.Methods[0] = GraphPlottingMethods.Point;
            mvGraph.PePlot.Methods[1] = GraphPlottingMethods.Point;
            if (IsOnlineMV)
            {
                mvGraph.PePlot.Methods[2] = GraphPlottingMethods.Point;
                mvGraph.PePlot.Methods[3] = GraphPlottingMethods.Point;
            }

            mvGraph.PeColor.BitmapGradientMode = true;

            mvGraph.PeColor.QuickStyle = QuickStyle.LightInset;
            mvGraph.PePlot.DataShadows = DataShadows.None;
            mvGraph.PeColor.Text = Color.DimGray;
            mvGraph.PeFont.Label.Bold = true;
            // The point count fixes the X range and the index range that the callers' loops write
            // into.
            mvGraph.PeData.Points = reportCollection.Count;
            mvGraph.PeData.Precision = DataPrecision.FourDecimals;
            mvGraph.PeGrid.Configure.AltFreqThreshold = 25;

            mvGraph.PeUserInterface.Scrollbar.HorzScrollPos = 1;
            mvGraph.PeData.SubsetByPoint = true;

            mvGraph.PeGrid.Style = GridStyle.Dash;

            mvGraph.PeGrid.LineControl = GridLineControl.Both;

            mvGraph.PeGrid.ForceVerticalPoints = ForceVerticalPoints.ForceHorz;

            mvGraph.PeLegend.SubsetsToLegend[0] = 0;
            mvGraph.PeLegend.SubsetsToLegend[1] = 1;
            if (IsOnlineMV)
            {
                mvGraph.PeLegend.SubsetsToLegend[2] = 2;
                mvGraph.PeLegend.SubsetsToLegend[3] = 3;

            }
            mvGraph.PeLegend.SimpleLine = true;

            mvGraph.PeLegend.SimplePoint = true;
            mvGraph.PeLegend.Style = LegendStyle.OneLine;

            mvGraph.PeUserInterface.Scrollbar.PointsToGraph = 20;
            mvGraph.PeUserInterface.Allow.Maximization = false;
            mvGraph.PeUserInterface.Allow.FocalRect = false;
            mvGraph.PePlot.PointSize  = PointSize.Large;

            if (IsOnlineMV)
            {

                mvGraph.PePlot.SubsetPointTypes[1] = PointType.UpTriangle;
                mvGraph.PePlot.Methods[1] = GraphPlottingMethods.Point;
                mvGraph.PePlot.SubsetColors[1] = Color.Red;
                mvGraph.PePlot.SubsetPointTypes[0] = PointType.Square;
                mvGraph.PePlot.Methods[0] = GraphPlottingMethods.Point;
                mvGraph.PePlot.SubsetColors[0] = Color.Blue;

                mvGraph.PePlot.SubsetPointTypes[3] = PointType.UpTriangleSolid;
                mvGraph.PePlot.Methods[3] = GraphPlottingMethods.Point;
                mvGraph.PePlot.SubsetColors[3] = Color.Red;
                mvGraph.PePlot.SubsetPointTypes[2] = PointType.SquareSolid;
                mvGraph.PePlot.Methods[2] = GraphPlottingMethods.Point;
                mvGraph.PePlot.SubsetColors[2] = Color.Blue;
            }
            else
            {
                mvGraph.PePlot.SubsetPointTypes[1] = PointType.UpTriangleSolid;
                mvGraph.PePlot.Methods[1] = GraphPlottingMethods.Point;
                mvGraph.PePlot.SubsetColors[1] = Color.Red;
                mvGraph.PePlot.SubsetPointTypes[0] = PointType.SquareSolid;
                mvGraph.PePlot.Methods[0] = GraphPlottingMethods.Point;
                mvGraph.PePlot.SubsetColors[0] = Color.Blue;
            }
            mvGraph.PeGrid.LineControl = GridLineControl.None;


            mvGraph.PeGrid.Style = GridStyle.OnePixel;
            mvGraph.PePlot.Allow.Ribbon = true;
            mvGraph.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;


            mvGraph.PeUserInterface.Allow.ZoomStyle = ZoomStyle.FilledRect;
            // The subtitle is built from localized labels plus device information read from a new
            // MVDeviceInfo.
            mvGraph.PeString.MainTitle = Global.GetString("MVGraphTitle");
            String strSubTitle = Global.GetString("TransModel") + ": ";
            MVDeviceInfo devInfo = new MVDeviceInfo();
            strSubTitle += devInfo.TransmitterModel.Trim();
            strSubTitle += ", " + Global.GetString("TranSerialNum") + ": ";
            object transSerialNum = devInfo.TransmitterSerialNumber;
            if (transSerialNum != null)
            {
                strSubTitle = strSubTitle + transSerialNum;
            }
            object sensorModel =  devInfo.SensorModel;
            strSubTitle += ", " + Global.GetString("SensorModel") + ": ";
            if (sensorModel != null)
                strSubTitle += sensorModel.ToString().Trim();



            // SubTitle is assigned only when a context Report exists. Otherwise the string built
            // above is discarded and the chart keeps its previous subtitle.
            if (Global.MeterVerificationContext.Report != null)
            {
                strSubTitle += ", " + Global.GetString("SensorSerialNum") + ": ";
                if (!string.IsNullOrEmpty(Global.MeterVerificationContext.Report.SensorSerialNumber))
                    strSubTitle +=Global.MeterVerificationContext.Report.SensorSerialNumber.Trim();

                mvGraph.PeString.SubTitle = strSubTitle;
            }
            mvGraph.PeFont.MainTitle.Bold = true;
            mvGraph.PeFont.SubTitle.Bold = true;
            mvGraph.PeString.YAxisLabel = Global.GetString("Uncertainity") + " (" + Global.GetString("DriveGainUnit") + ")";
            if (IsOnlineMV)
                mvGraph.PeString.XAxisLabel = Global.GetString("MVRunCounter");
            else
                mvGraph.PeString.XAxisLabel = Global.GetString("MeterVeriCounter");

            mvGraph.PeString.SubsetLabels[0] = Global.GetString("DeviceInitiatedOutletStiffness");
            mvGraph.PeString.SubsetLabels[1] = Global.GetString("DeviceInitiatedInletStiffness");
            if (IsOnlineMV)
            {
                mvGraph.PeString.SubsetLabels[2] = Global.GetString("SnapOnInitiatedOutletStiffness");
                mvGraph.PeString.SubsetLabels[3] = Global.GetString("SnapOnInitiatedInletStiffness");
            }

            // The fixed Y range of -4.3 to 4.3 keeps the limit markers at y 4 and -4 inside the
            // plot area.
            mvGraph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
            mvGraph.PeGrid.Configure.ManualMinY = -4.3;
            mvGraph.PeGrid.Configure.ManualMaxY = 4.3;

            mvGraph.PeAnnotation.InFront = false;
            mvGraph.PeAnnotation.Show = true;
            mvGraph.PeFont.GraphAnnotationTextSize = 92;

            mvGraph.PeUserInterface.Menu.AnnotationControl = true;
            string strTemp = string.Empty;
            int j = 0;
            // Upper-limit annotations use indices 0 and up; lower-limit ones use 10000 and up,
            // keeping the two series apart in the same arrays. j reaches (Points + 1) * 5 once
            // Points is 10 or more, which stays below 10000 for up to 1998 points.
            int k = 10000;

            // Index 0 holds the upper-limit caption and index 10000 the lower-limit caption, both
            // at x 0.55.
            mvGraph.PeAnnotation.Graph.X[0] = 0.55;
            mvGraph.PeAnnotation.Graph.Y[0] = 4;
            mvGraph.PeAnnotation.Graph.Type[0] = 72;
            mvGraph.PeAnnotation.Graph.Color[0] = Color.FromArgb(198, 0, 0);
            mvGraph.PeAnnotation.Graph.Text[0] = Global.GetString("UpperSpecLimit");

            mvGraph.PeAnnotation.Graph.X[k] = 0.55;
            mvGraph.PeAnnotation.Graph.Y[k] = -4;
            mvGraph.PeAnnotation.Graph.Type[k] = 72;
            mvGraph.PeAnnotation.Graph.Color[k] = Color.FromArgb(198, 0, 0);
            mvGraph.PeAnnotation.Graph.Text[k] = Global.GetString("LowerSpecLimit");

            // Must equal the 10000 placeholder written by OnlineSupport; Y values equal to it are
            // treated as missing.
            mvGraph.PeData.NullDataValue = 10000;

            // Draws each limit as a row of text-less markers at y 4 and y -4, stepping X by 0.1,
            // or by 0.2 once there are 10 or more points. Example: 3 points give i 0..3 and x
            // 0..9, so 40 markers per limit with j 1..40 and k 10001..10040. 12 points give 13 × 5
            // = 65 markers per limit.
            for (int i = 0; i < mvGraph.PeData.Points+1; i++)
            {
                for (int x = 0; x < 10; )
                {
                    j = j + 1;
                    // The dotted string (e.g. "2.4") passes through ConvertValueToSystemLocale
                    // before float.TryParse parses it with the current culture. A failed parse
                    // leaves value at 0, and a caught exception also leaves 0.
                    strTemp = i + "." + x;

                    float value = 0;
                    try
                    {
                        object newValue = LanguageNeutralConvertor.ConvertValueToSystemLocale(strTemp);
                        float.TryParse(newValue.ToString(),out value);
                        
                    }
                    catch (Exception er)
                    {
                        Log.Error("Error: GraphSettings()", er);
                    }
                    mvGraph.PeAnnotation.Graph.X[j] = value;
                    mvGraph.PeAnnotation.Graph.Y[j] = 4;
                    mvGraph.PeAnnotation.Graph.Type[j] = 72;
                    mvGraph.PeAnnotation.Graph.Color[j] = Color.FromArgb(198, 0, 0);
                    mvGraph.PeAnnotation.Graph.Text[j] = string.Empty;

                    k = k + 1;
                    mvGraph.PeAnnotation.Graph.X[k] =value;
                    mvGraph.PeAnnotation.Graph.Y[k] = -4;
                    mvGraph.PeAnnotation.Graph.Type[k] = 72;
                    mvGraph.PeAnnotation.Graph.Color[k] = Color.FromArgb(198, 0, 0);
                    mvGraph.PeAnnotation.Graph.Text[k] = string.Empty;

                    if (mvGraph.PeData.Points >= 10)
                        x = x + 2;
                    else
                        x = x + 1;
                }
            }
            // Cursor prompts show the Y value of the data point under the mouse.
            mvGraph.PeUserInterface.Cursor.PromptTracking = true;
            mvGraph.PeUserInterface.Cursor.PromptStyle = CursorPromptStyle.YValue;
            mvGraph.PeUserInterface.HotSpot.Data = true;
            mvGraph.PeUserInterface.Cursor.MouseCursorControl = true;
            mvGraph.PePlot.Option.NullDataGaps = false;
        }

        /// <summary>
        /// Returns -1 converted to T, with a Bad status, when the entry is null or its Value is
        /// empty. If a VariableDefinition exists for data.Name, the value is converted to that
        /// definition's native type and written back into data.Value. That changes the MVData
        /// object held in the context's list for later readers. Without a definition, the raw
        /// string is converted directly.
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
                VariableDefinition variable = GetVariableDefinition(data.Name);
                if (variable != null)
                {
                    object value;
                    LanguageNeutralConvertor.ConvertValueToNativeType(variable.DataType, data.Value, out value);
                    // Convert.ToString uses the current culture, as does the Convert.ChangeType
                    // call in ConvertTo that parses this string.
                    data.Value = Convert.ToString(value);
                }
                else
                    return ConvertTo<T>(data.Value);
            }
            return ConvertTo<T>(data.Value);
        }

        /// <summary>
        /// Convert.ChangeType parses strings with the current culture and throws FormatException or
        /// InvalidCastException on failure. For example, "3.5" to int throws, while -1 to float
        /// gives -1f.
        /// </summary>
        public T ConvertTo<T>(object sourceValue) where T : IConvertible
        {
            return (T)Convert.ChangeType(sourceValue, typeof(T));
        }

        /// <summary>
        /// Returns the first entry for the report's ID parsed as float, or 0 when there is no
        /// entry, no VariableDefinition for its name, or unparseable text. Callers cannot tell
        /// these cases from a real 0. Unlike GetDataItemValue, it does not change the MVData
        /// object.
        /// </summary>
        private float GetDataSetValue(MVReport report, List<MVData> mvDatas)
        {
            float mvDataValue = 0;
            MVData mvData = mvDatas.Where(r => r.ReportID == report.ID).FirstOrDefault();

           
                if (mvData != null)
                {
                    VariableDefinition variable = GetVariableDefinition(mvData.Name);
                    if (variable != null)
                    {
                        float value = 0;
                        object newValue= null;
                            newValue = LanguageNeutralConvertor.ConvertValueToSystemLocale(mvData.Value);
                            float.TryParse(newValue.ToString(),out value);
                        return value;
                    }
                }
           
            return mvDataValue;

        }

        /// <summary>
        /// Renders the control at its current size and writes a copy to MVReportChart.png under
        /// SnapOnApplication.Path, replacing any earlier file. A zero width or height makes the
        /// Bitmap constructor throw ArgumentException.
        /// </summary>
        private void SaveAsBMP(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            Bitmap image = new Bitmap(bitmap, bitmap.Width, bitmap.Height);
            image.Save(SnapOnApplication.Path + "\\MVReportChart.png");
        }

        /// <summary>
        /// Once disposed, the chart cannot be drawn on, so no graph method should run after this.
        /// </summary>
        public void Close()
        {
            if (mvGraph != null)
                mvGraph.Dispose();

        }
        #endregion

        #region Utilities
        /// <summary>
        /// Gets the variable definition.
        /// </summary>
        /// <param name="name">The name.</param>
        public VariableDefinition GetVariableDefinition(string name)
        {
            try
            {
                // Looks the name up in the "variableSection" section of
                // Global.FDADeviceConfiguration. An element of another type becomes null through
                // the as cast. Any exception here, including one from the Guard check, is logged
                // and ends in null, so callers only handle null.
                Guard.StringNotNullOrEmpty(name, "name");

                Section variablesSection;
                variablesSection = ((Configuration)Global.FDADeviceConfiguration).GetSection("variableSection");
                IConfigurationElement element = ((ConfigurationElement)variablesSection).GetElement(name);
                return element as VariableDefinition;
            }
            catch (Exception er)
            {
                Log.Error("Terminal Image Could not found" + er);
            }
            return null;
        }

        #endregion
    }
}
