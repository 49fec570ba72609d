// Stand-in for the BrowserInterop package's script: one navigator.geolocation request.
// Resolves { coords: { latitude, longitude } }, or null when the position is refused or unavailable.
export function getCurrentPosition(options) {
    return new Promise(resolve => {
        if (!navigator.geolocation) {
            resolve(null);
            return;
        }
        navigator.geolocation.getCurrentPosition(
            position => resolve({ coords: { latitude: position.coords.latitude, longitude: position.coords.longitude } }),
            () => resolve(null),
            options);
    });
}
