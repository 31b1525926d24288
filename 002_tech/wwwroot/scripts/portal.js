// The portal shell's own browser functions, called by name from the components (JS interop).
window.disableCtrlWheelZoom = function () {
    if (window.__ctrlWheelOff) return;
    window.__ctrlWheelOff = true;
    window.addEventListener('wheel', e => { if (e.ctrlKey) e.preventDefault(); }, { passive: false });
};

window.focusElementById = function (id) {
    const el = document.getElementById(id);
    if (!el) return;
    const input = el.matches('input,textarea,select') ? el : el.querySelector('input,textarea,select');
    (input || el).focus();
    if (input && input.select) input.select();
};

window.waitNextFrame = () => new Promise(r => requestAnimationFrame(() => requestAnimationFrame(r)));

window.waitIdle = timeout => new Promise(r => window.requestIdleCallback
    ? requestIdleCallback(() => r(), { timeout: timeout })
    : setTimeout(r, timeout));

window.mmSidebar = {
    enableEscToClose: function (dotNetRef) {
        const onKey = e => { if (e.key === 'Escape') dotNetRef.invokeMethodAsync('CloseMobileMenu'); };
        document.addEventListener('keydown', onKey);
        return { dispose: () => document.removeEventListener('keydown', onKey) };
    }
};
