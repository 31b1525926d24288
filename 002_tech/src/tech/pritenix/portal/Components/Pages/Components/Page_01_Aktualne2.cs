/*
 * Routes /01zxcvzxcv to a page whose whole output is static markup: an empty container div
 * followed by a style block for a carousel layout. Nothing renders inside the container. The
 * component keeps no state beyond two injected services, which a private navigation helper uses to
 * bump a counter before changing route.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages.Components;

[Route("/01zxcvzxcv")]
public class Page_01_Aktualne2 : ComponentBase {
    /// <summary>
    /// The trailing line breaks are part of the markup string and render as whitespace after the
    /// div.
    /// </summary>
    private const string ContainerMarkup = "<div class=\"control-container\"></div>\r\n\r\n\r\n";

    /// <summary>
    /// Unlike the sibling pages, images are stretched to fill their slot and cropped by object-fit:
    /// cover, and captions span the full width through left and right 0; overflow hidden clips
    /// anything larger than the container.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            /* Ensure the control container fills the viewport */
            .control-container {
                height: 100vh; /* Full viewport height */
                margin: 0;
                padding: 0;
                display: flex;
                justify-content: center;
                align-items: center;
                width: 100%;
                box-sizing: border-box; /* Ensure padding and border are included in width/height */
                overflow: hidden; /* Prevent overflow */
            }

            /* Ensure carousel items are centered and fill the available space */
            .e-carousel .e-carousel-items .e-carousel-item .img-container {
                display: flex;
                justify-content: center;
                align-items: center;
                height: 100%;
                width: 100%;
            }

            /* Ensure the images cover the entire container without distortion */
            .e-carousel .e-carousel-items .e-carousel-item img {
                height: 100%;
                width: 100%;
                object-fit: cover; /* Ensures the image covers the container without distortion */
            }

            /* Set background for the carousel */
            .carousel-background {
                background-color: #333; /* Or use a background image: url('path/to/image.jpg'); */
                height: 100%;
                width: 100%;
                box-sizing: border-box; /* Include padding and border in the element's total width and height */
            }

            /* Style the caption */
            .e-carousel .e-carousel-items .e-carousel-item .img-caption {
                position: absolute;
                bottom: 1em;
                left: 0;
                right: 0;
                background: rgba(0, 0, 0, 0.5);
                color: #fff;
                font-size: 1.5em;
                text-align: center;
                padding: 0.5em;
                box-sizing: border-box;
            }
        </style>
        """;

    [Inject]
    private GlobalData _globalData{ get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // Sequence numbers 0 and 1 stay constant, so the diff matches these two frames on every
        // render.
        builder.AddMarkupContent(0, ContainerMarkup);
        builder.AddMarkupContent(1, StyleMarkup);
    }

    /// <summary>
    /// Logs the target URL, increments CounterState on the injected data object, then asks the
    /// NavigationManager to navigate.
    /// </summary>
    private void NavigateToAktualita(string url) {
        Console.WriteLine($"Navigating to {url}");
        _globalData.CounterState++;
        NavigationManager.NavigateTo(url);
    }
}
