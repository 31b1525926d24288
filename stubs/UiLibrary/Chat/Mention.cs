// Stands in for the outside UI library's mention component (Syncfusion.Blazor.DropDowns: SfMention<TItem>,
// MentionFieldSettings, MentionValueSelectingEventArgs<T>, MentionValueSelectedEventArgs<T>). The stand-in
// accepts the settings and shows no suggestion popup, so no mention is ever chosen.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns
{
    public partial class SfMention<TItem> : ComponentBase
    {
        /// <summary>
        /// Renders nothing, not even ChildContent, and never raises ValueSelecting or
        /// ValueSelected. The library's SfMention instead opens a suggestion popup when MentionChar
        /// is typed in the Target element.
        /// </summary>
        [Parameter] public IEnumerable<TItem> DataSource { get; set; }
        [Parameter] public string Target { get; set; }
        [Parameter] public char MentionChar { get; set; } = '@';
        [Parameter] public bool RequireLeadingSpace { get; set; } = true;
        [Parameter] public string SuffixText { get; set; }
        [Parameter] public bool AllowSpaces { get; set; }
        [Parameter] public string PopupHeight { get; set; }
        [Parameter] public string PopupWidth { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }
        [Parameter] public RenderFragment<TItem> DisplayTemplate { get; set; }
        [Parameter] public RenderFragment NoRecordsTemplate { get; set; }
        [Parameter] public EventCallback<MentionValueSelectingEventArgs<TItem>> ValueSelecting { get; set; }
        [Parameter] public EventCallback<MentionValueSelectedEventArgs<TItem>> ValueSelected { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
    }

    public partial class MentionFieldSettings : ComponentBase
    {
        [Parameter] public string Text { get; set; }
    }

    public partial class MentionValueSelectingEventArgs<T>
    {
    }

    public partial class MentionValueSelectedEventArgs<T>
    {
    }
}
