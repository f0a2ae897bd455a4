/*
 * Extensions that select and read ComboBox items by their Type value when the items come from an
 * ObservableCollection of ListType.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Dorleno
{
    public static class ListExtension
    {
        public static void SetIndex(this ComboBox cb, string Type)
        {
            if (cb.ItemsSource is ObservableCollection<ListType> list)
            {

                // Selects the first item whose Type matches exactly; with no match, or a different
                // source, the selection is left as it was.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Type == Type)
                    {
                        cb.SelectedIndex = i;
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Throws DorlenoException unless the source is an ObservableCollection of ListType; with
        /// nothing selected, SelectedIndex is -1 and the indexer throws.
        /// </summary>
        public static string GetItemType(this ComboBox cb)
        {
            string Type = "";

            if (cb.ItemsSource is ObservableCollection<ListType> list)
            {
                Type = list[cb.SelectedIndex].Type;
            }
            else
                throw new DorlenoException("Invalid Type !");

            return Type;
        }
    }
}
