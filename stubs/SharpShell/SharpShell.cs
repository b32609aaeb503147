// Stand-in for SharpShell, the library through which Windows Explorer loads shell extensions
// (not served by any registry; there is no Explorer or COM here). It holds only what the context
// menu extension uses, plus the two steps the host performs: hand in the selected paths, then ask
// for the menu. ExplorerExample/ plays the host.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        /// <summary>Every file type.</summary>
        AllFiles
    }

    /// <summary>
    /// Names the file types whose context menu the extension joins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public AssociationType AssociationType { get; private set; }
        public IEnumerable<string> Associations { get; private set; }

        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }
    }
}

namespace SharpShell.SharpContextMenu
{
    /// <summary>
    /// Base of a context menu extension: the host hands in the selection, asks whether a menu is
    /// offered for it, and shows the items of the strip the extension builds.
    /// </summary>
    public abstract class SharpContextMenu
    {
        /// <summary>
        /// The full paths of the items selected when the menu was opened.
        /// </summary>
        public IEnumerable<string> SelectedItemPaths { get; private set; } = new List<string>();

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// The host's first step (on right-click): the selection the menu is opened for.
        /// </summary>
        public void Initialize(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = new List<string>(selectedItemPaths);
        }

        /// <summary>
        /// The host's second step: the extension's menu for the selection, or null when it offers none.
        /// </summary>
        public ContextMenuStrip QueryContextMenu()
        {
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
