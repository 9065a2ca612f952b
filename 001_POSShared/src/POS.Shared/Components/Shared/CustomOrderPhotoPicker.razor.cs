/*
 * Lets a user pick up to MaxFiles images, has a JavaScript module prepare compressed versions in
 * the browser, then pulls each result back in base64 chunks and appends it to the parent's Files
 * list. Read drives the flow: import the module once, call prepare with the file input and the
 * remaining slot count, fetch each photo through getChunk, check its size, the running total and
 * SHA-256 duplicates, then call release in every outcome. Files belongs to the parent and is
 * changed in place, and Changed is raised after each batch or removal. Thumbnails open a lightbox
 * preview held in _preview.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using POS.Shared.Dtos;
using System.Security.Cryptography;

namespace POS.Shared.Components.Shared;
public class CustomOrderPhotoPicker : ComponentBase, IAsyncDisposable
{
    [Inject] private ILogger<CustomOrderPhotoPicker> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Shared with the parent by reference: Read appends to this list and Remove deletes from it
    /// directly, and Changed tells the parent when either happens.
    /// </summary>
    [Parameter] public List<CustomOrderAttachmentInput> Files { get; set; } = new();
    [Parameter] public int MaxFiles { get; set; } = 4;
    [Parameter] public int MaxOriginalMb { get; set; } = 3;
    [Parameter] public string Kind { get; set; } = "Reference";
    [Parameter] public EventCallback Changed { get; set; }
    /// <summary>
    /// Captured on render and passed to every module call so the script side can reach the chosen
    /// files.
    /// </summary>
    private ElementReference _input;
    /// <summary>
    /// Loaded lazily by the first Read, reused by later ones and disposed in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _module;
    private string _error = "";
    /// <summary>
    /// True while Read runs; it disables the input and Remove buttons, swaps the label text, shows
    /// CustomOrderBusy and makes a second Read return at once.
    /// </summary>
    private bool _processing;
    /// <summary>
    /// Attachment shown in the lightbox, or null for none; a thumbnail click sets it, and Close or
    /// Escape clears it.
    /// </summary>
    private CustomOrderAttachmentInput? _preview;

    /// <summary>
    /// Shape of one prepare result: display name, compressed byte length, and the Index that
    /// getChunk uses to address that photo.
    /// </summary>
    public sealed class Photo
    {
        public string Name { get; set; } = "";
        public long Size { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// What prepare returns: photos ready for transfer, plus per-file messages that Read shows
    /// joined with spaces.
    /// </summary>
    public sealed class Batch
    {
        public List<Photo> Results { get; set; } = new();
        public List<string> Errors { get; set; } = new();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "photo-picker");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "choose");
        builder.AddContent(4, _processing ? "Optimizing photos…" : "Choose photos");
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "file");
        builder.AddAttribute(7, "multiple");
        builder.AddAttribute(8, "accept", "image/jpeg,image/png,image/webp");
        // With MaxFiles 4 and four files already held, the input is disabled; Read likewise only
        // asks prepare for the slots that remain.
        builder.AddAttribute(9, "disabled", _processing || Files.Count >= MaxFiles);
        builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Read));
        builder.AddElementReferenceCapture(11, value => _input = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n    ");
        builder.OpenElement(13, "p");
        builder.AddContent(14, "Photos are optional. Maximum ");
        builder.AddContent(15, MaxFiles);
        builder.AddMarkupContent(16, " photos · JPG, PNG or WebP · ");
        builder.AddContent(17, MaxOriginalMb);
        builder.AddContent(18, " MB per photo. Optimized before upload.");
        builder.CloseElement();
        if (_error.Length > 0)
        {
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "role", "alert");
            builder.AddAttribute(21, "class", "error");
            builder.AddContent(22, _error);
            builder.CloseElement();
        }
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "thumbnails");
        foreach (var file in Files)
        {
            builder.OpenElement(25, "figure");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "preview");
            // The lambda captures this iteration's file, so each thumbnail opens its own preview.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _preview = file; }));
            builder.OpenElement(30, "img");
            builder.AddAttribute(31, "src", Source(file));
            builder.AddAttribute(32, "alt", file.FileName);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(33, "figcaption");
            builder.AddContent(34, file.FileName);
            builder.AddContent(35, " ");
            builder.OpenElement(36, "small");
            // Kilobytes rounded to a whole number, e.g. 3,300 bytes shows as 3 KB.
            builder.AddContent(37, (file.SizeBytes / 1024m).ToString("0"));
            builder.AddContent(38, " KB");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "disabled", _processing);
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(file)));
            builder.AddContent(43, "Remove");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        if (_preview is not null)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "photo-lightbox");
            builder.AddAttribute(46, "role", "dialog");
            builder.AddAttribute(47, "aria-modal", "true");
            builder.AddAttribute(48, "aria-label", "Photo preview");
            builder.AddAttribute(49, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown));
            // Makes the dialog focusable so KeyDown can receive the Escape key.
            builder.AddAttribute(50, "tabindex", "0");
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _preview = null; }));
            builder.AddAttribute(54, "aria-label", "Close preview");
            builder.AddMarkupContent(55, "Close ✕");
            builder.CloseElement();
            builder.OpenElement(56, "img");
            builder.AddAttribute(57, "src", Source(_preview));
            builder.AddAttribute(58, "alt", _preview.FileName);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<CustomOrderBusy>(59);
        builder.AddComponentParameter(60, nameof(CustomOrderBusy.Visible), _processing);
        builder.AddComponentParameter(61, nameof(CustomOrderBusy.Message), "Optimizing your photos…");
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a data URI from the stored base64 content, so thumbnails and the preview need no
    /// server round trip.
    /// </summary>
    private static string Source(CustomOrderAttachmentInput file)
        => $"data:{file.ContentType};base64,{file.ContentBase64}";

    /// <summary>
    /// Removes by reference from the shared list, then notifies the parent.
    /// </summary>
    private async Task Remove(CustomOrderAttachmentInput file)
    {
        Files.Remove(file);
        await Changed.InvokeAsync();
    }

    private void KeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
            _preview = null;
    }

    private async Task Read()
    {
        // Ignores a change event that arrives while a batch is still in flight.
        if (_processing) return;
        _processing = true;
        _error = "";
        // The catch block uses stage in both the log entry and the user message, so each step
        // updates it before it can throw.
        string stage = "loading the photo processor";
        try
        {
            // Imported on the first Read only and cached in _module for later calls.
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", "/_content/POS.Shared/js/custom-order-photos.js?v=3");
            stage = "reading or compressing the photo";
            // Asks for at most the remaining slots; Math.Max keeps the count at zero rather than
            // negative if Files already exceeds MaxFiles.
            var result = await _module.InvokeAsync<Batch>("prepare", _input, Math.Max(0, MaxFiles - Files.Count), MaxOriginalMb);
            // Replaces any earlier error with the per-file messages; an empty Errors list clears
            // the message.
            _error = string.Join(" ", result.Errors);
            foreach (var image in result.Results)
            {
                stage = "transferring the compressed photo";
                // Each photo must be between 1 and 1,048,576 bytes; anything else ends the rest of
                // the batch through the catch.
                if (image.Size <= 0 || image.Size > 1048576)
                    throw new InvalidOperationException("Invalid compressed size.");
                using var memory = new MemoryStream();
                // Pulls the bytes in 12,288-byte slices: a 30,000-byte photo takes offsets 0,
                // 12,288 and 24,576, and the last slice holds 5,424 bytes.
                for (long offset = 0; offset < image.Size; offset += 12288)
                {
                    var chunk = Convert.FromBase64String(await _module.InvokeAsync<string>("getChunk", _input, image.Index, offset));
                    // Each decoded slice must have exactly the expected length, so a short or
                    // oversized reply stops the transfer.
                    if (chunk.Length != Math.Min(12288L, image.Size - offset))
                        throw new InvalidOperationException("Incomplete photo transfer.");
                    memory.Write(chunk);
                }
                var bytes = memory.ToArray();
                // Held files plus this one must total at most 8 MiB; a photo that would exceed
                // this is skipped with a message, and later photos are still tried.
                if (Files.Sum(x => x.SizeBytes) + bytes.Length > 8 * 1024 * 1024)
                {
                    _error = "Photos must total at most 8 MB after compression.";
                    continue;
                }
                // Lowercase hex SHA-256 of the bytes; a photo identical to one already in Files is
                // skipped without a message.
                string hash = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
                if (Files.Any(x => x.Sha256 == hash)) continue;
                // Every stored photo is labelled image/jpeg, whatever type was picked.
                Files.Add(new(Kind, "", image.Name, "image/jpeg", hash, bytes.Length, Convert.ToBase64String(bytes)));
            }
        }
        catch (Exception ex)
        {
            // Photos already added from this batch stay in Files; only the ones not yet
            // transferred are lost.
            Logger.LogError(ex, "Photo upload failed during {Stage}", stage);
            _error = $"There was a problem {stage}. Refresh this page and try again. If it continues, contact the outlet.";
        }
        finally
        {
            // Runs after both success and failure: it clears the busy state and notifies the
            // parent, which also covers photos added before an exception.
            _processing = false;
            await Changed.InvokeAsync();
            if (_module is not null)
            {
                try
                {
                    // Script errors or a lost circuit here are ignored so they cannot replace the
                    // outcome already reported.
                    await _module.InvokeVoidAsync("release", _input);
                }
                catch (JSException)
                {
                }
                catch (JSDisconnectedException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Disposes the cached module if one was loaded, ignoring a circuit that has already
    /// disconnected.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }
}
