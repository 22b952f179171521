/*
 * Edits two floats in a map's sbsp tag data. Open Map loads the map's tag index through H2Map and
 * lists every sbsp tag in the combo box. Picking one walks the first scnr tag's list of entries to
 * find that tag's data offset and shows the two floats stored 0x2C bytes into it. Save writes the
 * text box values back to the same place. The handlers share sbspoffset and sbsploaded, so Save
 * only writes after Open Map and a successful selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Vehicle_Ceilings.Properties;
using LoadHalo2MapC;

namespace Vehicle_Ceilings
{
    public class Form1 : Form
    {
        /// <summary>
        /// File offset of the first scnr tag's data; stays zero if the map has no scnr tag.
        /// </summary>
        public long scnroffset;
        public long sbspoffset;
        public long sbspsize;
        public long sbspmagic;
        /// <summary>
        /// Set true only when the selected path matches an entry in the scnr list; Save checks it.
        /// </summary>
        public bool sbsploaded;

        private H2Map.Halo2Map HaloMap;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Open Map";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Vehicle Floor";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(229, 46);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(51, 20);
            this.textBox1.TabIndex = 2;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(12, 72);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(268, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = "Save";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(93, 14);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(187, 21);
            this.comboBox1.TabIndex = 4;
            this.comboBox1.Text = "Bsp Tag";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(147, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Vehicle Ceiling";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(93, 46);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(51, 20);
            this.textBox2.TabIndex = 6;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(286, 98);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form1";
            this.Text = "Banshee Ceiling";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox2;

        public Form1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog OD = new OpenFileDialog();
            OD.Filter = "Halo 2 Map (*.map)|*.map";
            if (OD.ShowDialog() == DialogResult.OK)
            {
                // Cleared so an offset left over from a previous map cannot be written to the new
                // file.
                this.sbsploaded = false;
                this.HaloMap.MapLocation = OD.FileName;
                this.HaloMap.LoadH2Map();
                this.sbsptaglist();
                this.Text = "Banshee Ceiling - " + this.HaloMap.mapName;
            }

        }
        private void sbsptaglist()
        {
            comboBox1.Items.Clear();
            // LoadH2Map fills H2Tag from index 1, so entry 0 has a null TagClass and never
            // matches.
            for (int i = 0; i < this.HaloMap.H2Tag.Length; i++)
            {
                if (this.HaloMap.H2Tag[i].TagClass == "sbsp")
                {
                    comboBox1.Items.Add(this.HaloMap.H2Tag[i].TagPath);
                }

            }
        }
        /// <summary>
        /// Finds the selected sbsp among the first scnr tag's entries and shows the two floats at
        /// 0x2C of its data. If nothing matches, sbspoffset keeps its previous value, zero before
        /// any match, and the floats are read from there; sbsploaded stays false, so Save writes
        /// nothing.
        /// </summary>
        private void loadselsbspoffset()
        {
            sbsploaded = false;
            for (int i = 0; i < this.HaloMap.H2Tag.Length; i++)
            {
                if (this.HaloMap.H2Tag[i].TagClass == "scnr")
                {
                    scnroffset = this.HaloMap.H2Tag[i].MetaOffset;
                    break;
                }
            }


            using FileStream fs = File.Open(this.HaloMap.MapLocation,
                         FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

            BinaryReader br = new BinaryReader(fs);
            BinaryWriter bw = new BinaryWriter(fs);

            // At scnr data + 528 sits a count, then a pointer; subtracting mapMagic turns the
            // pointer into a file offset.
            br.BaseStream.Position = scnroffset + 528;
            long sbspcount = br.ReadInt32();
            br.BaseStream.Position = scnroffset + 528 + 4;
            long sbsppointer = br.ReadInt32() - HaloMap.mapMagic;
            for (int k = 0; k < sbspcount; k++)
            {
                // Each entry is 68 bytes with the tag ID at byte 20; for k = 2 the ID is read at
                // sbsppointer + 156.
                br.BaseStream.Position = sbsppointer + (68 * (k)) + 20;
                long bsptagid = br.ReadInt32();


                // The scan is not stopped on a match, so a later matching entry overwrites the
                // values taken from an earlier one.
                for (int y = 0; y < HaloMap.H2Tag.Length; y++)
                {
                    if (bsptagid == HaloMap.H2Tag[y].TagID)
                    {
                        String bsptagname = HaloMap.H2Tag[y].TagPath;
                        if (bsptagname == comboBox1.Text)
                        {
                            // The first three ints of the matched entry are the data offset, size
                            // and magic; the offset is used as a file position as read.
                            br.BaseStream.Position = sbsppointer + (68 * (k));
                            sbspoffset = br.ReadInt32();
                            sbspsize = br.ReadInt32();
                            sbspmagic = br.ReadInt32();
                            sbsploaded = true;
                        }
                    }
                }
            }
            //now go to it
            br.BaseStream.Position = sbspoffset + 0x2C;

            // The first float goes to textBox2, beside the "Vehicle Floor" label, and the second
            // to textBox1, beside "Vehicle Ceiling".
            float vehiclefloor = br.ReadSingle();
            float vehicleceiling = br.ReadSingle();
            textBox1.Text = vehicleceiling.ToString();
            textBox2.Text = vehiclefloor.ToString();
            br.Close();
            bw.Close();
            fs.Close();

        }
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadselsbspoffset();
            
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (HaloMap.MapLoaded == true && sbsploaded == true)
            {
                using FileStream fs = File.Open(this.HaloMap.MapLocation,
                             FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

                BinaryReader br = new BinaryReader(fs);
                BinaryWriter bw = new BinaryWriter(fs);
                // 44 is 0x2C, the place loadselsbspoffset read from. Writing textBox2 then
                // textBox1 keeps the floor-then-ceiling order. float.Parse throws on text that is
                // not a number.
                bw.BaseStream.Position = sbspoffset + 44;
                bw.Write(float.Parse(textBox2.Text));
                bw.Write(float.Parse(textBox1.Text));
                br.Close();
                bw.Close();
                fs.Close();
                MessageBox.Show("Done");

            }
        }
    }
}
