/*
 * Two connection states; CLOSED is declared first, so it is the default value.
 */
namespace VALRELIO.Runtime.DataService
{
    public enum DataBaseConnState
    {
        CLOSED,
        OPEN
    }
}
