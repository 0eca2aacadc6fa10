// Runs the page's load queue. FrontHtmlService.GetInitialScript() writes the inline `app`
// object in the head; components and pages add entries with app.load(id, callback, dependency).
// An entry runs once the DOM is ready and, when it names a dependency, after the entry with
// that id has run.
(function () {
    var app = window.app = window.app || { queue: [], tagCreated: false };
    var ready = false;

    function isProcessed(id) {
        for (var i = 0; i < app.queue.length; i++) {
            if (app.queue[i].id === id && app.queue[i].processed) return true;
        }
        return false;
    }

    // Runs every waiting entry whose dependency is met, repeating while entries keep running,
    // so a chain of dependencies completes in one call.
    function run() {
        if (!ready) return;
        var ran = true;
        while (ran) {
            ran = false;
            for (var i = 0; i < app.queue.length; i++) {
                var item = app.queue[i];
                if (item.processed || (item.dependency && !isProcessed(item.dependency))) continue;
                item.processed = true;
                ran = true;
                try {
                    if (typeof item.callback === 'function') item.callback();
                }
                catch (e) {
                    console.error('app.load "' + item.id + '" failed', e);
                }
            }
        }
    }

    // Marks every entry as not yet run and runs the queue again, for example after the page
    // content was replaced.
    function resetAndRun() {
        for (var i = 0; i < app.queue.length; i++) app.queue[i].processed = false;
        run();
    }

    app.load = function (id, callback, dependency) {
        app.queue.push({ id: id, callback: callback, dependency: dependency, processed: false });
        run();
    };

    window.appInit = { run: run, resetAndRun: resetAndRun };

    function start() {
        ready = true;
        run();
    }
    if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', start);
    else start();
})();
