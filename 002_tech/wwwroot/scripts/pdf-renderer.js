// Shows a PDF inside a host element (the invoices page's preview dialog). The rendering is handed on to the
// browser's own PDF viewer: the bytes become a blob URL shown in an <iframe>.

const urls = {};

/** Reads the .NET stream, shows it in the element with the given id; scale = zoom factor, fit = viewer fit mode (e.g. "FitH"). */
export async function renderPdfFromStream(streamRef, hostElementId, options) {
    const host = document.getElementById(hostElementId);
    if (!host) return;
    clearPdf(hostElementId);
    const blob = new Blob([await streamRef.arrayBuffer()], { type: "application/pdf" });
    const url = urls[hostElementId] = URL.createObjectURL(blob);
    const view = [];
    if (options?.scale) view.push("zoom=" + Math.round(options.scale * 100));
    if (options?.fit) view.push("view=" + options.fit);
    const frame = document.createElement("iframe");
    frame.src = url + (view.length ? "#" + view.join("&") : "");
    frame.title = "PDF";
    frame.style.cssText = "width:100%;height:100%;min-height:70vh;border:0";
    host.appendChild(frame);
}

/** Removes the shown PDF and frees its blob URL. */
export function clearPdf(hostElementId) {
    if (urls[hostElementId]) { URL.revokeObjectURL(urls[hostElementId]); delete urls[hostElementId]; }
    const host = document.getElementById(hostElementId);
    if (host) host.replaceChildren();
}
