/*
 * Routes /01dev to a page that sets the browser title and then emits only raw style and script
 * markup, keeping no state of its own beyond two injected services. The styles target a carousel
 * and its container, and the script sizes that container to the window. A private helper pairs a
 * counter increment on the injected data object with a navigation call.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages.Components;

[Route("/01dev")]
public class Page_01_Aktualne : ComponentBase {
    /// <summary>
    /// Makes the container a full-width flex box that centers its child, caps carousel images at
    /// their slot size and overlays captions along the slot bottom on a half-transparent band.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .control-container {
                background-color: #e5e5e5;
                height: 100vh; /* Full viewport height */
                margin: 0 auto;
                width: 100%; /* Full width */
                display: flex;
                align-items: center;
                justify-content: center;
            }

            .e-carousel .e-carousel-items .e-carousel-item .img-container {
                display: flex;
                flex-direction: column;
                justify-content: center;
                align-items: center;
                height: 100%;
                width: 100%;
            }

            .e-carousel .e-carousel-items .e-carousel-item img {
                max-height: 100%;
                max-width: 100%;
                object-fit: cover; /* Ensures the image covers the container */
            }

            .e-carousel .e-carousel-items .e-carousel-item .img-caption {
                bottom: 1em;
                color: #fff;
                font-size: 1.5em;
                position: absolute;
                background: rgba(0, 0, 0, 0.5);
                width: 100%;
                text-align: center;
                padding: 0.5em;
                box-sizing: border-box;
            }
        </style>


        """;

    /// <summary>
    /// Recomputes the container height on page load and on every resize: with a top menu 60px tall
    /// it sets calc(100vh - 60px).
    /// </summary>
    private const string ScriptMarkup = """
        <script>
            document.addEventListener("DOMContentLoaded", function () {
                adjustCarouselHeight();
            });

            window.addEventListener("resize", function () {
                adjustCarouselHeight();
            });

            function adjustCarouselHeight() {
                var topMenuHeight = document.querySelector('.top-menu').offsetHeight;
                var controlContainer = document.querySelector('.control-container');
                controlContainer.style.height = `calc(100vh - ${topMenuHeight}px)`;
            }
        </script>
        """;

    [Inject]
    private GlobalData AppState { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // The fragment runs on its own builder, so its sequence number 2 does not clash with the
        // outer sequence numbers.
        RenderFragment titleContent = title => title.AddContent(2, "Home");

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titleContent);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n\r\n\r\n\r\n\r\n");
        builder.AddMarkupContent(4, StyleMarkup);
        builder.AddMarkupContent(5, ScriptMarkup);
    }

    /// <summary>
    /// Logs the target, increments the counter, then navigates, so the counter changes before the
    /// route switch.
    /// </summary>
    private void NavigateToAktualita(string url) {
        Console.WriteLine($"Navigating to {url}");
        AppState.CounterState++;
        NavigationManager.NavigateTo(url);
    }
}
