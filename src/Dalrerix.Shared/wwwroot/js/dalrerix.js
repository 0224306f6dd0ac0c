// Dalrerix: Browser-Helfer für Dateien speichern, Plattform erkennen und Hell/Dunkel.
window.dalrerix = {
    // BrowserFileSaveService: die Datei kommt als DotNetStreamReference.
    async downloadFile(fileName, contentType, streamReference) {
        const blob = new Blob([await streamReference.arrayBuffer()], { type: contentType });
        const url = URL.createObjectURL(blob);
        const link = document.createElement("a");
        link.href = url;
        link.download = fileName;
        document.body.appendChild(link);
        link.click();
        link.remove();
        URL.revokeObjectURL(url);
    },

    // Über-Dialog: woran die App das Gerät für den passenden Download erkennt.
    clientPlatform: () => ({
        platform: navigator.userAgentData?.platform ?? navigator.platform ?? "",
        userAgent: navigator.userAgent
    })
};

// ThemeService: Modus "light", "dark" oder "system", je Gerät im localStorage gehalten.
window.dalrerixTheme = (() => {
    const key = "dalrerix.theme";
    const system = window.matchMedia("(prefers-color-scheme: dark)");

    function state() {
        const stored = localStorage.getItem(key);
        const mode = stored === "light" || stored === "dark" ? stored : "system";
        const isDark = mode === "dark" || (mode === "system" && system.matches);
        document.documentElement.classList.toggle("dark", isDark);
        return { mode, isDark };
    }

    state();
    return {
        state,
        set(mode) {
            if (mode === "light" || mode === "dark") localStorage.setItem(key, mode);
            else localStorage.removeItem(key);
            return state();
        },
        watch(dotNet) {
            system.addEventListener("change", event => {
                state();
                dotNet.invokeMethodAsync("OnSystemThemeChanged", event.matches);
            });
        }
    };
})();
