using Microsoft.AspNetCore.Components;
using PRITENIX.Service;
using Sentry;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// Base of the document list pages (orders, inquiries): one confirmation dialog per page that
    /// holds one pending row action until the user answers Ano (OnConfirmYes) or Ne
    /// (CloseConfirmationDialog). The page renders the dialog from isConfirmationDialogVisible and
    /// confirmationMessage.
    /// </summary>
    public abstract class ProductFunctionsComponent_v2 : ComponentBase
    {
        [Inject] private ToastService _confirmationToastService { get; set; } = default!;

        protected bool isConfirmationDialogVisible;
        protected string confirmationMessage = string.Empty;
        private Func<Task>? _pendingActionAsync;

        /// <summary>
        /// Opens the dialog for an action on one row; the action runs with that row only after Ano.
        /// Only one action can be pending: opening another replaces it.
        /// </summary>
        protected Task OpenConfirmationDialog<T>(Func<T, Task> action, T param, string message = "Pokračovat?")
        {
            confirmationMessage = message;
            isConfirmationDialogVisible = true;
            _pendingActionAsync = () => action(param);
            return Task.CompletedTask;
        }

        /// <summary>Hides the dialog and runs the pending action once; a failure is shown as a toast.</summary>
        protected async Task OnConfirmYes()
        {
            isConfirmationDialogVisible = false;
            var currentAction = _pendingActionAsync;
            _pendingActionAsync = null;

            if (currentAction != null)
            {
                try
                {
                    await currentAction();
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                    _confirmationToastService.ShowToast("CHYBA", ex.Message);
                }
            }
        }

        protected void CloseConfirmationDialog()
        {
            isConfirmationDialogVisible = false;
            _pendingActionAsync = null;
        }
    }
}
