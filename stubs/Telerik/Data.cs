// Stand-in for Telerik.WinControls.Data (Telerik UI for WinForms): the group and sort descriptors the grid
// groups its rows by.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.WinControls.Data
{
    public class SortDescriptor
    {
        public SortDescriptor(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    /// <summary>Groups rows by the fields of an expression such as "GroupID Asc" (fields separated by commas).</summary>
    public class GroupDescriptor
    {
        public GroupDescriptor()
        {
            GroupNames = new Collection<SortDescriptor>();
        }

        public GroupDescriptor(string expression, string format) : this()
        {
            Expression = expression;
            Format = format;
            foreach (string part in (expression ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                bool desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                GroupNames.Add(new SortDescriptor(words[0], desc ? ListSortDirection.Descending : ListSortDirection.Ascending));
            }
        }

        public string Expression { get; private set; }
        public string Format { get; set; }
        public Collection<SortDescriptor> GroupNames { get; private set; }
    }

    public class GroupDescriptorCollection : ObservableCollection<GroupDescriptor>
    {
    }
}
