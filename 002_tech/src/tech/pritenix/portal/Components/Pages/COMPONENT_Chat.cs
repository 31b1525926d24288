/*
 * Declares an empty component whose inherited rendering outputs nothing.
 */
using Microsoft.AspNetCore.Components;

namespace tech.pritenix.portal.Components.Pages
{
    public class COMPONENT_Chat : ComponentBase
    {
    }
}
