/*
 * Holds the private state of this page component: dialog visibility flags, a deferred async
 * action, fixed Czech confirmation prompts, grid and search box references, and the state of the
 * note dialog.
 */
using Microsoft.AspNetCore.Components;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using System;
using System.Threading.Tasks;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_T07_SouhrnObjednavkyPoptavkyNabidky : ProductFunctionsComponentWithUnitChange
    {
        /// <summary>
        /// Each of these six flags pairs a role prefix (OZ or LOGISTIK) with a document kind and a
        /// new-or-modified case, and each starts false.
        /// </summary>
        private bool CONFIRMDIALOG_OZ_POPTAVKA_NOVA_VISIBLE = false;
        private bool CONFIRMDIALOG_OZ_POPTAVKA_MODIFIKOVANA_VISIBLE = false;

        private bool CONFIRMDIALOG_OZ_OBJEDNAVKA_NOVA_VISIBLE = false;
        private bool CONFIRMDIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA_VISIBLE = false;

        private bool CONFIRMDIALOG_LOGISTIK_OBJEDNAVKA_NOVA_VISIBLE = false;
        private bool CONFIRMDIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA_VISIBLE = false;

        private bool isConfirmationDialogVisible;

        /// <summary>
        /// The delegate returns a Task so that it can be awaited, and it stays null until something
        /// assigns it.
        /// </summary>
        private Func<Task> _pendingActionAsync;

        // Define cs constants
        private const string csUSER_OBJEDNAT = "Opravdu chcete odeslat OBJEDNÁVKU?";
        private const string csUSER_POPTAT = "Opravdu chcete odeslat POPTÁVKU?";
        private const string csDELETE = "Opravdu chcete vymazat rozpracovanou objednávku/poptávku?";

        /// <summary>
        /// These grid references are typed to ProductItem and stay null until they are assigned.
        /// </summary>
        private SfGrid<ProductItem> GRID_POPOTAVKA_LIST;
        private SfGrid<ProductItem> GRID_OBJEDNAVKA_LIST;

        private SfTextBox? searchBoxRef;

        private bool IsNoteDialogVisible = false;
        /// <summary>
        /// It starts null, with no product item selected for a note.
        /// </summary>
        private ProductItem SelectedProductItemForNote = null;

        // Determines whether the note is for an order or a quote
        private bool IsOrderNote;
    }
}
