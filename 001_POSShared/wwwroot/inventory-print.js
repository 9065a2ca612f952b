// posPrint.downloadText and posPrint.printHtml for the inventory exports, defined only where no other script has.
window.posPrint = window.posPrint || {};

window.posPrint.downloadText = window.posPrint.downloadText || function (fileName, text, mime) {
    const url = URL.createObjectURL(new Blob([text], { type: mime || "text/plain;charset=utf-8" }));
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    setTimeout(() => URL.revokeObjectURL(url), 1000);
};

window.posPrint.printHtml = window.posPrint.printHtml || function (title, html) {
    const frame = document.createElement("iframe");
    frame.style.position = "fixed";
    frame.style.width = "0";
    frame.style.height = "0";
    frame.style.border = "0";
    document.body.appendChild(frame);
    const doc = frame.contentWindow.document;
    doc.open();
    doc.write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + (title || "") + "</title>"
        + "<style>body{font-family:sans-serif;font-size:12px}table{width:100%;border-collapse:collapse}th,td{border:1px solid #ccc;padding:4px;text-align:left}"
        + ".grid{display:flex;flex-wrap:wrap;gap:8px}.box{border:1px solid #ccc;padding:6px}.box span{display:block;color:#555}</style></head><body>"
        + html + "</body></html>");
    doc.close();
    setTimeout(() => {
        frame.contentWindow.focus();
        frame.contentWindow.print();
        setTimeout(() => frame.remove(), 1000);
    }, 100);
    return true;
};
