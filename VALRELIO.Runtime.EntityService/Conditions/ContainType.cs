/*
 * Internal enum with two values, Any and All, in the Conditions namespace.
 */
namespace VALRELIO.Runtime.EntityService.Conditions
{
    internal enum ContainType
    {
        Any,
        All
    }
}
