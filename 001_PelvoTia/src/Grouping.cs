/*
 * An observable item collection that also carries a header value and short name.
 */
using System.Collections.ObjectModel;

namespace PelvoTia {
    public class Grouping<K, T> : ObservableCollection<T> {
        public K Header { get; set; }
        public string ShortName { get; set; }
    }
}
