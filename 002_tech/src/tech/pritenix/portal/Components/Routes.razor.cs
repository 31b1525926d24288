/*
 * Sets up client-side routing. The Router looks for routable components in the assembly that
 * contains MauiProgram. A matched route is rendered by RouteView, with MainLayout as the layout
 * when the page names none. FocusOnNavigate then moves focus to the page's first h1 after each
 * navigation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace tech.pritenix.portal.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        // Pages are found only in this one assembly, so routable components in other assemblies
        // are not matched.
        builder.AddComponentParameter(1, "AppAssembly", typeof(MauiProgram).Assembly);
        builder.AddAttribute(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddComponentParameter(4, "RouteData", routeData);
            found.AddComponentParameter(5, "DefaultLayout", typeof(tech.pritenix.portal.Components.Layout.MainLayout));
            found.CloseComponent();
            found.AddMarkupContent(6, "\r\n        ");
            found.OpenComponent<FocusOnNavigate>(7);
            found.AddComponentParameter(8, "RouteData", routeData);
            found.AddComponentParameter(9, "Selector", "h1");
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
