/*
 * Tests drive Form1 through its named controls against a map written by TestMap, and read results
 * back from the controls or straight from the file. OpenMap puts the map into the form's private
 * HaloMap field by reflection and then calls sbsptaglist, so the BSP combo box is filled before a
 * test picks an index or clicks Save. Tests run one at a time, so the save test's timer, which
 * closes every open form other than a Form1, only meets windows that its own clicks open.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LoadHalo2MapC;
using Vehicle_Ceilings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FormTests
    {
        /// <summary>Sets the loaded map into the form and lists its BSPs as button1_Click does after the file dialog.</summary>
        static Form1 OpenMap(H2Map.Halo2Map map)
        {
            Form1 form = new Form1();
            typeof(Form1).GetField("HaloMap", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, map);
            typeof(Form1).GetMethod("sbsptaglist", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            return form;
        }

        /// <summary>
        /// Reads the four-byte float at a file offset, so the effect of Save is checked on disk
        /// rather than through the form.
        /// </summary>
        static float ReadFloat(string path, long offset)
        {
            using (BinaryReader br = new BinaryReader(File.OpenRead(path)))
            {
                br.BaseStream.Position = offset;
                return br.ReadSingle();
            }
        }

        [Fact]
        public void OpenMapListsTheSbspPathsInIndexOrder()
        {
            using (Form1 form = OpenMap(TestMap.Load()))
            {
                ComboBox combo = (ComboBox)form.Controls["comboBox1"];
                Assert.Equal(new[] { "bsp\\one", "bsp\\two" }, combo.Items.Cast<string>());
            }
        }

        [Fact]
        public void ChoosingABspShowsItsFloorAndCeiling()
        {
            using (Form1 form = OpenMap(TestMap.Load()))
            {
                ((ComboBox)form.Controls["comboBox1"]).SelectedIndex = 1;
                // Index 1 is bsp\two, whose floats at +0x2C and +0x30 are 3.25 and 4.75; textBox2
                // shows the first and textBox1 the second, formatted as float.ToString does.
                Assert.Equal(3.25f.ToString(), form.Controls["textBox2"].Text);
                Assert.Equal(4.75f.ToString(), form.Controls["textBox1"].Text);
            }
        }

        [Fact]
        public void SaveWritesBothBoxesIntoTheChosenBspOnly()
        {
            int boxesClosed = 0;
            // A window that a click opens modally would block PerformClick; this timer's ticks
            // still run in that window's message loop, so they close it and count it.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                {
                    box.Close();
                    boxesClosed++;
                }
            };
            timer.Start();

            using (Form1 empty = new Form1())
            {
                empty.Show();
                ((Button)empty.Controls["button2"]).PerformClick();
                // With no map set in the form, Save opens no window.
                Assert.Equal(0, boxesClosed);
            }

            H2Map.Halo2Map map = TestMap.Load();
            string path = map.MapLocation;
            byte[] before = File.ReadAllBytes(path);
            using (Form1 form = OpenMap(map))
            {
                form.Show();
                // With no BSP chosen, Save writes nothing, whatever the boxes hold.
                form.Controls["textBox2"].Text = 9f.ToString();
                form.Controls["textBox1"].Text = 10f.ToString();
                ((Button)form.Controls["button2"]).PerformClick();
                Assert.Equal(before, File.ReadAllBytes(path));

                ((ComboBox)form.Controls["comboBox1"]).SelectedIndex = 1;
                form.Controls["textBox2"].Text = 7.5f.ToString();
                form.Controls["textBox1"].Text = 8.25f.ToString();
                ((Button)form.Controls["button2"]).PerformClick();
            }
            timer.Dispose();

            // Of the three Save clicks, only the one made with a BSP chosen opened a window.
            Assert.Equal(1, boxesClosed);
            Assert.Equal(7.5f, ReadFloat(path, TestMap.BspTwoMeta + 0x2C));
            Assert.Equal(8.25f, ReadFloat(path, TestMap.BspTwoMeta + 0x30));
            // bsp\one still holds the 1.5 and 2.5 that TestMap wrote.
            Assert.Equal(1.5f, ReadFloat(path, TestMap.BspOneMeta + 0x2C));
            Assert.Equal(2.5f, ReadFloat(path, TestMap.BspOneMeta + 0x30));
        }
    }
}
