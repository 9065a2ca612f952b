// Keeps one pending request per scope key in localStorage, so a request interrupted by a lost
// connection or a reload can be retried with the same id. Used by InvoicesApiClient,
// InventoryApiClient and JobsheetsApiClient.
const prefix = "pos.recovery:";

export function read(key) {
    const text = localStorage.getItem(prefix + key);
    if (!text) {
        return null;
    }
    try {
        return JSON.parse(text);
    } catch {
        localStorage.removeItem(prefix + key);
        return null;
    }
}

export function save(key, value) {
    localStorage.setItem(prefix + key, JSON.stringify(value));
}

// With an id, removes the stored request only when it is that request (a newer one stays).
export function remove(key, id) {
    if (id !== undefined && id !== null) {
        const current = read(key);
        if (current && String(current.id ?? current.Id).toLowerCase() !== String(id).toLowerCase()) {
            return;
        }
    }
    localStorage.removeItem(prefix + key);
}
