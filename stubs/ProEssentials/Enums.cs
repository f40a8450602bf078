// Stand-in for the enums of the Gigasoft ProEssentials chart (Gigasoft.ProEssentials.Enums, not served):
// only the names the SOLRELIO chart code sets.
namespace Gigasoft.ProEssentials.Enums
{
    public enum QuickStyle { LightInset }

    public enum GraphPlottingMethods { Point }

    public enum DataShadows { None }

    public enum DataPrecision { FourDecimals = 4 }

    public enum GridStyle { Dash, OnePixel }

    public enum GridLineControl { Both, None }

    // 011 names the horizontal setting Horizontal, 010 ForceHorz.
    public enum ForceVerticalPoints { Horizontal, ForceHorz = Horizontal }

    public enum LegendStyle { OneLine }

    public enum PointSize { Large }

    public enum PointType { Square, UpTriangle, SquareSolid, UpTriangleSolid }

    public enum AllowZooming { HorzAndVert }

    public enum ZoomStyle { FilledRect }

    // None is the chart's own scaling (from the data); MinMax takes ManualMinY/ManualMaxY.
    public enum ManualScaleControl { None, MinMax }

    public enum PointsToGraphInit { Last }

    public enum CursorPromptStyle { YValue }
}
