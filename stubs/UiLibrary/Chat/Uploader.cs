// Stands in for the outside UI library's file uploader (Syncfusion.Blazor.Inputs: SfUploader,
// UploaderAsyncSettings, UploaderEvents, FileInfo, UploadFiles and the upload event args). A hidden file input;
// each chosen file is checked (type, size), posted to SaveUrl when one is set, and reported through the events.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Inputs
{
    public partial class SfUploader : ComponentBase
    {
        private static readonly HttpClient Http = new HttpClient();

        [Inject] private NavigationManager Navigation { get; set; }
        [Parameter] public string ID { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string AllowedExtensions { get; set; } = string.Empty;
        /// <summary>
        /// A MaxFileSize of zero, the default here, sets no limit, while the library's uploader
        /// defaults to 30000000 bytes and rejects larger files.
        /// </summary>
        [Parameter] public double MaxFileSize { get; set; }
        [Parameter] public bool AllowMultiple { get; set; } = true;
        [Parameter] public RenderFragment ChildContent { get; set; }

        internal UploaderAsyncSettings AsyncSettings { get; set; }
        internal UploaderEvents Events { get; set; }

        private async Task OnChange(InputFileChangeEventArgs e)
        {
            var files = e.GetMultipleFiles(AllowMultiple ? 100 : 1);
            var infos = files.Select(f => new FileInfo { Name = f.Name, Size = f.Size, Status = "Ready to upload" }).ToList();
            await (Events?.ValueChange.InvokeAsync(new UploadChangeEventArgs { Files = infos.Select(i => new UploadFiles { FileInfo = i }).ToList() }) ?? Task.CompletedTask);
            var allowed = AllowedExtensions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (int i = 0; i < files.Count; i++)
            {
                var info = infos[i];
                if (allowed.Length > 0 && !allowed.Contains(Path.GetExtension(info.Name), StringComparer.OrdinalIgnoreCase))
                {
                    info.Status = "File type is not allowed";
                }
                else if (MaxFileSize > 0 && info.Size > MaxFileSize)
                {
                    info.Status = "File size is too large";
                }
                else
                {
                    await (Events?.OnUploadStart.InvokeAsync(new UploadingEventArgs { FileData = info }) ?? Task.CompletedTask);
                    if (await Send(files[i], info))
                    {
                        info.Status = "File uploaded successfully";
                        await (Events?.Success.InvokeAsync(new SuccessEventArgs { Operation = "upload", File = info }) ?? Task.CompletedTask);
                        continue;
                    }
                    info.Status = "File failed to upload";
                }
                await (Events?.OnFailure.InvokeAsync(new FailureEventArgs { File = info }) ?? Task.CompletedTask);
            }
            await (Events?.OnActionComplete.InvokeAsync(new ActionCompleteEventArgs { FileData = infos }) ?? Task.CompletedTask);
        }

        private async Task<bool> Send(IBrowserFile file, FileInfo info)
        {
            if (string.IsNullOrEmpty(AsyncSettings?.SaveUrl))
            {
                return true;
            }
            using var content = new MultipartFormDataContent();
            await using var stream = file.OpenReadStream(long.MaxValue);
            content.Add(new StreamContent(stream), "UploadFiles", file.Name);
            try
            {
                using var response = await Http.PostAsync(Navigation.ToAbsoluteUri(AsyncSettings.SaveUrl), content);
                // Progressing is raised once, after the whole post has returned, with Loaded equal
                // to Total; the library reports progress repeatedly while the file is still being
                // sent.
                await (Events?.Progressing.InvokeAsync(new ProgressEventArgs { File = info, Loaded = info.Size, Total = info.Size }) ?? Task.CompletedTask);
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        /// <summary>Removes the given files, telling RemoveUrl when one is set.</summary>
        public async Task RemoveAsync(FileInfo[] fileData = null)
        {
            await (Events?.OnRemove.InvokeAsync(new RemovingEventArgs()) ?? Task.CompletedTask);
            if (!string.IsNullOrEmpty(AsyncSettings?.RemoveUrl))
            {
                foreach (var file in fileData ?? Array.Empty<FileInfo>())
                {
                    using var content = new FormUrlEncodedContent(new Dictionary<string, string> { ["UploadFiles"] = file.Name });
                    try { using var _ = await Http.PostAsync(Navigation.ToAbsoluteUri(AsyncSettings.RemoveUrl), content); }
                    catch (HttpRequestException) { }
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<SfUploader>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", ID);
            builder.AddAttribute(6, "class", "e-upload " + CssClass);
            // Only a bare file input is drawn, with no drop area, file list, progress bars or
            // remove buttons, all of which the library's uploader shows.
            builder.OpenComponent<InputFile>(7);
            builder.AddAttribute(8, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChange));
            builder.AddAttribute(9, "accept", AllowedExtensions);
            builder.AddAttribute(10, "multiple", AllowMultiple);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    public partial class UploaderAsyncSettings : ComponentBase
    {
        [CascadingParameter] internal SfUploader Parent { get; set; }
        [Parameter] public string SaveUrl { get; set; }
        [Parameter] public string RemoveUrl { get; set; }

        protected override void OnParametersSet()
        {
            if (Parent != null)
            {
                Parent.AsyncSettings = this;
            }
        }
    }

    public partial class UploaderEvents : ComponentBase
    {
        [CascadingParameter] internal SfUploader Parent { get; set; }
        [Parameter] public EventCallback<UploadingEventArgs> OnUploadStart { get; set; }
        [Parameter] public EventCallback<SuccessEventArgs> Success { get; set; }
        [Parameter] public EventCallback<UploadChangeEventArgs> ValueChange { get; set; }
        [Parameter] public EventCallback<RemovingEventArgs> OnRemove { get; set; }
        [Parameter] public EventCallback<FailureEventArgs> OnFailure { get; set; }
        [Parameter] public EventCallback<ProgressEventArgs> Progressing { get; set; }
        [Parameter] public EventCallback<ActionCompleteEventArgs> OnActionComplete { get; set; }

        protected override void OnParametersSet()
        {
            if (Parent != null)
            {
                Parent.Events = this;
            }
        }
    }

    public partial class FileInfo
    {
        public string Name { get; set; } = string.Empty;
        public double Size { get; set; }
        public string Status { get; set; }
    }

    public partial class UploadFiles
    {
        public FileInfo FileInfo { get; set; }
    }

    public partial class UploadingEventArgs
    {
        public FileInfo FileData { get; set; }
    }

    public partial class SuccessEventArgs
    {
        public string Operation { get; set; }
        public FileInfo File { get; set; }
    }

    public partial class UploadChangeEventArgs
    {
        public List<UploadFiles> Files { get; set; }
    }

    public partial class RemovingEventArgs
    {
    }

    public partial class FailureEventArgs
    {
        public FileInfo File { get; set; }
    }

    public partial class ProgressEventArgs
    {
        public FileInfo File { get; set; }
        public double Loaded { get; set; }
        public double Total { get; set; }
    }

    public partial class ActionCompleteEventArgs
    {
        public List<FileInfo> FileData { get; set; }
    }
}
