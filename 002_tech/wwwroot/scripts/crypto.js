// Decryption of the invoice PDFs in the browser (imported by the invoices page, Page_T08_FakturyPrehled).
// The blob is AES-256-CBC with the 16-byte IV in front and PKCS#7 padding; the browser's own Web Crypto does the work.

function hexToBytes(hex) {
    const out = new Uint8Array(hex.length / 2);
    for (let i = 0; i < out.length; i++) out[i] = parseInt(hex.substr(i * 2, 2), 16);
    return out;
}

/** Decrypts IV+ciphertext with the lowercase hex key; returns the plain bytes as a Blob (read by .NET as a stream). */
export async function decryptAesCbcPkcs7ToBlob(bytes, keyHexLower) {
    const data = bytes instanceof Uint8Array ? bytes : new Uint8Array(bytes);
    const key = await crypto.subtle.importKey("raw", hexToBytes(keyHexLower), { name: "AES-CBC" }, false, ["decrypt"]);
    const plain = await crypto.subtle.decrypt({ name: "AES-CBC", iv: data.slice(0, 16) }, key, data.slice(16));
    return new Blob([plain]);
}
