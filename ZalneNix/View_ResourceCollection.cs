/*
 * An observable list of View_Resource that notifies bound views when items are added, removed or
 * replaced.
 */
using System.Collections.ObjectModel;

namespace ZalneNix
{
    public class View_ResourceCollection : ObservableCollection<View_Resource>
    {
    }
}
