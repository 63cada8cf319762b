using Eto.Forms;

using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushCore.Settings.SiteManager;

using Eto.Drawing;

namespace FTPRushDesktop.Settings.SiteManagerDialog {
    /// <summary>
    /// Tree node wrapping one SiteItem through SiteDetails; the node's children mirror the
    /// SiteItem's children and are written back by Save.
    /// </summary>
    internal class SiteTreeItem : TreeGridItem {
#region Private Variables
        private Image _image;
        private Control _content;
#endregion Private Variables

#region Properties
        /// <summary>
        /// Gets or sets the site information.
        /// </summary>
        /// <value>The site information.</value>
        public SiteDetails SiteDetails { get; set; }

        /// <summary>
        /// Gets the panel generated from the site details.
        /// </summary>
        /// <value>The panel.</value>
        public Control Panel {
            get {
                if (_content == null) {
                    // Built lazily on first access and cached, so the same panel instance is
                    // reused on later selections.
                    _content = SiteDetails.Generate();
                }
                return _content;
            }
        }
#endregion Properties

        /// <summary>
        /// Builds the whole subtree recursively from the SiteItem's children, every node starting
        /// expanded.
        /// </summary>
        public SiteTreeItem(SiteItem siteItem) {
            Expanded = true;
            SiteDetails = new SiteDetails(siteItem);
            _image = SiteDetails.GetImage();
            foreach (SiteItem item in siteItem.Children) {
                Children.Add(new SiteTreeItem(item));
            }
        }

        /// <summary>
        /// Adds the site to the children of this item.
        /// </summary>
        public SiteTreeItem AddSite(SiteItem siteItem) {
            SiteTreeItem site = new SiteTreeItem(siteItem);
            Children.Add(site);
            return site;
        }

