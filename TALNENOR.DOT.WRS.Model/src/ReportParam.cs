/*
 * Holds one report parameter: its name, the value given to the stored procedure, and the text
 * shown for it.
 */
namespace TALNENOR.DOT.WRS.Model
{
    // used through-out the program to pass parameters
    public class ReportParam
    {
        public string ParamName;
        public object ParamValue;
        public string ParamDisplayValue;

        public ReportParam(string name, object paramvalue, string paramdisplayvalue)
        {
            ParamName = name;
            ParamValue = paramvalue;
            ParamDisplayValue = paramdisplayvalue;
        }
    }

}
