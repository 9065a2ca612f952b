// Window helpers the POS.Shared components call through IJSRuntime.
(function () {
    "use strict";

    var lastError = null;
    var alertSound = "classic";
    var alertTimer = null;
    var audioContext = null;

    // Tone patterns per alert sound: [frequency Hz, duration ms] pairs; unknown names play "classic".
    var sounds = {
        classic: [[880, 180], [0, 90], [880, 180]],
        chime: [[660, 160], [880, 160], [1320, 260]],
        bell: [[1046, 420]],
        urgent: [[990, 120], [0, 60], [990, 120], [0, 60], [990, 120]]
    };

    var pageSizes = { Thermal58: "58mm auto", Thermal: "80mm auto", Thermal80: "80mm auto", A5: "A5", A4: "A4", report: "A4" };

    function escapeHtml(text) {
        return String(text == null ? "" : text).replace(/[&<>"]/g, function (c) {
            return { "&": "&amp;", "<": "&lt;", ">": "&gt;", "\"": "&quot;" }[c];
        });
    }

    function download(name, text, mime) {
        var blob = new Blob([text == null ? "" : text], { type: mime || "text/plain;charset=utf-8" });
        var url = URL.createObjectURL(blob);
        var link = document.createElement("a");
        link.href = url;
        link.download = name || "download.txt";
        link.style.display = "none";
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(function () { URL.revokeObjectURL(url); }, 1000);
    }

    function play(name) {
        var Context = window.AudioContext || window.webkitAudioContext;
        if (!Context) {
            throw new Error("Audio is not available in this browser.");
        }

        audioContext = audioContext || new Context();
        if (audioContext.state === "suspended") {
            audioContext.resume();
        }

        var at = audioContext.currentTime;
        (sounds[name] || sounds.classic).forEach(function (tone) {
            var seconds = tone[1] / 1000;
            if (tone[0] > 0) {
                var oscillator = audioContext.createOscillator();
                var gain = audioContext.createGain();
                oscillator.frequency.value = tone[0];
                gain.gain.value = 0.2;
                oscillator.connect(gain);
                gain.connect(audioContext.destination);
                oscillator.start(at);
                oscillator.stop(at + seconds);
            }
            at += seconds;
        });
    }

    window.posPrint = {
        // printHtml(title, html, paperProfile?, options?, dispatch?): prints through a hidden iframe; true when the print started.
        printHtml: function (title, html, paperProfile, options, dispatch) {
            lastError = null;
            try {
                var frame = document.createElement("iframe");
                frame.setAttribute("aria-hidden", "true");
                frame.style.cssText = "position:fixed;right:0;bottom:0;width:0;height:0;border:0;visibility:hidden";
                document.body.appendChild(frame);
                var size = pageSizes[paperProfile] || "auto";
                var doc = frame.contentWindow.document;
                doc.open();
                doc.write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + escapeHtml(title) + "</title>"
                    + "<style>@page{size:" + size + ";margin:6mm}body{font-family:Arial,sans-serif;margin:0}table{border-collapse:collapse;width:100%}th,td{padding:4px;text-align:left}</style>"
                    + "</head><body>" + (html || "") + "</body></html>");
                doc.close();
                frame.contentWindow.focus();
                frame.contentWindow.print();
                setTimeout(function () { frame.remove(); }, 60000);
                return true;
            } catch (error) {
                lastError = error && error.message ? error.message : String(error);
                return false;
            }
        },
        downloadText: download,
        copyText: function (text) {
            return navigator.clipboard.writeText(text == null ? "" : text);
        },
        getLastError: function () {
            return lastError;
        },
        playAlert: function (name) {
            play(name || alertSound);
        },
        setAlertSound: function (name) {
            alertSound = sounds[name] ? name : "classic";
        },
        startAlertLoop: function (name) {
            window.posPrint.stopAlertLoop();
            var sound = name || alertSound;
            play(sound);
            alertTimer = setInterval(function () { play(sound); }, 2500);
        },
        stopAlertLoop: function () {
            if (alertTimer !== null) {
                clearInterval(alertTimer);
                alertTimer = null;
            }
        }
    };

    window.posTime = {
        // formatUtc(iso, timeZone): the instant as "dd MMM yyyy, HH:mm <zone>" in the given IANA time zone (UTC when unknown).
        formatUtc: function (iso, timeZone) {
            var date = new Date(iso);
            var options = { day: "2-digit", month: "short", year: "numeric", hour: "2-digit", minute: "2-digit", hour12: false, timeZoneName: "short" };
            try {
                return date.toLocaleString("en-GB", Object.assign({ timeZone: timeZone || "UTC" }, options));
            } catch (error) {
                return date.toLocaleString("en-GB", Object.assign({ timeZone: "UTC" }, options));
            }
        }
    };

    window.posRouteLoader = {
        // show(title, message): a full-page loader until the next page replaces the document or 8 seconds pass.
        show: function (title, message) {
            var loader = document.getElementById("pos-route-loader");
            if (!loader) {
                loader = document.createElement("div");
                loader.id = "pos-route-loader";
                loader.className = "app-route-loader pos-route-loader-overlay";
                loader.setAttribute("role", "status");
                document.body.appendChild(loader);
            }

            loader.innerHTML = "<div class=\"app-route-loader-card\"><div class=\"hybrid-loader-copy\"><strong>" + escapeHtml(title)
                + "</strong><span>" + escapeHtml(message) + "</span></div></div>";
            clearTimeout(loader.hideTimer);
            loader.hideTimer = setTimeout(function () { loader.remove(); }, 8000);
        }
    };

    window.downloadTextFile = download;
})();
