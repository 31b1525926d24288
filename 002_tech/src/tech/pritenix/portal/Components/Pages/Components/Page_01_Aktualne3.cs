/*
 * Routes /01asdfasdf to a page that outputs only a style block, sizing a carousel container as a
 * fixed 500 by 300 pixel gray box; a private helper increments the injected counter and then
 * navigates.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages.Components;

[Route("/01asdfasdf")]
public class Page_01_Aktualne3 : ComponentBase {
    /// <summary>
    /// Captions are positioned relative and shifted up 5em, so they sit over the image instead of
    /// below it.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .control-container {
                background-color: #e5e5e5;
                height: 300px;
                margin: 0 auto;
                width: 500px;
            }

            .e-carousel .e-carousel-items .e-carousel-item .img-container {
                height: 100%;
            }

            .e-carousel .e-carousel-items .e-carousel-item .img-caption {
                bottom: 5em;
                color: #fff;
                font-size: 12pt;
                height: 2em;
                position: relative;
                padding: 0.3em 1em;
                text-align: center;
                width: 100%;
            }
        </style>
        """;

    [Inject]
    private GlobalData AppState { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.AddMarkupContent(0, StyleMarkup);
    }

    /// <summary>
    /// Uses the same log, counter increment and navigation sequence as the sibling pages.
    /// </summary>
    private void NavigateToAktualita(string url) {
        Console.WriteLine($"Navigating to {url}");
        AppState.CounterState++;
        NavigationManager.NavigateTo(url);
    }
}
