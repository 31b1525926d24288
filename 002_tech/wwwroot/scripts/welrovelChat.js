// State store of the chat page: keeps the chat's JSON in the browser's localStorage.
export function getItem(key) { return localStorage.getItem(key); }
export function setItem(key, value) { localStorage.setItem(key, value); }
export function removeItem(key) { localStorage.removeItem(key); }
