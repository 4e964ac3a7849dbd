/*
 * Runs a tray icon whose context menu picks one of two fax routes and holds or releases print
 * jobs. Each choice is stored under an HKCU key and mirrored into ControllerObject's static
 * fields. At start it creates the temp output folder, records that folder in the registry, builds
 * the menu from the stored values and launches PrintDisp.exe. Releasing a hold reads the queued
 * paths from numbered registry values. Several TIFFs are merged through JoinTiff, ScaleImage and
 * ConvertToBitonal into one CCITT Group 3 multipage file, which goes to a ControllerObject
 * instance. Clicks on the icon reread the registry so the Hold caption and tooltip show the
 * current queue count.
 */
#region

using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FenriLor;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

#endregion

namespace DaldeTo
{
    /// <summary>
    /// Tray form that keeps the routing choice and hold state in the HKCU key
    /// "Software\FenriLorTempValues". Menu items are addressed by index: 0 is web client, 1
    /// is Outlook, 3 is Hold and 5 is settings. Reordering CreateMenu changes the meaning of every
    /// index.
    /// </summary>
    public class DrameZoTray : Form
    {
        //TIFF-CCITT-G3
        private readonly long _Compression = (long) EncoderValue.CompressionCCITT3;
        /// <summary>
        /// Read only by Exit_Click, which writes each entry back as a numbered registry value when
        /// Hold is checked; the queue that is actually loaded and released lives in
        /// ControllerObject's static lists.
        /// </summary>
        private readonly ArrayList imageArrayList = new ArrayList();
        public ContextMenu cntxMenu = new ContextMenu();
        /// <summary>
        /// Instance used only to call ProcessArgument when a hold is released; the hold flags and
        /// queues are set through ControllerObject's static members instead.
        /// </summary>
        private ControllerObject controllerObject = new ControllerObject();
        /// <summary>
        /// Number of held documents, refreshed from the registry "Count" value; SetTooltip and the
        /// Hold caption both read it.
        /// </summary>
        private int count;

        public string fileName = string.Empty;
        /// <summary>
        /// Horizontal and vertical resolution passed to ScaleImage, where together with the fixed
        /// paper size they set the target page height.
        /// </summary>
        private readonly long _hRes = 100;

        private readonly ArrayList iniArrayList = new ArrayList();

        public string iniFileName = string.Empty;
        /// <summary>
        /// Kept as the strings "True" or "False" rather than a bool, because it is compared
        /// directly against the text read back from the registry.
        /// </summary>
        private string isHold = "False";
        private readonly string isOnHoldName = "isOnHold";
        private string isWebClient = "False";
        private readonly string isWebClientName = "IswebClient";
        public NotifyIcon notifyicon = new NotifyIcon();
        private readonly string countName = "Count";
        private readonly long _vRes = 100;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters here: the temp folder and the registry path must exist before the menu
        /// loads state, and the icon handlers are attached only after CreateMenu has filled the
        /// menu they edit.
        /// </summary>
        public DrameZoTray()
        {
            InitializeComponent();

            // Directory.CreateDirectory also creates missing parent folders, so both branches end
            // with the Temp subfolder in place whether or not its parent already existed.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Welsarix"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                          "\\Welsarix\\Temp");
            else if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                       "\\Welsarix\\Temp"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                          "\\Welsarix\\Temp");

            // CreateSubKey opens the key if it exists and creates it otherwise, so this line works
            // on both a first run and later runs; the folder path is rewritten each start.
            RegistryKey rk2 =
                Registry.CurrentUser.CreateSubKey("Software\\WelsaRix IP Printer");
            rk2.SetValue("OutputFolder",
                         Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                         "\\Welsarix\\Temp");

            CreateMenu();
            notifyicon.Click += notifyicon_Click;
            notifyicon.MouseDown += notifyicon_MouseDown;

