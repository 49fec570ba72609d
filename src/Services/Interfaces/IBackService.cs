namespace PelroNia.Client.Services.Interfaces
{
    /// <summary>
    /// Where the back button leads; BackService implements it.
    /// </summary>
    public interface IBackService
    {
        Task<string> BackOf(string page);

        void SetNavingationIntent(string page);

        string GetNavingationIntent();

        void ClearIntent();
    }
}
