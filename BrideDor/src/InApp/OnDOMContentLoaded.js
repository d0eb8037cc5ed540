// Runs in an in-app message page once its DOM is loaded: keeps the page hidden until the host has
// measured it, lets the host's background show through, and sends every link to a new window so
// that the host opens it in the browser.
(function () {
    document.documentElement.style.visibility = 'hidden';
    document.documentElement.style.background = 'transparent';
    document.body.style.background = 'transparent';
    document.body.style.margin = '0';
    document.body.style.overflow = 'hidden';
    var links = document.getElementsByTagName('a');
    for (var i = 0; i < links.length; i++) {
        links[i].setAttribute('target', '_blank');
    }
})();
