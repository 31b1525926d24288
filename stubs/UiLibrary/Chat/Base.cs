// Stands in for the outside UI library's (Syncfusion.Blazor) base component, string localizer, global
// options and internal helpers that the chat components (part 001) build on. Written from their callers.
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

[assembly: InternalsVisibleTo("InteractiveChat")]

namespace Syncfusion.Blazor
{
    /// <summary>Base of the library's components: JS calls by global name, change tracking, disposal.</summary>
    public abstract partial class SfBaseComponent : ComponentBase, IDisposable
    {
        [Inject] protected IJSRuntime JSRuntime { get; set; }

        protected SyncfusionBlazorService SyncfusionService { get; set; } = new SyncfusionBlazorService();

        /// <summary>The client modules the component needs; the host page loads _content/UiLibrary/chat.js.</summary>
        protected Internal.SfScriptModules ScriptModules { get; set; }

        protected bool IsRendered { get; set; }

        protected DotNetObjectReference<SfBaseComponent> DotnetObjectReference { get; set; }

        protected Dictionary<string, object> PropertyChanges { get; } = new Dictionary<string, object>();

        protected T NotifyPropertyChanges<T>(string propertyName, T publicValue, T privateValue)
        {
            if (!EqualityComparer<T>.Default.Equals(publicValue, privateValue))
            {
                PropertyChanges[propertyName] = publicValue;
            }
            return publicValue;
        }

        protected override Task OnParametersSetAsync()
        {
            PropertyChanges.Clear();
            return base.OnParametersSetAsync();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                DotnetObjectReference = Microsoft.JSInterop.DotNetObjectReference.Create(this);
                IsRendered = true;
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>Calls the global JS function <paramref name="methodName"/>; a circuit that is gone or not yet up is ignored.</summary>
        protected async Task InvokeMethod(string methodName, params object[] methodParams)
        {
            try
            {
                await JSRuntime.InvokeVoidAsync(methodName, methodParams);
            }
            catch (Exception ex) when (ex is JSDisconnectedException || ex is InvalidOperationException || ex is OperationCanceledException)
            {
            }
        }

        protected async Task<T> InvokeMethod<T>(string methodName, bool isObjectReturnType, params object[] methodParams)
        {
            try
            {
                return await JSRuntime.InvokeAsync<T>(methodName, methodParams);
            }
            catch (Exception ex) when (ex is JSDisconnectedException || ex is InvalidOperationException || ex is OperationCanceledException)
            {
                return default;
            }
        }

        internal virtual void ComponentDispose()
        {
            DotnetObjectReference?.Dispose();
        }

        public void Dispose()
        {
            ComponentDispose();
        }
    }

    /// <summary>The library's global options.</summary>
    public partial class GlobalOptions
    {
        public bool EnableRtl { get; set; }
    }

    /// <summary>The library's service as the components see it.</summary>
    public partial class SyncfusionBlazorService
    {
        public GlobalOptions options { get; set; } = new GlobalOptions();
    }

    /// <summary>Gives the text for a key of the library's UI; null means "use the built-in default".</summary>
    public interface ISyncfusionStringLocalizer
    {
        string GetText(string key);
    }

    /// <summary>The localizer that hosts register: no translations, so every caller's default text applies.</summary>
    public partial class NullSyncfusionStringLocalizer : ISyncfusionStringLocalizer
    {
        public string GetText(string key) => null;
    }
}

namespace Syncfusion.Blazor.Internal
{
    [Flags]
    public enum SfScriptModules
    {
        None = 0,
        ChatUI = 1,
        AIAssistView = 2,
        ToolbarModule = 4
    }

    public static partial class SfBaseUtils
    {
        public static string GenerateID(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N");
    }
}
