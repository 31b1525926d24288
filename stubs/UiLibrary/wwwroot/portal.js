// Stand-in script for the outside UI library's media query (Syncfusion.Blazor.SfMediaQuery): reports the
// breakpoint of the window width ("Small" up to 767px, "Medium" up to 1023px, else "Large") and tells the
// component when the window crosses one.
window.sfPortal = window.sfPortal || {};
window.sfPortal.mediaQuery = (function () {
    var listeners = {}, next = 1;
    function current() {
        var w = window.innerWidth;
        return w < 768 ? "Small" : w < 1024 ? "Medium" : "Large";
    }
    return {
        current: current,
        listen: function (dotNetRef) {
            var id = next++, last = current();
            listeners[id] = function () {
                var bp = current();
                if (bp === last) return;
                last = bp;
                dotNetRef.invokeMethodAsync("BreakpointChangedAsync", bp).catch(function () { });
            };
            window.addEventListener("resize", listeners[id]);
            return id;
        },
        stop: function (id) {
            window.removeEventListener("resize", listeners[id]);
            delete listeners[id];
        }
    };
})();
