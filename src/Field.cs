/*
 * Plain data holders for editable fields: a text value, a file path with type filters, and a list
 * of choices with a selected index.
 */
using System.Collections.Generic;

namespace Circuit
{
    public class TextField
    {
        public string Text { get; set; }
        public bool IsMultiline { get; set; }

        public TextField(string txt)
        {
            Text = txt;
            IsMultiline = false;
        }
    }

    public class FilePicker
    {
        public string FilePath { get; set; }
        public List<string> FileTypeFilter { get; private set; }
        public bool Refresh { get; set; }

        public FilePicker(string filePath, params string[] filters)
        {
            FilePath = filePath;
            // Copies the filters into its own list.
            FileTypeFilter = new List<string>(filters);
        }
    }

    public class Choice
    {
        readonly List<string> _items = new List<string> ();
        
        public IList<string> Items {
            get {
                return _items;
            }
        }

        public bool CanAdd { get; set; }

        public string SelectedItem {
            get {
                // An index out of range yields "" instead of throwing; assigning an item not in
                // the list sets the index to -1, so it then reads "" too.
                return (0 <= SelectedIndex && SelectedIndex < _items.Count) ? _items [SelectedIndex] : "";
            }
            set {
                SelectedIndex = _items.IndexOf (value);
            }
        }

        public int SelectedIndex { get; set; }

        public void Add (string item)
        {
            _items.Add (item);        
        }

        public void AddRange (IEnumerable<string> items)
        {
            _items.AddRange (items);
        }

        public void Sort ()
        {
            // Sorting leaves SelectedIndex unchanged, so the selection then refers to whatever
            // item moved to that position.
            _items.Sort ();
        }

        public Choice ()
        {
        }

        public Choice (params string[] items)
        {
            _items.AddRange (items);        
        }
    }
}