        /// <summary>
        /// Gets the child site.
        /// </summary>
        /// <param name="siteItem">The site item.</param>
        public SiteTreeItem GetChildSite(SiteItem siteItem) {
            foreach (ITreeGridItem item in Children) {
                if ((item as SiteTreeItem).SiteItem == siteItem) {
                    return item as SiteTreeItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the site.
        /// </summary>
        /// <param name="siteItem">The site item.</param>
        public SiteTreeItem GetSite_Recursive(SiteItem siteItem) {
            foreach (ITreeGridItem item in Children) {
                if ((item as SiteTreeItem).SiteItem == siteItem) {
                    return item as SiteTreeItem;
                } else if ((item as SiteTreeItem).Server == null) {

                    // Only nodes without a Server are searched deeper; a node with a Server is
                    // treated as a leaf, so items under it are never found.
                    SiteTreeItem child_result = (item as SiteTreeItem).GetSite_Recursive(siteItem);
                    if (child_result != null) {
                        return child_result;
                    }

                }

            }
            return null;
        }

        /// <summary>
        /// Gets the next site to select.
        /// </summary>
        public SiteTreeItem GetNextToSelect() {
            // Prefers the previous sibling; the first child falls back to the next sibling, and an
            // only child falls back to the parent. Parent must be a SiteTreeItem or this throws.
            SiteTreeItem tmpParent = Parent as SiteTreeItem;
            for (int i = 0; i < tmpParent.Children.Count; i++) {
                if (tmpParent.Children[i] == this) {
                    if (i == 0) {
                        if (tmpParent.Children.Count == 1) {
                            return tmpParent;
                        }
                        return tmpParent.Children[1] as SiteTreeItem;
                    }
                    return tmpParent.Children[i - 1] as SiteTreeItem;
                }
            }
            // Reached only when this node is not among its parent's children.
            return Parent as SiteTreeItem;
        }


        /// <summary>
        /// Saves the specified site item.
        /// </summary>
        /// <param name="siteItem">The site item.</param>
        public void Save(SiteItem siteItem) {
            // Details are saved first so the Server and Name copied below reflect the latest panel
            // edits.
            SiteDetails.Save();

            siteItem.Server = Server;
            siteItem.Name = SiteItem.Name;

            foreach (ITreeGridItem item in Children) {
                // A fresh SiteItem is built per child, so the target receives a rebuilt tree in
                // the current visual order rather than the old child objects.
                SiteItem childSiteItem = new SiteItem();
                (item as SiteTreeItem).Save(childSiteItem);
                siteItem.Children.Add(childSiteItem);
            }
        }

        /// <summary>
        /// Checks the specified site.
        /// </summary>
        public bool Check() {
            return SiteDetails.Check();
        }

#region ITreeGridItem
        public string Text {
            get {
                // The two fixed roots show localized captions instead of their stored names.
                if (SiteItem == SiteSetting.QuickConnectItem) {
                    return Options.Lang[L.SM_QUICK_CONNECT];
                }
                else if (SiteItem == SiteSetting.SitesItem) {
                    return Options.Lang[L.SM_SITES];
                }
                return SiteItem.Name;
            }
            set {
                SiteItem.Name = value;
            }
        }
#endregion ITreeGridItem

        /// <summary>
        /// Determines whether this instance can be edit.
        /// </summary>
        /// <returns><c>true</c> if this instance can edit; otherwise, <c>false</c>.</returns>
        public bool CanEdit() {
            if (SiteItem == SiteSetting.QuickConnectItem || SiteItem == SiteSetting.SitesItem) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether this instance can add.
        /// </summary>
        /// <returns><c>true</c> if this instance can add; otherwise, <c>false</c>.</returns>
        public bool CanAdd() {
            SiteTreeItem checkItem = this;
            // Walks up to the top-level node directly under RootItem; a node whose parent is not a
            // SiteTreeItem makes this throw.
            while ((checkItem.Parent as SiteTreeItem).SiteItem != SiteSetting.RootItem) {
                checkItem = checkItem.Parent as SiteTreeItem;
            }
            if (checkItem.SiteItem == SiteSetting.QuickConnectItem) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether this instance can move to the specified move to.
        /// </summary>
        /// <param name="moveTo">The move to.</param>
        /// <returns><c>true</c> if this instance can move to; otherwise, <c>false</c>.</returns>
        public bool CanMoveTo(SiteTreeItem moveTo, GridDragPosition position) {
            if (position != GridDragPosition.Over) {
                // For Before/After drops the effective target is the sibling's parent, since the
                // item lands beside moveTo, not inside it.
                moveTo = moveTo.Parent as SiteTreeItem;
            }


            // moveTo is Root(SiteSetting.RootItem)
            if (moveTo.SiteItem == SiteSetting.RootItem) {
                return false;
            }

            // move to itslef
            if (this == moveTo) {
                return false;
            }

            // this is not quick connect (QuickConnectItem) item
            SiteTreeItem tmpParent = this;
            // Items anywhere under the quick-connect branch may never be dragged.
            while((tmpParent.Parent as SiteTreeItem).SiteItem != SiteSetting.RootItem) {
                tmpParent = tmpParent.Parent as SiteTreeItem;
            }
            if (tmpParent.SiteItem == SiteSetting.QuickConnectItem) {
                return false;
            }

            // moveTo is not quick connect (QuickConnectItem) item or its child
            tmpParent = moveTo;
            // Nothing may be dropped into the quick-connect branch either.
            while ((tmpParent.Parent as SiteTreeItem).SiteItem != SiteSetting.RootItem) {
                tmpParent = tmpParent.Parent as SiteTreeItem;
            }
            if (tmpParent.SiteItem == SiteSetting.QuickConnectItem) {
                return false;
            }

            // Alwasy check wether moveTo item included in this because there are no exception
            // this is also a paranoid check for not to happen
            tmpParent = moveTo;
            // Rejects dropping a node into its own descendant, which would detach the subtree from
            // the tree; the top-level node itself is not compared here.
            while ((tmpParent.Parent as SiteTreeItem).SiteItem != SiteSetting.RootItem) {
                tmpParent = tmpParent.Parent as SiteTreeItem;
                if (tmpParent == this) {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Moves this instance into or beside the moveTo site.
        /// </summary>
        /// <param name="moveTo">The move to.</param>
        public void MoveTo(SiteTreeItem moveTo, GridDragPosition position) {
            if (this == moveTo) {
                return;
            }
            (Parent as SiteTreeItem).Children.Remove(this);

            // Dropping over a folder (no Server) inserts it as the folder's first child; dropping
            // over a site places it after that site instead.
            if (moveTo.SiteItem.Server == null && position == GridDragPosition.Over) {
                moveTo.Children.Insert(0, this);
                return;
            }

            SiteTreeItem parent = moveTo.Parent as SiteTreeItem;
            // The index is taken after this node was removed, so a move within the same parent is
            // not off by one.
            int index = parent.Children.IndexOf(moveTo);
            if (position != GridDragPosition.Before) {
                // After and Over-on-a-site both insert just after moveTo; for example, moveTo at
                // index 2 gives index 3.
                index++;
            }
            parent.Children.Insert(index, this);

        }

        /// <summary>
        /// Counts the visible rows before the sub item.
        /// </summary>
        /// <param name="subItem">The sub item to look for.</param>
        /// <param name="row">The row counter.</param>
        /// <returns><c>true</c> if the sub item was found; otherwise, <c>false</c>.</returns>
        public bool GetSubItemRow(SiteTreeItem subItem, ref int row) {
            // Row is advanced once per visible row passed; an expanded child with children adds
            // its own row, then its descendants are counted recursively before the next sibling.
            foreach (ITreeGridItem item in Children) {
                if (item == subItem) {
                    return true;
                } else if ((item as SiteTreeItem).Children.Count != 0 && (item as SiteTreeItem).Expanded) {
                    row++;
                    if ((item as SiteTreeItem).GetSubItemRow(subItem, ref row))
                        return true;
                } else row++;

            }
            return false;
        }

        /// <summary>
        /// Counts the visible sites below this item.
        /// </summary>
        public int Count() {
            // Collapsed nodes count as one row; their descendants are not counted, matching the
            // visible row count.
            int result = 0;
            foreach (ITreeGridItem item in Children) {
                result++;
                if ((item as SiteTreeItem).Children.Count != 0 && (item as SiteTreeItem).Expanded) {
                    result += (item as SiteTreeItem).Count();
                }
            }
            return result;
        }

#region Getters
        /// <summary>
        /// Gets the server.
        /// </summary>
        /// <value>The server.</value>
        public Server Server {
            get {
                return SiteDetails.SiteItem.Server;
            }
        }

        /// <summary>
        /// Gets the site item.
        /// </summary>
        /// <value>The site item.</value>
        public SiteItem SiteItem {
            get {
                return SiteDetails.SiteItem;
            }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public Image Image {
            get {
                return _image;
            }

            set {
                _image = value;
            }
        }
#endregion Getters

    }
}
