using System;

namespace Masque1GImageLib
{
    /// <summary>
    /// Adapts an Image to ImageInterface. The Image must have been opened by the caller first.
    /// </summary>
    public class ImageProxy : ImageInterface
    {
        //
        // Valid only when the image has been
        // opened correctly. Open() must return
        // true before the methods in this class
        // have any meaning.
        //

        private Image m_image = null;

        public ImageProxy(Image image)
        {
            this.m_image = image;
        }

        ///////////////////////////////////////////////////////////////////////////
        // Function: GetNextRecord
        //
        // Description:
        //  Returns the next hex record given verified by the HexFile class.
        //
        // Inputs:
        //  done (out bool) - This is set to true when there are no more
        //                    hex lines to read.
        //
        // Outputs:
        //  record (byte[]) - A buffer containing the next record.  This is a
        //                    copy of a class level buffer.
        //
        ///////////////////////////////////////////////////////////////////////////

        public byte[] GetNextRecord(out bool done)
        {
            byte[] record = null;

            try
            {
                // This just passes the call to the Image. An Image that was never opened returns
                // null with done left false.
                record = m_image.GetNextHexRecord(out done);
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the stack trace.
                throw e;
            }

            return record;
        }

        public int LineCount
        {
            get
            {
                int numLines = 0;

                try
                {
                    numLines = m_image.LineCount;
                }
                catch (Exception e)
                {
                    throw e;
                }

                return numLines;
            }
        }

        /////////////////////////////////////////////////////
        // Function: Close
        //
        // Description:
        //    Simply closes the file held by this image.
        //
        // Inputs:
        //    None
        //
        // Outputs:
        //    The file attached to the Image class
        //    is closed.
        /////////////////////////////////////////////////////

        public void Close()
        {
            if (m_image != null)
            {
                m_image.Close();
                // Setting the image to null makes later calls do nothing.
                m_image = null;
            }
        }
    }
}
