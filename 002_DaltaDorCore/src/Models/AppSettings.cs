namespace DaltaDor.Core.Models
{
    /// <summary>
    /// The edition that runs: the lite edition has ads, purchases and locked games.
    /// </summary>
    public class AppSettings
    {
        public bool IsLite { get; set; } = true;
    }
}