            // PrintDisp.exe is looked up in the system folder; if it is missing the tray still
            // starts and only a message box reports it.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\PrintDisp.exe"))
                Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\PrintDisp.exe");
            else
                MessageBox.Show("File does not exist: PrintDisp.exe");
        }

        protected void About_Click(Object sender, EventArgs e)
        {
            MessageBox.Show(
                "DrameZo Print Monitor\nCopyright 2012, DrameZo\nAll rights reserved.\n\nVersion: " +
                Application.ProductVersion, "About DrameZo Client Print Monitor", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Produces a 1bpp copy by thresholding each pixel with a random ordered pattern. An input
        /// that is already 1bpp is returned as the same instance, so a caller must not dispose both
        /// the argument and the result in that case.
        /// </summary>
        private Bitmap ConvertToBitonal(Bitmap original)
        {
            Bitmap bitonal = null;


            // Any other format is first redrawn into 32bpp ARGB so the loop below can always step
            // exactly four bytes per pixel.
            if (original.PixelFormat != PixelFormat.Format1bppIndexed)
            {
                var source = original;
                if (original.PixelFormat != PixelFormat.Format32bppArgb)
                {
                    source = new Bitmap(original.Width, original.Height,
                                        PixelFormat.Format32bppArgb);
                    source.SetResolution(original.HorizontalResolution,
                                         original.VerticalResolution);

                    using (Graphics g = Graphics.FromImage(source))
                    {
                        g.DrawImageUnscaled(original, 0, 0);
                    }
                }

                // The pixels are copied out into a managed buffer and the lock is released right
                // away; the rest of the loop reads only sBuffer.
                BitmapData sData = source.LockBits(new Rectangle(0, 0,
                                                                 source.Width,
                                                                 source.Height),
                                                   ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                // Stride can be larger than four times the width because of row padding, so the
                // buffer size uses stride times height rather than width.
                var byteCount = sData.Stride*sData.Height;
                var sBuffer = new byte[byteCount];

                Marshal.Copy(sData.Scan0, sBuffer, 0, byteCount);
                source.UnlockBits(sData);

                bitonal = new Bitmap(source.Width, source.Height,
                                     PixelFormat.Format1bppIndexed);
                bitonal.SetResolution(source.HorizontalResolution,
                                      source.VerticalResolution);
                BitmapData dData = bitonal.LockBits(new Rectangle(0, 0,
                                                                  bitonal.Width,
                                                                  bitonal.Height),
                                                    ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

                // Each 1bpp row holds eight pixels per byte plus padding up to the stride; the
                // whole buffer starts zeroed, so unset bits stay 0.
                byteCount = dData.Stride*dData.Height;
                Byte[] dBuffer = new byte[byteCount];

                int sIndex = 0;
                int dIndex = 0;

                byte dPixel = 0x00;
                int dMask = 0x80;

                int height = source.Height;
                int width = source.Width;

                // Each colour byte is masked with pLimit before comparison, so only the bits set
                // in pLimit count toward the white test.
                const byte pLimit = 0xE0;

                var dType = new byte[] {
                    0x80,
                    0x80,
                    0xC0,
                    0xC0,
                    0xE0
                };

                // oEven flips at the start of each row and iEven flips at each pixel, giving a
                // checkerboard that the green-red test below uses.
                bool oEven = true;
                bool iEven = true;

                int rInd = 0;

                // A new time-seeded Random is created on every call, so two runs over the same
                // image can give slightly different bit patterns.
                var r = new Random();

                for (int y = 0; y < height; y++)
                {
                    // Row starts are recomputed from the strides, which skips any padding bytes at
                    // the end of the previous row in both buffers.
                    sIndex = y*sData.Stride;
                    dIndex = y*dData.Stride;

                    // Each destination row starts a fresh byte with its mask on the leftmost, most
                    // significant bit.
                    dPixel = 0x00;
                    dMask = 0x80;

                    oEven = !oEven;

                    for (int x = 0; x < width; x++)
                    {
                        // iEven is not reset per row, so when the width is odd its phase shifts
                        // from one row to the next.
                        iEven = !iEven;
                        rInd = r.Next(4);

                        // In 32bpp ARGB memory each pixel is stored as blue, green, red, alpha.
                        // Only the first three bytes are read.
                        byte sBlue = (byte) (sBuffer[sIndex] & pLimit);
                        byte sGreen = (byte) (sBuffer[sIndex + 1] & pLimit);
                        // The green and red bytes are ANDed with the randomly chosen dType entry,
                        // and the result passes only when every bit of that entry is set in both
                        // bytes.
                        byte sGreenRed = (byte) (sBuffer[sIndex + 1] & sBuffer[sIndex + 2] & dType[rInd]);
                        byte sAll = (byte) (sBuffer[sIndex] & sBuffer[sIndex + 1] & sBuffer[sIndex + 2] & dType[rInd]);

                        bool midPixel = (sBlue != pLimit) && (sGreen != pLimit);
                        // Because a set sBlue already makes midPixel false, whitePixel equals
                        // !midPixel. It is true when either of the first two bytes has every bit
                        // of pLimit set.
                        bool whitePixel = !midPixel || (sBlue == pLimit);

                        // The bit is set when the pixel is white by the pLimit test, or when green
                        // and red both pass and the pixel is not on the off-cell of the
                        // checkerboard, or when all three bytes pass.
                        if (
                            whitePixel
                            ||
                            ((sGreenRed == dType[rInd]) && (oEven || iEven))
                            ||
                            (sAll == dType[rInd])
                            )
                        {
                            dPixel |= (byte) dMask;
                        }

                        // Bits fill from 0x80 down to 0x01. For example, a 10-pixel row writes its
                        // first eight pixels to byte 0, and the last two stay pending with the
                        // mask at 0x20.
                        if (dMask == 0x01)
                        {
                            dBuffer[dIndex] = dPixel;
                            dIndex++;
                            dPixel = 0x00;
                            dMask = 0x80;
                        }
                        else
                        {
                            dMask >>= 1;
                        }

                        // Moves past blue, green, red and alpha; the alpha byte is never read.
                        sIndex += 4;
                    }

                    // A row whose width is not a multiple of eight leaves a partly filled byte
                    // here, and it must be stored before the next row resets dPixel.
                    if (dMask != 0x80)
                    {
                        dBuffer[dIndex] = dPixel;
                    }
                }


                // The whole destination buffer, padding included, is copied back in one call, and
                // only then is the bitmap unlocked.
                Marshal.Copy(dBuffer, 0, dData.Scan0, byteCount);
                bitonal.UnlockBits(dData);

                // The temporary 32bpp copy is disposed only when it was made here; the caller's
                // bitmap is never disposed.
                if (source != original)
                    source.Dispose();
            }
            else return original;

            return bitonal;
        }

        /// <summary>
        /// Returns a new 32bpp ARGB copy drawn at the original's size and resolution. The caller
        /// owns the result, and the original stays untouched.
        /// </summary>
        private Bitmap ConvertToRGB(Bitmap original)
        {
            Bitmap rgb = new Bitmap(original.Width, original.Height,
                                    PixelFormat.Format32bppArgb);
            rgb.SetResolution(original.HorizontalResolution,
                              original.VerticalResolution);

            Graphics g = Graphics.FromImage(rgb);
            g.DrawImageUnscaled(original, 0, 0);
            g.Dispose();

            return rgb;
        }

        /// <summary>
        /// Builds the menu and then restores its check states from the registry. The indexes used
        /// below depend on the exact order of the Add calls.
        /// </summary>
        public void CreateMenu()
        {
            try
            {
                string webClientValue = "False", holdValue = "False";
                int cnt = 0;

                Assembly assembly = Assembly.GetExecutingAssembly();
                ResourceManager rm = new ResourceManager("DaldeTo.Properties.Resources", assembly);

                notifyicon.Icon = (Icon) rm.GetObject("printer");
                notifyicon.Visible = true;
                notifyicon.ContextMenu = cntxMenu;

                cntxMenu.MenuItems.Add(new MenuItem("Fax to Web Client", Faxwebclient_Click));
                cntxMenu.MenuItems.Add(new MenuItem("Fax to Outlook", Faxoutlook_Click));
                cntxMenu.MenuItems.Add(new MenuItem("-"));
                cntxMenu.MenuItems.Add(new MenuItem("Hold", Hold_Click));
                cntxMenu.MenuItems.Add(new MenuItem("-"));
                cntxMenu.MenuItems.Add(new MenuItem("DrameZo Settings...", WelsarixSettings_Click));
                cntxMenu.MenuItems.Add(new MenuItem("About...", About_Click));
                cntxMenu.MenuItems.Add(new MenuItem("-"));
                cntxMenu.MenuItems.Add(new MenuItem("Exit", Exit_Click));

                //===============Check if WebClient/User Folder is already selected===============
                RegistryKey RK = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
                // Values are read only when the key holds more than one value; on a new key the
                // defaults of "False" and a count of 0 stay in place.
                if (RK.ValueCount > 1)
                {
                    webClientValue = RK.GetValue(isWebClientName).ToString();
                    holdValue = RK.GetValue(isOnHoldName).ToString();
                    // The unboxing cast needs Count to be stored as a DWord, as Hold_Click writes
                    // it when it resets the queue.
                    cnt = (int) RK.GetValue(countName);
                    isHold = holdValue;
                }

                // For example, hold set to "True" with Count 3 gives the caption "Release 3
                // Document(s)"; with Count 0 the caption stays "Hold".
                if (holdValue == "True" && cnt >= 1)
                {
                    cntxMenu.MenuItems[3].Text = "Release " + cnt + " Document(s)";
                }

                if (holdValue == "True")
                {
                    cntxMenu.MenuItems[3].Checked = true;
                    ControllerObject.ishold = true;
                    ControllerObject.count = cnt;
                    // Held jobs are stored as pairs of values named by index: "0" with "i0", "1"
                    // with "i1", and so on up to Count minus one.
                    for (int x = 0; x < cnt; x++)
                    {
                        ControllerObject.imageArrayList.Add(RK.GetValue(x.ToString()));
                        ControllerObject.iniArrayList.Add(RK.GetValue("i" + x));
                    }
                }
                else
                {
                    cntxMenu.MenuItems[3].Checked = false;
                    ControllerObject.ishold = false;
                }
                // Closed after each use, so that Mono saves it and reads FenriLor.exe's values anew.
                RK.Close();

                // Anything other than "True", including a missing value, selects the Outlook item,
                // so exactly one of the two route items ends up checked.
                if (webClientValue == "True")
                {
                    cntxMenu.MenuItems[0].Checked = true;
                    ControllerObject.isWebClient = true;
                }
                else
                {
                    cntxMenu.MenuItems[1].Checked = true;
                    ControllerObject.isWebClient = false;
                }
                // The settings item at index 5 is always shown disabled.
                cntxMenu.MenuItems[5].Enabled = false;

                SetTooltip();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// When Hold is checked, the entries of the form's own lists are written back as numbered
        /// values before the icon is removed and the application exits.
        /// </summary>
        protected void Exit_Click(Object sender, EventArgs e)
        {
            try
            {
                RegistryKey RK = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
                // Only the numbered values are written here; Count and the hold flag are left as
                // they are in the registry.
                if (cntxMenu.MenuItems[3].Checked)
                {
                    for (int x = 0; x < imageArrayList.Count; x++)
                    {
                        RK.SetValue(x.ToString(), imageArrayList[x].ToString());
                    }
                    for (int x = 0; x < iniArrayList.Count; x++)
                    {
                        RK.SetValue("i" + x, iniArrayList[x].ToString());
                    }
                }
                RK.Close();
                notifyicon.Visible = false;
                notifyicon.Dispose();
                Application.Exit();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        protected void WelsarixSettings_Click(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Keeps the two route items mutually exclusive and stores the choice. The next CreateMenu
        /// or release of a hold reads it back from the registry.
        /// </summary>
        protected void Faxoutlook_Click(Object sender, EventArgs e)
        {
            cntxMenu.MenuItems[1].Checked = true;
            cntxMenu.MenuItems[0].Checked = false;

            RegistryKey RK = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
            // RegistryKey.SetValue stores a bool as the string "True" or "False", which is why
            // readers elsewhere compare against those strings.
            RK.SetValue(isWebClientName, false);
            RK.Close();

            SetTooltip();
        }

        protected void Faxwebclient_Click(Object sender, EventArgs e)
        {
            cntxMenu.MenuItems[0].Checked = true;
            cntxMenu.MenuItems[1].Checked = false;

            RegistryKey RK = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
            RK.SetValue(isWebClientName, true);
            RK.Close();

            SetTooltip();
        }

        /// <summary>
        /// Returns the first installed encoder whose MIME type is image/tiff, or null when there is
        /// none.
        /// </summary>
        private ImageCodecInfo GetTiffInfo()
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            for (int index = 0; index < encoders.Length; index++)
            {
                ImageCodecInfo encoder = encoders[index];
                if (encoder.MimeType == "image/tiff")
                {
                    return encoder;
                }
            }
            return null;
        }

        /// <summary>
        /// Toggles the hold. Turning it on only marks the registry. Turning it off releases the
        /// queue: the held jobs are reread, sent on, and their registry entries removed.
        /// </summary>
        protected void Hold_Click(Object sender, EventArgs e)
        {
            if (cntxMenu.MenuItems[3].Checked == false)
            {
                cntxMenu.MenuItems[3].Checked = true;
                ControllerObject.ishold = true;
            }
            else
            {
                cntxMenu.MenuItems[3].Checked = false;
                ControllerObject.ishold = false;
            }

            // The merged output path is made unique per click with a new GUID, but it is used only
            // when more than one image is released.
            Guid guid = Guid.NewGuid();
            string sFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Welsarix\\Temp\\" + guid + ".tif";


            // An unchecked item at this point means the user has just released the hold.
            if (cntxMenu.MenuItems[3].Checked == false)
            {
                RegistryKey RK1 = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
                // The registry is reread here rather than trusting the fields, since Count can
                // change between clicks without this form writing it.
                if (RK1.ValueCount > 1)
                {
                    isWebClient = RK1.GetValue(isWebClientName).ToString();
                    isHold = RK1.GetValue(isOnHoldName).ToString();
                    count = (int) RK1.GetValue(countName);
                    RK1.SetValue(isOnHoldName, "False");
                }
                // The route flag is synced from the registry before any job is handed on.
                if (isWebClient == "True")
                    ControllerObject.isWebClient = true;
                else
                    ControllerObject.isWebClient = false;
                // The queue is rebuilt only when the registry still shows a hold; otherwise the
                // item and the static flag are forced off.
                if (isHold == "True")
                {
                    // The registry holds every held job, including those CreateMenu loaded at start.
                    ControllerObject.imageArrayList.Clear();
                    ControllerObject.iniArrayList.Clear();
                    for (int x = 0; x < count; x++)
                    {
                        ControllerObject.imageArrayList.Add(RK1.GetValue(x.ToString()));
                        ControllerObject.iniArrayList.Add(RK1.GetValue("i" + x));
                    }
                }
                else
                {
                    cntxMenu.MenuItems[3].Checked = false;
                    ControllerObject.ishold = false;
                }

                // With two or more images the files are merged into one TIFF and handed on as a
                // single job; with exactly one, the matching i-prefixed value is passed instead.
                if (ControllerObject.imageArrayList.Count > 1)
                {
                    var strToArray = (string[]) ControllerObject.imageArrayList.ToArray(typeof (string));

                    JoinTiff(strToArray, sFileName, false);

                    // Count is written as a DWord so that later (int) casts on its value succeed.
                    RK1.SetValue(countName, 0, RegistryValueKind.DWord);
                    // DeleteValue without a throwOnMissing argument throws if a name is absent, so
                    // every index below Count must actually be stored.
                    for (int x = 0; x < count; x++)
                    {
                        RK1.DeleteValue(x.ToString());
                        RK1.DeleteValue("i" + x);
                    }
                    controllerObject.ProcessArgument(sFileName, 1);
                }
                else if (ControllerObject.imageArrayList.Count == 1)
                {
                    RK1.SetValue(countName, 0, RegistryValueKind.DWord);
                    for (int x = 0; x < count; x++)
                    {
                        RK1.DeleteValue(x.ToString());
                        RK1.DeleteValue("i" + x);
                    }
                    // The single job is sent by its i-prefixed entry, and both static lists are
                    // then cleared so the next hold starts empty.
                    controllerObject.ProcessArgument(ControllerObject.iniArrayList[0].ToString());
                    ControllerObject.imageArrayList.Clear();
                    ControllerObject.iniArrayList.Clear();
                }

                // The hold flag is cleared again even when no job was released, so the registry
                // always ends up in the released state.
                RK1.SetValue(isOnHoldName, "False");
                RK1.Close();
            }
            else
            {
                // No document is held when the hold starts: the count is zeroed and only the
                // isOnHold flag is written, leaving the queue values to be filled later.
                cntxMenu.MenuItems[3].Checked = true;
                // No document is held yet.
                count = 0;
                RegistryKey RK = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
                RK.SetValue(isOnHoldName, "True");
                RK.Close();
            }

            SetTooltip();
        }

        /// <summary>
        /// Writes every frame of every input into one multipage TIFF. The first frame is saved with
        /// MultiFrame, each later frame is appended, and a final Flush closes the file. Skipping
        /// the first Save or the Flush gives a broken file.
        /// </summary>
        public void JoinTiff(string[] inputs, string output, bool manipulateTif)
        {
            // GDI+ CCITT compression accepts only 1bpp images, which is why every frame is made
            // bitonal before it is saved.
            EncoderParameters ep = new EncoderParameters(2);
            ep.Param[0] = new EncoderParameter(Encoder.Compression, _Compression);
            ep.Param[1] = new EncoderParameter(Encoder.SaveFlag, (long) EncoderValue.MultiFrame);

            // Parameters for each page after the first, appended with SaveAdd to the same open
            // multipage file.
            EncoderParameters fp = new EncoderParameters(2);
            fp.Param[0] = new EncoderParameter(Encoder.Compression, _Compression);
            fp.Param[1] = new EncoderParameter(Encoder.SaveFlag, (long) EncoderValue.FrameDimensionPage);

            // The single Flush parameter ends the multipage save and closes the output file.
            EncoderParameters lp = new EncoderParameters(1);
            lp.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long) EncoderValue.Flush);

            ImageCodecInfo ici = GetTiffInfo();

            Bitmap rgb = null;
            Bitmap bitmap = null;
            Bitmap bitonal = null;
            Bitmap tempBitmap = null;


            Bitmap bitmapToClose = null;

            try
            {
                // Each input is opened in turn; the previous one is disposed first, because
                // Image.FromFile keeps its file locked while the bitmap is alive.
                for (int h = 0; h < inputs.Length; h++)
                {
                    if (bitmap != null)
                        bitmap.Dispose();
                    // Paths are trimmed before loading, so stray spaces around stored registry
                    // values do not break the load.
                    bitmap = (Bitmap) Image.FromFile(inputs[h].Trim());

                    // Frames are counted in the image's first frame dimension and then selected by
                    // page.
                    FrameDimension frameDimension = new FrameDimension(bitmap.FrameDimensionsList[0]);

                    int fCount = bitmap.GetFrameCount(frameDimension);

                    for (int i = 0; i < fCount; i++)
                    {
                        try
                        {
                            // The active frame is selected before cloning, so each iteration works
                            // on its own page.
                            bitmap.SelectActiveFrame(FrameDimension.Page, i);
                            tempBitmap = bitmap.Clone() as Bitmap;

                            // When manipulateTif is set, pages are rotated if needed and rescaled
                            // to a fixed width before thresholding; otherwise they are only made
                            // bitonal.
                            if (manipulateTif)
                            {
                                //RGB?
                                if (((tempBitmap.VerticalResolution > tempBitmap.HorizontalResolution) ||
                                     (tempBitmap.VerticalResolution == tempBitmap.HorizontalResolution))
                                    &&
                                    tempBitmap.Height < tempBitmap.Width)
                                {
                                    //Bitonal?
                                    if (tempBitmap.PixelFormat == PixelFormat.Format1bppIndexed)
                                    {
                                        tempBitmap = ConvertToRGB(tempBitmap);
                                    }
                                    tempBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }

                                // ScaleImage always returns a new bitmap owned by this loop, and
                                // the finally block disposes it.
                                rgb = ScaleImage(tempBitmap, _hRes, _vRes);
                                //Bitonal?
                                if (rgb.PixelFormat != PixelFormat.Format1bppIndexed)
                                {
                                    bitonal = ConvertToBitonal(rgb);
                                }
                                else
                                {
                                    bitonal = rgb.Clone() as Bitmap;
                                }
                            }
                            else
                            {
                                // In this branch rgb and bitonal refer to the same bitmap, so both
                                // disposals in the finally block act on one object.
                                if (tempBitmap.PixelFormat != PixelFormat.Format1bppIndexed)
                                {
                                    rgb = ConvertToBitonal(tempBitmap);
                                }
                                else
                                {
                                    rgb = tempBitmap.Clone() as Bitmap;
                                }
                                bitonal = rgb;
                            }

                            //We have to "save" the first Image.
                            if ((i == 0) && (h == 0))
                            {
                                // The first frame of the first input is cloned into bitmapToClose,
                                // which stays open as the target of every later SaveAdd until the
                                // final flush.
                                bitmapToClose = bitonal.Clone() as Bitmap;
                                bitmapToClose.Save(output, ici, ep);
                            }
                            else
                            {
                                //Add additional Images.
                                bitmapToClose.SaveAdd(bitonal, fp);
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        finally
                        {
                            //No need to dispose of bitmap as we are using
                            //this in the conditional above...
                            if (tempBitmap != null)
                                tempBitmap.Dispose();
                            if (bitonal != null)
                                bitonal.Dispose();
                            if (rgb != null)
                                rgb.Dispose();
                        }
                    }
                }
                //Flush the image based on using bitmapToClose, it has already been modified and is in memory...
                bitmapToClose.SaveAdd(lp);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // bitmapToClose is disposed only after the Flush above, or after a failure, which
                // releases the output file.
                if (bitmapToClose != null)
                    bitmapToClose.Dispose();
                if (bitmap != null)
                    bitmap.Dispose();
            }
        }

        /// <summary>
        /// Refreshes the Hold caption, check mark and tooltip from the registry on a click. For
        /// example, "True" with Count 2 shows "Release 2 Document(s)", while "True" with 0 shows
        /// "Hold" checked.
        /// </summary>
        private void notifyicon_Click(object sender, EventArgs e)
        {
            RegistryKey RK1 = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
            // When the key has one value or fewer, the fields keep their last values and the
            // caption is rebuilt from those.
            if (RK1.ValueCount > 1)
            {
                isHold = RK1.GetValue(isOnHoldName).ToString();
                count = (int) RK1.GetValue(countName);
            }
            RK1.Close();
            // A hold value other than "True" or "False" matches no branch, and the caption is left
            // as it was.
            if (isHold == "True" && count >= 1)
            {
                cntxMenu.MenuItems[3].Text = "Release " + count + " Document(s)";
            }
            else if (isHold == "False")
            {
                cntxMenu.MenuItems[3].Text = "Hold";
                cntxMenu.MenuItems[3].Checked = false;
            }
            else if (isHold == "True" && count < 1)
            {
                cntxMenu.MenuItems[3].Text = "Hold";
                cntxMenu.MenuItems[3].Checked = true;
            }

            SetTooltip();
        }

        /// <summary>
        /// Repeats the click refresh on mouse-down, so the caption is current before the context
        /// menu opens on a right click.
        /// </summary>
        private void notifyicon_MouseDown(object sender, MouseEventArgs e)
        {
            RegistryKey RK1 = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
            if (RK1.ValueCount > 1)
            {
                isHold = RK1.GetValue(isOnHoldName).ToString();
                count = (int) RK1.GetValue(countName);
            }
            RK1.Close();
            if (isHold == "True" && count >= 1)
            {
                cntxMenu.MenuItems[3].Text = "Release " + count + " Document(s)";
            }
            else if (isHold == "False")
            {
                cntxMenu.MenuItems[3].Text = "Hold";
                cntxMenu.MenuItems[3].Checked = false;
            }
            else if (isHold == "True" && count < 1)
            {
                cntxMenu.MenuItems[3].Text = "Hold";
                cntxMenu.MenuItems[3].Checked = true;
            }

            SetTooltip();
        }

        /// <summary>
        /// Stretches the image onto a white canvas 1728 pixels wide, with a height set by the paper
        /// size and resolutions. The aspect ratio is not preserved. The caller owns the returned
        /// bitmap.
        /// </summary>
        private Bitmap ScaleImage(Image img, float hRes, float vRes)
        {
            var paperSize = new SizeF(8.30f, 11.70f);

            // With both resolutions at 100, this gives 830 by 1170 pixels.
            var resolution = new Size((int) (paperSize.Width*hRes), (int) (paperSize.Height*vRes));

            var width = resolution.Width;
            var height = resolution.Height;

            // Continuing the example: 1728/830 is about 2.0819, and 1170 times that is about
            // 2435.86, which truncates to a target height of 2435.
            var mTarget = (double) 1728/width;
            int wF = 1728;
            int hF = (int) (height*mTarget);

            // An image already at the target size is returned as a plain clone; any other size is
            // replaced by a new bitmap in the default 32bpp ARGB format.
            var tempBitmap = img.Clone() as Bitmap;

            if ((img.Height != hF) || (img.Width != wF))
            {
                tempBitmap.Dispose();
                tempBitmap = new Bitmap(wF, hF);
                tempBitmap.SetResolution(hRes, vRes);

                using (Graphics g = Graphics.FromImage(tempBitmap))
                {
                    g.Clear(Color.White);

                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(img, new Rectangle(0, 0, wF, hF), new Rectangle(0, 0, img.Width, img.Height),
                                GraphicsUnit.Pixel);
                }
            }

            return tempBitmap;
        }

        /// <summary>
        /// Builds the text from the route item and hold state. For example, the web route with hold
        /// on and count 2 gives "Fax to Web Client Selected, (2 documents ready)". NotifyIcon text
        /// longer than 63 characters throws, so any new wording must stay within that limit.
        /// </summary>
        private void SetTooltip()
        {
            if (cntxMenu.MenuItems[0].Checked)
                notifyicon.Text = "Fax to Web Client Selected";
            else
                notifyicon.Text = "Fax to Outlook Selected";

            // The hold suffix comes from the string field, not the menu check mark, so the tooltip
            // follows the last registry read.
            if (isHold == "True")
            {
                if (count > 0)
                    notifyicon.Text = notifyicon.Text + ", (" + count + " documents ready)";
                else
                    notifyicon.Text = notifyicon.Text + ", (Hold)";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts minimized; only the tray icon is used.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DrameZoTray
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "DrameZoTray";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
    }
}
