/*
 * Lets an object supply the string that auto-complete searches match against.
 */
namespace LorsaLio.Controls;

public interface IAutoCompleteSearchObject
{
    string StringToSearchBy();
}
