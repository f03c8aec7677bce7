namespace VALRELIO.Org.DataService.Entities
{
    public static class KeyFormatter
    {
        public static string format = "_{0}_{1}";

        public static string GetKey(string parm1, string parm2)
        {
            string reval = string.Format(format, parm1, parm2);
            return reval;
        }
    }
}
