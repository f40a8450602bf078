/*
 * Declares three serializable control definition types that add nothing to ControlDefinition; each
 * has only an empty public parameterless constructor, so all data and behaviour come from the base
 * class.
 */
namespace SOLRELIO.DortaTro
{
    using SOLRELIO.Common;
    using SOLRELIO.Util;
    using System;
    using System.Xml.Serialization;
    using Log = SOLRELIO.Log;



    [Serializable]
    public class MVReportDefinition : ControlDefinition
    {
        public MVReportDefinition()
        {

        }
    }

    [Serializable]
    public class MVChartDefinition : ControlDefinition
    {
        public MVChartDefinition()
        {
           
        }
    }


    [Serializable]
    public class AnimateImageDefinition : ControlDefinition
    {
        public AnimateImageDefinition()
        {

        }
    }
}
