/*
 * Declares Utils, a public class that has no members.
 */
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines
{
    public class Utils
    {

    }
}
