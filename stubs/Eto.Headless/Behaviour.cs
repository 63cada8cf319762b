// Stand-in for an Eto platform (headless, no window is drawn): the short table of named
// behaviours that plain stored properties cannot give — the Application loop, sizes, visual
// children (so Load recurses and DynamicLayout builds), focus, list and grid selection (a
// grid's following its items), GetCellAt, GetDragInfo, cell editing, DocumentControl and
// TabControl pages, radio groups and text buffers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Headless
{
    static class Behaviour
    {
        internal static void Attached(State s)
        {
            if (s.Is<Application.IHandler>()) Loop.Attach(s);
        }

        internal static bool Try(State s, MethodInfo m, object[] a, out object r)
        {
            if (m.DeclaringType == typeof(Application.IHandler)) return App(m.Name, a, out r);
            return Controls.Try(s, m, a, out r) || Windows.Try(s, m, a, out r) || Drawing.Try(s, m, a, out r);
        }

        static bool App(string name, object[] a, out object r)
        {
            r = null;
            switch (name)
            {
                case "Run": Loop.Run(); return true;
                case "Quit": Loop.Quit(); return true;
                case "Invoke": Loop.Send((Action)a[0]); return true;
                case "AsyncInvoke": Loop.Post((Action)a[0]); return true;
                case "RunIteration": Loop.RunIteration(); return true;
                case "get_CommonModifier": r = Keys.Control; return true;
                case "get_AlternateModifier": r = Keys.Alt; return true;
            }
            return false;
        }

        /// <summary>After a stored value changed; true when the change events were raised here.</summary>
        internal static bool AfterSet(State s, string name, object old, object value)
        {
            switch (name)
            {
                case "Size": // real platforms report sizes once a control is on a shown window
                    // A real platform raises SizeChanged from its own layout. This stub raises it
                    // only when Size is set on a control that is already loaded.
                    if ((s.Widget as Control)?.Loaded == true) s.Raise("OnSizeChanged", EventArgs.Empty);
                    return true;
                case "Visible":
                    if (value is true && s.Widget is Control c && c.Loaded) Controls.RaiseShown(c);
                    return true;
                case "Checked" when value is true && s.Values.TryGetValue("_group", out var g):
                    foreach (var other in (List<State>)g)
                        if (other != s) other.Set("Checked", false, typeof(bool));
                    return false;
                case "SelectedIndex" when s.Is<ComboBox.IHandler>():
                    s.Raise("OnSelectedIndexChanged", EventArgs.Empty);
                    var items = Controls.Items(s);
                    var index = (int)value;
                    if (index >= 0 && index < items.Count) s.Set("Text", Controls.ItemText(s, items[index]), typeof(string));
                    return true;
                case "Text" when s.Is<ComboBox.IHandler>():
                    s.Raise("OnTextChanged", EventArgs.Empty);
                    var list = Controls.Items(s);
                    var current = s.Get<int>("SelectedIndex");
                    if (current < 0 || current >= list.Count || Controls.ItemText(s, list[current]) != (string)value)
                        s.Set("SelectedIndex", list.FindIndex(x => Controls.ItemText(s, x) == (string)value), typeof(int));
                    return true;
                case "SelectedItem" when s.Is<TreeGridView.IHandler>():
                    s.Raise("OnSelectedItemChanged", EventArgs.Empty);
                    s.Raise("OnSelectionChanged", EventArgs.Empty);
                    return true;
            }
            return false;
        }
    }

    static class Controls
    {
        static State focused;

        internal static bool Try(State s, MethodInfo m, object[] a, out object r)
        {
            r = null;
            var d = m.DeclaringType;
            switch (m.Name)
            {
                // sizes: Width, Height and ClientSize are views of Size
                case "get_Width" when d == typeof(Control.IHandler): r = s.Get<Size>("Size").Width; return true;
                case "get_Height" when d == typeof(Control.IHandler): r = s.Get<Size>("Size").Height; return true;
                case "set_Width" when d == typeof(Control.IHandler): s.Set("Size", new Size((int)a[0], s.Get<Size>("Size").Height)); return true;
                case "set_Height" when d == typeof(Control.IHandler): s.Set("Size", new Size(s.Get<Size>("Size").Width, (int)a[0])); return true;
                case "get_ClientSize": r = s.Get<Size>("Size"); return true;
                case "set_ClientSize": s.Set("Size", a[0]); return true;
                case "get_Bounds" when s.Is<Window.IHandler>():
                // Here RestoreBounds is simply the current location and size. A real window that
                // is maximized or minimized reports its normal-state bounds instead.
                case "get_RestoreBounds": r = new Rectangle(s.Get<Point>("Location"), s.Get<Size>("Size")); return true;
                case "set_Bounds" when s.Is<Window.IHandler>():
                    s.Set("Location", ((Rectangle)a[0]).Location);
                    s.Set("Size", ((Rectangle)a[0]).Size);
                    return true;
                // Every window reports the primary screen here, whichever screen a real window
                // would be on.
                case "get_Screen" when s.Is<Window.IHandler>(): r = Screen.PrimaryScreen; return true;
                case "get_VisualControls": r = VisualControls(s).ToList(); return true;
                case "Focus" when d == typeof(Control.IHandler): Focus(s); return true;

                // layouts and pages keep their children here
                case "Add" when d == typeof(Layout.IPositionalLayoutHandler):
                case "Move" when d == typeof(Layout.IPositionalLayoutHandler):
                case "Remove" when d == typeof(Layout.IPositionalLayoutHandler):
                    var cells = (Dictionary<Point, Control>)(s.Values.TryGetValue("_cells", out var c) ? c : s.Values["_cells"] = new Dictionary<Point, Control>());
                    foreach (var old in cells.Where(x => x.Value == a[0] && a[0] != null).ToList()) cells.Remove(old.Key);
                    if (m.Name != "Remove") cells[new Point((int)a[1], (int)a[2])] = (Control)a[0];
                    return true;
                case "InsertPage":
                case "InsertTab": InsertPage(s, (int)a[0], (Control)a[1]); return true;
                case "RemovePage":
                case "RemoveTab": RemovePage(s, (int)a[0]); return true;
                case "ClearTabs": List(s, "_pages").Clear(); s.Set("SelectedIndex", -1, typeof(int)); return true;
                case "GetPage": r = List(s, "_pages")[(int)a[0]]; return true;
                case "GetPageCount": r = List(s, "_pages").Count; return true;

                // lists and grids
                case "set_DataStore":
                    s.Values["DataStore"] = a[0];
                    if (s.Is<ListControl.IHandler>()) s.Set("SelectedIndex", -1, typeof(int));
                    else if (s.Is<TreeGridView.IHandler>()) s.Set("SelectedItem", null, typeof(ITreeGridItem));
                    else
                    {
                        SetRows(s, new int[0]);
                        Watch(s, a[0] as INotifyCollectionChanged);
                    }
                    return true;
                case "get_SelectedRows": r = Rows(s).ToArray(); return true;
                case "set_SelectedRows": SetRows(s, (IEnumerable<int>)a[0] ?? new int[0]); return true;
                case "SelectRow": SetRows(s, s.Get<bool>("AllowMultipleSelection") ? Rows(s).Concat(new[] { (int)a[0] }) : new[] { (int)a[0] }); return true;
                case "UnselectRow": SetRows(s, Rows(s).Where(x => x != (int)a[0])); return true;
                case "SelectAll" when s.Is<Grid.IHandler>(): SetRows(s, Enumerable.Range(0, Items(s).Count)); return true;
                case "UnselectAll": SetRows(s, new int[0]); return true;
                case "get_SelectedItems" when s.Is<TreeGridView.IHandler>():
                    var selected = s.Get<ITreeGridItem>("SelectedItem");
                    r = selected == null ? new object[0] : new object[] { selected };
                    return true;
                case "get_SelectedItems":
                    var items = Items(s);
                    r = Rows(s).Where(i => i < items.Count).Select(i => items[i]).ToList();
                    return true;
                case "GetCellAt": r = CellAt(s, (PointF)a[0]); return true;
                case "GetDragInfo": r = DragInfo(s, (DragEventArgs)a[0]); return true;
                case "BeginEdit": // the driver writes the item as the user would, then calls CommitEdit
                    var edit = new GridViewCellEventArgs(((Grid)s.Widget).Columns[(int)a[1]], (int)a[0], (int)a[1], Items(s)[(int)a[0]]);
                    s.Values["_edit"] = edit;
                    s.Values["IsEditing"] = true;
                    s.Raise("OnCellEditing", edit);
                    return true;
                case "CommitEdit":
                case "CancelEdit":
                    r = true;
                    if (!s.Get<bool>("IsEditing")) return true;
                    s.Values["IsEditing"] = false;
                    if (m.Name == "CommitEdit") s.Raise("OnCellEdited", (GridViewCellEventArgs)s.Values["_edit"]);
                    return true;
                case "set_Value" when s.Is<NumericStepper.IHandler>():
                    s.Set("Value", Math.Max(s.Get<double>("MinValue"), Math.Min(s.Get<double>("MaxValue"), (double)a[0])), typeof(double));
                    return true;
                case "Create" when s.Is<RadioButton.IHandler>() || s.Is<RadioMenuItem.IHandler>():
                    var group = a[0] == null ? new List<State>() : (List<State>)Handler.Of(a[0]).Values["_group"];
                    group.Add(s);
                    s.Values["_group"] = group;
                    return true;

                // text
                case "Append": s.Set("Text", s.Get<string>("Text") + a[0], typeof(string)); return true;
                case "get_TextLength": r = s.Get<string>("Text").Length; return true;
                case "SelectAll": s.Values["SelectedText"] = s.Get<string>("Text"); return true;
                case "get_Buffer":
                    r = s.Values.TryGetValue("_buffer", out var b) ? b : s.Values["_buffer"] = Handler.Create(typeof(ITextBuffer), s);
                    return true;
                case "Clear" when d == typeof(ITextBuffer): s.Set("Text", "", typeof(string)); return true;
                case "Insert" when d == typeof(ITextBuffer): s.Set("Text", s.Get<string>("Text").Insert((int)a[0], (string)a[1]), typeof(string)); return true;
                case "Delete" when d == typeof(ITextBuffer):
                    var range = (Range<int>)a[0];
                    s.Set("Text", s.Get<string>("Text").Remove(range.Start, range.Length()), typeof(string));
                    return true;
            }
            return false;
        }

        static List<Control> List(State s, string key) =>
            (List<Control>)(s.Values.TryGetValue(key, out var list) ? list : s.Values[key] = new List<Control>());

        /// <summary>Children in the visual tree: Content, splitter panels, layout cells and pages.</summary>
        static IEnumerable<Control> VisualControls(State s)
        {
            foreach (var key in new[] { "Content", "Panel1", "Panel2" })
                if (s.Values.TryGetValue(key, out var c) && c is Control control) yield return control;
            if (s.Values.TryGetValue("_cells", out var cells))
                foreach (var control in ((Dictionary<Point, Control>)cells).Values.Where(x => x != null)) yield return control;
            if (s.Values.TryGetValue("_pages", out var pages))
                foreach (var control in (List<Control>)pages) yield return control;
        }

        /// <summary>Raises Shown on a control and its visible children, as a window appearing does.</summary>
        internal static void RaiseShown(Control c)
        {
            if (!c.Visible) return;
            Handler.Of(c)?.Raise("OnShown", EventArgs.Empty);
            foreach (var child in c.VisualControls.ToList()) RaiseShown(child);
        }

        static void Focus(State s)
        {
            if (focused == s) return;
            var old = focused;
            focused = s;
            if (old != null) { old.Values["HasFocus"] = false; old.Raise("OnLostFocus", EventArgs.Empty); }
            s.Values["HasFocus"] = true;
            s.Raise("OnGotFocus", EventArgs.Empty);
        }

        /// <summary>The first page added is selected; removing the selected page selects its neighbour.</summary>
        static void InsertPage(State s, int index, Control page)
        {
            List(s, "_pages").Insert(index, page);
            var selected = s.Get<int>("SelectedIndex");
            if (selected < 0) s.Set("SelectedIndex", 0, typeof(int));
            else if (index <= selected) s.Values["SelectedIndex"] = selected + 1;
        }

        static void RemovePage(State s, int index)
        {
            var pages = List(s, "_pages");
            pages.RemoveAt(index);
            var selected = s.Get<int>("SelectedIndex");
            if (index < selected) s.Values["SelectedIndex"] = selected - 1;
            else if (index == selected)
            {
                s.Values["SelectedIndex"] = int.MinValue; // so the change is always raised
                s.Set("SelectedIndex", Math.Min(index, pages.Count - 1), typeof(int));
            }
        }

        /// <summary>The rows of a grid's DataStore; for a tree, the visible (expanded) items in order.</summary>
        internal static List<object> Items(State s)
        {
            var list = new List<object>();
            s.Values.TryGetValue("DataStore", out var store);
            if (store is ITreeGridStore<ITreeGridItem> tree) AddVisible(tree, list);
            else if (store is IEnumerable items) list.AddRange(items.Cast<object>());
            return list;
        }

        static void AddVisible(ITreeGridStore<ITreeGridItem> store, List<object> list)
        {
            for (int i = 0; i < store.Count; i++)
            {
                list.Add(store[i]);
                if (store[i].Expanded && store[i] is ITreeGridStore<ITreeGridItem> children) AddVisible(children, list);
            }
        }

        internal static string ItemText(State s, object item)
        {
            var binding = s.Get<IIndirectBinding<string>>("ItemTextBinding");
            return binding != null ? binding.GetValue(item) : (item as IListItem)?.Text ?? item?.ToString();
        }

        static List<int> Rows(State s)
        {
            if (s.Is<TreeGridView.IHandler>()) // a tree's selection is its SelectedItem, a row of the visible items
                return new[] { Items(s).IndexOf(s.Get<ITreeGridItem>("SelectedItem")) }.Where(i => i >= 0).ToList();
            return (List<int>)(s.Values.TryGetValue("_rows", out var r) ? r : s.Values["_rows"] = new List<int>());
        }

        static void SetRows(State s, IEnumerable<int> rows)
        {
            if (s.Is<TreeGridView.IHandler>())
            {
                var items = Items(s);
                var item = rows.Where(i => i >= 0 && i < items.Count).Select(i => items[i]).FirstOrDefault();
                if (item != s.Get<ITreeGridItem>("SelectedItem")) s.Set("SelectedItem", item, typeof(ITreeGridItem));
                return;
            }
            var next = rows.Distinct().ToList();
            var list = Rows(s);
            if (list.SequenceEqual(next)) return;
            list.Clear();
            list.AddRange(next);
            s.Raise("OnSelectionChanged", EventArgs.Empty);
        }

        /// <summary>Follows the changes of the grid's store, and of no store set before it.</summary>
        static void Watch(State s, INotifyCollectionChanged store)
        {
            if (!s.Values.TryGetValue("_onChanged", out var h)) s.Values["_onChanged"] = h = (NotifyCollectionChangedEventHandler)((o, e) => StoreChanged(s, e));
            if (s.Values.TryGetValue("_watched", out var old) && old != null) ((INotifyCollectionChanged)old).CollectionChanged -= (NotifyCollectionChangedEventHandler)h;
            s.Values["_watched"] = store;
            if (store != null) store.CollectionChanged += (NotifyCollectionChangedEventHandler)h;
        }

        /// <summary>A grid's selection follows its items: a reset clears it, removed rows leave it, the rest move with their items.</summary>
        static void StoreChanged(State s, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset) { SetRows(s, new int[0]); return; }
            var rows = Rows(s).AsEnumerable();
            if (e.OldItems != null)
                rows = rows.Where(r => r < e.OldStartingIndex || r >= e.OldStartingIndex + e.OldItems.Count)
                    .Select(r => r > e.OldStartingIndex ? r - e.OldItems.Count : r);
            if (e.NewItems != null) rows = rows.Select(r => r >= e.NewStartingIndex ? r + e.NewItems.Count : r);
            SetRows(s, rows.ToList());
        }

        /// <summary>
        /// Row i spans y from i*RowHeight (20 when unset) to the next; columns sit left to right by
        /// Width (100 when unset). Outside the rows the cell has no item and row -1.
        /// </summary>
        static object RowAt(State s, PointF p, out int row)
        {
            var items = Items(s);
            // A real grid hit-tests the rows it has drawn. Here y is measured from the top of the
            // first row, with no column header or scroll offset taken into account.
            var height = s.Get<int>("RowHeight") > 0 ? s.Get<int>("RowHeight") : 20;
            row = p.Y < 0 ? -1 : (int)(p.Y / height);
            var item = row >= 0 && row < items.Count ? items[row] : null;
            if (item == null) row = -1;
            return item;
        }

        /// <summary>A drop in the top or bottom quarter of a row goes before or after it, else over it.</summary>
        static object DragInfo(State s, DragEventArgs e)
        {
            var item = RowAt(s, e.Location, out var row);
            var height = s.Get<int>("RowHeight") > 0 ? s.Get<int>("RowHeight") : 20;
            var part = e.Location.Y % height / height;
            var position = item == null || part >= 0.25 && part <= 0.75 ? GridDragPosition.Over
                : part < 0.25 ? GridDragPosition.Before : GridDragPosition.After;
            if (!(s.Widget is TreeGridView tree)) return new GridViewDragInfo((GridView)s.Widget, item, row, position);
            var parent = (item as ITreeGridItem)?.Parent;
            var siblings = parent as ITreeGridStore<ITreeGridItem> ?? (ITreeGridStore<ITreeGridItem>)tree.DataStore;
            int? index = null;
            for (int i = 0; item != null && i < siblings.Count; i++) if (siblings[i] == item) index = i;
            return new TreeGridViewDragInfo(tree, parent, item, index, position);
        }

        static object CellAt(State s, PointF p)
        {
            var item = RowAt(s, p, out var row);
            GridColumn column = null;
            int index = -1, x = 0;
            var columns = ((Grid)s.Widget).Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                if (!columns[i].Visible) continue;
                var width = columns[i].Width > 0 ? columns[i].Width : 100;
                if (p.X >= x && p.X < x + width) { column = columns[i]; index = i; break; }
                x += width;
            }
            var type = item == null ? GridCellType.None : GridCellType.Data;
            if (s.Is<TreeGridView.IHandler>()) return new TreeGridCell(column, index, type, item);
            return new GridCell(column, index, row, type, item);
        }
    }
}
