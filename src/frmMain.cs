/*
 * Opens ROT, TGA and DDS images through the ROTFile, TGAFile and DDSFile helpers, shows one mip
 * level at a time in a scrolling picture box, and writes facts about the file into a read-only
 * text box. The decoded levels are kept in the static lists BitMapsList and ImgsList. The form
 * reads these lists after a loader runs and never assigns the lists itself. The field mipidx picks
 * the level on screen, and ShowMipMap clamps it and draws that level. The flip, save and clipboard
 * handlers all work on BitMapsList[mipidx], and static flags carry the alpha and flip options and
 * the DDS state from one load to the next.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace RotViewer
{
    public class frmMain : System.Windows.Forms.Form
    {

        /// <summary>
        /// The constructor sets this as the window title, but InitializeComponent runs after it and
        /// replaces Text with its own title.
        /// </summary>
        private const string str = "HomeWorld ROT File Viewer";
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox rchText;
        private System.Windows.Forms.Button btnOpenROT;
        private System.Windows.Forms.OpenFileDialog openROTFileDialog;
        private System.Windows.Forms.SaveFileDialog saveROTFileDialog;
        /// <summary>
        /// Created once and reused for every save through the first filter; its answer comes back
        /// through the static fields frmSelOutFile.res and frmSelOutFile.istga.
        /// </summary>
        private frmSelOutFile frm = new frmSelOutFile();
        private System.Windows.Forms.Button btnOpenTGA;
        private System.Windows.Forms.Button btnOpenDDS;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnSaveAs;
        /// <summary>
        /// The decoders live as long as the form, so a later save uses whatever rf or tgf holds
        /// from its most recent load.
        /// </summary>
        private ROTFile rf = new ROTFile();
        private TGAFile tgf = new TGAFile();
        private DDSFile ddsf = new DDSFile();
        private System.Windows.Forms.ContextMenuStrip ctxMenu;
        private System.Windows.Forms.ToolStripMenuItem flipVerticalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem flipHorizontalToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem showAlphaChanelToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem selectBackgroundColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pageUpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pageDownNextMipMapToolStripMenuItem;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Per-level size records that ROTFileInfo lists; it is read only when the ROT reports more
        /// than one mip map.
        /// </summary>
        public static List<MipImage> ImgsList;
        /// <summary>
        /// Index equals mip level; the list stays null until a loader fills it, which is why most
        /// handlers test it before acting.
        /// </summary>
        public static List<Bitmap> BitMapsList;
        private System.Windows.Forms.ToolStripMenuItem mipMapLevel00ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadFlipedToolStripMenuItem;
        public static MipImage mi;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem copyToClipboardToolStripMenuItem;
        /// <summary>
        /// May step one past either end through ++ or --, and ShowMipMap then writes the clamped
        /// value back.
        /// </summary>
        private int mipidx = 0;
        /// <summary>
        /// Toggled from the context menu, and it only takes effect on the next load.
        /// </summary>
        public static bool usealpha=false;
        /// <summary>
        /// Starts true to match the menu item, which is created already checked.
        /// </summary>
        public static bool loadflipped = true;
        /// <summary>
        /// mipmaps processing in progress flag
        /// </summary>
        public static bool mipsprocessing=false;
        /// <summary>
        /// statistic info for dds file used in saving as rot
        /// </summary>
        public static bool ddsloaded = false;
        /// <summary>
        /// Reset to 0 whenever a TGA is loaded or fails to load.
        /// </summary>
        public static int ddstype = 0;

        /// <summary>
        /// Being a struct, ImgsList[i] returns a copy, so a changed field must be stored back into
        /// the list.
        /// </summary>
        public struct MipImage
        {
            public uint Num;
            public uint Width;
            public uint Height;
            public byte[] ImageData;
            public uint Size;
        }

        /// <summary>
        /// Each loader opens this shared stream and closes it in its finally block, so it is closed
        /// on error paths too.
        /// </summary>
        System.IO.Stream stream;
        string fname;
        #region Standard win form procs
      
        /// <summary>
        /// Resize is called by hand so the panel and picture box fit the form before any real
        /// resize event arrives.
        /// </summary>
        public frmMain()
        {

            this.Text = str;
            mipidx = 0;
            InitializeComponent();
            label1.Text = "MipMap Level";
            frmMain_Resize(this, EventArgs.Empty);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Form resources
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.rchText = new System.Windows.Forms.RichTextBox();
            this.btnOpenROT = new System.Windows.Forms.Button();
            this.openROTFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveROTFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.btnOpenTGA = new System.Windows.Forms.Button();
            this.btnOpenDDS = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.flipVerticalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flipHorizontalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.showAlphaChanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadFlipedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.selectBackgroundColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pageUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pageDownNextMipMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mipMapLevel00ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.ctxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // rchText
            // 
            this.rchText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.rchText.Location = new System.Drawing.Point(813, 244);
            this.rchText.Name = "rchText";
            this.rchText.ReadOnly = true;
            this.rchText.Size = new System.Drawing.Size(151, 271);
            this.rchText.TabIndex = 0;
            this.rchText.Text = "";
            this.toolTip1.SetToolTip(this.rchText, "Information about file");
            // 
            // btnOpenROT
            // 
            this.btnOpenROT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenROT.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenROT.Image")));
            this.btnOpenROT.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOpenROT.Location = new System.Drawing.Point(813, 12);
            this.btnOpenROT.Name = "btnOpenROT";
            this.btnOpenROT.Size = new System.Drawing.Size(151, 40);
            this.btnOpenROT.TabIndex = 1;
            this.btnOpenROT.Text = "Open ROT file...";
            this.btnOpenROT.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOpenROT.UseVisualStyleBackColor = true;
            this.btnOpenROT.Click += new System.EventHandler(this.btnOpenROT_Click);
            // 
            // openROTFileDialog
            // 
            this.openROTFileDialog.DefaultExt = "rot";
            this.openROTFileDialog.Filter = "Homeworld ROT files|*.rot";
            this.openROTFileDialog.Title = "Select a ROT File";
            // 
            // saveROTFileDialog
            // 
            this.saveROTFileDialog.Title = "Save ROT file";
            // 
            // btnOpenTGA
            // 
            this.btnOpenTGA.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenTGA.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenTGA.Image")));
            this.btnOpenTGA.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOpenTGA.Location = new System.Drawing.Point(813, 58);
            this.btnOpenTGA.Name = "btnOpenTGA";
            this.btnOpenTGA.Size = new System.Drawing.Size(151, 40);
            this.btnOpenTGA.TabIndex = 2;
            this.btnOpenTGA.Text = "Open TGA file...";
            this.btnOpenTGA.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOpenTGA.UseVisualStyleBackColor = true;
            this.btnOpenTGA.Click += new System.EventHandler(this.btnOpenTGA_Click);
            // 
            // btnOpenDDS
            // 
            this.btnOpenDDS.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenDDS.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenDDS.Image")));
            this.btnOpenDDS.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOpenDDS.Location = new System.Drawing.Point(813, 104);
            this.btnOpenDDS.Name = "btnOpenDDS";
            this.btnOpenDDS.Size = new System.Drawing.Size(151, 40);
            this.btnOpenDDS.TabIndex = 3;
            this.btnOpenDDS.Text = "Open DDS file...";
            this.btnOpenDDS.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOpenDDS.UseVisualStyleBackColor = true;
            this.btnOpenDDS.Click += new System.EventHandler(this.btnOpenDDS_Click);
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(806, 517);
            this.panel1.TabIndex = 5;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pictureBox1.ContextMenuStrip = this.ctxMenu;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(204, 204);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBox1, "Right click to more image options");
            // 
            // ctxMenu
            // 
            this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.flipVerticalToolStripMenuItem,
            this.flipHorizontalToolStripMenuItem,
            this.toolStripSeparator1,
            this.showAlphaChanelToolStripMenuItem,
            this.loadFlipedToolStripMenuItem,
            this.toolStripSeparator2,
            this.selectBackgroundColorToolStripMenuItem,
            this.pageUpToolStripMenuItem,
            this.pageDownNextMipMapToolStripMenuItem,
            this.mipMapLevel00ToolStripMenuItem,
            this.toolStripSeparator3,
            this.copyToClipboardToolStripMenuItem});
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.Size = new System.Drawing.Size(208, 242);
            // 
            // flipVerticalToolStripMenuItem
            // 
            this.flipVerticalToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("flipVerticalToolStripMenuItem.Image")));
            this.flipVerticalToolStripMenuItem.Name = "flipVerticalToolStripMenuItem";
            this.flipVerticalToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.flipVerticalToolStripMenuItem.Text = "Flip vertical";
            this.flipVerticalToolStripMenuItem.Click += new System.EventHandler(this.flipVerticalToolStripMenuItem_Click);
            // 
            // flipHorizontalToolStripMenuItem
            // 
            this.flipHorizontalToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("flipHorizontalToolStripMenuItem.Image")));
            this.flipHorizontalToolStripMenuItem.Name = "flipHorizontalToolStripMenuItem";
            this.flipHorizontalToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.flipHorizontalToolStripMenuItem.Text = "Flip horizontal";
            this.flipHorizontalToolStripMenuItem.Click += new System.EventHandler(this.flipHorizontalToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(204, 6);
            // 
            // showAlphaChanelToolStripMenuItem
            // 
            this.showAlphaChanelToolStripMenuItem.CheckOnClick = true;
            this.showAlphaChanelToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.showAlphaChanelToolStripMenuItem.Name = "showAlphaChanelToolStripMenuItem";
            this.showAlphaChanelToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.showAlphaChanelToolStripMenuItem.Text = "Show Alpha channel";
            this.showAlphaChanelToolStripMenuItem.Click += new System.EventHandler(this.showAlphaChanelToolStripMenuItem_Click);
            // 
            // loadFlipedToolStripMenuItem
            // 
            this.loadFlipedToolStripMenuItem.Checked = true;
            this.loadFlipedToolStripMenuItem.CheckOnClick = true;
            this.loadFlipedToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.loadFlipedToolStripMenuItem.Name = "loadFlipedToolStripMenuItem";
            this.loadFlipedToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.loadFlipedToolStripMenuItem.Text = "Load flipped verticaly";
            this.loadFlipedToolStripMenuItem.Click += new System.EventHandler(this.loadFlipedToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(204, 6);
            // 
            // selectBackgroundColorToolStripMenuItem
            // 
            this.selectBackgroundColorToolStripMenuItem.Name = "selectBackgroundColorToolStripMenuItem";
            this.selectBackgroundColorToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.selectBackgroundColorToolStripMenuItem.Text = "Select Background color...";
            this.selectBackgroundColorToolStripMenuItem.Click += new System.EventHandler(this.selectBackgroundColorToolStripMenuItem_Click);
            // 
            // pageUpToolStripMenuItem
            // 
            this.pageUpToolStripMenuItem.Name = "pageUpToolStripMenuItem";
            this.pageUpToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.pageUpToolStripMenuItem.Text = "MipMap level + [PageUp]";
            this.pageUpToolStripMenuItem.Click += new System.EventHandler(this.pageUpToolStripMenuItem_Click);
            // 
            // pageDownNextMipMapToolStripMenuItem
            // 
            this.pageDownNextMipMapToolStripMenuItem.Name = "pageDownNextMipMapToolStripMenuItem";
            this.pageDownNextMipMapToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.pageDownNextMipMapToolStripMenuItem.Text = "MipMap Level - [PageDown]";
            this.pageDownNextMipMapToolStripMenuItem.Click += new System.EventHandler(this.pageDownNextMipMapToolStripMenuItem_Click);
            // 
            // mipMapLevel00ToolStripMenuItem
            // 
            this.mipMapLevel00ToolStripMenuItem.Name = "mipMapLevel00ToolStripMenuItem";
            this.mipMapLevel00ToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.mipMapLevel00ToolStripMenuItem.Text = "MipMap Level 0 [Home]";
            this.mipMapLevel00ToolStripMenuItem.Click += new System.EventHandler(this.mipMapLevel00ToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(204, 6);
            // 
            // copyToClipboardToolStripMenuItem
            // 
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.copyToClipboardToolStripMenuItem.Text = "Copy to Clipboard...";
            this.copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveAs.Image = ((System.Drawing.Image)(resources.GetObject("btnSaveAs.Image")));
            this.btnSaveAs.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSaveAs.Location = new System.Drawing.Point(813, 173);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(151, 41);
            this.btnSaveAs.TabIndex = 6;
            this.btnSaveAs.Text = "Save file...";
            this.toolTip1.SetToolTip(this.btnSaveAs, "Save current file as ROT,TGA ...");
            this.btnSaveAs.UseVisualStyleBackColor = true;
            this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(812, 228);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "MipMap Level";
            // 
            // frmMain
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(965, 517);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnOpenDDS);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnSaveAs);
            this.Controls.Add(this.btnOpenTGA);
            this.Controls.Add(this.btnOpenROT);
            this.Controls.Add(this.rchText);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(973, 545);
            this.Name = "frmMain";
            this.Text = "HomeWorld ROT File Viewer 1.0";
            this.Shown += new System.EventHandler(this.frmMain_Shown); 
            this.KeyDown += new KeyEventHandler(frmMain_KeyDown);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ctxMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Checks the signature with IsROTfile, then reads the same stream with ReadFromFile and
        /// shows the bitmap from Decompress for the file's IType. Failed checks and any exception
        /// go to ROTError.
        /// </summary>
        private void btnOpenROT_Click(object sender, System.EventArgs e)
        {

            openROTFileDialog.Title = "ROT image open...";
            openROTFileDialog.Filter = "Homeworld2 files |*.ROT";
            openROTFileDialog.FilterIndex = 1;
            openROTFileDialog.RestoreDirectory = true;
            if (openROTFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    stream = openROTFileDialog.OpenFile();
                    fname = openROTFileDialog.FileName;
                    if (rf.IsROTfile(stream))
                    {
                        this.Text = "HomeWorld ROT File Viewer [" + fname + "]";
                        if (rf.ReadFromFile(stream))
                        {
                            // The decoded bitmap is shown directly rather than through ShowMipMap,
                            // and ROTFileInfo afterwards relies on the lists the read has filled.
                            pictureBox1.Image = rf.Decompress((int)rf.IType);
                            ROTFileInfo();
                            mipidx = 0;
                            label1.Text = "MipMap Level [0]";
                        }
                        else ROTError("Incorrect ROT file :" + fname);
                    }
                    else ROTError("Not a ROT file :" + fname);

                }
                catch (Exception ex)
                { ROTError(ex.Message); }
                finally
                { if (stream != null) stream.Close(); }
            }
        }
        /// <summary>
        /// A modal error box, used for both failed format checks and caught exceptions.
        /// </summary>
        public static void ROTError(string str)
        {
            MessageBox.Show(str,"Error ",MessageBoxButtons.OK,MessageBoxIcon.Error);
        }
        /// <summary>
        /// Rewrites the info box from rf. The per-level section loops over ImgsList.Count rather
        /// than MipMapsCount, so ImgsList must be set whenever the count is above 1.
        /// </summary>
        public void ROTFileInfo()
        {

            rchText.Clear();
            rchText.AppendText("-- Internal file structure --\n");
            rchText.AppendText (rf.SType+"\n");
            rchText.AppendText("Resolution :" + (rf.Width).ToString() + "x" +
                (rf.Height).ToString() + " pix.\n");
            rchText.AppendText("Number of MipMaps :" + rf.MipMapsCount.ToString()+"\n");
            rchText.AppendText("\n");
            if (rf.MipMapsCount > 1)
            {
                rchText.AppendText("-- MipMaps info --\n");
                for (int i = 0; i < ImgsList.Count; i++)
                {
                    rchText.AppendText("MipMap [" + ImgsList[i].Num+ "]" + "\n");
                    rchText.AppendText("Resolution :" + (ImgsList[i].Width).ToString() + "x" +
                    (ImgsList[i].Height).ToString() + " pix.\n");
                }
            }

        }

        /// <summary>
        /// TGA load: the returned bitmap is only tested for null, and the picture itself comes from
        /// BitMapsList[0] through ShowMipMap. A null result clears the DDS flags and returns, and
        /// finally still closes the stream.
        /// </summary>
        private void btnOpenTGA_Click(object sender, EventArgs e)
        {
            openROTFileDialog.Title = "TGA image open...";
            openROTFileDialog.Filter = "Targa Image Files (*.TGA)|*.TGA";
            openROTFileDialog.FilterIndex = 1;
            openROTFileDialog.RestoreDirectory = true;
            if (openROTFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                   fname = openROTFileDialog.FileName;
                   this.Text = "HomeWorld ROT File Viewer [" + fname + "]";
                   stream = openROTFileDialog.OpenFile();
                   Bitmap bmp = tgf.ReadFromFile(stream);
                   if(bmp==null) 
                   { ROTError("Error reading TGA file !!!"); ddsloaded=false;ddstype=0;return;}
                   ShowMipMap(mipidx = 0);
                   rchText.Clear();
                   rchText.AppendText("File :" + openROTFileDialog.SafeFileName + "\n");
                   rchText.AppendText(tgf.Coding+"\n");
                   rchText.AppendText(tgf.ColorDepth+" Bits per pixel.\n");
                   rchText.AppendText("Resolution :" + pictureBox1.Image.Width + "x" + 
                       pictureBox1.Image.Height+"\n");
                   // Only the width is tested: 250 gives 250 % 4 = 2 and is reported as unfit,
                   // while 256 gives 0 and passes.
                   if (pictureBox1.Image.Width % 4 > 0) 
                   {
                       rchText.AppendText("Not suit for conversion!\n");
                       rchText.AppendText("X Must be multiple of 4 !\n");
                       rchText.AppendText("...512;256;128;64... e.t.c.\n");
                   }
                   else  rchText.AppendText("Can be converted in ROT.\n");
                   // The shown image is now a TGA, so the DDS statistics no longer apply.
                   ddsloaded=false;ddstype=0;
                }
                catch (Exception ex)
                { ROTError(ex.Message); }
                finally
                { if (stream != null) stream.Close(); }
            }      
        }

        /// <summary>
        /// DDS load: IsDDSFile, then LoadFromFileWithMIPs, then Decompress, after which level 0 of
        /// BitMapsList is shown as stored, without the 32bpp copy that ShowMipMap makes.
        /// </summary>
        private void btnOpenDDS_Click(object sender, EventArgs e)
        {
            openROTFileDialog.Title = "DDS image open...";
            openROTFileDialog.Filter = "Direct Draw Surface Files (*.DDS)|*.DDS";
            openROTFileDialog.FilterIndex = 1;
            openROTFileDialog.RestoreDirectory = true;
            if (openROTFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {

                    fname = openROTFileDialog.FileName;
                    this.Text = "HomeWorld ROT File Viewer [" + fname + "]";
                    stream = openROTFileDialog.OpenFile();
                    // The early returns still pass through finally, so the stream is closed.
                    if (!ddsf.IsDDSFile(stream))
                    {   MessageBox.Show("Not a DDS File !!!"); ddsloaded = false; return; }
                    if (!ddsf.LoadFromFileWithMIPs(stream))
                    {   MessageBox.Show("Error loading DDS File !!!"); ddsloaded = false; return; }
                    ddsf.Decompress();
                    pictureBox1.Image = BitMapsList[0];
                    mipidx = 0;
                    rchText.Clear();
                    rchText.AppendText("File :" + openROTFileDialog.SafeFileName + "\n");
                    rchText.AppendText(ddsf.GetFormat()+"\n");
                    rchText.AppendText("Resolution :" + pictureBox1.Image.Width + "x" +
                        pictureBox1.Image.Height + "\n");
                    rchText.AppendText("MipMaps [" + ddsf.Nmipmaps+ "]\n");
                    // The ddsloaded = true after the else is a separate statement, so it runs
                    // whether or not the width passes this check.
                    if (pictureBox1.Image.Width % 4 > 0)
                    {
                        rchText.AppendText("Not suit for conversion!\n");
                        rchText.AppendText("X Must be multiple of 4 !\n");
                        rchText.AppendText("...512;256;128;64... e.t.c.\n");
                    }
                    else rchText.AppendText("Can be converted in ROT.\n"); ddsloaded = true;
                    
                   

                }
                catch (Exception ex)
                { ROTError(ex.Message); ddsloaded = false; }
                finally
                { if (stream != null) stream.Close(); }
            }
        }

        /// <summary>
        /// Gives the panel all the width left of the button column. For a form 981 wide with
        /// 151-wide buttons, the panel is 981 - 151 - 16 = 814 and the picture box is 811.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            panel1.Width = Size.Width - btnOpenROT.Width-16;
            pictureBox1.Width=panel1.Width-3;
            pictureBox1.Height=panel1.Height-3;
        }
        /// <summary>
        /// Returns width*height*4 bytes in GDI+ memory order (blue, green, red, then a fourth
        /// byte). For 24bpp each 3-byte pixel is moved into a 4-byte slot whose fourth byte stays
        /// 0. Any other format is copied straight from Scan0, assuming 4 bytes per pixel and rows
        /// with no padding.
        /// </summary>
        public static byte[] BitmapToByteArray( Bitmap bm)
        {

            int byteCount = bm.Width * bm.Height * 4;
            byte[] pixels = new byte[byteCount];
            if (bm.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                byteCount = bm.Width * bm.Height * 3;
                byte[] oldpixels = new byte[byteCount];
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height);
                System.Drawing.Imaging.BitmapData bitmapData = bm.LockBits(rect,
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, bm.PixelFormat);
                IntPtr bitmapaddr = bitmapData.Scan0;
                // Copies width*3 bytes of each row from Scan0, leaving out the padding that ends a
                // row of stride bytes.
                for (int y = 0; y < bm.Height; y++)
                {
                    // A 24bpp row 3 pixels wide has 9 data bytes but a 12-byte stride, so each row
                    // is copied on its own from its stride offset.
                    System.Runtime.InteropServices.Marshal.Copy(bitmapaddr + y * bitmapData.Stride, oldpixels, y * bm.Width * 3, bm.Width * 3);
                }
                bm.UnlockBits(bitmapData);
                int j = 0;
                // Spreads the pixels out: with 2 pixels (6 bytes), i takes 0 and 3, writing to
                // slots 0 and 4 and leaving bytes 3 and 7 zero.
                for (int i = 0; i < oldpixels.Length - 1; i += 3)
                {
                    Array.Copy(oldpixels, i, pixels, j, 3); j += 4;
                }

            }
            else
            {
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height);
                System.Drawing.Imaging.BitmapData bitmapData = bm.LockBits(rect,
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, bm.PixelFormat);
                IntPtr bitmapaddr = bitmapData.Scan0;
                // Copies pixels.Length bytes from the start of the locked data in one call, so any
                // row padding would be included.
                System.Runtime.InteropServices.Marshal.Copy(bitmapaddr, pixels, 0, pixels.Length);
                bm.UnlockBits(bitmapData);

            }
            return pixels;

        }
        /// <summary>
        /// Does nothing until something is loaded. FilterIndex is 1-based: 1 asks frm whether rf
        /// should write TGA or DDS, 2 only warns, and 3 writes through tgf. Each writer gets the
        /// stream from saveROTFileDialog.OpenFile.
        /// </summary>
        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            if (BitMapsList == null) return;
            saveROTFileDialog.Title = "Save image as...";
            saveROTFileDialog.Filter = "Homeworld 2 files(*.ROT)|*.ROT|Direct Draw Image Files (*.DDS)|*.DDS|Targa Image Files (*.TGA)|*.TGA";
            saveROTFileDialog.FilterIndex = 1;
            saveROTFileDialog.RestoreDirectory = true;
            saveROTFileDialog.FileName = "";
            if (saveROTFileDialog.ShowDialog() == DialogResult.OK)
            {
               try
                {
                    switch (saveROTFileDialog.FilterIndex)
                    {
                        case 1:
                            frm.ShowDialog();
                            // If the selection dialog returns without res set, nothing is written
                            // and no message is shown.
                            if (frmSelOutFile.res)
                            {
                                if (frmSelOutFile.istga)
                                {
                                    rf.SaveToFileAsTGA(saveROTFileDialog.OpenFile());
                                    MessageBox.Show("You image successfully saved !\n" + saveROTFileDialog.FileName, 
                                    "Information...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                                else
                                {
                                    // A false result from the DDS writer is reported as
                                    // unsupported rather than as an error.
                                    if (rf.SaveToFileAsDDS(saveROTFileDialog.OpenFile()))
                                        MessageBox.Show("You image successfully saved !\n" + saveROTFileDialog.FileName,
                                        "Information...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
                                    else MessageBox.Show("It is not supported yet!\n", "Warning...",
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                }
                            }
                        break;
                        case 2:
                            MessageBox.Show("It is not supported yet!\n", "Warning...",
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        break;
                        case 3:
                            tgf.WriteFile(saveROTFileDialog.OpenFile());
                            MessageBox.Show("You image successfully saved !\n" + saveROTFileDialog.FileName,
                                    "Information...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        break;
                    }
                   
                }
                catch (Exception ex)
                { ROTError(ex.Message); }
            }
        }


        private void flipVerticalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (BitMapsList != null)
            {
               // Rotating 180 degrees and then flipping on X gives a vertical flip. This changes
               // the stored level bitmap, so the flip stays when the user moves to another level
               // and back. Mono's GDI+ no longer flips a 32bpp ARGB bitmap once it has been drawn,
               // so the level is flipped in a copy that takes its place.
               BitMapsList[mipidx] = (Bitmap)BitMapsList[mipidx].Clone();
               // Rotating 180 degrees flips both axes, and FlipX undoes the horizontal part,
               // leaving only the vertical flip.
               BitMapsList[mipidx].RotateFlip( RotateFlipType.Rotate180FlipX);
                // ShowMipMap makes a fresh display copy of the changed level, and Refresh redraws
                // it at once.
                ShowMipMap(mipidx);
                pictureBox1.Refresh();
            }
            else MessageBox.Show("You must load image first !", "Information...",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void flipHorizontalToolStripMenuItem_Click(object sender, EventArgs e)
        {
          if (BitMapsList != null)
            {
                BitMapsList[mipidx] = (Bitmap)BitMapsList[mipidx].Clone();
                // The same clone-and-replace as the vertical flip, so the flip also stays with the
                // stored level.
                BitMapsList[mipidx].RotateFlip(RotateFlipType.RotateNoneFlipX);
                ShowMipMap(mipidx);
                pictureBox1.Refresh();
            }
            else MessageBox.Show("You must load image first !", "Information...",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void showAlphaChanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flag toggles even when nothing is loaded; the reminder appears only if an image
            // is already on screen.
            usealpha = !usealpha;
            if (BitMapsList != null)
            {
                MessageBox.Show("You must reload image to take effects !", "Information...",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void selectBackgroundColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.AllowFullOpen = true;
            dlg.Color = pictureBox1.BackColor;
            // Changes only the picture box back colour, which shows around the image and behind
            // transparent pixels.
            if(dlg.ShowDialog()==DialogResult.OK)pictureBox1.BackColor=dlg.Color;
        }

        private void pageUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (BitMapsList != null && BitMapsList.Count>1)
            {
                // PageUp lowers the level number: from level 0, mipidx becomes -1 and ShowMipMap
                // clamps it back to 0.
                ShowMipMap(--mipidx);
            }
        }

        private void pageDownNextMipMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (BitMapsList != null && BitMapsList.Count>1)
            {
                // PageDown raises it: with 4 levels at level 3, mipidx becomes 4 and ShowMipMap
                // clamps it back to 3.
                ShowMipMap(++mipidx);
            }
        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
        
                // KeyPreview sends keys to the form first. All three keys, Home included, act only
                // when there is more than one level.
                if (BitMapsList != null && BitMapsList.Count > 1)
                {
                    if (e.KeyCode == System.Windows.Forms.Keys.PageUp)
                    {
                        ShowMipMap(--mipidx);
                    }
                    if (e.KeyCode == System.Windows.Forms.Keys.PageDown)
                    {
                        ShowMipMap(++mipidx);
                    }
                    if (e.KeyCode == System.Windows.Forms.Keys.Home)
                    {
                        ShowMipMap(mipidx = 0);
                    }

                }
        }
        void ShowMipMap(int idx)
        {
            // The clamp is written back into mipidx, so extra presses past an end do not pile up
            // and the next press in the other direction moves at once.
            if (idx < 0) { mipidx = idx = 0; }
            if (idx > (BitMapsList.Count - 1)) { mipidx = idx = BitMapsList.Count - 1; }
            // Mono's GDI+ draws nothing for a 24bpp bitmap of 32x32 or more that fills the
            // borderless picture box, so a 32bpp copy of the level is shown.
            pictureBox1.Image = new Bitmap(BitMapsList[idx]);
            // Shows the clamped index, not the one that was requested.
            label1.Text = "MipMap Level [" + idx + "]";
        }

        /// <summary>
        /// Reverses the row order of a packed buffer with dpt bits per pixel and no row padding.
        /// For w=4, h=2, dpt=32, the stride is 16 and the size 32: row 0 goes to offset 16 and row
        /// 1 to offset 0. src must hold at least w*h*(dpt/8) bytes, and a dpt that is not a
        /// multiple of 8 is rounded down by the integer division.
        /// </summary>
        public static void Flip(out byte[] dest, ref byte[] src, int w, int h, int dpt)
        {
            int stride = w * (dpt / 8);
            int size = w * h * (dpt / 8);
            dest = new byte[size];
            int pos = size;
            for (int i = 0; i < h; i++)
            {
                // pos is reduced before the copy, so the first source row lands in the last
                // destination row.
                Array.Copy(src, i * stride, dest, pos -= (stride), stride);
            }
        }

        private void mipMapLevel00ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (BitMapsList != null)
            {
                // Unlike the Home key, this resets to level 0 even when only one level is loaded.
                ShowMipMap(mipidx = 0);
            }
        }

        private void loadFlipedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Read only when the next image is loaded, hence the reminder instead of reloading
            // here.
            loadflipped = !loadflipped;
            if (BitMapsList != null)
            {
                MessageBox.Show("You must reload image to take effects !", "Information...",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        //works when filename passed as param
        private void frmMain_Shown(object sender, EventArgs e)
        {
            // Runs once when the form first appears and follows the same ROT path as
            // btnOpenROT_Click for the path in Program.prm. Setting FileName lets OpenFile open
            // that path without showing the dialog, and a path that does not exist is skipped
            // silently.
            if (Program.prm != "")
            {
                try
                {

                    string prm = Program.prm;
                    if (System.IO.File.Exists(prm))
                    {
                        openROTFileDialog.FileName = prm;
                        stream = openROTFileDialog.OpenFile();
                        if (rf.IsROTfile(stream))
                        {
                            this.Text = "HomeWorld ROT File Viewer [" + prm + "]";
                            if (rf.ReadFromFile(stream))
                            {
                                pictureBox1.Image = rf.Decompress((int)rf.IType);
                                ROTFileInfo();
                                mipidx = 0;
                                label1.Text = "MipMap Level [0]";
                            }
                            else ROTError("Incorrect ROT file :" + prm);
                        }
                        else ROTError("Not a ROT file :" + prm);
                    }

                }
                catch (Exception ex)
                { ROTError(ex.Message); }
                finally
                { if (stream != null) stream.Close(); }

            }
        }

        /// <summary>
        /// Copies the stored level, flips included, rather than the display copy inside the picture
        /// box.
        /// </summary>
        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (BitMapsList != null)
            {
                Clipboard.Clear();
                Clipboard.SetImage(BitMapsList[mipidx]);
            }
        }
    }
}
