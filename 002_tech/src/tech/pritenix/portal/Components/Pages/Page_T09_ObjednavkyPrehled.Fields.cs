/*
 * Holds the fields of the order overview page routed at "/objednavky": a grid reference, the page
 * state, the search box reference, two confirmation prompt texts, and flags for search focus,
 * filter cancellation, approvals and comment dialogs.
 */
using PRITENIX.DATA;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.InteractiveChat;
using Syncfusion.Blazor.Notifications;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Security.Claims;

namespace tech.pritenix.portal.Components.Pages
{
    [Route("/objednavky")]
    public partial class Page_T09_ObjednavkyPrehled : ProductFunctionsComponent_v2, IDisposable
    {
        private SfGrid<ObjednavkaItem> GRID_List;
        private IPage_Objednavky_State _PageState;
        private Syncfusion.Blazor.Inputs.SfTextBox? searchBoxRef;
        /// <summary>
        /// Czech confirmation text warning that copying an order overwrites any order or inquiry
        /// currently in progress.
        /// </summary>
        private const string csKopieObjednavky = "Vytvoříte kopii objednavky, případná aktuální rozpracovaná objednávka/poptávka bude nenávratně přepsána! Pokračovat?";
        /// <summary>
        /// Czech confirmation text warning that sending a modified order invalidates the original
        /// one.
        /// </summary>
        private const string csOZ_MODIFIKACE_START = "Chcete zahájit úpravu objednávky? Odesláním upravené verze bude původní objednávka zneplatněna. Pokračovat?";
        private bool _focusSearchRequested = false;
        private System.Threading.CancellationTokenSource? _filterCts;
        private bool bOBJEDNAVKA_OZ_SCHVALENA;
        /// <summary>
        /// Starts false, so the comment dialog is hidden when the page opens.
        /// </summary>
        private bool IsOZCommentDialogVisible = false;
        private bool bOBJEDNAVKA_LOGISTIK_SCHVALENA;  // Logistik schválil objednávku: ANO / -
        /// <summary>
        /// Starts false, so the logistics comment dialog is hidden when the page opens.
        /// </summary>
        private bool IsLOGISTIKCommentDialogVisible = false;
    }
}
