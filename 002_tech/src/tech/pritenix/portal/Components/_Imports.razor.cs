/*
 * Declares an empty class with no members and no behaviour.
 */
namespace tech.pritenix.portal.Components;

public class _Imports
{

}
