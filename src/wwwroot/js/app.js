// The functions the app calls through IJSRuntime, and the online/offline watch behind the
// offline banner.

// Connection: the page that called Initialize last hears online/offline changes through its
// [JSInvokable("Connection.StatusChanged")] method.
window.Connection = {
    dotNetRef: null,

    notify: function () {
        if (window.Connection.dotNetRef) {
            window.Connection.dotNetRef.invokeMethodAsync('Connection.StatusChanged', navigator.onLine);
        }
    },

    Initialize: function (dotNetRef) {
        window.Connection.Dispose();
        window.Connection.dotNetRef = dotNetRef;
        window.addEventListener('online', window.Connection.notify);
        window.addEventListener('offline', window.Connection.notify);
        // A page opened while offline shows the banner at once.
        if (!navigator.onLine) {
            window.Connection.notify();
        }
    },

    Dispose: function () {
        window.removeEventListener('online', window.Connection.notify);
        window.removeEventListener('offline', window.Connection.notify);
        window.Connection.dotNetRef = null;
    }
};

// Back through the browser history (pages BackService has no rule for).
window.goBack = function () {
    window.history.back();
};

window.isiOS = function () {
    return /iPad|iPhone|iPod/.test(navigator.userAgent) ||
        (navigator.platform === 'MacIntel' && navigator.maxTouchPoints > 1);
};

window.GetUserAgent = function () {
    return navigator.userAgent;
};

// The system share sheet where there is one, otherwise a box with the address to copy.
window.Share = async function (url, text) {
    if (navigator.share) {
        try {
            await navigator.share({ title: document.title, text: text, url: url });
        } catch (e) {
            // Closed without sharing.
        }
    } else {
        window.prompt(text, url);
    }
    return null;
};

// Home's playing highlights: 1 when every playing video has stopped (redraw both slots), the
// highlight id (the video's id) when one has stopped, 0 when they are all still playing.
window.MustRefreshVideos = function () {
    var videos = Array.from(document.querySelectorAll('video.PGHighLightVideo, video.PGHighLightVideoDouble'));
    var stopped = videos.filter(function (v) { return v.ended || v.paused; });
    if (stopped.length === 0) {
        return 0;
    }
    if (stopped.length === videos.length && videos.length > 1) {
        return 1;
    }
    var id = parseInt(stopped[0].id, 10);
    return isNaN(id) ? 1 : id;
};

// Wristband's reader: puts the keyboard in the code field. It throws while the reader is not on
// the page yet, and the page tries again.
window.ManageFocus = function () {
    var input = document.querySelector('.barcode-reader input');
    if (!input) {
        throw new Error('Barcode reader not ready');
    }
    input.focus();
    return 'ok';
};
