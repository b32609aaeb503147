// Example host for the SharpShell stand-in: does what Explorer does when the user right-clicks
// files and picks an item of the Welvera context menu.
// Usage: ExplorerExample.exe [--click "<item text>"] <path> [<path> ...]
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ContextMenu = Welvera.ContextMenuExtension.ContextMenu;

namespace SharpShell.ExplorerExample
{
    static class ExplorerExample
    {
        [STAThread]
        static int Main(string[] args)
        {
            string click = null;
            List<string> paths = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--click" && i + 1 < args.Length)
                {
                    click = args[++i];
                }
                else
                {
                    paths.Add(args[i]);
                }
            }

            ContextMenu extension = new ContextMenu();
            extension.Initialize(paths);
            ContextMenuStrip menu = extension.QueryContextMenu();
            if (menu == null)
            {
                Console.WriteLine("No menu.");
                return 1;
            }
            foreach (ToolStripItem item in menu.Items)
            {
                Console.WriteLine(item.Text + (item.Enabled ? "" : " (disabled)"));
            }
            if (click == null)
            {
                return 0;
            }
            foreach (ToolStripItem item in menu.Items)
            {
                if (item.Text == click)
                {
                    // Explorer shows a disabled item greyed and does not let it be chosen.
                    if (!item.Enabled)
                    {
                        Console.WriteLine("Not clicked, disabled: " + click);
                        return 1;
                    }
                    Console.WriteLine("Clicking: " + click);
                    item.PerformClick();
                    return 0;
                }
            }
            Console.WriteLine("No such item: " + click);
            return 1;
        }
    }
}
