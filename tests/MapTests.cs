/*
 * Each test writes a fresh map through TestMap.Load and compares one Halo2Map call with the values
 * TestMap put in the file. H2Tag starts its tags at index 1, which is why paths are compared after
 * skipping one entry and why a lookup result of 0 means no tag.
 */
using System.Linq;
using System.Windows.Forms;
using LoadHalo2MapC;
using Xunit;

namespace Tests
{
    public class MapTests
    {
        static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void LoadReadsHeaderAndTagsPairedWithPaths()
        {
            H2Map.Halo2Map map = TestMap.Load();
            Assert.True(map.MapLoaded);
            Assert.Equal("testmap", map.mapName);
            Assert.Equal(4, map.objectCount);
            Assert.Equal(TestMap.Magic, map.mapMagic);
            Assert.Equal("vehi", map.H2Tag[4].TagClass);
            Assert.Equal(TestMap.Id(4), map.H2Tag[4].TagID);
            // TestMap stores meta pointers with Magic added, so a MetaOffset equal to the plain
            // file offset shows that loading takes the magic off.
            Assert.Equal(TestMap.BspTwoMeta, map.H2Tag[3].MetaOffset);
            Assert.Equal(48, map.H2Tag[4].MetaSize);
            Assert.Equal(TestMap.Paths, map.H2Tag.Skip(1).Select(t => t.TagPath));
        }

        [Fact]
        public void TreeViewHoldsOneNodePerClassWithItsPaths()
        {
            TreeView tree = new TreeView();
            TestMap.Load().LoadIntoTreeView(tree, new ProgressBar());
            TreeNode root = tree.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Map(testmap)", root.Text);
            // Class nodes are compared after sorting, so their order is not tested.
            Assert.Equal(new[] { "[sbsp]", "[scnr]", "[vehi]" }, Texts(root.Nodes).OrderBy(t => t));
            TreeNode sbsp = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "[sbsp]");
            Assert.Equal(new[] { "bsp\\one", "bsp\\two" }, Texts(sbsp.Nodes).OrderBy(t => t));
        }

        [Fact]
        public void ListBoxTakesOneClassOrEveryPath()
        {
            H2Map.Halo2Map map = TestMap.Load();
            ListBox oneClass = new ListBox();
            map.LoadIntoListBox(oneClass, new ProgressBar(), "sbsp");
            Assert.Equal(new[] { "bsp\\one", "bsp\\two" }, oneClass.Items.Cast<string>());
            ListBox all = new ListBox();
            // An empty class name takes every tag, in index order.
            map.LoadIntoListBox(all, new ProgressBar(), "");
            Assert.Equal(TestMap.Paths, all.Items.Cast<string>());
        }

        [Fact]
        public void StringIdNameFollowsTheSecondValueOfItsEntry()
        {
            H2Map.Halo2Map map = TestMap.Load();
            // Ids 0 and 4 pick the first and second four-byte entries of the string index; names
            // come padded with zero bytes, which TrimEnd drops.
            Assert.Equal("first_name", map.FindStringIdName(0).TrimEnd('\0'));
            Assert.Equal("second_name", map.FindStringIdName(4).TrimEnd('\0'));
        }

        [Fact]
        public void TagIndexByPathIsZeroForAnUnknownPath()
        {
            H2Map.Halo2Map map = TestMap.Load();
            Assert.Equal(4, map.FindTagIndexByPath("vehicles\\banshee"));
            Assert.Equal(0, map.FindTagIndexByPath("vehicles\\ghost"));
        }

        [Fact]
        public void ScanListsDependenciesLoneIdsAndReflexives()
        {
            H2Map.Halo2Map map = TestMap.Load();
            // Tag 4's meta holds two dependencies (the sbsp reference and the scnr reference with
            // ID -1), one lone ID (tag 1's ID with no class before it) and one reflexive (the
            // count of 3 with its pointer).
            map.ScanDependancysLoneIDsAndReflexives(4);
            Assert.Equal(2, map.H2DependancyCount);
            Assert.Equal(1, map.H2LoneIDCount);
            Assert.Equal(1, map.H2ReflexiveCount);

            ListView list = new ListView();
            map.LoadDepLoneIDAndReflexIntoListView(list, new ProgressBar(), 1);
            // The dependency whose ID is -1 is listed with the path Null.
            Assert.Equal(new[] { "sbsp  -  bsp\\one", "scnr  -  Null" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            // The same ListView is reused, and each call leaves only its own kind of item in it.
            map.LoadDepLoneIDAndReflexIntoListView(list, new ProgressBar(), 2);
            Assert.Equal(new[] { "scnr  -  scenarios\\test" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            map.LoadDepLoneIDAndReflexIntoListView(list, new ProgressBar(), 3);
            // Location is the file offset of the count, VehiMeta + 24, and Translation is the
            // pointer with Magic taken off, VehiMeta + 32, both in upper-case hex.
            string reflexive = "Location: 0x" + (TestMap.VehiMeta + 24).ToString("X") + " Count: 3 Translation: 0x" + (TestMap.VehiMeta + 32).ToString("X");
            Assert.Equal(new[] { reflexive }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
        }
    }
}
