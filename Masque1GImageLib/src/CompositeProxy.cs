using System;
using System.Linq;

namespace Masque1GImageLib
{
    /// <summary>
    /// Feeds the records of one image inside a MasqueCompositeImage to the host through
    /// ImageInterface.
    /// </summary>
    public class CompositeProxy : ImageInterface
    {
        //
        // Placed in and array to prevent from creating a new array
        // every call.
        //

        private byte[] m_buffer;
        int m_imageIndex;
        int m_numLines;

        //
        // Valid only when the image has been
        // opened correctly. Open() must return
        // true before the methods in this class
        // have any meaning.
        //

        private MasqueCompositeImage m_image = null;

        public CompositeProxy(MasqueCompositeImage image, int index)
        {
            if (image != null)
            {
                // The line count is read before parsing starts at the same index, so LineCount is
                // fixed when the proxy is built.
                m_numLines = image.GetNumberOfRecords(index);
                image.StartParsingImageAtIndex(index);
                this.m_image = image;

                // The 100-byte buffer is reused for every call, so GetNextLine must never write
                // more than 100 bytes into it.
                m_buffer = new byte[100];
                m_imageIndex = index;
            }
            else
            {
                throw new NullReferenceException();
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Function: GetNextRecord
        //
        // Description:
        //  Returns the next hex record given by the composite image.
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
                HexRecordType hexType;
                int numBytes;

                numBytes = m_image.GetNextLine(ref m_buffer, out hexType);

                // A return of zero ends the stream, so a line that converts to no bytes also ends
                // iteration early.
                if (numBytes > 0)
                {
                    done = false;
                    // Each record is a fresh array of exactly numBytes bytes, so callers can keep
                    // it after the shared buffer is reused.
                    record = new byte[numBytes];
                    Array.Copy(m_buffer, record, numBytes);
                }
                else
                {
                    done = true;
                }
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the exception's stack trace to this method.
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
                    numLines = m_numLines;
                }
                catch (Exception e)
                {
                    throw e;
                }

                return numLines;
            }
        }

        public void Close()
        {
            if (m_image != null)
            {
                m_image.Close();
                // Setting the image to null makes a second Close call do nothing.
                m_image = null;
            }
        }
    }
}
