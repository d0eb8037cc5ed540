// Added to every report page before it loads: gives the page the report's content state from the
// host (window.getContentState) and sends every link to a new window so that the host opens it in the browser.
window.getContentState = function () {
    return chrome.webview.hostObjects.Bridge.GetContentState().then(function (json) {
        return JSON.parse(json);
    });
};
document.addEventListener('DOMContentLoaded', function () {
    document.addEventListener('click', function (e) {
        var a = e.target.closest ? e.target.closest('a[href]') : null;
        if (a && /^https?:/i.test(a.href)) {
            e.preventDefault();
            window.open(a.href, '_blank');
        }
    });
});
