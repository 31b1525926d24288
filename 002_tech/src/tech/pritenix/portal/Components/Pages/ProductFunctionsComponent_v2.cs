namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// Base of the document list pages (orders, inquiries): what they use of the product pages' base is the
    /// confirmation dialog (OpenConfirmationDialog&lt;T&gt; holds one row action until OnConfirmYes or
    /// CloseConfirmationDialog); the page renders the dialog from isConfirmationDialogVisible and confirmationMessage.
    /// </summary>
    public abstract class ProductFunctionsComponent_v2 : ProductFunctionsComponent
    {
    }
}
