/*
 * Runs as a hidden tray form whose menu picks delivery by web client or by mail and toggles hold.
 * CreateMenu builds the menu and restores the choice, the hold state and the held queue from an
 * HKCU registry key, then handles the ini path from the command line. DefWndProc accepts further
 * ini paths through WM_COPYDATA or the clipboard. ProcessArgument reads an image path from the ini
 * file and delivers it, or queues it while held. Releasing hold merges two or more held images
 * into one bitonal multi-page TIFF with JoinTiff and delivers that. Exit_Click saves flags and
 * queue for the next start.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace FenriLor
{

    public class StartupForm : System.Windows.Forms.Form
    {
        
        /// <summary>
        /// Items are addressed by index, in the order CreateMenu adds them: 0 web client, 1 mail, 2
        /// hold, 3 settings, 4 about, 5 exit.
        /// </summary>
        public ContextMenu cntxMenu = new ContextMenu();
        
        public NotifyIcon notifyicon = new NotifyIcon();

        public const int SW_SHOWNORMAL = 1;
        public const int WM_COPYDATA = 0x4A;
          
        public const string def_TagWndTitle = "Welsarix IP Printer";
        /// <summary>
        /// DefWndProc uses this value twice: as the message number meaning the ini path is on the
        /// clipboard, and as the dwData tag a WM_COPYDATA job must carry. 0x8000 is WM_APP.
        /// </summary>
        public const int def_TagWndMsgID = 0x8000;
        public const string def_ClipboardFormat = "Your Virtual Printer Example Clipboard Format";
        
        public string fileName = string.Empty;
        public string iniFileName = string.Empty;

        private long _Compression = (long)EncoderValue.CompressionLZW;
        /// <summary>
        /// Target resolution for ScaleImage, which JoinTiff uses only when manipulateTif is true.
        /// </summary>
        private long _hRes = 100, _vRes = 100;
        
        /// <summary>
        /// Instance state, restored by CreateMenu and saved by Exit_Click. isWebClient mirrors the
        /// check on item 0, and ishold mirrors the check on item 2.
        /// </summary>
        public bool isWebClient = false;
        public bool ishold = false;
        public int count = 0;
        /// <summary>
        /// Parallel queues of held jobs: entry i of each list is the image path and the ini path of
        /// the same job.
        /// </summary>
        public ArrayList imageArrayList = new ArrayList();
        public ArrayList iniArrayList = new ArrayList();
        
        [DllImport("shell32.dll", EntryPoint = "ShellExecute", CharSet = CharSet.Auto)]
        extern public static IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParam, string lpDirectory, int nShowCmd);
        [DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);
        
        /// <summary>
        /// dwData is pointer-sized like the native field, so cbData and lpData sit at the native
        /// offsets in both 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public uint cbData;
            public IntPtr lpData;
        }        

        private System.ComponentModel.IContainer components = null;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
       
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StartupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Name = "StartupForm";
            this.ShowInTaskbar = false;
            this.Text = "StartupForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
        #endregion
        
        public StartupForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;

            // args[0] is the executable's path, so the ini path is args[1].
            string[] args = System.Environment.GetCommandLineArgs();
            if (1 < args.Length)
            {
                iniFileName = args[1];
            }

            CreateMenu(iniFileName);
        }

       
       
        public void CreateMenu( string commandLineArgument)
        {
            try
            {
                string webClientValue = "False";
                string holdValue = "False";
                int iCount = 0;

                //Change the icon
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                ResourceManager resources = new ResourceManager("FenriLor.Properties.Resources", assembly);
                notifyicon.Icon = (Icon)resources.GetObject("Printer");
                notifyicon.Visible = true;
                notifyicon.ContextMenu = cntxMenu;

                //Construct menu dynamicaly                
                //For other commands defind an event handler

                cntxMenu.MenuItems.Add(new MenuItem("Fax to Web Client", new System.EventHandler(Faxwebclient_Click)));
                cntxMenu.MenuItems.Add(new MenuItem("Fax to Outlook", new System.EventHandler(Faxoutlook_Click)));
                cntxMenu.MenuItems.Add(new MenuItem("Hold", new System.EventHandler(Hold_Click)));
                cntxMenu.MenuItems.Add(new MenuItem("WelsaRix Settings...", new System.EventHandler(WelsarixSettings_Click)));
                cntxMenu.MenuItems.Add(new MenuItem("About...", new System.EventHandler(About_Click)));
                cntxMenu.MenuItems.Add(new MenuItem("Exit", new System.EventHandler(Exit_Click)));

                //Loading values from registry's MRU
                RegistryKey Key = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
                // CreateSubKey opens the key or creates it empty, and a new key has no values, so
                // the defaults above stay. Exit_Click writes four values, so more than one means a
                // saved state, which must then hold IswebClient, isOnHold and Count.
                if (Key.ValueCount>1)
                {
                    // SetValue stored the bools as strings, so they come back as "True" or
                    // "False".
                    webClientValue = Key.GetValue("IswebClient").ToString();
                    holdValue = Key.GetValue("isOnHold").ToString();
                    // Count was written as a DWord, so it unboxes as int.
                    iCount = (int)Key.GetValue("Count");
                }

                // The held queue is restored only when hold was on. Image paths are stored under
                // the names 0, 1 and so on, and ini paths under i0, i1 and so on; with Count 2 the
                // loop reads 0, i0, 1, i1.
                if (holdValue == "True")
                {
                    cntxMenu.MenuItems[2].Checked = true;
                    ishold = true;
                    for (int i = 0; i < iCount; i++)
                    {
                        imageArrayList.Add(Key.GetValue(i.ToString()));
                        iniArrayList.Add(Key.GetValue("i"+i.ToString()));
                    }
                }
                else
                {
                    cntxMenu.MenuItems[2].Checked = false;
                    ishold = false;
                }
                if (webClientValue == "True")
                {
                    cntxMenu.MenuItems[0].Checked = true;
                    isWebClient = true;
                }
                else
                {
                    cntxMenu.MenuItems[1].Checked = true;
                    isWebClient = false;
                }

                cntxMenu.MenuItems[3].Enabled = false;
                // Runs after the flags are restored, so the startup job follows the saved web
                // client and hold choice.
                if(!String.IsNullOrEmpty(commandLineArgument))
                 ProcessArgument(commandLineArgument);
                else
                    Dummy();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Items 0 and 1 act as a radio pair. Each of the two handlers checks its own item,
        /// unchecks the other and sets isWebClient to match.
        /// </summary>
        protected void Faxwebclient_Click(System.Object sender, System.EventArgs e)
        {
            cntxMenu.MenuItems[0].Checked = true;
            cntxMenu.MenuItems[1].Checked = false;
            isWebClient = true;
        }

        protected void Faxoutlook_Click(System.Object sender, System.EventArgs e)
        {
            cntxMenu.MenuItems[1].Checked = true;
            cntxMenu.MenuItems[0].Checked = false;
            isWebClient = false;
        }

        protected void Hold_Click(System.Object sender, System.EventArgs e)
        {
            // Builds a unique name in the roaming application data folder for the merged file. It
            // is used only when two or more images are held.
            Guid myguid = Guid.NewGuid();
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + myguid +".tif";            

            if (ishold)
            {
                // Turned off before delivering, so the one-argument ProcessArgument below sends
                // the single job instead of queueing it again.
                ishold = false;
                cntxMenu.MenuItems[2].Checked = false;
         
                // Two or more held images are merged and sent with the two-argument overload,
                // which deletes the originals and the merged file on success and empties the
                // queues. A single image is sent from its own ini file; with none, only the check
                // changes.
                if(imageArrayList.Count > 1)
                {
                    string[] arrayListToArray = (string[])imageArrayList.ToArray(typeof(string));
                    // With false, frames are only made bitonal, not rotated or rescaled.
                    JoinTiff(arrayListToArray, filename, false);
                    //load the process
                    ProcessArgument(filename,1); 
                }
                else if(imageArrayList.Count ==1)
                {
                    //do the process
                    ProcessArgument(iniArrayList[0].ToString());
                    imageArrayList.Clear();
                    iniArrayList.Clear();
                }
            }
            else
            {
                ishold = true;
                cntxMenu.MenuItems[2].Checked = true;
                // No document is held yet.
                count = 0;
            }
        }

        protected void WelsarixSettings_Click(System.Object sender, System.EventArgs e)
        {
        }

        protected void About_Click(System.Object sender, System.EventArgs e)
        {
          MessageBox.Show("Welsarix Print Monitor\nCopyright 2007-2008, WelsaRix, Inc.\nAll rights reserved.\n\nVersion:  1.0.1", "About WelsaRix Print Monitor", MessageBoxButtons.OK);
        }

        protected void Exit_Click(System.Object sender, System.EventArgs e)
        {
            try
            { 
                //store the images in MRU and the ini files related to that
                RegistryKey Key = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
                // CreateMenu does not read this value, but it counts toward the ValueCount test
                // there.
                Key.SetValue("OutputFolder", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                
                // The queue is saved only while hold is checked. Values left by a longer earlier
                // queue are not removed, but Count limits what CreateMenu reads back: after saving
                // 3 items and later 1, only 0 and i0 are read.
                if (cntxMenu.MenuItems[2].Checked)
                {
                    for (int i = 0; i < imageArrayList.Count; i++)
                    {
                        Key.SetValue(i.ToString(), imageArrayList[i].ToString());
                    }
                    for (int i = 0; i < iniArrayList.Count; i++)
                    {
                        Key.SetValue("i"+i.ToString(), iniArrayList[i].ToString());
                    }
                }
                // The values CreateMenu and FenriLor.exe read back, as the DrameZo tray stores them.
                Key.SetValue("IswebClient", isWebClient);
                Key.SetValue("isOnHold", ishold);
                // Written as a DWord so that the (int) unboxing in CreateMenu works. It is 0 when
                // not holding, so nothing is restored.
                Key.SetValue("Count", cntxMenu.MenuItems[2].Checked ? imageArrayList.Count : 0, RegistryValueKind.DWord);
                
                // The icon is hidden and disposed before exiting so that it does not linger in the
                // tray; Application.Exit then ends the message loop.
                notifyicon.Visible = false;
                notifyicon.Dispose();                
                Application.Exit();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Writes every frame of every input, in order, as pages of one LZW TIFF at output, making
        /// each page 1bpp first. With manipulateTif, landscape frames are also turned upright and
        /// rescaled. The first page creates the file with ep, later pages are appended with epp,
        /// and eE completes it. At least one input is needed, because the first page creates baseBm
        /// and the final flush uses it.
        /// </summary>
        public void JoinTiff(String[] inputs, String output, bool manipulateTif)
        {
            EncoderParameters ep = new EncoderParameters(2);
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, _Compression);
            ep.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);

            EncoderParameters epp = new EncoderParameters(2);
            epp.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, _Compression);
            epp.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);

            EncoderParameters eE = new EncoderParameters(1);
            eE.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.Flush);

            ImageCodecInfo ici = GetTiffInfo();
            Bitmap baseBm = null, img = null, ImageFinal = null, ImageBit = null, bm = null;

            try
            {
                for (int i = 0; i < inputs.Length; i++)
                {
                    string fileName = inputs[i].Trim();
                    
                    // Image.FromFile keeps its file locked until the image is disposed, so each
                    // input is released before the next one is opened.
                    if (img != null)
                        img.Dispose();
                    img = (Bitmap)Image.FromFile(fileName);

                    FrameDimension fd = new FrameDimension(img.FrameDimensionsList[0]);
                    
                    int frameCount = img.GetFrameCount(fd);

                    for (int count = 0; count < frameCount; count++)
                    {
                        try
                        {
                            img.SelectActiveFrame(FrameDimension.Page, count);

                            bm = (Bitmap)img.Clone();
                            
                            // A frame is turned 90 degrees when it is wider than tall and its
                            // vertical resolution is at least the horizontal one. For example,
                            // 2200 by 1700 pixels at 200 by 200 dpi becomes 1700 by 2200.
                            if (manipulateTif)
                            {
                                // Check for portrait mode
                                if ((bm.VerticalResolution > bm.HorizontalResolution || 
                                    bm.VerticalResolution == bm.HorizontalResolution) 
                                    && bm.Height < bm.Width)
                                {
                                    // 1bpp frames are redrawn as 32bpp ARGB before rotating; the
                                    // bitonal conversion below turns them back into 1bpp.
                                    if (bm.PixelFormat == PixelFormat.Format1bppIndexed)
                                    {
                                        bm = ConvertToRGB(bm);
                                    }
                                    bm.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }

                                ImageFinal = ScaleImage(bm , _hRes , _vRes);

                                if (ImageFinal.PixelFormat != PixelFormat.Format1bppIndexed)
                                    ImageBit = ConvertToBitonal(ImageFinal);
                                else
                                    ImageBit =(Bitmap)ImageFinal.Clone();
                            }
                            else
                            {
                                if (bm.PixelFormat != PixelFormat.Format1bppIndexed)
                                    ImageFinal = ConvertToBitonal(bm);
                                else
                                    ImageFinal = (Bitmap)bm.Clone();

                                ImageBit = ImageFinal;
                            }

                            // The very first page creates the output file. baseBm is a clone
                            // because ImageBit is disposed at the end of each pass, while baseBm
                            // must stay open for every SaveAdd.
                            if (count == 0 && i == 0)
                            {
                                baseBm = (Bitmap)ImageBit.Clone();
                                baseBm.Save(output, ici, ep);
                            }
                            else
                            {
                                baseBm.SaveAdd(ImageBit, epp);
                            }
                        }
                        catch (Exception Ex)
                        {
                            throw Ex;
                        }
                        finally
                        {
                            if (bm != null)
                                bm.Dispose();

                            if (ImageBit != null)
                                ImageBit.Dispose();

                            if (ImageFinal != null)
                                ImageFinal.Dispose();

                        }
                    }
                }

                // This flush must follow the last page and come before baseBm is disposed.
                baseBm.SaveAdd(eE);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                if (baseBm != null)
                    baseBm.Dispose();

                if (img != null)
                    img.Dispose();
            }
        }
                
        /// <summary>
        /// Redraws the bitmap into a new 32bpp ARGB bitmap of the same size and resolution. The
        /// original is left as it is, and the caller owns the result.
        /// </summary>
        private Bitmap ConvertToRGB(Bitmap original)
        {
            Bitmap image = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
            image.SetResolution(original.HorizontalResolution, original.VerticalResolution);

            Graphics gr = Graphics.FromImage(image);
            gr.DrawImageUnscaled(original, 0, 0);
            gr.Dispose();

            return image;
        }

        /// <summary>
        /// Always yields width 1728, with a height that keeps the proportion of an 8.3 by 11.7 inch
        /// page at hRes by vRes. At 100 by 100 that page is 830 by 1170 pixels, the factor is 1728
        /// / 830, about 2.082, and the height comes to 2435. An image already that size comes back
        /// as a clone; any other is stretched, each axis on its own, onto a white canvas.
        /// </summary>
        private Bitmap ScaleImage(System.Drawing.Image img, float hRes, float vRes)
        {
            SizeF InstallFormSize = new SizeF(8.3f, 11.7f);//card size on the printer

            Size pixelDim = new Size( (int)(InstallFormSize.Width * hRes), (int)(InstallFormSize.Height * vRes));//resolution

            int origWidth = pixelDim.Width;
            int origHeight = pixelDim.Height;
            
            double resizefactor = (double)1728 / origWidth;
            int width = 1728;
            int height = (int)(origHeight * resizefactor);

            Bitmap res = (Bitmap)img.Clone();
            if (img.Height != height || img.Width != width)
            {
                res.Dispose();
                res = new Bitmap(width, height);
                res.SetResolution(hRes, vRes);
                using (Graphics gr = Graphics.FromImage(res))
                {
                    gr.Clear(Color.White);
                    gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    gr.DrawImage(img,
                        new Rectangle(0, 0, width, height),
                        new Rectangle(0, 0, img.Width, img.Height),
                        GraphicsUnit.Pixel);
                }
            }
            return res;
        }
        
        /// <summary>
        /// Returns the first installed encoder whose MIME type is image/tiff, or null when there is
        /// none.
        /// </summary>
        private ImageCodecInfo GetTiffInfo()
        {
            ImageCodecInfo ici = null;
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            for (int i = 0; i < encoders.Length; i++)
            {
                ici = encoders[i];
                if (ici.MimeType == "image/tiff")
                {
                    return ici;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes a 1bpp copy of a colour bitmap. A bit is set, which is white in the default
        /// black-and-white palette, for each pixel the tests below judge light, and the rest stay
        /// black. Input that is already 1bpp is returned as the same object.
        /// </summary>
        private Bitmap ConvertToBitonal(Bitmap original)
        {
            Bitmap source = null;
            Bitmap newImage = null;

            // If original bitmap is not already in 32 BPP, ARGB format, then convert
            if (original.PixelFormat != PixelFormat.Format1bppIndexed)
            {
                // The loop assumes 4 bytes per pixel, so any format other than 32bpp ARGB is first
                // redrawn into a 32bpp ARGB copy.
                source = original;

                if (original.PixelFormat != PixelFormat.Format32bppArgb)
                {
                    source = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
                    source.SetResolution(original.HorizontalResolution, original.VerticalResolution);

                    using (Graphics g = Graphics.FromImage(source))
                    {
                        g.DrawImageUnscaled(original, 0, 0);
                    }
                }

                // Lock source bitmap in memory
                BitmapData sourceData = source.LockBits(new Rectangle(0, 0,
                    source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                // Copy image data to binary array
                int imageSize = sourceData.Stride * sourceData.Height;
                // The pixels are copied out so the source can be unlocked before the destination
                // is locked.
                byte[] sourceBuffer = new byte[imageSize];

                Marshal.Copy(sourceData.Scan0, sourceBuffer, 0, imageSize);

                // Unlock source bitmap
                source.UnlockBits(sourceData);

                // Create destination bitmap
                newImage = new Bitmap(source.Width, source.Height,
                    PixelFormat.Format1bppIndexed);

                newImage.SetResolution(source.HorizontalResolution, source.VerticalResolution);

                // Lock destination bitmap in memory
                BitmapData imageData = newImage.LockBits(
                    new Rectangle(0, 0, newImage.Width, newImage.Height),
                    ImageLockMode.WriteOnly,
                    PixelFormat.Format1bppIndexed);

                // Create destination buffer
                imageSize = imageData.Stride * imageData.Height;
                // A new array is all zeros, so every pixel starts black and only light pixels set
                // a bit.
                byte[] resultBuffer = new byte[imageSize];

                int sourceIndex = 0;
                int destinationIndex = 0;
                byte destinationValue = 0;
                // pixelValue is the bit for the current pixel in the current byte: 128 for the
                // first of eight pixels, halving down to 1 for the last.
                int pixelValue = 128;
                int height = source.Height;
                int width = source.Width;

                bool isLight = false;
                bool isGreenRedLight = false;
                bool isOddRow = true;
                bool isOddPixel = true;

                // In 32bpp ARGB memory order, bytes 0, 1 and 2 of a pixel are blue, green and red.
                // A channel passes this mask when its top three bits are set, that is, when it is
                // 224 or more.
                byte bitmask = 0xE0;// 224;//224= 11100000
                // rnd.Next(4) gives 0 to 3, so each pixel draws 0x80 (a channel of 128 or more) or
                // 0xC0 (192 or more) with equal odds.
                byte[] bitmasks = { 0x80, 0x80, 0xC0, 0xC0, 0xE0 };//{ 128, 128, 192, 192, 224};

                bool isAllLight = false;
                int randomidx = 0;

                Random rnd = new Random();
                
                // Iterate lines
                for (int y = 0; y < height; y++)
                {
                    // Each row starts at its own stride offset in both buffers, since a stride can
                    // include padding.
                    sourceIndex = y * sourceData.Stride;
                    destinationIndex = y * imageData.Stride;
                    destinationValue = 0;
                    pixelValue = 128;
                    
                    // Flips once per row. Together with isOddPixel, which flips per pixel, this
                    // gives a checkerboard that lets medium tones through on alternating pixels.
                    isOddRow = !isOddRow;

                    // Iterate pixels
                    for (int x = 0; x < width; x++)
                    {
                        isOddPixel = !isOddPixel;
                        
                        randomidx = rnd.Next(4);//0,1,2,3 % for cut-off
                        
                        // A pixel is light when blue or green passes 0xE0. For example, blue 230
                        // is 11100110, and 230 & 0xE0 = 0xE0.
                        isLight = ((sourceBuffer[sourceIndex] & bitmask) == bitmask) || ((sourceBuffer[sourceIndex + 1] & bitmask) == bitmask);
                        // Green and red are ANDed first, so both need the drawn bits. With mask
                        // 0xC0, green 200 and red 210 give 200 & 210 = 192, which passes.
                        isGreenRedLight = ((sourceBuffer[sourceIndex + 1] & sourceBuffer[sourceIndex + 2] & bitmasks[randomidx]) == bitmasks[randomidx]);
                        isAllLight = ((sourceBuffer[sourceIndex] & sourceBuffer[sourceIndex + 1] & sourceBuffer[sourceIndex + 2] & bitmasks[randomidx]) == bitmasks[randomidx]);

                        // The green-red test counts only where isOddPixel or isOddRow is true, so
                        // on rows where isOddRow is false it is ignored at every other pixel.
                        if (isLight||(isGreenRedLight && (isOddPixel || isOddRow)) || isAllLight)
                        {
                            destinationValue += (byte)pixelValue;
                        }
                        // After the eighth pixel of a byte (bit 1), the byte is stored and the
                        // next one starts at bit 128.
                        if (pixelValue == 1)
                        {
                            resultBuffer[destinationIndex] = destinationValue;
                            destinationIndex++;
                            destinationValue = 0;
                            pixelValue = 128;
                        }
                        else
                        {
                            pixelValue >>= 1;
                        }
                        sourceIndex += 4;
                    }

                    // A width that is not a multiple of 8 leaves a partial byte. With width 10,
                    // the ninth and tenth pixels use bits 128 and 64 and pixelValue ends at 32, so
                    // that byte is stored here with its low bits black.
                    if (pixelValue != 128)
                    {
                        resultBuffer[destinationIndex] = destinationValue;
                    }
                }

                // Copy binary image data to destination bitmap
                Marshal.Copy(resultBuffer, 0, imageData.Scan0, imageSize);

                // Unlock destination bitmap
                newImage.UnlockBits(imageData);

                // Dispose of source if not originally supplied bitmap
                if (source != original)
                {
                    source.Dispose();
                }
            }
            else 
            {   // else already in palettized format
                newImage = original;
            }
            
            return newImage;
        }

        public string ImgFileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }          
        
        public void Dummy()
        {

        }
        public void ProcessArgument(string commandLineArgs)
        {
            string iniFile = commandLineArgs;
            // Must run first, because it sets ImgFileName from the ini file's TIF section. If the
            // file has no FileCount, the previous value stays.
            LoadInfoFromIni(commandLineArgs);

            // Hold takes precedence: while ishold is set, every job is queued whatever isWebClient
            // says.
            if (isWebClient && !ishold)
            {
                if (LoadWebClient())
                    DeleteFile(fileName, iniFile);
            }
            else if (!isWebClient && !ishold)
            {
                if (addattachment(ImgFileName))
                    DeleteFile(ImgFileName, iniFile);
            }
            else if (ishold)
            {
                count++;
                imageArrayList.Add(ImgFileName);
                iniArrayList.Add(iniFile);
            }
        }
        
        /// <summary>
        /// Delivers the merged file and, once it is delivered, deletes all held images with their ini
        /// files and the merged file, then empties the queue. The int parameter only selects this
        /// overload.
        /// </summary>
        public void ProcessArgument(string commandLineArgs, int i)
        {
            // If the web client reports failure, the else-if is still tested but is false, so mail
            // is not tried instead.
            if (isWebClient && LoadWebClient(commandLineArgs))
            {
                DeleteFile(imageArrayList, iniArrayList);
                File.Delete(commandLineArgs);
            }
            else if (!isWebClient && addattachment(commandLineArgs))
            {
                DeleteFile(imageArrayList, iniArrayList);
                File.Delete(commandLineArgs);
            }
            
            // Runs after success and failure alike; after a failure the held files stay on disk
            // but are no longer queued.
            count = 0;
            imageArrayList = new ArrayList();
            iniArrayList = new ArrayList();
        }

        private bool LoadWebClient()
        {
            string filename = "\"" + ImgFileName + "\"";
            //Load webclient and send the test file             
            Process p = new Process();
            p.StartInfo.Arguments = filename;
            p.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\WebPrint.exe";
            p.Start();
            // This is called from menu handlers and DefWndProc, so the form handles no further
            // messages until the web client exits.
            p.WaitForExit();
            // The web client exits with 0 only when it has sent the file.
            return p.ExitCode == 0;
        }
        private bool LoadWebClient(string commandlineArguments)
        {
            string filename = "\"" + commandlineArguments + "\"";
            //Load webclient and send the test file             
            Process p = new Process();
            p.StartInfo.Arguments = filename;
            p.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\WebPrint.exe";
            p.Start();
            p.WaitForExit();
            // The web client exits with 0 only when it has sent the file.
            return p.ExitCode == 0;
        }

        /// <summary>
        /// Opens a new mail message with the file attached by value. Display(true) is modal, so the
        /// caller's deletion waits until the message window closes. Any failure, not only a missing
        /// Outlook, shows the same message and returns false, so that the caller keeps the files.
        /// </summary>
        private bool addattachment(string filename)
        {
            try
            {
               
                Microsoft.Office.Interop.Outlook.Application Outlookapp = new
                     Microsoft.Office.Interop.Outlook.Application();
                // Creating the COM Application object throws when Outlook is not registered.
                Microsoft.Office.Interop.Outlook.MailItem oMsg = (Microsoft.Office.Interop.Outlook.MailItem)Outlookapp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                //Add attachment
                string sSource = filename; 
                string sDisplayName = filename;
                int iPosition = 1;
                // olByValue attaches a copy, so the original can be deleted once the message has
                // been shown.
                int iAttachType = (int)Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue;
                oMsg.Attachments.Add(sSource, iAttachType, iPosition, sDisplayName);
                
                oMsg.Display(true);
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show("Microsoft Outlook is not installed."); 
                return false;
            }
        }

       
        /// <summary>
        /// Also overwrites ImgFileName. A missing key leaves it "", the default, and the method
        /// returns 0 characters copied.
        /// </summary>
        private int LoadValueFromIni(string szIniFileName, string szKeyName, string szValueName)
        {
            StringBuilder returnedString = new StringBuilder(1024);
            int value = GetPrivateProfileString(szKeyName, szValueName, "", returnedString, 1024, szIniFileName);
            ImgFileName = returnedString.ToString();
            return value;
        }

        /// <summary>
        /// Reads FileCount, then File0 up to File(FileCount-1). Each read overwrites ImgFileName,
        /// so with FileCount 3 it ends holding File2, and with FileCount absent (0) it is
        /// untouched.
        /// </summary>
        private int LoadFilesFromIni(string szIniFileName, string szKeyName)
        {
            StringBuilder returnedString = new StringBuilder(1024);
            string szValueName = "FileCount";
            int fileCount = GetPrivateProfileInt(szKeyName, szValueName, 0, szIniFileName);

            for (int i = 0; i < fileCount; i++)
            {
                szValueName = "File" + i.ToString();
                GetPrivateProfileString(szKeyName, szValueName, "", returnedString, 1024, szIniFileName);
                ImgFileName = returnedString.ToString();
            }

            return fileCount;
        }
        private void LoadInfoFromIni(string szIniFileName)
        {
            string szKeyName = "TIF";

            LoadFilesFromIni(szIniFileName, szKeyName);

        }                     

        /// <summary>
        /// An IOException, such as a file still in use, is ignored; when the image delete throws,
        /// the ini file is kept too.
        /// </summary>
        private void DeleteFile(string fileName, string iniFileName)
        {
            try
            {
                File.Delete(fileName);
                if (!String.IsNullOrEmpty(iniFileName))
                {
                    File.Delete(iniFileName);
                }
            }
            catch (IOException)
            {
            }
        }
        /// <summary>
        /// It deletes the held image files and their ini files.
        /// </summary>
        private void DeleteFile(ArrayList imagefileNames,ArrayList iniFileNames)
        {
            GC.Collect();
            try
            {
                // Iterates over the fields, not the parameters. iniArrayList must have at least as
                // many entries as imageArrayList.
                for (int i = 0; i < imageArrayList.Count; i++)
                {
                    DeleteFile(imageArrayList[i].ToString(), iniArrayList[i].ToString());


                }
            }
            catch (IOException)
            {

            }
        }
        /// <summary>
        /// Messages that the form's own handling passes on arrive here. Two kinds start a job, and
        /// all others go to the default handling.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_COPYDATA:
                    {
                        COPYDATASTRUCT cds = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
                        // Only a tag equal to def_TagWndMsgID makes this a job; other WM_COPYDATA
                        // messages are dropped. lpData is read as a null-terminated ANSI string,
                        // and cbData is not used.
                        if (def_TagWndMsgID == (long)cds.dwData)
                            ProcessArgument(Marshal.PtrToStringAnsi(cds.lpData));
                        break;
                    }
                // A bare def_TagWndMsgID message means the sender has put the ini path on the
                // clipboard under def_ClipboardFormat. GetData returns null when no data of that
                // format is present, so the sender must place it there first.
                case def_TagWndMsgID:
                    {
                        ProcessArgument(Clipboard.GetData(def_ClipboardFormat).ToString());
                        break;
                    }
                default:
                    {
                        base.DefWndProc(ref m);
                        break;
                    }
            }
        }
    }
}
