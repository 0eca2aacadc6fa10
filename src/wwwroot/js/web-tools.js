// Helpers called from Blazor through JavascriptService.
(function () {
    // SameSiteMode as its number: -1 Unspecified, 0 None, 1 Lax, 2 Strict.
    var sameSiteNames = { '0': 'None', '1': 'Lax', '2': 'Strict' };

    function writeCookie(key, value, opts) {
        opts = opts || {};
        var cookie = encodeURIComponent(key) + '=' + encodeURIComponent(value) + '; path=' + (opts.path || '/');
        if (opts.maxAge !== undefined && opts.maxAge !== null && opts.maxAge !== 0) cookie += '; max-age=' + opts.maxAge;
        var sameSite = sameSiteNames[opts.sameSite];
        if (sameSite) cookie += '; samesite=' + sameSite + (sameSite === 'None' ? '; secure' : '');
        document.cookie = cookie;
    }

    var Cookies = {
        // Returns the cookie's value, or null when it is not set.
        getCookie: function (key) {
            var parts = document.cookie ? document.cookie.split('; ') : [];
            for (var i = 0; i < parts.length; i++) {
                var eq = parts[i].indexOf('=');
                var name = eq < 0 ? parts[i] : parts[i].substring(0, eq);
                if (decodeURIComponent(name) === key) return decodeURIComponent(eq < 0 ? '' : parts[i].substring(eq + 1));
            }
            return null;
        },
        // opts: { path, maxAge (seconds, 0 = session cookie), sameSite }.
        setCookie: function (key, value, opts) {
            writeCookie(key, value === null || value === undefined ? '' : value, opts);
        },
        // Expires the cookie on the given path (default "/").
        deleteCookie: function (key, opts) {
            var o = { path: opts && opts.path, maxAge: -1, sameSite: opts && opts.sameSite };
            writeCookie(key, '', o);
        }
    };

    window.webTools = {
        Cookies: Cookies,
        // Called after each front component render: runs queue entries that became ready and
        // raises "webtools:afterrender" on document with { componentName, moduleKey }.
        afterRender: function (componentName, moduleKey) {
            if (window.appInit) window.appInit.run();
            document.dispatchEvent(new CustomEvent('webtools:afterrender', {
                detail: { componentName: componentName, moduleKey: moduleKey }
            }));
        },
        // Opens url in the named window/tab, or navigates the current page without a target.
        redirectTo: function (url, target) {
            if (target && target !== '_self') window.open(url, target);
            else window.location.href = url;
        }
    };
})();
