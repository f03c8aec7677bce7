/*
 * Joins a type name and an id into a key: Dept and D1 give _Dept_D1.
 */
namespace VALRELIO.Org.DataService.Entities
{
    public static class KeyFormatter
    {
        public static string format = "_{0}_{1}";

        public static string GetKey(string objType, string objId)
        {
            return string.Format(format, objType, objId);
        }
    }
}
