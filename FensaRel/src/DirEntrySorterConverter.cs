/*
 * Converts a list of directory entries into a sorted copy for display. It returns the list
 * unchanged when the list starts with a level-up entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using ObsaVex;

namespace FensaRel
{
    public class DirEntrySorterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Null passes through, and any other input that is not such a list throws
            // ArgumentException.
            if (value == null)
                return null;

            List<DirectoryEntry> entries = value as List<DirectoryEntry>;

            if (entries != null)
            {
                if (entries.Count > 0 && String.IsNullOrEmpty(entries[0].relativePath))
                {
                    // don't sort dirs because they will look out-of-order due to the "go one level up" entry
                    return entries;
                }

                // Sorting a copy leaves the bound source list in its original order. An empty list
                // yields a new empty list.
                List<DirectoryEntry> sortedEntries =
                    new List<DirectoryEntry>(entries);

                sortedEntries.Sort((x, y) => x.CompareTo(y));

                return sortedEntries;
            }

            throw new ArgumentException();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
