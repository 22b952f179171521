using System;
using System.Windows.Forms;
using LoadHalo2MapC;

namespace MapInfo
{
    /// <summary>
    /// The map library's example: MapInfo MAP TAGPATH STRINGID loads the map and prints what the
    /// library's calls put into a TreeView, a ListBox and a ListView, which it creates itself and
    /// shows in no form.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            H2Map.Halo2Map map = new H2Map.Halo2Map();
            map.MapLocation = args[0];
            map.LoadH2Map();
            ProgressBar progress = new ProgressBar();

            TreeView tree = new TreeView();
            map.LoadIntoTreeView(tree, progress);
            PrintNodes(tree.Nodes, "");

            int index = map.FindTagIndexByPath(args[1]);
            ListBox list = new ListBox();
            map.LoadIntoListBox(list, progress, map.H2Tag[index].TagClass);
            Console.WriteLine("Tags of the class [" + map.H2Tag[index].TagClass + "]:");
            foreach (object path in list.Items)
            {
                Console.WriteLine("  " + path);
            }

            // The name comes as 24 bytes; what follows its terminating zero is not part of it.
            Console.WriteLine("String id " + args[2] + ": " + map.FindStringIdName(int.Parse(args[2])).Split('\0')[0]);
            Console.WriteLine("Tag index of " + args[1] + ": " + index);
            if (index != 0)
            {
                map.ScanDependancysLoneIDsAndReflexives(index);
                ListView items = new ListView();
                string[] titles = { "Dependencies", "Lone IDs", "Reflexives" };
                for (int listType = 1; listType <= 3; listType++)
                {
                    map.LoadDepLoneIDAndReflexIntoListView(items, progress, listType);
                    Console.WriteLine(titles[listType - 1] + ":");
                    foreach (ListViewItem item in items.Items)
                    {
                        Console.WriteLine("  " + item.Text);
                    }
                }
            }
        }

        static void PrintNodes(TreeNodeCollection nodes, string indent)
        {
            foreach (TreeNode node in nodes)
            {
                Console.WriteLine(indent + node.Text);
                PrintNodes(node.Nodes, indent + "  ");
            }
        }
    }
}
