/*
 * Declares an empty component class with no members or rendering of its own.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;

namespace tech.pritenix.portal.Components.Pages;

public class Page_T15_Chat : ComponentBase {
}
