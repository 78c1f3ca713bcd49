using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Normal SearchBar with fixed size.
    /// </summary>
    public class SimpleSearchBar: SearchBar
    {
        /// <summary>
        /// Raised when the user confirms the search text.
        /// </summary>
        public event System.EventHandler SearchCompleted;

        public SimpleSearchBar()
        {
            SearchButtonPressed += (s, e) => SearchCompleted?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
