// Photo preparation for CustomOrderPhotoPicker: reads the chosen files, scales each one down and
// re-encodes it as JPEG of at most 1 MB, and hands the bytes to .NET in base64 chunks.
const prepared = new WeakMap();
const accepted = ["image/jpeg", "image/png", "image/webp"];
const maxBytes = 1048576;
const chunkSize = 12288;

function loadImage(file) {
    return new Promise((resolve, reject) => {
        const url = URL.createObjectURL(file);
        const image = new Image();
        image.onload = () => { URL.revokeObjectURL(url); resolve(image); };
        image.onerror = () => { URL.revokeObjectURL(url); reject(new Error("unreadable image")); };
        image.src = url;
    });
}

function toJpeg(canvas, quality) {
    return new Promise(resolve => canvas.toBlob(resolve, "image/jpeg", quality));
}

async function compress(file) {
    const image = await loadImage(file);
    let edge = 1600;
    for (;;) {
        const scale = Math.min(1, edge / Math.max(image.naturalWidth, image.naturalHeight));
        const canvas = document.createElement("canvas");
        canvas.width = Math.max(1, Math.round(image.naturalWidth * scale));
        canvas.height = Math.max(1, Math.round(image.naturalHeight * scale));
        const context = canvas.getContext("2d");
        context.fillStyle = "#fff";
        context.fillRect(0, 0, canvas.width, canvas.height);
        context.drawImage(image, 0, 0, canvas.width, canvas.height);
        for (const quality of [0.85, 0.75, 0.65, 0.55]) {
            const blob = await toJpeg(canvas, quality);
            if (blob && blob.size <= maxBytes) {
                return new Uint8Array(await blob.arrayBuffer());
            }
        }
        if (edge <= 400) {
            throw new Error("photo too large after compression");
        }
        edge = Math.round(edge * 0.7);
    }
}

export async function prepare(input, maxCount, maxMb) {
    const results = [];
    const errors = [];
    const files = Array.from(input?.files ?? []);
    const photos = [];
    if (files.length > maxCount) {
        errors.push(maxCount > 0 ? `Only ${maxCount} more photo(s) can be added.` : "The photo limit has been reached.");
    }
    for (const file of files.slice(0, Math.max(0, maxCount))) {
        if (!accepted.includes(file.type)) {
            errors.push(`${file.name} is not a JPG, PNG or WebP photo.`);
            continue;
        }
        if (file.size > maxMb * 1024 * 1024) {
            errors.push(`${file.name} is larger than ${maxMb} MB.`);
            continue;
        }
        try {
            const bytes = await compress(file);
            photos.push(bytes);
            const name = file.name.replace(/\.[^.]+$/, "") + ".jpg";
            results.push({ name, size: bytes.length, index: photos.length - 1 });
        } catch {
            errors.push(`${file.name} could not be read.`);
        }
    }
    prepared.set(input, photos);
    return { results, errors };
}

export function getChunk(input, index, offset) {
    const bytes = prepared.get(input)?.[index];
    if (!bytes) {
        return "";
    }
    const part = bytes.subarray(offset, Math.min(bytes.length, offset + chunkSize));
    let text = "";
    for (let i = 0; i < part.length; i++) {
        text += String.fromCharCode(part[i]);
    }
    return btoa(text);
}

export function release(input) {
    prepared.delete(input);
    if (input) {
        input.value = "";
    }
}
