/*
 * Lets the user pick a firmware image file and accepts it only if the file is meant for the
 * charger. Browse opens the file dialog. It loads a .hex file through Masque1GImageLib.Image or a
 * .bin file through MasqueCompositeImage, checks it, and wraps an accepted file in an
 * ImageInterface proxy. The Download button is enabled only while an accepted image is held. That
 * button closes the dialog with DialogResult.OK, after which the caller reads Image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Masque1GImageLib;
using System.IO;

namespace BatteryCharger
{
    public partial class SelectImageToDownloadDlg : Form
    {
        /// <summary>
        /// This stays null until a file passes the checks, and each browse that returns OK resets
        /// it to null first.
        /// </summary>
        ImageInterface m_image = null;

        public SelectImageToDownloadDlg()
        {
            InitializeComponent();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxFile.Text = openFileDialog1.FileName;
                // The image chosen before is dropped, so OK stays off unless this file is taken.
                m_image = null;
                btnOK.Enabled = false;

                FileInfo fi = new FileInfo(openFileDialog1.FileName);

                // Extensions are compared after ToUpper, so .hex, .HEX and .Hex all take this
                // branch.
                if (fi.Extension.ToUpper() == ".HEX")
                {
                    Masque1GImageLib.Image image = new Masque1GImageLib.Image(openFileDialog1.FileName);

                    // The file is opened and parsed here. An accepted image is not closed in this
                    // method; it stays open inside the proxy.
                    image.Open();

                    // The image is kept only if it parses and is marked for this charger; a file
                    // with no device line has no Device. Otherwise it is closed here.
                    if (image.Valid && image.Device != null && image.Device.ToUpper() == "CHARGER1G")
                    {
                        m_image = new ImageProxy(image);
                        btnOK.Enabled = true;
                    }
                    else
                    {
                        image.Close();
                        MessageBox.Show("Invalid Hex File!", "Error", MessageBoxButtons.OK);
                    }
                }
                else if (fi.Extension.ToUpper() == ".BIN")
                {
                    // After the loop, index is the image index of the main processor application
                    // inside the composite.
                    int index = 0;

                    MasqueCompositeImage masqueCompositeImage = new MasqueCompositeImage(openFileDialog1.FileName);

                    // The composite is accepted only if its CRC checks and its hardware type,
                    // compared ignoring case, is CHARGER1G.
                    if (masqueCompositeImage.ValidCRC && masqueCompositeImage.HardwareType.ToUpper() == "CHARGER1G")
                    {
                        bool foundImage = false;

                        // Only the first device entry of type uC is used. Its ImageIndex tells the
                        // proxy which image inside the composite to download.
                        foreach (ProgrammableDeviceInfo pdi in masqueCompositeImage.Devices)
                        {
                            if (pdi.Device == HardwareProgrammableDevice.uC)
                            {
                                index = pdi.ImageIndex;
                                foundImage = true;
                                break;
                            }
                        }

                        if (foundImage)
                        {
                            m_image = new CompositeProxy(masqueCompositeImage, index);
                            btnOK.Enabled = true;
                        }
                        else
                            MessageBox.Show("Unable to Find the Correct Image!", "Error", MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show("Invalid Composite File or for Wrong Device!", "Error", MessageBoxButtons.OK);
                    }
                }
                else
                {
                    MessageBox.Show("The File Extension Must be Either *.bin or *.hex!", "Error", MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// This keeps the last accepted image even if the user then presses Cancel, so callers
        /// should check the dialog result before using it.
        /// </summary>
        public ImageInterface Image
        {
            get { return m_image; }
        }
    }
}
