using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Normal SearchBar with fixed size.
    /// </summary>
    public class SimpleSearchBar: SearchBar
    {
        public SimpleSearchBar()
        {
        }
    }
}
