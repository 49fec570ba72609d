namespace PelroNia.Client.Services.Interfaces
{
    /// <summary>
    /// Where the back button leads; BackService implements it.
    /// </summary>
    public interface IBackService
    {
        Task<string> BackOf(string page);

        void SetNavigationIntent(string page);

        string GetNavigationIntent();

        void ClearIntent();
    }
}
