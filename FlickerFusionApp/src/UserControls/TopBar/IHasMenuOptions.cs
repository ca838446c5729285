/*
 * Lets a page add its own top-bar menu entries and handle the chosen entry by its string.
 */
using System.Collections.Generic;

namespace FlickerFusionApp.UserControls.TopBar
{
public interface IHasMenuOptions
{
    List<string> PageSpecificOptions { get; }
    void HandlePageSpecificOptions(string action);
}
}
